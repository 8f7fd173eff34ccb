/*
 * Internal enum naming the four directions a scroll can move.
 */
namespace MelleRa.Windows.Controls.Gantt.Utils
{
    internal enum ScrollDirection
    {
        Up,
        Down,
        Right,
        Left
    }
}

/*
 * Lists the print layouts the Gantt control can produce.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    public enum PrintOptions
    {
        WYSIWYG,
        Full,
        Full2,
        Chart,
        VisibleChart,
        Grid
    }
}

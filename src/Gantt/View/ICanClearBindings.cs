/*
 * Internal hook letting an object drop its data bindings on demand.
 */
namespace MelleRa.Windows.Controls.Gantt.View
{
    internal interface ICanClearBindings
    {
        void ClearBindings();
    }
}

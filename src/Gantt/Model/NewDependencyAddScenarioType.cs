/*
 * Names the user action that prompted a new dependency, or None.
 */
namespace MelleRa.Windows.Controls.Gantt.Model
{
    public enum NewDependencyAddScenarioType
    {
        None,
        UserDragOver,
        UserDragDrop,
        UserGridEdit
    }
}

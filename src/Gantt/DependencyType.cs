/*
 * Lists the ways a dependency links two activities, plus None.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    public enum DependencyType
    {
        FinishToStart,
        StartToStart,
        FinishToFinish,
        StartToFinish,
        None
    }
}

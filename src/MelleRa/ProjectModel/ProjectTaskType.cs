using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.ProjectModel
{
    /// <summary>
    /// Specifies the scheduling mode of an activity.
    /// </summary>
    public enum ProjectTaskType
    {
        /// <summary>
        /// Scheduling modes; the summary gives the meaning of the type as a whole.
        /// </summary>
        FixedUnits,
        FixedDuration,
        FixedWork
    }
}

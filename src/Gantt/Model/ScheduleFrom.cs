using System.Linq;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Indicates the direction tasks should be scheduled from.
    /// </summary>
    public enum ScheduleFrom
    {
        /// <summary>
        /// Schedule tasks forward from either the earliest task or a fixed date.
        /// </summary>
        ProjectStartDate,
        /// <summary>
        /// Schedule tasks from a fixed date backward
        /// </summary>
        ProjectEndDate
    }
}

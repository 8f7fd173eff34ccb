using System;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Represents one project resource and defines how the work time should scheduled.
    /// </summary>
    public interface IGanttResource : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Name, ID and own work schedule of a resource.
        /// </summary>
        string ResourceName { get; set; }
        string ResourceID { get; set; }
        /// <summary>
        /// Work schedule used for this resource.
        /// </summary>
        WorkTimeSchedule Schedule { get; set; }
    }
}

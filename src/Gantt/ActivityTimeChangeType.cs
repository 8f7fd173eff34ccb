using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Indicates the way an activity changed
    /// </summary>
    public enum ActivityTimeChangeType
    {
        /// <summary>
        /// Tells whether an activity was moved or had its duration resized.
        /// </summary>
        StartTimeChanged,
        DurationResized
    }
}

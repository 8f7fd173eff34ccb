using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Contains data for the AdjustStartTimeAccordingToPredecessors event.
    /// </summary>
    public class AdjustStartTimeEventArgs : EventArgs
    {
        /// <summary>
        /// The IActivity instance affected by this event.
        /// </summary>
        public IActivity Activity { get; private set; }

        /// <summary>
        /// The start time to which the Activity was adjusted. 
        /// This property will be equal to or later original value of StartTime.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Stores StartTime as given; the later-or-equal rule in its summary is not enforced here.
        /// </summary>
        public AdjustStartTimeEventArgs(IActivity activity, DateTime startTime)
        {
            this.Activity = activity;
            this.StartTime = startTime;
        }
    }
}

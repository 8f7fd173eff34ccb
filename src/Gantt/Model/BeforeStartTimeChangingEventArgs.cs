using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Contains data for the BeforeStartTimeChanging event.
    /// </summary>
    public class BeforeStartTimeChangingEventArgs : EventArgs
    {
        /// <summary>
        /// The IActivity instance affected by this event.
        /// </summary>
        public IActivity Activity { get; private set; }

        /// <summary>
        /// The new start time the Activity is about to take on. 
        /// Set this proeprty to a different value to change
        /// the value that StartTime proeprty takes on.
        /// </summary>
        public DateTime NewStartTime { get; set; }

        /// <summary>
        /// Creates a new instance of BeforeStartTimeChangingEventArgs
        /// </summary>
        /// <param name="activity">The Acvitity instance affected by this event.</param>
        /// <param name="newStartTime">The DateTime object that the Activity StartTime property is about to take on.</param>
        public BeforeStartTimeChangingEventArgs(IActivity activity, DateTime newStartTime)
        {
            // Handlers may overwrite NewStartTime; whatever value it holds after the event is the
            // one applied.
            this.Activity = activity;
            this.NewStartTime = newStartTime;
        }
    }
}

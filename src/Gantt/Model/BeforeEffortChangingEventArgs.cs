using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Contains data for the BeforeEffortChanging event.
    /// </summary>
    public class BeforeEffortChangingEventArgs : EventArgs
    {
        /// <summary>
        /// The IActivity instance affected by this event.
        /// </summary>
        public IActivity Activity { get; private set; }

        /// <summary>
        /// The new Effort value the Activity is about to take on. 
        /// Set this proeprty to a different value to change
        /// the value that Effort property takes on.
        /// </summary>
        public TimeSpan NewEffort { get; set; }

        /// <summary>
        /// Creates a new instance of BeforeEffortChangingEventArgs
        /// </summary>
        /// <param name="activity">The Acvitity instance affected by this event.</param>
        /// <param name="newEffort">The TimeSpan value that the Activity Effort property is about to take on.</param>
        public BeforeEffortChangingEventArgs(IActivity activity, TimeSpan newEffort)
        {
            // Handlers may replace NewEffort; its final value is the one taken, so it can differ
            // from the proposed TimeSpan.
            this.Activity = activity;
            this.NewEffort = newEffort;
        }
    }
}

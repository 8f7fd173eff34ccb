using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Contains data for the Activity modification events.
    /// </summary>
    public class ActivityEventArgs : EventArgs
    {
        /// <summary>
        /// The IActivity instance affected by this event.
        /// </summary>
        public IActivity Activity { get; private set; }

        /// <summary>
        /// Creates a new instance of ActivityEventArgs
        /// </summary>
        /// <param name="activity">The Activity instance affected by this event.</param>
        public ActivityEventArgs(IActivity activity)
        {
            // Stored as given; null is not rejected.
            this.Activity = activity;
        }

    }
}

namespace MelleRa.Windows.Controls.Gantt
{
    using System;

    public class ProvideCustomHeaderTextEventArgs : EventArgs
    {
        /// <summary>
        /// The time point whose header text is being requested.
        /// </summary>
        public DateTime DateTime { get; private set; }

        /// <summary>
        /// Indicates what string should be displayed in a finely grained time scale header unit's instance.
        /// For a sparse (coarser) time range, a header unit might cover a longer range (more then one time unit, eg: weeks spanning more than one ticks).
        /// In such cases, if the user keeps the Text to null, it will handled at run-time.
        /// If the user decides to change it (may be considered SPAM to do so, say for all weeks), they have to do so explicitly on each instance of the event raised.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// A text that will be displayed as tooltip of a time unit tick or header unit.
        /// </summary>
        public string TooltipText { get; set; }

        /// <summary>
        /// Text and TooltipText start as null, which leaves the default text in place.
        /// </summary>
        public ProvideCustomHeaderTextEventArgs(DateTime time)
        {
            this.DateTime = time;
            this.Text = null;
            this.TooltipText = null;
        }
    }
}

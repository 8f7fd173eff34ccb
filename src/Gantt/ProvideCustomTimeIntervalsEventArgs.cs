namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Collections.Generic;

    using MelleRa.Windows.Controls.Gantt.View;

    /// <summary>
    /// Event passed as an argument when the Gantt's time axis needs to display headers and ticks for time scale types custom
    /// used together with regular time scale types.
    /// </summary>
    public class ProvideCustomTimeIntervalsEventArgs : EventArgs
    {
        /// <summary>
        /// The visible time span that handlers should cover with interval boundaries.
        /// </summary>
        public DateTime ViewStartTime { get; private set; }

        public DateTime ViewEndTime { get; private set; }

        public IList<DateTime> TimeIntervals { get; private set; }

        public ProvideCustomTimeIntervalsEventArgs(DateTime startTime, DateTime endTime)
        {
            this.ViewStartTime = startTime;
            this.ViewEndTime = endTime;

            // Starts empty; handlers add interval boundary times to it.
            this.TimeIntervals = new List<DateTime>();
        }
    }
}

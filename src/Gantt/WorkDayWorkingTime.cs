/*
 * Holds one working period of a day as offsets from midnight, which Calendar adds to a date to
 * build time periods; ToString gives the "from to" pair that Calendar.GetWorkingTimes parses.
 */
using System;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// A definition of a from timespan to a to timespan
    /// </summary>
    public class WorkDayWorkingTime
    {
        public TimeSpan From { get; protected set; }
        public TimeSpan To { get; protected set; }

        protected WorkDayWorkingTime()
        { }

        public WorkDayWorkingTime(TimeSpan from, TimeSpan to)
        {
            this.From = from;
            this.To = to;
        }

        public WorkDayWorkingTime Clone()
        {
            return new WorkDayWorkingTime(this.From, this.To);
        }

        public override string ToString()
        {
            // Example: 9 and 17 hours give "09:00:00 17:00:00"; a whole day ends at "1.00:00:00".
            return string.Format("{0} {1}",this.From.ToString(),this.To.ToString());
        }
    }
}

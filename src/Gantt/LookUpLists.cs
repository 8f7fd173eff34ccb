using System;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// A list of long keys to date values
    /// </summary>
    public class DateList : Utils.LookUpList<long, DateTime>
    {
        /// <summary>
        /// Gets the long ticks from a date
        /// </summary>
        /// <param name="value">The date value</param>
        /// <returns>a long value representing the date</returns>
        protected override long GetKeyFromValue(DateTime value)
        {
            // Keys drop the time of day, so two values on the same date share one key.
            return value.Date.Ticks;
        }
    }

    /// <summary>
    /// A list of date keys to ExceptionDay values
    /// </summary>
    public class ExceptionList : Utils.LookUpList<DateTime, ExceptionDay>
    {
        /// <summary>
        /// Gets the DateTime key from an ExceptionDay object
        /// </summary>
        /// <param name="value">The ExceptionDay object</param>
        /// <returns>The DateTime key</returns>
        protected override DateTime GetKeyFromValue(ExceptionDay value)
        {
            return value.Date;
        }

        /// <summary>
        /// Determines whether this list contains the specified data
        /// </summary>
        /// <param name="date">The DateTime value to check</param>
        /// <returns>True if the date is in the list</returns>
        public bool Contains(DateTime date)
        {
            return this.ContainsKey(date);
        }

        /// <summary>
        /// Removes the object with the specified date from this collection.
        /// </summary>
        /// <param name="date">The date of the object to remove</param>
        public void Remove(DateTime date)
        {
            ExceptionDay day = this[date];
            // Looks the item up by date and removes it by position in the underlying list.
            base.RemoveItem(base.IndexOf(day));
        }

        /// <summary>
        /// Converts this list of ExceptionDates to a string format (see below)
        /// </summary>
        /// <returns>A semi colon seperated list of the exception days, ending with a semi colon</returns>
        public override string ToString()
        {
            string Str = string.Empty;
            if (Count > 0)
            {
                // Produces "a;b;" with a trailing semicolon, and an empty string for an empty list
                // so the caller can omit the section.
                Str = string.Join(";", this.Select(t => t.ToString())) + ';';
            }
            return Str;
        }
    }
}

using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Define the work time hours of a day.
    /// </summary>
    public class WeekDay
    {
        /// <summary>
        /// Gets a value indicating whether this instance is working day.
        /// </summary>
        /// <value>True to be a working day.</value>
        public bool IsWorkingDay { get; protected set; }

        /// <summary>
        /// Gets the working times.
        /// </summary>
        /// <value>The working times list of WorkDayWorkingTime objects.</value>
        public List<WorkDayWorkingTime> WorkingTimes { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this instance is undefined.
        /// </summary>
        /// <value>True to be undefined.</value>
        public bool IsUndefined {get;private set;}

        /// <summary>
        /// Creates a defined week day with an empty list of working times.
        /// </summary>
        protected WeekDay()
        {
            // Instances built here are defined; only the Undefined field sets IsUndefined
            // afterwards.
            IsUndefined = false;
            this.WorkingTimes = new List<WorkDayWorkingTime>();
        }

        /// <summary>
        /// A week day that is not defined and falls back to another definition.
        /// </summary>
        public static WeekDay Undefined = new WeekDay(){IsUndefined=true,IsWorkingDay=true};

        /// <summary>
        /// Initializes a new instance of the WeekDay class with no working times.
        /// </summary>
        /// <param name="isWorkingDay">if set to <c>true</c> [is working day].</param>
        public WeekDay(bool isWorkingDay):this()
        {
            this.IsWorkingDay = isWorkingDay; 
        }

        /// <summary>
        /// Initializes a new instance of the WeektDay class.
        /// </summary>
        /// <param name="isWorkingDay">if set to <c>true</c> [is working day].</param>
        /// <param name="workingTimes">The working times.</param>
        public WeekDay(bool isWorkingDay, List<WorkDayWorkingTime> workingTimes)
        {
            IsUndefined = false;
            this.IsWorkingDay = isWorkingDay;
            // The list is stored as given, not copied, so later changes by the caller show up
            // here.
            this.WorkingTimes = workingTimes;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A clone of this Weekday.</returns>
        public WeekDay Clone()
        {
            // The copy is always defined, even when the source is Undefined.
            WeekDay newDay = new WeekDay(this.IsWorkingDay);
            foreach (WorkDayWorkingTime time in this.WorkingTimes)
            {
                newDay.WorkingTimes.Add(time.Clone());
            }
            return newDay;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents a calendar providing the working times of each day; days without working times are non-working.
    /// </summary>
    public class WorkTimeSchedule
    {
        /// <summary>
        /// Per-date caches shared by all instances for the built-in providers; a null value marks a
        /// non-working day.
        /// </summary>
        static Dictionary<DateTime, TimePeriodCollection> _cachedStdWorkingTimes =
            new Dictionary<DateTime, TimePeriodCollection>();

        static Dictionary<DateTime, TimePeriodCollection> _cachedContWorkingTimes =
            new Dictionary<DateTime, TimePeriodCollection>();
        
        private string name;
        private WorkTimeScheduleProvider scheduleProvider;
        private Dictionary<TaskResolutionInfo, ReadOnlyCollection<TimePeriod>> _cachedResolvedIntervals =
            new Dictionary<TaskResolutionInfo, ReadOnlyCollection<TimePeriod>>();

        private bool _cachingEnabled = true;
        /// <summary>
        /// Default search limit of about ten years, so a calendar with no working time stops the
        /// search instead of scanning to the end of the DateTime range.
        /// </summary>
        public static TimeSpan SearchBreakTimeSpan = TimeSpan.FromDays(3650);
        
        // This one is needed for comparison of the struct (when using it in the dictionary).
        private Guid _guid = System.Guid.NewGuid();

        private static WorkTimeSchedule _standardSchedule;
        private static WorkTimeSchedule _continuousSchedule;

        public WorkTimeSchedule(string name, WorkTimeScheduleProvider scheduleProvider)
        {
            if (scheduleProvider == null)
            {
                // The name given for the parameter does not match this constructor's parameter.
                throw new ArgumentNullException("dayCalendarProvider", "The specified CalendarProvider delegate cannot be null.");
            }
            this.name = name;
            this.scheduleProvider = scheduleProvider;
        }

        /// <summary>
        /// Base calendar resolving mechanism.
        /// </summary>
        private ReadOnlyCollection<TimePeriod> GetResolvedIntervals(DateTime start, TimeSpan requiredWorkEffort, WorkTimeSchedule[] schedules, TimeSpan maxSearchEffort, bool forward)
        {
            if (requiredWorkEffort < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("requiredWorkEffort", "Required work effort must be a positive TimeSpan.");
            if (maxSearchEffort < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("maxSearchEffort", "Maximum search effort must be a positive TimeSpan.");
           

            // Try to get intervals from the cache
            ReadOnlyCollection<TimePeriod> intervalsOutput;
            // The key holds the schedules array by reference, so a different array with the same
            // schedules is still compared element by element.
            TaskResolutionInfo? requestInfo = (!IsCachingEnabled ? null : new TaskResolutionInfo(start, requiredWorkEffort, schedules, maxSearchEffort, forward));

            if (requestInfo.HasValue)
            {
                // The key is a struct that does not override Equals or GetHashCode, so the lookup
                // relies on default struct equality.
                if (_cachedResolvedIntervals.ContainsKey(requestInfo.Value))
                {
                    return _cachedResolvedIntervals[requestInfo.Value];
                }
            }
            // If it is not in the cache, To Resolve.

            // Create a result
            var resolvedIntervals = new List<TimePeriod>();
            // Create a local variable, representing the amount of effort left to be resolved.
            var effortLeft = requiredWorkEffort;

            // Create a local variable, which will keep track in which bounds we are searching.
            // Any resolved interval outside these bounds will be skipped.
            var searchEffortLeft = new TimePeriod(start, forward ? maxSearchEffort : -maxSearchEffort);

            // Date from which to start checking.
            // Normalize the input Start to the beginning of the day.
            if ((forward && start < DateTime.MaxValue) || (!forward && start > DateTime.MinValue))
            {
                var chkDate = start.Date;


                // Run until the end of days and if effort left is still not 0
                while (effortLeft >= TimeSpan.Zero)
                {
                    // Make sure we dont get out of range.
                    if ((forward && chkDate >= DateTime.MaxValue.AddDays(-1)) )
                        break;
                    // The search limit is checked per whole day, so the last day partly inside the
                    // window is still visited and then cut by the intersection.
                    if ((!forward && chkDate == DateTime.MinValue) || (forward && (chkDate - start) > maxSearchEffort) || (!forward && start - chkDate.AddDays(1) > maxSearchEffort))
                        break;

                    // Try to get the next interval from the CalendarProvider.
                    // CalendarProvider should return intervals that both start and really finish on the day specified.
                    TimePeriodCollection workingDayTimes = WorkTimeScheduleProvider(chkDate);

                    if (workingDayTimes != null)
                    {
                        if (chkDate >= DateTime.MaxValue.AddDays(-1))
                            break;

                        // Every interval from the provider must lie inside [chkDate, chkDate + 1
                        // day].
                        if (workingDayTimes.Start < chkDate || workingDayTimes.Finish > chkDate.AddDays(1))
                            throw new InvalidOperationException("CalendarProvider must provide time intervals that start and finish on the specified date.");
                      
                        // Process intervals for this day
                        var sortedIntervals = (forward ? workingDayTimes.Ascending : workingDayTimes.Descending);
                        
                        foreach (var workingDayTime in sortedIntervals)
                        {

                            // Skips intervals already passed relative to start, for both
                            // directions.
                            if (forward && workingDayTime.End <= searchEffortLeft.Start)
                                continue;
                            if (!forward && workingDayTime.Start >= searchEffortLeft.Start)
                                continue;

                            // Obtain intersection
                            TimePeriod? intersection = workingDayTime.Intersect(searchEffortLeft);
                            
                            // Intervals are sorted, so the first one outside the window means
                            // nothing further can lie inside it.
                            if (!intersection.HasValue)
                                goto exitLoops;

                            // Create the interval collection where resolution will be continued
                            var checkedIntervals = new List<TimePeriod> { intersection.Value };
                            
                            if (schedules != null)
                            {
                                // Cycle through child calendars
                                foreach (var calendar in schedules)
                                {
                                    // Do not include non-existent calendars
                                    if (calendar != null)
                                    {
                                        // Each nested schedule narrows the current intervals:
                                        // resolve them with unlimited effort, bounded only by the
                                        // interval length.
                                        var resolvedTimeIntervalColl = new List<TimePeriod>();
                                        // Cycle through given intervals that need resolution
                                        foreach (var interval in checkedIntervals)
                                        {
                                            // Resolve them and add
                                            foreach (var resolvedInt in calendar.GetResolvedIntervals(
                                                interval.Start,
                                                TimeSpan.MaxValue,
                                                null,
                                                interval.Duration >= TimeSpan.Zero ? interval.Duration : -interval.Duration, forward))
                                            {
                                                resolvedTimeIntervalColl.Add(resolvedInt);
                                            }
                                        }
                                        // Use the list result for next checking round
                                        checkedIntervals = resolvedTimeIntervalColl;
                                    }
                                }
                            }
                            // For all the final resolved intervals
                            foreach (var interval in checkedIntervals)
                            {
                                TimePeriod firstInterval = interval;
                                // Exclude 0 length intervals, unless it is actually required.
                                if ((firstInterval.Duration != TimeSpan.Zero) || requiredWorkEffort <= TimeSpan.Zero)
                                {
                                    // Trim intervals that are too long in the current iteration

                                    if ((forward  && firstInterval.Duration > effortLeft) || (!forward && firstInterval.Duration < (-effortLeft)))
                                        firstInterval.Duration = (firstInterval.Duration >= TimeSpan.Zero ? effortLeft : -effortLeft);

                                    if (firstInterval.Duration != TimeSpan.Zero || requiredWorkEffort == TimeSpan.Zero)
                                       resolvedIntervals.Add(firstInterval);

                                    // Decrease the effort left.
                                    effortLeft -= forward ? firstInterval.Duration : -firstInterval.Duration;

                                    // Zero effort stops at the first interval, whose start is the
                                    // nearest working time.
                                    if (requiredWorkEffort == TimeSpan.Zero || effortLeft == TimeSpan.Zero)
                                        goto exitLoops;
                                }
                            }

                        }

                    }
                    // Start checking from the next day
                    chkDate = chkDate.AddDays(forward ? 1 : -1);
                }
            }
            // Empty results are cached too, for example when no working time lies inside the
            // search window.
            exitLoops:
            intervalsOutput = new ReadOnlyCollection<TimePeriod>(resolvedIntervals);

                // If the request and the result were valid, store this result in the cache.
            if (requestInfo.HasValue )
                _cachedResolvedIntervals.Add(requestInfo.Value, intervalsOutput);

            return intervalsOutput;
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache()
        {
            _cachedResolvedIntervals.Clear();
        }

        /// <summary>
        /// Gets the schedule that can be used for 24x5 schedule on standard work week (Sunday-Saturday).
        /// </summary>
        public static TimePeriodCollection TwentyFourByFiveScheduleProvider(DateTime date)
        {
            date = date.Date;

            if (!_cachedContWorkingTimes.ContainsKey(date))
            {
                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                {
                    TimePeriodCollection intervals = new TimePeriodCollection();
                    intervals.Add(new TimePeriod(date.Date, TimeSpan.FromDays(1)));
                    _cachedContWorkingTimes.Add(date, intervals);
                }
                else
                {
                    // Weekends are cached as null, meaning no working time that day.
                    _cachedContWorkingTimes.Add(date, null);
                }
                
            }
            
            return _cachedContWorkingTimes[date];
        }

        /// <summary>
        /// Gets the schedule that can be used for 8x5 schedule with standard work week (Sunday-Saturday) and time from 8:00:00 - 16:00:00
        /// </summary>
        public static TimePeriodCollection EightHoursByFiveDaysScheduleProvider(DateTime date)
        {
            date = date.Date;
            if (!_cachedStdWorkingTimes.ContainsKey(date))
            {
                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                {
                    TimePeriodCollection intervals = new TimePeriodCollection();
                    // Working time runs from 08:00 to 16:00 on weekdays.
                    intervals.Add(new TimePeriod(date.AddHours(8), TimeSpan.FromHours(8)));
                    _cachedStdWorkingTimes.Add(date, intervals);
                }
                else
                {
                    _cachedStdWorkingTimes.Add(date, null);
                }
                
            }

            return _cachedStdWorkingTimes[date];
        }

        /// <summary>
        /// Calculates the working effort remaining to be done on a task between the given start and finish times.
        /// </summary>
        /// <param name="start">The start time.</param>
        /// <param name="finish">The finish time.</param>

        public TimeSpan GetEffort(DateTime start, DateTime finish)
        {
            return GetEffort(start,finish,null);
        }
        /// <summary>
        /// Calculates the working effort remaining to be done on a task between the given start and finish times, using the given calendar rules.
        /// </summary>
        /// <param name="start">The start time.</param>
        /// <param name="finish">The finish time.</param>
        public TimeSpan GetEffort(DateTime start, DateTime finish, WorkTimeSchedule[] schedules)
        {
            // Effort is found by resolving with unlimited effort but a search window of finish
            // minus start, then summing the merged durations.
            var res = ConvertToNextWorkingTimeIntervals(start, TimeSpan.MaxValue, schedules, finish - start);
                
            var collection = new TimePeriodCollection(res);

            return collection.Duration;

        }

        /// <summary>
        /// Calculates the end time based on the given start time and the amount of work effort required to complete the task using the first set of rules found, which are the standard calendar, if there are no arguments.
        /// </summary>
        /// <param name="start">The start time.</param>
        /// <param name="effort">The amount of effort to complete the task.</param>
        /// <returns></returns>
        public DateTime GetEnd(DateTime start, TimeSpan effort)
        {
            return GetEnd(start, effort, null);
        }
        
        /// <summary>
        /// Calculates the end time based on the given start time and the amount of work effort required to complete the task using the given calendar rules.
        /// </summary>
        /// <param name="start">The start time.</param>
        /// <param name="effort">The amount of effort to complete the task.</param>/// <returns></returns>
        public DateTime GetEnd(DateTime start, TimeSpan effort, WorkTimeSchedule [] schedules)
        {
            var res = ConvertToNextWorkingTimeIntervals(start, effort, schedules);
            var collection = new TimePeriodCollection(res);
            
            // Finish is the end of the last resolved interval; with nothing resolved it is
            // DateTime.MinValue.
            return collection.Finish;
        }

        /// <summary>
        /// Converts the given date/time to the next working time using the first default calendar rules.
        /// </summary>
        /// <param name="dateTime">A System.DateTime value representing the date and time to convert.</param>
        /// <returns></returns>
        public DateTime ConvertToNextWorkingTime(DateTime dateTime)
        {
            return ConvertToNextWorkingTime(dateTime, null);
        }
        
        /// <summary>
        /// Converts the given date/time to the next working time using the given calendar rules.
        /// </summary>
        /// <param name="dateTime">A System.DateTime value representing the date and time to convert.</param>/// <returns></returns>
        public DateTime ConvertToNextWorkingTime(DateTime dateTime, WorkTimeSchedule[] schedules)
        {
            var intervals = ConvertToNextWorkingTimeIntervals(dateTime, TimeSpan.Zero, schedules);
            // Returns MaxValue when no working time is found within the search limit.
            if (intervals.Count > 0)
                return intervals[0].Start;
            
            
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Converts the given DateTime and work TimeSpan to the next working time using the first default calendar rules.
        /// </summary>
        /// <param name="start">A System.DateTime value representing the date and time to start converting.</param>
        /// <param name="requiredWorkDuration">A System.TimeSpan value representing how much working time to convert.</param>
        /// <returns></returns>

        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration)
        {
            return ConvertToNextWorkingTimeIntervals(start, requiredWorkDuration, null);
        }

        /// <summary>
        /// Converts the given DateTime and work TimeSpan to the next working time using the given calendar rules.
        /// </summary>
        /// <param name="start">A System.DateTime value representing the date and time to start converting.</param>
        /// <param name="requiredWorkDuration">A System.TimeSpan value representing how much working time to convert.</param>
        /// <returns></returns>
        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules)
        {
            return ConvertToNextWorkingTimeIntervals(start, requiredWorkDuration, schedules, SearchBreakTimeSpan);

        }

        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules, TimeSpan maxSearchDuration)
        {
            return GetResolvedIntervals(start, requiredWorkDuration, schedules, maxSearchDuration, true);
        }

        /// <summary>
        /// Converts the given date/time to the previous working time using the first default calendar rules.
        /// </summary>
        /// <param name="dateTime">A System.DateTime value representing the date and time to convert.</param>
        /// <returns></returns>
      
        public DateTime ConverToPreviousWorkingTime(DateTime dateTime)
        {
            return ConverToPreviousWorkingTime(dateTime, null);
        }
        
        /// <summary>
        /// Converts the given date/time to the previous working time using the given calendar rules.
        /// </summary>
        /// <param name="dateTime">A System.DateTime value representing the date and time to convert.</param>
        /// <returns></returns>
        public DateTime ConverToPreviousWorkingTime(DateTime dateTime, WorkTimeSchedule[] schedules)
        {
            var intervals = ConvertToPreviousWorkingTimeIntervals(dateTime, TimeSpan.Zero, schedules);
            if (intervals.Count > 0)
                return intervals[0].Start;


            return DateTime.MinValue;
        }

        /// <summary>
        /// Converts the given DateTime and work TimeSpan to the previous range of working times using the first default calendar rules.
        /// </summary>
        /// <param name="start">A System.DateTime value representing the date and time to start converting.</param>
        /// <param name="requiredWorkDuration">A System.TimeSpan value representing how much working time to convert.</param>
        /// <returns></returns>
        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration)
        {
            return ConvertToPreviousWorkingTimeIntervals(start, requiredWorkDuration, null);
        }

        /// <summary>
        /// Converts the given DateTime and work TimeSpan to the previous range of working times using the given calendar rules.
        /// </summary>
        /// <param name="start">A System.DateTime value representing the date and time to start converting.</param>
        /// <param name="requiredWorkDuration">A System.TimeSpan value representing how much working time to convert.</param>
        /// <returns></returns>
        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules)
        {
            return ConvertToPreviousWorkingTimeIntervals(start, requiredWorkDuration, schedules, SearchBreakTimeSpan);
        }

        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules, TimeSpan maxSearchDuration)
        {
            return GetResolvedIntervals(start, requiredWorkDuration, schedules, maxSearchDuration, false);
        }

        /// <summary>
        /// Calculates the start time based on the given finish time and the amount of work effort required to complete the task using the first set of rules found, which are the standard calendar, if there are no arguments.
        /// </summary>
        /// <param name="finish">The finish time.</param>
        /// <param name="effort">The amount of effort to complete the task.</param>
        /// <returns></returns>
        public DateTime GetStart(DateTime finish, TimeSpan effort)
        {
            return GetStart(finish, effort, null);
        }
        
        /// <summary>
        /// Calculates the start time based on the given finish time and the amount of work effort required to complete the task using the given calendar rules.
        /// </summary>
        /// <param name="finish">The finish time.</param>
        /// <param name="effort">The amount of effort to complete the task.</param>
        /// <returns></returns>
        public DateTime GetStart(DateTime finish, TimeSpan effort, WorkTimeSchedule[] schedules)
        {
            var res = ConvertToPreviousWorkingTimeIntervals(finish, effort, schedules);
            var collection = new TimePeriodCollection(res);
            // The start of the earliest resolved interval; if nothing was resolved it is
            // DateTime.MaxValue.
            return collection.Start;
        }
     
        /// <summary>
        /// Gets a default weekday-based calendar, with working time between 08:00 and 16:00
        /// </summary>
        public static WorkTimeSchedule Schedule8X5
        {
            get
            {
                // Lazy and not thread-safe; concurrent first calls may each create their own
                // instance.
                if (_standardSchedule == null)
                {
                    _standardSchedule = new WorkTimeSchedule("8X5 Schedule", new WorkTimeScheduleProvider(EightHoursByFiveDaysScheduleProvider));
                }
                return _standardSchedule;
            }
        }

        /// <summary>
        /// Gets a default weekday-based calendar, with all times working.
        /// </summary>
        public static WorkTimeSchedule Schedule24X5
        {
            get
            {
                if (_continuousSchedule == null)
                {
                    _continuousSchedule = new WorkTimeSchedule("24X5 Schedule", new WorkTimeScheduleProvider( TwentyFourByFiveScheduleProvider));
                }
                return _continuousSchedule;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            internal set
            {
                name = value;
            }
        }

        /// <summary>
        /// Gets the calendar provider containing calendar rules.
        /// </summary>
        public WorkTimeScheduleProvider WorkTimeScheduleProvider
        {
            get
            {
                return scheduleProvider;
            }

            internal set
            {
                scheduleProvider = value;
            }
        }

        /// <summary>
        /// Specifies whether resolved intervals are stored in a cache in order to
        /// accelerate resolving. Each time a time interval resolution is requested, the cache is
        /// checked for the same request, and, if the request is already in the cache, the resolved time intervals
        /// are obtained from the cache. Otherwise the result is stored in the cache after the resolving.
        /// </summary>
        public bool IsCachingEnabled
        {
            get { return _cachingEnabled; }
            set
            {
                _cachingEnabled = value;
                // Turning caching off also drops the results already cached.
                if (!IsCachingEnabled)
                    ClearCache();
            }
        }

        /// <summary>
        /// Record representing all data needed to perform complete interval resolution
        /// </summary>
        private struct TaskResolutionInfo : IComparable<TaskResolutionInfo>
        {
            private DateTime _start;
            private TimeSpan _duration;
            /// <summary>
            /// Compared element by element through each schedule's guid, not by array reference.
            /// </summary>
            private WorkTimeSchedule[] _calendars;  // containing calendar in the first level
            private TimeSpan _searchDuration;
            private bool isForward;

            public TaskResolutionInfo(DateTime start, TimeSpan duration, WorkTimeSchedule[] calendars, TimeSpan searchDuration, bool isForward)
            {
                _start = start;
                _duration = duration;
                _calendars = calendars;
                _searchDuration = searchDuration;
                this.isForward = isForward;
            }

            public int CompareTo(TaskResolutionInfo other)
            {
                int result = 0;
                if (result == 0)
                    result = _start.CompareTo(other._start);
                if (result == 0)
                    result = _duration.CompareTo(other._duration);
                if (result == 0)
                {
                    // If either array is null this step leaves result at 0, so null and non-null
                    // arrays compare as equal.
                    if (_calendars != null && other._calendars != null)
                    {
                        // firstly, check array of calendars
                        result = _calendars.Length.CompareTo(other._calendars.Length);

                        if (result == 0)
                        {
                            for (int i = 0; i < _calendars.Length; i++)
                            {

                                WorkTimeSchedule cal = _calendars[i];
                                WorkTimeSchedule otherCal = other._calendars[i];
                                if (cal != otherCal)
                                {
                                    if (cal != null && otherCal != null)
                                    {
                                        result = cal._guid.CompareTo(otherCal._guid);
                                    }
                                    else
                                    {
                                        result = (cal == null) ? -1 : 1;
                                    }
                                    if (result != 0)
                                        break;
                                }
                            }
                        }
                        
                    }
                }
                if (result == 0)
                    result = _searchDuration.CompareTo(other._searchDuration);

                if (result == 0)
                    result = isForward.CompareTo(other.isForward);
                return result;
            }
        }

        public override string ToString()
        {
            if (Name == null)
                return String.Empty;
            return Name.ToString();
        }
    }
}

/*
 * Defines the event argument types FlexyGantt raises: a completed time change, an editable pending
 * time change, a dependency delete click, and a request to filter tasks to a time range.
 */
using System;
using System.Collections;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class TimesChangeEventArgs : EventArgs
    {
        public object DataSource { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public TaskTimeChangingType Type { get; private set; }
        public TimesChangeEventArgs(object dataSource, DateTime start, DateTime end, TaskTimeChangingType type)
        {
            DataSource = dataSource;
            StartTime = start;
            EndTime = end;
            Type = type;
        }
    }

    /// <summary>
    /// Hides the base StartTime and EndTime with settable copies that start equal to them. Handlers
    /// write the derived properties; reading through a TimesChangeEventArgs reference still returns
    /// the original values.
    /// </summary>
    public class TimesChangingEventArgs : TimesChangeEventArgs
    {
        public new DateTime StartTime { get; set; }
        public new DateTime EndTime { get; set; }
        public TimesChangingEventArgs(object dataSource, DateTime start, DateTime end, TaskTimeChangingType type)
            : base(dataSource, start, end, type)
        {
            StartTime = start;
            EndTime = end;
        }
    }

    public class DeleteDependencyClickedEventArgs : EventArgs
    {
     
        public object DependencyInfo { get; set; }

        public DeleteDependencyClickedEventArgs(object depInfo)
        {
            DependencyInfo = depInfo;
        }
    }

    /// <summary>
    /// FilteredList starts as null. A handler must assign it, or the caller receives null.
    /// TimeRangeStart and TimeRangeEnd carry the chart's computed time range.
    /// </summary>
    public class FilterTasksByTimeRangeEventArgs : System.EventArgs
    {
        public IEnumerable SourceList { get; private set; }
        public IEnumerable FilteredList { get; set; }
        public System.DateTime TimeRangeStart { get; private set; }
        public System.DateTime TimeRangeEnd { get; private set; }
        public FilterTasksByTimeRangeEventArgs(IEnumerable source, System.DateTime timeRangeStart, System.DateTime timeRangeEnd)
        {
            SourceList = source;
            TimeRangeStart = timeRangeStart;
            TimeRangeEnd = timeRangeEnd;
        }
    }

}

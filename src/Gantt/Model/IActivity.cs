using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Represents an Activity object in the gantt chart.
    /// </summary>
    public interface IActivity : INotifyPropertyChanged, IDisposable 
    {
        /// <summary>
        /// Unque ID to be automatically generated to represent this Activity object. supplied by IGanttModel.GetNewID(). This basically Gets the auto generated ID for the Activity object.
        /// </summary>
        int ID { get; }

        /// <summary>
        /// Can be null (empty)
        /// </summary>
        string ActivityName { get; set; }
        /// <summary>
        /// Position among sibling activities; IGanttModel.GetNewSortOrder hands out new values.
        /// </summary>
        int SortOrder { get; set; }

        DateTime StartTime { get; set; }

        //Gets the duration between StartTime and EndTime
        //also considers transitioning between the start time and end time from working hours to non working hours or visa versa
        /// <summary>
        /// Gets the duration between StartTime and EndTime. also considers transitioning between the start time and end time from working hours to non working hours or visa versa.
        /// </summary>
        TimeSpan GetWorkingHoursTimeSpan();

        /// <summary>
        /// Preferred start, kept apart from StartTime, which scheduling may move.
        /// </summary>
        DateTime PreferredStartTime { get; set; }
        DateTime EndTime { get; set; }

        TimeSpan Effort { get; set; }
        /// <summary>
        /// Read-only total effort; how it is summed is set by the implementation.
        /// </summary>
        TimeSpan CumulativeEffort { get; }
        /// <summary>
        /// Gives an activity whose times can be copied to or from this one.
        /// </summary>
        IActivity Times { get; set; }
        //used for being able to copy time information around

        TimeSpan Duration { get; set; }

        /// <summary>
        /// Read-only text listing the predecessors of this activity.
        /// </summary>
        string PredecessorIndexString { get; }
        double ProgressPercent { get; set; }
        /// <summary>
        /// Time reached by the current progress.
        /// </summary>
        DateTime ProgressEndTime { get; }

        string Description { get; set; }

        /// <summary>
        /// Child activities; Parent is null for a top-level activity.
        /// </summary>
        ActivitiesCollection ChildActivities { get; }
        IActivity Parent { get; }

        bool IsMilestone { get; }
        bool IsExpanded { get; set; }
        bool IsVisible { get; set; }
        bool IsFilteredOut { get; set; }
        /// <summary>
        /// Row position in the displayed list.
        /// </summary>
        int DisplayIndex { get; set; }

        event EventHandler VerticalPositionChanged;
        /// <summary>
        /// Gets whether or not the activity is in a Critical Path inside the containing <see cref="IGanttModel"/> and the <paramref name="deadlineBuffer"/> provided.
        /// A critical activity is 0% progress and where the Late Finish = Early Finish. (Late Finish = we need to finish) (Early Finish = we can finish).
        /// </summary>
        bool IsCritical(DateTime projectFinishConstraint, TimeSpan deadlineBuffer, IDictionary<IActivity, DateTime> taskFinishConstraints);

        /// <summary>
        /// Resources assigned to this activity.
        /// </summary>
        ResourceAssignmentCollection Assignments { get; }

        /// <summary>
        /// Bag for arbitrary extra values keyed by name.
        /// </summary>
        IDictionary<string, object> Properties { get; }

        event NotifyCollectionChangedEventHandler ChildCollectionChanged;

        event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        /// <summary>
        /// Shifts the two reference point for this Activity FORWARD (that means always add +x time)  (see GetWorkingHoursTimeSpan)
        /// </summary>
        void ShiftForwardTo(DateTime newStartTime);

        /// <summary>
        /// Creates a child activity; optionalArg is passed through to the implementation.
        /// </summary>
        IActivity CreateNewChildActivity(object optionalArg);
        /// <summary>
        /// Callbacks raised when a predecessor link to this activity is added or removed.
        /// </summary>
        void OnAddedPredecessorDependency(IActivityDependency dependency);
        void OnRemovedPredecessorDependency(IActivityDependency dependency);
    }
}

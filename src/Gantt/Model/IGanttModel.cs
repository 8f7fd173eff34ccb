/*
 * Declares the model behind the Gantt control: a disposable, enumerable store of activities,
 * dependencies and resources that also hands out IDs and sort orders and converts between start,
 * end, duration and effort under a WorkTimeSchedule. Activities and dependencies are made through
 * the factory methods, and the addToBoundList flag decides whether a created activity joins the
 * bound list that NewActivityAdded reports on. Switches such as EnforceDependencyConstraints,
 * AutoCalculateSummaryTaskTimes and CanShiftInProgressTasks are part of the contract so that
 * callers can tune how edits propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Defines a collection that holds IActivity objects.
    /// </summary>
    public interface IGanttModel : IEnumerable, IDisposable
    {
        IActivity CreateNewActivity(object optionalArg);
        int GetNewSortOrder();

        /// <summary>
        /// This overload lets a caller create an activity without adding it to the bound list.
        /// </summary>
        IActivity CreateNewActivity(object optionalArg, bool addToBoundList);

        IActivityDependency CreateNewDependency(IActivity from, IActivity to);
        /// <summary>
        /// The shorter overload takes no type or lag, so the implementation supplies its own values
        /// for them.
        /// </summary>
        IActivityDependency CreateNewDependency(IActivity from, IActivity to, DependencyType dt, TimeSpan lag);

        IActivity[] AllActivities { get; }
        ObservableCollection<IActivity> Activities { get; }

        DependenciesCollection Dependencies { get; }

        GanttResourcesCollection GanttResources { get; }
        WorkTimeSchedule WorkTimeSchedule { get; set; }

        /// <summary>
        /// The IActivity contract names this as the source of activity IDs, and the int indexer
        /// below looks an activity up by such an ID.
        /// </summary>
        int GetNewID();
        IActivity this[int id] { get; }

        bool EnforceDependencyConstraints { get; set; }
        bool ValidateDependencySetting { get; set; }
        bool AutoCalculateSummaryTaskTimes { get; set; }
        bool CanShiftInProgressTasks { get; set; }



        void RemoveActivity(IActivity parent, IActivity activity);

        bool CanAddNewDependency(IActivity from, IActivity to);
        /// <summary>
        /// The scenario argument lets the check differ for a drag-over, a drop or a grid edit.
        /// </summary>
        bool CanAddNewDependency(IActivity from, IActivity to, NewDependencyAddScenarioType addType);

        void PrepareParenting(IActivity newParent, IActivity newChild);

        /// <summary>
        /// Results come back through the two ref parameters rather than a return value, so callers
        /// must pass initialized variables.
        /// </summary>
        void ConvertToValidTimes(DateTime start, TimeSpan effort, ref DateTime adjustedStart, ref DateTime adjustedEnd);

        DateTime ConvertToValidStartTime(DateTime startTime, TimeSpan optionalLag, TimeSpan effort);
        /// <summary>
        /// Works backward from an end time and an effort to a start time.
        /// </summary>
        DateTime GetStart(DateTime endTime, TimeSpan effort);

        void ApplyPreferredStartTimeOnActivity(IActivity activity, DateTime limitTimeTo);

        DateTime AdjustStartTime(DateTime startTime, TimeSpan effort);
        DateTime AdjustStartTime(IActivity activity, DateTime startTime);
        TimeSpan AdjustEffort(IActivity activity, TimeSpan newEffort);
        DateTime ComputeEndTime(IActivity activity);
        TimeSpan ComputeDuration(IActivity activity);
        TimeSpan ComputeEffort(IActivity activity, DateTime suggestedEndTime);

        TimeSpan ConvertDurationToEffort(TimeSpan duration, IActivity activity);

        int ActivitiesCount { get; }

        //Notifies the creation if a new IActivity object to a bound list of activities
        /// <summary>
        /// Notifies the creation if a new IActivity object to a bound list of activities.
        /// </summary>
        event NewActivityAddedEventHandler NewActivityAdded;
        /// <summary>
        /// Notifies the deletion/removal of an activity.
        /// </summary>
        event ActivityEventHandler ActivityRemoved;

        
        /// <summary>
        /// Takes a time buffer, the same kind of slack IActivity.IsCritical receives as
        /// deadlineBuffer.
        /// </summary>
        List<IActivity> GetCriticalActivities(TimeSpan timeBuffer);

        void LevelResources(bool includeCompletingTasks, DateTime start);

        bool AdjustDurationOnAssignment { get; set; }
        void UpdateSortOrderFrom(IActivity activity);
        void UpdateSortOrders();

        double LagStringUnitsInHours { get; set; }
        void Filter(FilterActivitesCallback callback);

        CustomProgressCalculationCallback CustomProgressCalculation { get; }

        ObservableCollection<IActivity> GetResourceActivityList(IGanttResource resource);
    }
    /// <summary>
    /// Represents the NewActivityAdded event raise methods.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">An object that contains event specific information.</param>
    public delegate void NewActivityAddedEventHandler(object sender, NewActivityAddedEventArgs args);
}

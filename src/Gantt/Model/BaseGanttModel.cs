using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Represents an abstract base model for Gantt control. This model
    /// defines how activities are calculated, synchronized, resource levelling e.t.c.
    /// An implementer of this interface does not need to worry 
    /// about these details, it focuses on storing the activities in the best way suited.
    /// Consider using the <see cref="T:StaticGanttModel"/> when you are creating a new model.
    /// </summary>
    public abstract class BaseGanttModel : IGanttModel, IEnumerable, IDisposable, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Both the top-level list and every nested child list report changes to the same handler,
        /// so the ID index stays in step with the whole tree.
        /// </summary>
        private ActivitiesCollection _actitivites;
        private DependenciesCollection _dependencies;
        private GanttResourcesCollection _resources;
        /// <summary>
        /// Index of every registered activity at any depth, keyed by ID. IDs must be unique within
        /// the model; registration throws on a second instance with the same ID.
        /// </summary>
        private Dictionary<int, IActivity> _dictActivityById;

        public EventHandler<BeforeStartTimeChangingEventArgs> BeforeStartTimeChanging; // added event for effort calculation
        public EventHandler<BeforeEffortChangingEventArgs> BeforeEffortChanging;       // added event for effort calculation

        /// <summary>
        /// Per-query memo of (from, to) pairs already checked, keyed as "fromID+toID". It exists
        /// only during a CanAddNewDependencyRecursive call that starts at level 0.
        /// </summary>
        private Dictionary<string, bool> _depTestResults = null;
        /// <summary>
        /// Per-query memo of (from, to) pairs already walked up through their parents, keyed the
        /// same way as _depTestResults.
        /// </summary>
        private Dictionary<string, bool> _depInParents = null;

        private WorkTimeSchedule _schedule;

        /// <summary>
        /// Highest ID registered so far, starting at -1 so that the first GetNewID on an empty
        /// model returns 0. It is never lowered when activities are unregistered.
        /// </summary>
        private int topID = -1;

        #endregion

        public abstract IActivity CreateNewActivity(object optionalArg);

        public abstract IActivity CreateNewActivity(object optionalArg, bool addToBoundList);
       
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Model class.
        /// </summary>
        public BaseGanttModel(WorkTimeSchedule schedule)
        {
            ValidateDependencySetting = true;
            EnforceDependencyConstraints = true;
            AutoCalculateSummaryTaskTimes = true;
            CanShiftInProgressTasks = true;
            AdjustDurationOnAssignment = true;
            LagStringUnitsInHours = 1;

            _dictActivityById = new Dictionary<int, IActivity>();

            _actitivites = CreateActivitiesCollection();
            _dependencies = new DependenciesCollection();
            _resources = new GanttResourcesCollection();

            // For the top-level collection the sender is not an IActivity, so the handler sees a
            // null parent and skips the parent-child dependency cleanup.
            _actitivites.ChildCollectionChanged += new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _actitivites.CollectionChanged += new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _dependencies.CollectionChanged += new NotifyCollectionChangedEventHandler(_dependencies_CollectionChanged);

            // Assigned through the property so PropertyChanged fires. No listeners can be attached
            // yet at this point, so it has no visible effect here.
            WorkTimeSchedule = schedule;
        }

        public void Dispose()
        {
            // AllActivities is a snapshot array, so disposing an activity cannot disturb this loop
            // even if disposal changes the index.
            foreach (var activity in AllActivities)
            {
                activity.Dispose();
            }
            _dictActivityById = null;

            // A new delegate instance still detaches the handler, because delegate equality
            // compares the target and the method.
            _actitivites.ChildCollectionChanged -= new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _actitivites.CollectionChanged -= new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);

            _actitivites = null;
            _dependencies = null;
            _resources = null;
        }

        /// <summary>
        /// Keeps each successor informed of the predecessor links it receives. Only ToActivity is
        /// notified; FromActivity is not told about outgoing links.
        /// </summary>
        void _dependencies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IActivityDependency dep in e.OldItems)
                {
                    // Removals are processed before additions, so a Replace first detaches the old
                    // link and then attaches the new one.
                    dep.ToActivity.OnRemovedPredecessorDependency(dep);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IActivityDependency dep in e.NewItems)
                {
                    dep.ToActivity.OnAddedPredecessorDependency(dep);
                }
            }
        }

        /// <summary>
        /// Creates the container for activities when the model is initialized.
        /// Override this method if you want to create your own version of activities collection.
        /// </summary>
        protected virtual ActivitiesCollection CreateActivitiesCollection()
        {
            return new ActivitiesCollection(null, this);
        }
        #endregion

        #region IModel Members

        public bool AdjustDurationOnAssignment { get; set; }

        public bool AutoCalculateSummaryTaskTimes { get; set; }

        /// <summary>
        /// Gets or sets a value whether to automatically adjust the activites so that they do not
        /// get scheduled to in-progress activites in the past.
        /// </summary>
        public bool CanShiftInProgressTasks { get; set; }

        /// <summary>
        /// Determines whether activites that are dependent on other activities can be changed in such a way 
        /// that the condition of constraints between the activities gets violated. 
        /// </summary>
        public bool EnforceDependencyConstraints { get; set; }

        public bool ValidateDependencySetting { get; set; }

        public double LagStringUnitsInHours { get; set; }

        /// <summary>
        /// Gets the activity given its ID.
        /// </summary>
        /// <param name="id">Bookmark of the activity</param>
        /// <returns>IActivity instance of null if not found.</returns>
        public IActivity this[int id]
        {
            get
            {
                // Returns null rather than throwing for unknown IDs. This includes activities that
                // were removed and so unregistered.
                return !_dictActivityById.ContainsKey(id) ? null : _dictActivityById[id];
            }
        }

        public IActivity[] AllActivities
        {
            get
            {
                // Copy of the index values at the time of the call, in dictionary order rather
                // than hierarchy or sort order. Callers may change the model while iterating it.
                IActivity[] arr = new IActivity[ActivitiesCount];
                _dictActivityById.Values.CopyTo(arr, 0);
                return arr;
            }
        }

        public int ActivitiesCount
        {
            get { return _dictActivityById.Count; }
        }

        /// <summary>
        /// Gets a list of critical tasks meaning tasks that a delayed affects completion 
        /// of the end date of the project.
        /// </summary>
        /// <param name="timeBuffer">
        /// Optional allowance before an activity can be considered as critical.
        /// </param>
        /// <returns>List of critical tasks</returns>
        public List<IActivity> GetCriticalActivities(TimeSpan timeBuffer)
        {
            // On an empty model this stays at MinValue and the result is an empty list.
            DateTime end = DateTime.MinValue;
            IActivity[] activities = AllActivities;
            foreach (IActivity activity in activities)
            {
                // The project end is the latest EndTime across all activities, summary tasks
                // included. Each activity is then judged against that single date.
                if (activity.EndTime > end)
                {
                    end = activity.EndTime;
                }
            }

            List<IActivity> result = new List<IActivity>();
            foreach (IActivity activity in activities)
            {
                if (activity.IsCritical(end, timeBuffer, null))
                {
                    result.Add(activity);
                }
            }
            return result;
        }


        /// <summary>
        /// For an activity, get all predecessor activities and then flatten the list
        /// so that all child activities at the deepest level get listed.
        /// If parent activity is specified, the collection is filtered to only its children.
        /// </summary>
        protected List<IActivity> GetPredecessorsHierarchy(IActivity activity)
        {
            List<IActivity> preds = new List<IActivity>();
            foreach (IActivityDependency dep in Dependencies.GetPredecessors(activity))
            {
                AddActivityHierarchyToList(preds, dep.FromActivity);
            }
            return preds;
        }

        /// <summary>
        /// Collects only leaf activities. Each leaf appears once, even when several predecessors
        /// share a subtree. A summary predecessor therefore stands for all of its leaf descendants.
        /// </summary>
        static void AddActivityHierarchyToList(List<IActivity> list, IActivity activity)
        {
            if (activity.ChildActivities.Count == 0)
            {
                if (!list.Contains(activity))
                {
                    list.Add(activity);
                }
            }
            else
            {
                foreach (IActivity sub in activity.ChildActivities)
                {
                    AddActivityHierarchyToList(list, sub);
                }
            }
        }

        protected static Dictionary<IGanttResource, double> GetResourcesDictionary(IActivity activity)
        {
            Dictionary<IGanttResource, double> dictResources = new Dictionary<IGanttResource, double>();
            foreach (ResourceAssignment ar in activity.Assignments)
            {
                // Dictionary.Add throws if the same resource is assigned twice to one activity.
                dictResources.Add(ar.Resource, ar.AllocationUnits);
            }
            return dictResources;
        }

        /// <summary>
        /// Perform resource levelling.
        /// </summary>
        /// <param name="includeCompletingTasks">
        /// Whether completing tasks should be included in the re-calculations.
        /// </param>
        /// <param name="start">
        /// Work start time
        /// </param>
        public virtual void LevelResources(bool includeCompletingTasks, DateTime start)
        {
            // Levelling resources is computed as follows :
            // Find collection of activities whose predecessors do not have any resources.
            // Build such a list and sort it with these list first.
            // Build a collection of scheduled times for resources ( initially all of them have MinValue = free resource ).
            // Start at the beginning of the list and schedule each task while updating
            // the assignments with the dates. Repeat until all tasks are scheduled.

            if (AllActivities.Length > 0)
            {
                // Build list of predecessors for each activity.
                Dictionary<IActivity, List<IActivity>> listPreds = new Dictionary<IActivity, List<IActivity>>();
                Dictionary<IActivity, Dictionary<IGanttResource, double>> dictResourcesByActivity = new Dictionary<IActivity, Dictionary<IGanttResource, double>>();

                foreach (IActivity act in AllActivities)
                {
                    // Only leaf tasks with at least one assignment take part. Summary tasks and
                    // unassigned leaves are neither moved nor used as blockers.
                    if (act.ChildActivities.Count == 0 && act.Assignments != null && act.Assignments.Count != 0)
                    {
                        listPreds.Add(act, GetPredecessorsHierarchy(act));
                        dictResourcesByActivity.Add(act, GetResourcesDictionary(act));
                    }
                }

                // Build collection of scheduled times for resources.
                Dictionary<object, Dictionary<double, DateTime>> dictResourceScheduledTimes = new Dictionary<object, Dictionary<double, DateTime>>();

                // Process activites until leveling is completed.
                int count = listPreds.Count;
                // Each pass schedules every activity whose assigned predecessors were scheduled in
                // an earlier pass or earlier in this same pass. The loop continues until nothing
                // is left or a pass makes no progress.
                while (count > 0)
                {
                    List<IActivity> listCompleted = new List<IActivity>();

                    foreach (IActivity act in listPreds.Keys)
                    {
                        // Determine if all predecessors are completed and scheduled.
                        bool isCompleted = true;

                        foreach (IActivity actPred in listPreds[act])
                        {
                            // Predecessors outside listPreds are ignored. These are unassigned or
                            // summary tasks, and tasks already removed after an earlier pass. Only
                            // predecessors that are still pending block this activity.
                            if (listPreds.ContainsKey(actPred) && !listCompleted.Contains(actPred))
                            {
                                isCompleted = false;
                                break;
                            }
                        }

                        // Start must be after all predecessors that have resource assignments.
                        if (isCompleted)
                        {
                            // The activity starts from the common levelling start. Only resource
                            // bookings push it later; predecessor end times are not added here.
                            DateTime startActivity = start;
                            Dictionary<IGanttResource, double> dictResources = dictResourcesByActivity[act];

                            // Find new start based on maximum resource allocation of more than 100%
                            foreach (IGanttResource res in dictResources.Keys)
                            {
                                double allocation = dictResources[res];

                                // If not enough resources that can be scheduled yet, then
                                // look for more.
                                if (dictResourceScheduledTimes.ContainsKey(res))
                                {
                                    Dictionary<double, DateTime> dictScheduled = dictResourceScheduledTimes[res];
                                    foreach (double unit in dictScheduled.Keys)
                                    {
                                        // Any booked level that would exceed 100% once this
                                        // allocation is added pushes the start to that level's
                                        // end. Example: entry {100: 10:00} plus a 50% assignment
                                        // gives 150 > 100, so the start moves to 10:00.
                                        if (unit + allocation > 100)
                                        {
                                            DateTime endScheduled = dictScheduled[unit];
                                            if (endScheduled > startActivity)
                                            {
                                                startActivity = endScheduled;
                                            }
                                        }
                                    }
                                }
                            }

                            // Tasks with progress are left in place unless includeCompletingTasks
                            // is set. They still book their resources below, using their current
                            // times.
                            if (includeCompletingTasks || act.ProgressPercent == 0)
                            {
                                if (startActivity != act.StartTime)
                                {
                                    // PreferredStartTime is set before StartTime so that any
                                    // recalculation triggered by the StartTime change already sees
                                    // the new preference.
                                    act.PreferredStartTime = startActivity;
                                    act.StartTime = startActivity;
                                }
                            }

                            foreach (IGanttResource res in dictResources.Keys)
                            {
                                double allocation = dictResources[res];

                                // Update scheduling collections
                                if (!dictResourceScheduledTimes.ContainsKey(res))
                                {
                                    dictResourceScheduledTimes.Add(res, new Dictionary<double, DateTime>());
                                }
                                Dictionary<double, DateTime> dictScheduled = dictResourceScheduledTimes[res];

                                Dictionary<double, DateTime> dictSchedulesCopy = new Dictionary<double, DateTime>();

                                // This resource's booking ends at the end computed for this
                                // assignment's share of the effort when durations adjust to
                                // assignments. Otherwise it ends at the activity's overall end.
                                var adjustedEnd = AdjustDurationOnAssignment ? GetEndTimeForAssignmentInActivity(act, act.Effort, act.Assignments.GetAssignmentForResource(res), WorkTimeSchedule) : act.EndTime;
                                // Create a new collection of scheduled End dates for this resource.
                                dictSchedulesCopy.Add(allocation, adjustedEnd);
                                foreach (double unit in dictScheduled.Keys)
                                {
                                    DateTime end = dictScheduled[unit];
                                    // Existing levels still active after this start are stacked
                                    // with this allocation. The stacked level lasts until
                                    // whichever ends first. Example: {100: 12:00} plus 50% ending
                                    // at 11:00 adds {150: 11:00}.
                                    if (end > startActivity)
                                    {
                                        if (end < adjustedEnd)
                                        {
                                            // dictSchedulesCopy.Add throws if two existing levels
                                            // plus the same allocation produce a key already
                                            // added, such as when the existing level equals the
                                            // new allocation's own key.
                                            dictSchedulesCopy.Add(unit + allocation, end);
                                        }
                                        else
                                        {
                                            dictSchedulesCopy.Add(unit + allocation, adjustedEnd);
                                        }
                                    }
                                }

                                // Update the tracked schedules with the new adjusted schedules.
                                foreach (double key in dictSchedulesCopy.Keys)
                                {
                                    DateTime newEnd = dictSchedulesCopy[key];
                                    // Merging keeps the later end for each level, so a level's
                                    // booked time only grows during levelling.
                                    if (!dictScheduled.ContainsKey(key))
                                    {
                                        dictScheduled.Add(key, newEnd);
                                    }
                                    else if (newEnd > dictScheduled[key])
                                    {
                                        dictScheduled[key] = newEnd;
                                    }
                                }

                            }

                            // Marking the activity complete within the same pass lets its
                            // successors later in this pass be scheduled immediately.
                            listCompleted.Add(act);
                        }
                    }

                    // Remove all completed activities
                    foreach (IActivity act in listCompleted)
                    {
                        listPreds.Remove(act);
                    }

                    // Check if the number of remaining activities stays the same,
                    // to detect cyclic dependencies.
                    if (listPreds.Count == count)
                    {
                        // There seems to be a cyclical dependency issue, so
                        // just exit.
                        break;
                    }
                    count = listPreds.Count;
                }
            }
        }

        /// <summary>
        /// Find activities whose resources are overallocated.
        /// </summary>
        public virtual List<IActivity> GetActivitiesWithConflictingAssignments()
        {
            List<IActivity> listConflicting = new List<IActivity>();
            if (AllActivities.Length > 0)
            {
                // Build collection of resources.
                Dictionary<IGanttResource, List<IActivity>> dictActivityByResource = new Dictionary<IGanttResource, List<IActivity>>();

                foreach (IActivity act in AllActivities)
                {
                    if (act.ChildActivities.Count == 0 && act.Assignments != null && act.Assignments.Count != 0)
                    {
                        foreach (ResourceAssignment res in act.Assignments)
                        {
                            if (!dictActivityByResource.ContainsKey(res.Resource))
                            {
                                dictActivityByResource[res.Resource] = new List<IActivity>();
                            }
                            dictActivityByResource[res.Resource].Add(act);
                        }
                    }
                }

                foreach (IGanttResource res in dictActivityByResource.Keys)
                {
                    List<IActivity> listActivities = dictActivityByResource[res];
                    // The index only advances when nothing was removed, because RemoveAt shifts
                    // the later entries into the current slot.
                    for (int i = 0; i < listActivities.Count - 1; )
                    {
                        bool hasConflict = false;

                        IActivity actSource = listActivities[i];
                        TimePeriod tpSource = new TimePeriod(actSource.StartTime, actSource.EndTime);

                        for (int j = i + 1; j < listActivities.Count; )
                        {
                            IActivity actCompare = listActivities[j];
                            TimePeriod tpCompare = new TimePeriod(actCompare.StartTime, actCompare.EndTime);

                            TimePeriod? intersect = tpSource.Intersect(tpCompare);
                            // Periods that only touch, such as one ending when the next starts,
                            // have zero overlap and do not count as a conflict.
                            if (intersect.HasValue && intersect.Value.Duration > TimeSpan.Zero)
                            {
                                hasConflict = true;
                                listConflicting.Add(actCompare);
                                // Removing a conflicting task from the group means it is compared
                                // no further. Overlaps among the removed tasks are not checked
                                // again.
                                listActivities.RemoveAt(j);
                            }
                            else
                            {
                                j++;
                            }
                        }

                        if (hasConflict)
                        {
                            listConflicting.Add(actSource);
                            listActivities.RemoveAt(i);
               
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            return listConflicting;
        }

        /// <summary>
        /// The result comes from the final two assignments: the start snapped by AdjustStartTime
        /// and the end taken from the work calendar.
        /// </summary>
        public void ConvertToValidTimes(DateTime start, TimeSpan effort, ref DateTime adjustedStart, ref DateTime adjustedEnd)
        {
            adjustedStart = start;
            adjustedEnd = adjustedStart + effort;
            adjustedStart = AdjustStartTime(adjustedStart, effort);
            adjustedEnd = ComputeEndTime(adjustedStart, effort, WorkTimeSchedule);
        }

        public DateTime ConvertToValidStartTime(DateTime startTime, TimeSpan optionalLag, TimeSpan effort)
        {
            // A zero-lag, zero-effort start that already sits on a working boundary is kept as is.
            // Any other case goes through the calendar-aware lag addition.
            return optionalLag == TimeSpan.Zero && ApplyMilestoneExceptionToStartTime(startTime, effort, WorkTimeSchedule) ?
                startTime : Utils.TimeComputingUtils.AddLagToStartTime(startTime, optionalLag, WorkTimeSchedule);
        }

        /// <summary>
        /// True only for zero effort at a time the calendar does not move. This lets milestones sit
        /// exactly at the start of a working period instead of being pushed forward. With no
        /// schedule, any zero-effort time qualifies.
        /// </summary>
        internal static bool ApplyMilestoneExceptionToStartTime(DateTime startTime, TimeSpan effort, WorkTimeSchedule schedule)
        {
            // For end dates that do not fall on working hours,
            // we check that the exact time falls on a start of a working period and then allow it as an exception.
            // This way we add support for zero-duration tasks.
            if (effort == TimeSpan.Zero)
            {
                DateTime adjusted = schedule == null ? startTime : schedule.GetStart(startTime, TimeSpan.Zero);
                if (adjusted == startTime)
                {
                    return true;
                }
            }
            return false;
        }

        public static DateTime ComputeEndTime(DateTime start, TimeSpan effort, WorkTimeSchedule schedule)
        {
            // Zero duration task.
            if (effort == TimeSpan.Zero && ApplyMilestoneExceptionToStartTime(start, TimeSpan.Zero, schedule))
            {
                return start;
            }

            // Without a calendar, effort is plain elapsed time: 8h from 09:00 ends at 17:00.
            if (schedule == null)
            {
                return start + effort;
            }

            return schedule.GetEnd(start, effort);
        }

        public DateTime ComputeEndTime(IActivity activity)
        {
            return ComputeEndTime(activity, WorkTimeSchedule, AdjustDurationOnAssignment,
                AutoCalculateSummaryTaskTimes);
        }

        internal static DateTime ComputeEndTime(IActivity activity, WorkTimeSchedule schedule, bool adjustDurationOnAssignment,
           bool autoCalculateSummaryTaskTimes)
        {
            return ComputeEndTime(activity, activity.Effort, schedule, adjustDurationOnAssignment,
                autoCalculateSummaryTaskTimes);
        }

        internal static DateTime ComputeEndTime(IActivity activity, TimeSpan forEffort, WorkTimeSchedule schedule, bool adjustDurationOnAssignment,
            bool autoCalculateSummaryTaskTimes)
        {
            // If this is a summary task and the option for automatically calculating summary task
            // times. Then get the max ending time for all children and their children recursively.
            if (activity.ChildActivities.Count > 0)
            {
                // When summary times are not calculated automatically, a summary task falls
                // through and is computed from its own effort like a leaf.
                if (autoCalculateSummaryTaskTimes)
                {
                    return activity.ChildActivities.EndTime;
                }
            }

            // If assignment adjusting is disabled (LEGACY) then simply add the duration
            // to the start time.
            if (!adjustDurationOnAssignment || activity.Assignments.Count == 0)
            {
                return ComputeEndTime(activity.StartTime, forEffort, schedule);
            }
            else
            {
                // If we want to adjust the End Time when some resources are assigned, we take each assignment and calculate all the End times.
                // Then we take the maximum of all those End Times.
                DateTime maxEnd = DateTime.MinValue;
                foreach (ResourceAssignment assgn in activity.Assignments)
                {
                    DateTime end = GetEndTimeForAssignmentInActivity(activity, forEffort, assgn, schedule);
                    if (end > maxEnd)
                    {
                        maxEnd = end;
                    }
                }
                return maxEnd;
            }
        }

        public static DateTime GetEndTimeForAssignmentInActivity(IActivity activity, TimeSpan forEffort, ResourceAssignment assgn, WorkTimeSchedule prjSchedule)
        {
            // Zero effort ends at the start without consulting any calendar.
            if (forEffort == TimeSpan.Zero)
            {
                return activity.StartTime;
            }
            // For each ResourceAssignment first calculate average effort weight this assignment has.
            // Then increase the final end time by adding the extra time needed for the weight
            // If this assignment has 80% weight, then it will proportionally increase the duration to
            //   (80/100 = 0.8) * RealDuration += RealDuration 
            double weight = ((double)forEffort.Ticks) / activity.Assignments.Count;
            weight *= (100.0 / assgn.AllocationUnits);

            // A resource's own calendar takes precedence over the project calendar.
            WorkTimeSchedule resourceSchedule = (assgn.Resource.Schedule == null) ? prjSchedule : assgn.Resource.Schedule;

            DateTime end = (resourceSchedule != null) ?
                resourceSchedule.GetEnd(activity.StartTime, TimeSpan.FromTicks((long)weight)) :
                activity.StartTime + TimeSpan.FromTicks((long)weight);
            return end;
        }

        public TimeSpan ComputeEffort(IActivity activity, DateTime suggestedEndTime)
        {
            DateTime start = activity.StartTime;
            // MinValue and MaxValue mark an unset start, and such tasks report zero effort.
            if (start == DateTime.MinValue || start == DateTime.MaxValue)
            {
                return TimeSpan.Zero;
            }

            // Summary tasks and unassigned tasks report the working time between start and end,
            // with no allocation scaling.
            if (!AdjustDurationOnAssignment || activity.Assignments.Count == 0 || activity.ChildActivities.Count > 0)
            {
                if (WorkTimeSchedule != null)
                {
                    return WorkTimeSchedule.GetEffort(start, suggestedEndTime);
                }
                else
                {
                    return suggestedEndTime - start;
                }
            }
            else
            {
                // If the duration is adjustable on assignment changes take the minimum calculated duration
                // from all assignments.
                // Time in each assignment is split among the assignments depending upon
                // the Percentage.
                // Ex. Task A is 2 days long, but has two resource with 100% and 50% allocation.
                // Then total effort required is
                //    100/100 + 50/100 = 1.5 resources * day
                // which means that you need 1.5 people each spending eight hours for one day
                // to complete a two-day activity.
                // The calculation is the opposite of this computation here.
                // When we are computing the effort we get a fixed effort from WPF as a new duration.
                // And we need to now allocate that duration in terms of resources
                // and allocation units.
                // Ex. The task is D days long. There are two resources with 100% and 50% allocation.
                //    D int days =  D(100 / 100) = D (100 / 50)
                // Now we revert back and therefore have to do a somewhat inverse computation:
                // Total Duration need by all resources
                //    F int days = D1 + D2 = D(100 / 100) + D(100 / 50)
                //    D = (D1 + D2) / 2
                // It would be easier for MS Project to provide effort capabilities.
                TimeSpan minEffort = TimeSpan.MaxValue;
                // Each assignment's working time is scaled by its allocation. The smallest result
                // is taken as the per-resource share. Example: 8 working hours at 100% and 50%
                // give 8h and 4h; the minimum is 4h.
                foreach (ResourceAssignment assgn in activity.Assignments)
                {
                    WorkTimeSchedule resSchedule = (assgn.Resource.Schedule == null) ? WorkTimeSchedule :
                        assgn.Resource.Schedule;

                    TimeSpan effort = TimeSpan.MinValue;

                    if (resSchedule != null)
                    {
                        effort = resSchedule.GetEffort(start, suggestedEndTime);
                        effort = TimeSpan.FromTicks((long)(effort.Ticks * (assgn.AllocationUnits / 100.0)));
                    }
                    else
                    {
                        // Without any calendar, allocation is not applied and the raw span is
                        // used.
                        effort = suggestedEndTime - start;
                    }

                    if (effort < minEffort)
                    {
                        minEffort = effort;
                    }
                }

                // The shared per-resource effort is multiplied back by the number of assignments.
                // In the example, 4h × 2 = 8h total effort.
                return TimeSpan.FromTicks(minEffort.Ticks * activity.Assignments.Count);
            }
        }

        public TimeSpan AdjustEffort(IActivity activity, TimeSpan newEffort)
        {
            // Subscribers to BeforeEffortChanging may replace the effort proposed here.
            return OnBeforeEffortChanging(activity, newEffort);
        }

        /// <summary>
        /// Gets a local versio of new effort. This also allows us to do model specific calculations.
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="newEffort"></param>
        /// <returns></returns>
        protected virtual TimeSpan OnBeforeEffortChanging(IActivity activity, TimeSpan newEffort)
        {
            if (BeforeEffortChanging != null)
            {
                BeforeEffortChangingEventArgs args = new BeforeEffortChangingEventArgs(activity, newEffort);
                BeforeEffortChanging(this, args);
                // The last value written into args wins when several handlers are attached.
                return args.NewEffort;
            }
            return newEffort;
        }

        public TimeSpan ConvertDurationToEffort(TimeSpan duration, IActivity activity)
        {
            if (!AdjustDurationOnAssignment || activity.Assignments.Count == 0)
            {
                return duration;
            }

            // Allocations add up across assignments, so 100% + 50% gives 150.
            double totalAllocation = 0;
            foreach (ResourceAssignment ra in activity.Assignments)
            {
                totalAllocation += ra.AllocationUnits;
            }

            // Effort is duration times total allocation over 100, rounded up to the next tick.
            // Example: 10h at 150% gives 15h.
            long effort = ((long)Math.Ceiling((double)duration.Ticks * (totalAllocation / 100.0)));
            return TimeSpan.FromTicks(effort);

        }

        public TimeSpan ComputeDuration(IActivity activity)
        {
            return ComputeDuration(activity, activity.Effort, AdjustDurationOnAssignment);
        }

        internal static TimeSpan ComputeDuration(IActivity activity, TimeSpan forEffort, bool adjustDurationOnAssignment)
        {
            // With no assignments, or with adjustment off, the duration equals forEffort.
            if (!adjustDurationOnAssignment || activity.Assignments.Count == 0)
            {
                return forEffort;
            }

            bool hasCustomResSchedules = false;
            return ConvertEffortToDuration(activity, forEffort, adjustDurationOnAssignment, ref hasCustomResSchedules);
        }

        /// <summary>
        /// hasCustomResSchedules is only ever set to true here, never reset, so the caller must
        /// initialise it.
        /// </summary>
        internal static TimeSpan ConvertEffortToDuration(IActivity activity, TimeSpan effort, bool adjustDurationOnAssignment, ref bool hasCustomResSchedules)
        {
            if (!adjustDurationOnAssignment || activity.Assignments.Count == 0)
            {
                return effort;
            }

            double totalAllocation = 0;
            foreach (ResourceAssignment ra in activity.Assignments)
            {
                totalAllocation += ra.AllocationUnits;
                if (ra.Resource.Schedule != null)
                {
                    hasCustomResSchedules = true;
                }
            }

            // To compute the duration from the effort we need to do eactly the opposite of what we are doing
            // in ComputeEffort.
            // When we are computing the effort we get a fixed effort from WPF as a new duration.
            // And we need to now allocate that duration in terms of resources
            // and allocation units.

            // Ex. The task is 2 days long. There are two resources with 100% and 50% allocation.
            //    2 ints days =  2(100 / 100) = 2 (100 / 50)
            // Now we revert back and therefore have to do a somewhat inverse computation:
            // Total Duration need by all resources
            //    F = (2 ints days + 2 ints days) * 0.5 
            //    F = 4 days * 0.5 = 2 * Max( 100, 50)
            // It would be easier for MS Project to provide effort capabilities.

            double ticks = effort.Ticks;
            // This is the inverse of ConvertDurationToEffort: 15h of effort at 150% total
            // allocation gives 10h of duration, rounded up to the next tick.
            long duration = (long)Math.Ceiling(ticks / (totalAllocation / 100.0));
            return TimeSpan.FromTicks(duration);
        }

        public DateTime GetStart(DateTime endTime, TimeSpan effort)
        {
            if (WorkTimeSchedule == null)
            {
                // Without a calendar, the start is plain elapsed time before the end.
                return endTime - effort;
            }
            return WorkTimeSchedule.GetStart(endTime, effort);
        }

        public DateTime AdjustStartTime(IActivity activity, DateTime startTime)
        {
            // The start is snapped to working time first, and BeforeStartTimeChanging subscribers
            // may then override it.
            startTime = AdjustStartTime(startTime, activity.Effort);
            return OnBeforeStartTimeChanging(activity, startTime);
        }

        /// <summary>
        /// Gets a local versio of new start time. This also allows us to do model specific calculations.
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        protected virtual DateTime OnBeforeStartTimeChanging(IActivity activity, DateTime startTime)
        {
            if (BeforeStartTimeChanging != null)
            {
                BeforeStartTimeChangingEventArgs args = new BeforeStartTimeChangingEventArgs(activity, startTime);
                BeforeStartTimeChanging(this, args);
                return args.NewStartTime;
            }
            return startTime;
        }

        public DateTime AdjustStartTime(DateTime startTime, TimeSpan effort)
        {
           
            // MinValue and MaxValue mark an unset time and pass through unchanged.
            if (startTime == DateTime.MinValue || startTime == DateTime.MaxValue)
            {
                return startTime;
            }

            // A zero-effort start already on a working boundary is kept. Anything else moves
            // forward to the next working time.
            if (ApplyMilestoneExceptionToStartTime(startTime, effort, WorkTimeSchedule))
            {
                return startTime;
            }

            if (WorkTimeSchedule != null)
            {
                return WorkTimeSchedule.ConvertToNextWorkingTime(startTime);
            }

            return startTime;
        }

        private void actitivites_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IActivity parent = sender as IActivity;
            // A reset does not report the cleared items, so the index is rebuilt from the tree.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _dictActivityById.Clear();
                foreach (IActivity activity in _actitivites)
                {
                    RecursivelyRegisterActivities(activity);
                }
                return;
            }
            // Old items are unregistered before new items are registered, so a replacement may
            // reuse the same ID.
            if (e.OldItems != null)
            {
                foreach (IActivity activity in e.OldItems)
                {
                    // Unregister removed activities
                    RecursivelyUnRegisterActivities(activity);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IActivity activity in e.NewItems)
                {
                    // Links between a newly placed child (or any of its descendants) and its new
                    // parent are dropped before the child is indexed.
                    if (parent != null)
                    {
                        // Remove any dependencies to or from the parent.
                        RemoveAnyParentChildDependencies(parent, activity);
                    }
                    // Register new activities
                    RecursivelyRegisterActivities(activity);
                }
            }
        }

        public void RemoveActivity(IActivity parent, IActivity activity)
        {
            // Dependencies are cleared while the activity is still in the tree and the index, so
            // handlers on the dependency collection can still reach both ends.
            RecursivelyClearDependencies(activity);

            if (parent != null)
            {
                parent.ChildActivities.Remove(activity);
            }
            else
            {
                Activities.Remove(activity);
            }

            // ActivityRemoved fires only after the activity and its subtree have left the
            // hierarchy and the index.
            OnActivityRemoved(new ActivityEventArgs(activity));
        }


        private void RecursivelyClearDependencies(IActivity activity)
        {
            IList<IActivityDependency> deps = _dependencies[activity];
            if (deps != null)
            {
                // The loop runs backwards because each removal may shrink the returned list.
                for (int i = deps.Count - 1; i >= 0; i--)
                {
                    Dependency dep = deps[i] as Dependency;
                    Dependencies.Remove(dep);
                }
            }
            foreach (IActivity sub in activity.ChildActivities)
            {
                RecursivelyClearDependencies(sub);
            }
        }

        public int GetNewID()
        {
            // The ID is not reserved. Two calls before registering an activity return the same
            // value.
            return topID + 1;
        }

        public int GetNewSortOrder()
        {
            // This assumes sort orders run 1..N across all registered activities.
            return ActivitiesCount + 1;
        }

        /// <summary>
        /// Update the Activity SortOrders for all activities.
        /// </summary>
        public void UpdateSortOrders()
        {
            UpdateSortOrderFrom(null);
        }

        public void UpdateSortOrderFrom(IActivity activity)
        {
            if (this.Activities.Count > 0)
            {
                int sortIndex = 1;
                // Numbering always restarts at 1 from the first root activity, whatever activity
                // is passed in.
                UpdateSortOrderFrom(this.Activities[0], ref sortIndex);
            }
        }

        public void UpdateSortOrdersToBeginFrom(int sortOrder)
        {
            if (this.Activities.Count == 0)
            {
                return;
            }
            int sortIndex = sortOrder;
            UpdateSortOrderFrom(this.Activities[0], ref sortIndex);
        }

        /// <summary>
        /// Depth-first numbering from this activity to the end of its sibling list. Each parent is
        /// numbered immediately before its children. Example: A(1), A.1(2), A.2(3), B(4).
        /// </summary>
        private void UpdateSortOrderFrom(IActivity activity, ref int index)
        {
            IList<IActivity> parent = (activity.Parent != null) ? activity.Parent.ChildActivities : Activities;
            for (int i = parent.IndexOf(activity); i < parent.Count; i++)
            {
                parent[i].SortOrder = index;
                index++;
                if (parent[i].ChildActivities.Count > 0)
                {
                    // Only a child list is started here. Siblings that follow the parent are
                    // covered by this loop, so the whole tree below the start is numbered.
                    UpdateSortOrderFrom(parent[i].ChildActivities[0], ref index);
                }
            }
        }


        private void RecursivelyRegisterActivities(IActivity activity)
        {
            IActivity existedPrev = null;
            if (_dictActivityById.ContainsKey(activity.ID))
            {
                existedPrev = _dictActivityById[activity.ID];
            }

            // Re-registering the same instance is allowed, so repeated notifications for one
            // object do not throw.
            if (existedPrev != null && existedPrev != activity)
            {
                throw new Exception(
                    String.Format("A new activity ({0}) with the ID ({2}) same as another activity ({1}) was added. This is not supported.",
                    activity.ActivityName, existedPrev.ActivityName, activity.ID));
            }
            _dictActivityById[activity.ID] = activity;

            // topID only rises, so IDs freed by removal are not handed out again by GetNewID.
            if (topID < activity.ID)
            {
                topID = activity.ID;
            }

            foreach (IActivity child in activity.ChildActivities)
            {
                RecursivelyRegisterActivities(child);
            }
        }


        private void RecursivelyUnRegisterActivities(IActivity activity)
        {
            IActivity existedPrev = null;
            if (_dictActivityById.ContainsKey(activity.ID))
            {
                existedPrev = _dictActivityById[activity.ID];
            }

            // An ID is unregistered only if it maps to this exact instance, so removing a stale
            // object cannot drop a different activity that uses the same ID.
            if (existedPrev != null && existedPrev == activity)
            {
                _dictActivityById.Remove(activity.ID);
            }

            foreach (IActivity child in activity.ChildActivities)
            {
                RecursivelyUnRegisterActivities(child);
            }
        }


        /// <summary>
        /// Removes every link between the parent and the child or any of the child's descendants,
        /// in either direction.
        /// </summary>
        private void RemoveAnyParentChildDependencies(IActivity parent, IActivity child)
        {
            IList<IActivityDependency> deps = _dependencies[child];
            if (deps != null)
            {
                for (int i = deps.Count - 1; i >= 0; i--)
                {
                    IActivityDependency dep = deps[i];
                    if (dep.FromActivity == parent || dep.ToActivity == parent)
                    {
                        Dependencies.Remove(dep);
                    }
                }
            }

            foreach (IActivity innerChild in child.ChildActivities)
            {
                RemoveAnyParentChildDependencies(parent, innerChild);
            }
        }

        /// <summary>
        /// Despite the parameter names, this returns true when activity is a descendant of parent
        /// at any depth. The parent itself does not count.
        /// </summary>
        public bool IsAncestor(IActivity parent, IActivity activity)
        {
            foreach (IActivity child in parent.ChildActivities)
            {
                if (child == activity)
                {
                    return true;
                }
                else if (IsAncestor(child, activity))
                {
                    return true;
                }
            }
            return false;
        }

        public IActivityDependency CreateNewDependency(IActivity from, IActivity to)
        {
            return CreateNewDependency(from, to, DependencyType.FinishToStart, TimeSpan.Zero);
        }

        public virtual IActivityDependency CreateNewDependency(IActivity from, IActivity to,
            DependencyType type, TimeSpan lag)
        {
            return CreateNewDependencyInternal(from, to, type, lag, false);
        }

        protected Dependency CreateNewDependencyInternal(IActivity from, IActivity to,
            DependencyType type, TimeSpan lag, bool canAddVerified)
        {
            // When canAddVerified is true the caller takes responsibility for validation, and all
            // checks are skipped.
            if (!canAddVerified && !CanAddNewDependency(from, to, NewDependencyAddScenarioType.None))
            {
                throw new Exception(string.Format("Cannot add a dependency between activities {0} and {1}. " +
                    "They are either already directly or indirectly dependent" +
                    " or one of them is, directly or indirectly, a summary task of another. " +
                    "Use the Model.CanAddNewDependency method to determine if dependencies can be added between two tasks, " +
                    "before adding a new dependency.", from.ActivityName, to.ActivityName));
            }

            // The new dependency is created and added inside one DelayUpdates scope.
            using (new DelayUpdates())
            {
                Dependency dep = new Dependency(this, from, to, type) { Lag = lag };
                this.Dependencies.Add(dep);
                return dep;
            }
        }

        /// <summary>
        /// Call this before making newChild a child of newParent. It removes links that would
        /// become a task depending on its own summary, or a cycle through the hierarchy.
        /// </summary>
        public void PrepareParenting(IActivity newParent, IActivity newChild)
        {
            // When assigning a parent to an activities, first remove existing parent and child direct dependencies.
            RemoveAnyParentChildDependencies(newParent, newChild);

            // First find all dependencies to the parent and check if this will violate
            // expected behavior when moving the child under a new parent.
            // Ex. Parent A and B.  B --> Child.
            // Now move Child under A.
            // At this point, B requires A to be completed. But Child is not a dependent of B anymore.
            // Solution : B now should point to Parent A.
            foreach (IActivityDependency dep in Dependencies.GetSuccessors(newParent))
            {
                // From = Old Parent
                // To = Dependency To
                RemoveDependenciesLeadingTo(dep, newChild);
            }
            // Any chain from the child's successors that leads back to the new parent is cut as
            // well, for the same reason.
            foreach (IActivityDependency dep in Dependencies.GetSuccessors(newChild))
            {
                // From = Child
                // To = Dependency To
                RemoveDependenciesLeadingTo(dep, newParent);
            }


            // If there are any dependencies that involve parent and child of the moved child, then
            // delete them.
            // Ex. Parent A, Parent B. B ---> Child  and Child ---> Parent B.
            // Now assigning Child as a sub-task of either parent will results in a  
            // self-dependent tasks within one parent.

            // Move all child activities of child too.
            foreach (IActivity subChild in newChild.ChildActivities)
            {
                PrepareParenting(newParent, subChild);
            }


            // Compare activity dependencies recursively till top parent is reached.
            while ((newParent = newParent.Parent) != null)
            {
                RemoveAnyParentChildDependencies(newParent, newChild);
            }

        }

        /// <summary>
        /// Follows successor chains from dep.ToActivity and removes the link that reaches `to`. It
        /// also removes dep itself when `to` lies inside one of dep.ToActivity's children. This
        /// recursion assumes the successor graph has no cycles.
        /// </summary>
        private void RemoveDependenciesLeadingTo(IActivityDependency dep, IActivity to)
        {
            if (dep.ToActivity == to)
            {
                Dependencies.Remove(dep);
                return;
            }

            // Any dependencies on the toActivity 
            foreach (IActivityDependency idep in Dependencies.GetSuccessors(dep.ToActivity))
            {
                RemoveDependenciesLeadingTo(idep, to);
            }
            // Any dependencies on the subtask of the to activity
            foreach (IActivity child in dep.ToActivity.ChildActivities)
            {
                if (IsAncestor(child, to))
                {
                    Dependencies.Remove(dep);
                    break;
                }
                // Continue getting all dependencies.
                foreach (IActivityDependency idep in Dependencies.GetSuccessors(child))
                {
                    RemoveDependenciesLeadingTo(idep, to);
                }
            }

        }

        public bool CanAddNewDependency(IActivity from, IActivity to)
        {
            return CanAddNewDependency(from, to, NewDependencyAddScenarioType.None);
        }
        public bool CanAddNewDependency(IActivity from, IActivity to,
            NewDependencyAddScenarioType addType)
        {
            // With validation switched off, any pair is accepted, including self-links and
            // duplicates.
            if (!ValidateDependencySetting)
            {
                return true;
            }
            // This rejects self-links, an existing link from→to, and a reverse link to→from. It
            // also rejects pairs where the recursive check finds a hierarchy relation or a chain
            // back to from.
            if (from == to || Dependencies.DoesConstraintExist(from, to, true)
                || Dependencies.DoesConstraintExist(to, from, false)
                || !CanAddNewDependencyRecursive(from, to, 0))
            {
                return false;
            }
            // The custom validator runs only after all built-in checks have passed, so it cannot
            // accept a pair those checks rejected.
            return NewDependencyValidator == null ? true : NewDependencyValidator(from, to, addType);
        }

        public NewDependencyValidatorDelegate NewDependencyValidator { get; set; }

        private void InitDepResultsCache()
        {
            _depTestResults = new Dictionary<string, bool>();
        }

        private void ClearDepResultsCache()
        {
            _depTestResults.Clear();
            _depTestResults = null;
        }

        private void AddToDepResultsCache(IActivity from, IActivity to)
        {
            _depTestResults[from.ID.ToString() + "+" + to.ID.ToString()] = true;
        }

        private bool IsInDepResultsCache(IActivity from, IActivity to)
        {
            return (_depTestResults.ContainsKey(from.ID.ToString() + "+" + to.ID.ToString()));
        }

        private void InitDepInParentsResultsCache()
        {
            _depInParents = new Dictionary<string, bool>();
        }

        private void ClearDepInParentsResultsCache()
        {
            _depInParents.Clear();
            _depInParents = null;
        }

        private void AddToDepInParentsResultsCache(IActivity from, IActivity to)
        {
            _depInParents[from.ID.ToString() + "+" + to.ID.ToString()] = true;
        }

        private bool IsInDepInParentsResultsCache(IActivity from, IActivity to)
        {
            return (_depInParents.ContainsKey(from.ID.ToString() + "+" + to.ID.ToString()));
        }

        /// <summary>
        /// This checks from→to against the whole hierarchy and successor graph. It walks to's
        /// children and successors, and from's children and predecessors. Any pair related by
        /// ancestry is rejected.
        /// </summary>
        private bool CanAddNewDependencyRecursive(IActivity from, IActivity to, int level)
        {
            if (!ValidateDependencySetting)
            {
                return true;
            }

            // If we're entering recursion for the first time, initialize the cache
            if (level == 0)
            {
                InitDepResultsCache();
            }
            else
            {
                // Pairs that have already passed, or are being checked further up, are skipped,
                // which keeps shared subgraphs from being walked repeatedly and ends a cycle of
                // dependencies.
                if (IsInDepResultsCache(from, to))
                {
                    return true;
                }
            }

            if (IsAncestor(from, to) || IsAncestor(to, from))
            {
                return false;
            }

            AddToDepResultsCache(from, to);

            foreach (IActivity child in (to.ChildActivities))
            {
                if (!CanAddNewDependencyRecursive(from, child, level + 1))
                {
                    return false;
                }
            }

            foreach (IActivityDependency dep in Dependencies.GetSuccessors(to))
            {
                if (!CanAddNewDependencyRecursive(from, dep.ToActivity, level + 1))
                {
                    return false;
                }
            }

            foreach (IActivity child in (from.ChildActivities))
            {
                if (!CanAddNewDependencyRecursive(child, to, level + 1))
                {
                    return false;
                }
            }

            foreach (IActivityDependency dep in Dependencies.GetPredecessors(from))
            {
                if (!CanAddNewDependencyRecursive(dep.FromActivity, to, level + 1))
                {
                    return false;
                }
            }

            // Now find any dependencies leading to the parents of selected tasks that must 
            // not be entered as they create constraints.
            if (HasDependencyInParentsRecursive(from, to, level == 0 ? true : false, 0))
            {
                return false;
            }

            // If we're leaving recursion for the first time, clear the cache
            if (level == 0)
            {
                ClearDepResultsCache();
            }
            return true;
        }

        /// <summary>
        /// Returns true if a dependency already links any ancestor-or-self of from with any
        /// ancestor-or-self of to. At the top level, the pair itself is excluded when checkSelf is
        /// false.
        /// </summary>
        private bool HasDependencyInParentsRecursive(IActivity from, IActivity to, bool checkSelf, int level)
        {
            if (level == 0)
            {
                InitDepInParentsResultsCache();
            }
            else
            {
                // A pair already explored without a match is not searched again within the same
                // query.
                if (IsInDepInParentsResultsCache(from, to))
                {
                    return false;
                }
            }
            if (checkSelf)
            {
                if (Dependencies.DoesDependencyExist(from, to, true))
                {
                    return true;
                }
            }
            if (from.Parent != null)
            {
                if (HasDependencyInParentsRecursive(from.Parent, to, true, level + 1))
                {
                    return true;
                }
            }
            if (to.Parent != null)
            {
                if (HasDependencyInParentsRecursive(from, to.Parent, true, level + 1))
                {
                    return true;
                }
            }
            // Only pairs whose ancestor chains were fully checked without a match are cached.
            AddToDepInParentsResultsCache(from, to);
            return false;
        }

        public void ApplyPreferredStartTimeOnActivity(IActivity activity, DateTime limitTimeTo)
        {
            // A summary task with automatic times is never given a start directly. Its leaves are
            // placed instead, and its times follow from them.
            if (activity.ChildActivities.Count > 0 && AutoCalculateSummaryTaskTimes)
            {
                foreach (IActivity child in activity.ChildActivities)
                {
                    ApplyPreferredStartTimeOnActivity(child, limitTimeTo);
                }
            }
            else
            {
                // Each leaf starts at the later of the limit and its own preferred start. For
                // example, with a limit of 09:00 and a preferred start of 11:00, the leaf starts
                // at 11:00.
                if (activity.PreferredStartTime > limitTimeTo)
                {
                    limitTimeTo = activity.PreferredStartTime;
                }
                activity.StartTime = limitTimeTo;
            }
        }


        public event NewActivityAddedEventHandler NewActivityAdded;

        protected virtual void OnNewActivityAdded(NewActivityAddedEventArgs args)
        {
            if (NewActivityAdded != null)
            {
                NewActivityAdded(this, args);
            }
        }


        public event ActivityEventHandler ActivityRemoved;

        protected virtual void OnActivityRemoved(ActivityEventArgs args)
        {
            if (ActivityRemoved != null)
            {
                ActivityRemoved(this, args);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the work time schedule of the project. Needed to keep track of available hours.
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule
        {
            get
            {
                return _schedule;
            }
            set
            {
                // Reference comparison means that assigning the same calendar again does not raise
                // PropertyChanged.
                if (_schedule != value)
                {
                    _schedule = value;
                    OnPropertyChanged("WorkTimeSchedule");
                }
            }
        }

        /// <summary>
        /// Gets the collection of activities in the model. Activities on this collection
        /// form a hierarchy. A summary task is an activity with no start or end times associated with it
        /// and has a collection of children. Children and Descendant activities will decide the
        /// Start and End times of the summary task.
        /// </summary>
        public ObservableCollection<IActivity> Activities
        {
            get { return _actitivites; }
        }

        public Dictionary<int, IActivity> ActivityById
        {
            get { return _dictActivityById; }
        }

        DependenciesCollection IGanttModel.Dependencies
        {
            get { return Dependencies; }
        }

        /// <summary>
        /// Gets the collection of dependencies between activities. Activities linked through
        /// dependencies will cause the start and/or end times to be adjusted with respect to their
        /// dependencies.
        /// </summary>
        public DependenciesCollection Dependencies
        {
            get { return _dependencies; }
        }

        GanttResourcesCollection IGanttModel.GanttResources
        {
            get { return GanttResources; }
        }

        /// <summary>
        /// Gets the collection of resources available for activities.
        /// </summary>
        public GanttResourcesCollection GanttResources
        {
            get { return _resources; }
        }

        #region WPF bindable resources

        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // The accessors are written out by hand so that OnPropertyChanged can read and invoke
            // the backing delegate.
            add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value); }
            remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public IEnumerator GetEnumerator()
        {
            // After Dispose this returns null rather than an enumerator, so foreach over a
            // disposed model throws.
            return _actitivites != null ? _actitivites.GetEnumerator() : null;
        }

        private ResourceAssignmentTracker _resourceAssignmentTracker = null;
        private ResourceAssignmentTracker ResourceAssignmentTracker
        {
            get
            {
                // The tracker is created on first use, so a subclass override of
                // CreateResourceAssignmentTracker runs after construction has finished.
                if (_resourceAssignmentTracker == null)
                {
                    _resourceAssignmentTracker = CreateResourceAssignmentTracker();
                }
                return _resourceAssignmentTracker;
            }
        }

        protected virtual ResourceAssignmentTracker CreateResourceAssignmentTracker()
        {
            return new ResourceAssignmentTracker(this);
        }

        /// <summary>
        /// Given a resource finds and returns a list of activites to which this resource
        /// is assigned.
        /// </summary>
        public ObservableCollection<IActivity> GetResourceActivityList(IGanttResource resource)
        {
            return ResourceAssignmentTracker.GetResourceActivityList(resource);
        }

        public CustomProgressCalculationCallback CustomProgressCalculation { get; internal set; }

        /// <summary>
        /// Marks activities as filtered out when the callback rejects them.
        /// A summary task stays visible while any of its children is visible.
        /// </summary>
        public void Filter(FilterActivitesCallback callback)
        {
            foreach (IActivity activity in Activities)
            {
                ApplyFilterOnActivity(activity, callback);
            }
        }

        /// <summary>
        /// Returns whether this activity ended up hidden. A summary task is hidden only when all of
        /// its children are hidden, and the callback is never asked about summaries.
        /// </summary>
        private bool ApplyFilterOnActivity(IActivity activity, FilterActivitesCallback callback)
        {
            if (activity.ChildActivities.Count > 0)
            {
                bool hasVisibleChild = false;
                foreach (IActivity child in activity.ChildActivities)
                {
                    hasVisibleChild |= !ApplyFilterOnActivity(child, callback);
                }
                activity.IsFilteredOut = !hasVisibleChild;
            }
            else if (callback != null)
            {
                activity.IsFilteredOut = !callback(activity);
            }
            else
            {
                // With no callback, every leaf is shown, and so every summary task is shown too.
                activity.IsFilteredOut = false;
            }
            return activity.IsFilteredOut;
        }

        internal static int IdCounter = 1;

        public delegate bool NewDependencyValidatorDelegate(IActivity from, IActivity to, NewDependencyAddScenarioType addType);

        #endregion
    }
}

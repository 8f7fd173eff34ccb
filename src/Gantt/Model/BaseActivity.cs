using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Class that implements a generic architecture of model belonging to a Gantt chart, implements IActivity.
    /// </summary>
    public abstract class BaseActivity: IActivity, INotifyPropertyChanged, IDisposable, IUIUpdateable
    {
        static BaseActivity()
        {
            // End-time caching is on by default for all activities, and the switch is static.
            IsEndTimeCachingEnabled = true;
        }

        public abstract IActivity CreateNewChildActivity(object optionalArg);

        public IGanttModel Model { get; set; }

        private ResourceAssignmentCollection _assignments;

        /// <summary>
        /// An Activity collection object reference.
        /// </summary>
        private ActivitiesCollection _childActivities;

        /// <summary>
        /// Dictionary of additional properties for a particular activity
        /// </summary>
        private IDictionary<string, object> propertiesDictionary;

        /// <summary>
        /// An Identification Number for a Gantt Activity
        /// </summary>
        private int id;

        /// <summary>
        /// The start time of an activity.
        /// </summary>
        private DateTime _startTime = DateTime.MinValue;

        /// <summary>
        /// A reference to the parent. Parent can be a model or an activity.
        /// </summary>
        private IActivity _parent;

        /// <summary>
        /// A reference to the start time as specified on the DataSource object or bound data.
        /// </summary>
        private DateTime _prefStartTime;
        private DateTime? cachedEndTime = null;

        /// <summary>
        /// Activity Effort property reference
        /// </summary>
        private TimeSpan _effort;

        /// <summary>
        /// Activity Cumilative Effort varaible for holding cumilative effort of task
        /// </summary>
        private TimeSpan _cumEffort;

        /// <summary>
        /// Progress Percent propert refernce.
        /// </summary>
        private double _progressPercent;

        /// <summary>
        /// Property refernce for holding the activity expanded or collapsed status
        /// </summary>
        private bool _isExpanded = true;

        /// <summary>
        /// Property refernce for holding the activity Visible status
        /// </summary>
        private bool _isVisible = true;

        private bool _isFilteredOut = false;

        /// <summary>
        /// Reference for IsMilestone, which is true when activity starttime & endtime are equal
        /// </summary>
        private bool _isMilestone;

        /// <summary>
        /// Activity Displayindex reference
        /// </summary>
        private int _displayIndex = -1;

        /// <summary>
        /// Activity SortOrder reference
        /// </summary>
        private int _sortOrder = -1;

        /// <summary>
        /// PredecessorString reference
        /// </summary>
        private string _predecssorIndexString;

        /// <summary>
        /// Reference for Activity Name
        /// </summary>
        private string _name;

        /// <summary>
        /// Reference for Activity Description
        /// </summary>
        private string _description;

        /// <summary>
        /// Parameterized constructor for the Activity class, which takes model as parameter.
        /// </summary>
        ///
        /// <param name="model">GanttChart control Model</param>
        /// <seealso cref="T:MelleRa.Windows.Controls.Gantt.Model.BaseGanttModel"/>
        internal BaseActivity(IGanttModel model)
        {
            // Sets the model to the one passed to it
            Model = model;

            // Sets the id to the Id counter in the ganttmodel, and increments the counter value
            id = BaseGanttModel.IdCounter++;

            // Sets the assignments to a new object of ResourceAssignmentCollection.
            _assignments = new ResourceAssignmentCollection(this);

            // Sets the Properties Dictionary reference to new generic Dictionary
            propertiesDictionary = new Dictionary<string, object>();

            // Sets the childActivities to create childactivities within the activity.
            _childActivities = CreateChildActivitiesCollection();

            // Adds event handlers for the collection changed, property changed and Childcollection changed events.
            _childActivities.PropertyChanged += new PropertyChangedEventHandler(childActivities_PropertyChanged);
            _childActivities.CollectionChanged += new NotifyCollectionChangedEventHandler(childActivities_CollectionChanged);
            _childActivities.ChildCollectionChanged += new NotifyCollectionChangedEventHandler(childActivities_ChildCollectionChanged);
            // The constraint handlers let this activity's predecessors also bound its children's
            // starts.
            _childActivities.AdjustStartTimeForConstraints += new AdjustStartTimeForConstraintsEventHandler(_childActivities_AdjustStartTimeForConstraints);

            _assignments.CollectionChanged += _assignments_CollectionChanged;
            ((INotifyPropertyChanged)_assignments).PropertyChanged += Assignments_PropertyChanged;

            // Sets the starttime of the activity for today
            _startTime = model.AdjustStartTime(new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc), TimeSpan.FromDays(1));

            // Sets the Activity default preferred starttime 
            _prefStartTime = GetDefaultStartTime();
        }

        void Assignments_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in a resource's info is reported as a change to Assignments.
            if (e.PropertyName == "ResourceInfo")
                OnPropertyChanged("Assignments");
        }

        /// <summary>
        /// Detaches the event handlers from the child activities and assignments collections.
        /// </summary>
        public virtual void Dispose()
        {
            _childActivities.PropertyChanged -= new PropertyChangedEventHandler(childActivities_PropertyChanged);
            _childActivities.CollectionChanged -= new NotifyCollectionChangedEventHandler(childActivities_CollectionChanged);
            _childActivities.ChildCollectionChanged -= new NotifyCollectionChangedEventHandler(childActivities_ChildCollectionChanged);
            _childActivities.AdjustStartTimeForConstraints -= new AdjustStartTimeForConstraintsEventHandler(_childActivities_AdjustStartTimeForConstraints);
            // After disposal both collections are null, so members that use them throw.
            _childActivities = null;

            _assignments.CollectionChanged -= _assignments_CollectionChanged;
            ((INotifyPropertyChanged)_assignments).PropertyChanged -= Assignments_PropertyChanged;
            _assignments = null;
        }

        void _assignments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Notifications that carry no items are ignored unless they are a Reset.
            if (e.NewItems == null && e.OldItems == null && e.Action != NotifyCollectionChangedAction.Reset)
                return;

            // Repeated assignment changes are deferred and merged into a single PartialUpdate with
            // this tag.
            DelayUpdateUtil.TryDelayedUpdate(this, "AssignmentsCollectionChanged");
        }

        /// <summary>
        /// Archetecture to be implemented by the child if the activity to create child collection.
        /// </summary>
        /// <returns>A new child activities collection object (ActivitiesCollection)</returns>
        /// <seealso cref="T:MelleRa.Windows.Controls.Gantt.Model.ActivitiesCollection"/>
        // The default implementation creates a collection of ActivitiesCollection. Descending classes may optionally override to create a more specific type of child collections
        protected virtual ActivitiesCollection CreateChildActivitiesCollection()
        {
            return new ActivitiesCollection(this, Model);
        }

        #region setters, getters, property accessors

        /// <summary>
        /// Property accessor for a BaseActivty object, has no reference, only accessor definitions (self)
        /// </summary>
        public IActivity Times
        {
            get
            {
                return this;
            }

            // Assignments to Times are ignored, because Times always returns this activity.
            set
            {
                // Empty on purpose
            }
        }

        /// <summary>
        /// public property StartTime
        /// gets or sets the start time of an activity.
        /// 
        /// encapsulates private member '_startTime'
        /// </summary>
        public virtual DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                if (StartTime != value)
                {
                    var eventArgs = new AdjustStartTimeEventArgs(this, value);
                    OnAdjustStartTimeForConstraints(eventArgs);

                    // The constraint handlers may only move the requested start later; the model
                    // then snaps that value to a valid working time.
                    value = eventArgs.StartTime; // Update the value
                    var startTime = Model.AdjustStartTime(this, value);

                    // Compare against the adjusted value, not the requested one: a request that
                    // the model snaps back onto the current start changes nothing.
                    if (StartTime != startTime)
                    {
                        _startTime = startTime;
                        // Both notifications are batched, and EndTime is raised first because the
                        // end is computed from the start.
                        using (new DelayUpdates())
                        {
                            OnPropertyChanged("EndTime");
                            OnPropertyChanged("StartTime");
                        }
                    }
                    else if (value != startTime)
                    {
                        // Ensure the requested change is observed
                        OnPropertyChanged("StartTime");
                    }
                }
            }
        }


        /// <summary>
        /// Property accessor property containing the parent of an Actgivity, encapsulates the private _parent
        /// </summary>
        public IActivity Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                    // A task moved under a collapsed or hidden parent becomes hidden. A task with
                    // no parent counts as under an expanded, visible parent.
                    IsVisible = IsParentExpanded && IsParentVisible;
                    OnPropertyChanged("Parent");
                }
            }
        }

        private bool IsParentExpanded { get { return Parent == null || Parent.IsExpanded; } }
        private bool IsParentVisible { get { return Parent == null || Parent.IsVisible; } }

        internal DateTime ComputeConstrainedStartTime()
        {
            var eventArgs = new AdjustStartTimeEventArgs(this, StartTime);
            OnAdjustStartTimeForConstraints(eventArgs);

            return eventArgs.StartTime;
        }

        protected void OnAdjustStartTimeForConstraints(AdjustStartTimeEventArgs args)
        {
            // Constraints apply only when the model enforces them; a task with any progress keeps
            // its start if the model forbids shifting in-progress tasks.
            if (!Model.EnforceDependencyConstraints
                || !Model.CanShiftInProgressTasks && ProgressPercent > 0d)
                return;

            var tentativeStart = args.StartTime;

            // Have to obey constraints from predecessors...
            var preds = Model.Dependencies.GetPredecessors(this);
            foreach (var pred in preds)
            {
                // The latest predecessor constraint wins. For example, if predecessors allow
                // starts of 09:00 and 13:00, a requested 10:00 becomes 13:00. A later request is
                // left as it is.
                var predConstraint = pred.ComputeLatestToActivityStartTime();
                if (predConstraint > tentativeStart)
                    tentativeStart = predConstraint;
            }

            args.StartTime = tentativeStart;

            // Listeners run after this task's own predecessors are applied, and they can only push
            // the start later. A parent subscribes to its children's collection, so the parent's
            // predecessors also apply to each child.
            if (AdjustStartTimeForConstraints != null)
                AdjustStartTimeForConstraints(this, args);
        }

        #region ASATFC event
        public event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;
        #endregion

        protected virtual DateTime GetDefaultStartTime()
        {
            return new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Property accessor property containing the PreferredStartTime of an Actgivity, encapsulates the private _prefStartTime
        /// </summary>
        public virtual DateTime PreferredStartTime
        {
            get
            {
                return _prefStartTime;
            }
            set
            {
                if (PreferredStartTime != value)
                {
                    _prefStartTime = value;
                    OnPropertyChanged("PreferredStartTime");
                }
            }
        }

        /// <summary>
        /// Any change to the times drops the cached end, so the next read recomputes it. A
        /// zero-length task counts as a milestone.
        /// </summary>
        private void OnTimesChanged()
        {
            cachedEndTime = null;
            if (StartTime == EndTime)
                IsMilestone = true;
            else
                IsMilestone = false;
        }
        public static bool IsEndTimeCachingEnabled { get; set; }

        public DateTime EndTime
        {
            get
            {
                // While caching is on, the computed end is reused until OnTimesChanged clears it.
                if (IsEndTimeCachingEnabled)
                {
                    // Use cache
                    if (!cachedEndTime.HasValue)
                        cachedEndTime = Model.ComputeEndTime(this);

                    return cachedEndTime.Value;
                }
                else
                {
                    // No cache
                    return Model.ComputeEndTime(this);
                }
            }
            set
            {
                // An end before the start is ignored, and so is an unchanged value.
                if (EndTime != value && value >= StartTime)
                    UpdateEndTime(value);
            }
        }

        private void UpdateEndTime(DateTime value)
        {
            cachedEndTime = null;

            // A new end is stored as effort, which the model computes from the current start. If
            // the effort comes out unchanged, EndTime is still raised so views re-read it.
            var effort = Model.ComputeEffort(this, value);
            if (Effort != effort)
                Effort = effort;
            else
                OnPropertyChanged("EndTime");
        }

        public TimeSpan Duration
        {
            get
            {
                return Model.ComputeDuration(this);
            }
            set
            {
                if (Duration != value)
                    Effort = Model.ConvertDurationToEffort(value, this);
            }
        }

        public TimeSpan Effort
        {
            get
            {
                return _effort;
            }
            set
            {
                if (Effort != value)
                {
                    var oldValue = _effort;
                    // Read before assigning, because for a task without children CumulativeEffort
                    // returns Effort itself.
                    var oldCumEffort = CumulativeEffort;
                    // The model may alter the requested effort, so the stored value can differ
                    // from the one assigned.
                    var newEffort = Model.AdjustEffort(this, value);
                    _effort = newEffort;
                    OnPropertyChanged("Effort", oldValue);
                    OnPropertyChanged("Duration");
                    OnPropertyChanged("EndTime");
                    OnPropertyChanged("CumulativeEffort", oldCumEffort);
                }
            }
        }

        public TimeSpan CumulativeEffort
        {
            get
            {
                // A task without children reports its own effort. Only summary tasks use the
                // rolled-up value.
                return ChildActivities.Count == 0
                    ? Effort
                    : _cumEffort;
            }
            private set
            {
                if (_cumEffort != value)
                {
                    var oldValue = _cumEffort;
                    _cumEffort = value;
                    OnPropertyChanged("CumulativeEffort", oldValue);
                }
            }
        }


        /// <summary>
        /// Getter and setter for progress percentage
        /// </summary>
        public double ProgressPercent
        {
            get
            {
                return _progressPercent;
            }
            set
            {
                if (ProgressPercent != value)
                {
                    // Values are clamped to 0–100 after the inequality check, so 150 is stored as
                    // 100.
                    if (value < 0d)
                        value = 0d;
                    if (value > 100d)
                        value = 100d;
                    _progressPercent = value;
                    OnPropertyChanged("ProgressPercent");
                }
            }
        }

        /// <summary>
        /// Getter and setter for Activity expanded or collapsed value
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    // Children are shown only while this task is both expanded and visible. Each
                    // child's setter applies the same rule to its own children, so the change
                    // reaches the whole subtree.
                    foreach (var child in ChildActivities)
                        child.IsVisible = IsExpanded && IsVisible;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Getter and setter for Activity visible value
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // A task that is filtered out reads as hidden, whatever its own visibility flag
                // says.
                return _isVisible && !_isFilteredOut;
            }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    foreach (var child in ChildActivities)
                        child.IsVisible = IsExpanded && IsVisible;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        public bool IsFilteredOut
        {
            get
            {
                return _isFilteredOut;
            }
            set
            {
                if (_isFilteredOut != value)
                {
                    // This raises IsVisible but leaves the children's flags unchanged.
                    _isFilteredOut = value;
                    OnPropertyChanged("IsFilteredOut");
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Getter and setter for Activity displayindex
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return _displayIndex;
            }
            set
            {
                if (_displayIndex != value)
                {
                    _displayIndex = value;
                    OnVerticalPositionChanged();
                }
            }
        }

        /// <summary>
        /// Method which runs everytime the position of the activity is changed
        /// </summary>
        private void OnVerticalPositionChanged()
        {
            if (VerticalPositionChanged != null)
                VerticalPositionChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// Event handler for the VertitcalPositionChanged event, which runs any time a vertical pisition is changed, 
        /// like upon filter or sort, or expand and collapse.
        /// </summary>
        public event EventHandler VerticalPositionChanged;

        /// <summary>
        /// Getter and setter of milestone value, which tells the control if a bar is to be rendered or a milestone
        /// </summary>
        public bool IsMilestone
        {
            get { return _isMilestone; }
            private set
            {
                if (_isMilestone != value)
                {
                    _isMilestone = value;
                    OnPropertyChanged("IsMilestone");
                }
            }
        }

        public bool IsCritical(DateTime projectFinishConstraint, TimeSpan deadlineBuffer,
            IDictionary<IActivity, DateTime> taskFinishConstraints)
        {
            if (Model == null)
                return false;

            var activities = Model.AllActivities;
            var schedule = Model.WorkTimeSchedule;

            // The finish is the end plus the buffer. With a work schedule, the buffer is counted
            // in working time, so it skips non-working periods.
            var finish = schedule == null
                ? EndTime + deadlineBuffer
                : new TimePeriodCollection(schedule.ConvertToNextWorkingTimeIntervals(EndTime, deadlineBuffer)).Finish;

            // A task is critical when its buffered finish reaches the project's finish constraint
            // or its own finish constraint.
            if (finish >= projectFinishConstraint)
                return true;

            if (taskFinishConstraints != null && taskFinishConstraints.ContainsKey(this))
            {
                var taskFinishConstraint = taskFinishConstraints[this];
                if (finish >= taskFinishConstraint)
                    return true;
            }

            // For a task without children, this task and each of its ancestors are checked as the
            // source of a dependency. Every activity in the model is scanned for finish-to-start
            // or start-to-start links from them. If the lagged finish reaches a successor's start,
            // the task is critical when that successor is critical. Cost grows with depth ×
            // activity count × predecessors per activity, on every recursive call.
            if (ChildActivities.Count == 0)
            {
                // work our way up through the parents
                for (var currentParent = (IActivity)this; currentParent != null; currentParent = currentParent.Parent)
                {
                    foreach (var currentActivity in activities)
                    {
                        var dependencies = Model.Dependencies.GetPredecessors(currentActivity);

                        foreach (var activityDependency in dependencies)
                        {
                            if (activityDependency.FromActivity == currentParent)
                            {
                                if (activityDependency.Type == DependencyType.FinishToStart
                                    || activityDependency.Type == DependencyType.StartToStart)
                                {
                                    if (AdjustFinishForLag(finish, activityDependency.Lag, schedule) >= currentActivity.StartTime)
                                    {
                                        if (currentActivity.IsCritical(projectFinishConstraint, deadlineBuffer, taskFinishConstraints))
                                            return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            else
            {
                // A summary task is critical if any of its children is critical.
                foreach (var i in ChildActivities)
                {
                    if (i.IsCritical(projectFinishConstraint, deadlineBuffer, taskFinishConstraints))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Lag is counted in working time when a schedule exists. Negative lag counts backward from
        /// the finish, and the result is then moved to the next working time.
        /// </summary>
        private DateTime AdjustFinishForLag(DateTime finish, TimeSpan lag, WorkTimeSchedule schedule)
        {
            if (schedule == null)
                return finish + lag;

            DateTime finalfinish;

            if (lag >= TimeSpan.Zero)
            {
                var wrkStartAndEnds = schedule.ConvertToNextWorkingTimeIntervals(finish, lag);
                var intermediate = new TimePeriodCollection(wrkStartAndEnds).Finish;
                finalfinish = schedule.ConvertToNextWorkingTime(intermediate);
            }
            else
            {
                var wrkStartAndEnds = schedule.ConvertToPreviousWorkingTimeIntervals(finish, -lag);
                var intermediate = new TimePeriodCollection(wrkStartAndEnds).Finish;
                finalfinish = schedule.ConvertToNextWorkingTime(intermediate);
            }

            return finalfinish;
        }

        /// <summary>
        /// Forwards a child's adjustment through this activity's own constraints, so ancestors'
        /// predecessors constrain descendants.
        /// </summary>
        void _childActivities_AdjustStartTimeForConstraints(object sender, AdjustStartTimeEventArgs args)
        {
            OnAdjustStartTimeForConstraints(args);
        }

        void childActivities_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes raised by nested collections are reported with this activity as the sender,
            // so listeners above see an activity rather than a collection.
            if (sender is ActivitiesCollection)
                sender = this;

            OnChildCollectionChanged(sender, e);
        }

        void childActivities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChildCollectionChanged(this, e);

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Once the last child is removed, the task is no longer a summary and its
                // preferred start is applied again.
                if (ChildActivities.Count == 0)
                    Model.ApplyPreferredStartTimeOnActivity(this, PreferredStartTime);
            }

            if (e.Action == NotifyCollectionChangedAction.Add
                && ChildActivities.Count == 1)
            {
                // Converting a normal activity into a summary. Until now,
                // cum effort == effort irrespective of assignments in model.

                OnPropertyChanged("CumulativeEffort", Effort);
            }
        }

        void childActivities_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartTime"
                || e.PropertyName == "EndTime"
                || e.PropertyName == "Effort")
            {
                if (Model.AutoCalculateSummaryTaskTimes)
                {
                    // Rolling up summary times is deferred, so a batch of child changes triggers
                    // one TotalUpdate.
                    DelayUpdateUtil.TryDelayedUpdate(this, null);
                }
            }
            else if (e.PropertyName == "ProgressPercent")
            {
                // Progress and cumulative effort are always taken from the children, even when
                // automatic summary times are off.
                ProgressPercent = ChildActivities.ProgressPercent;
            }
            else if (e.PropertyName == "CumulativeEffort")
            {
                CumulativeEffort = ChildActivities.CumulativeEffort;
            }
        }

        /// <summary>
        /// Public accesor for Properties dictionary member of the activity.
        /// </summary>
        public IDictionary<string, object> Properties
        {
            get
            {
                return propertiesDictionary;
            }
        }

        /// <summary>
        /// A public accessor for Identification Number (id) of an Activity, encapsulates the private member 'id'
        /// </summary>
        public int ID
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;

                    // Notify observers of the Activitiy ID change event
                    OnPropertyChanged("ID");
                }
            }
        }

        public ResourceAssignmentCollection Assignments
        {
            get
            {
                return _assignments;
            }
        }

        /// <summary>
        /// Property accessor which returns/sets the sortorder of an activity, encapsulates the private member '_sortorder'
        /// </summary>
        public int SortOrder
        {
            get
            {
                return _sortOrder;
            }
            set
            {
                if (_sortOrder != value)
                {
                    _sortOrder = value;
                    OnPropertyChanged("SortOrder");
                }
            }
        }

        /// <summary>
        /// Public accessor for predecssor network string of an activity.
        /// </summary>
        public string PredecessorIndexString
        {
            get
            {
                return _predecssorIndexString;
            }
            internal set
            {
                if (_predecssorIndexString != value)
                {
                    _predecssorIndexString = value;
                    OnPropertyChanged("PredecessorIndexString");
                }
            }
        }

        public string ActivityName
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("ActivityName");
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public DateTime ProgressEndTime
        {
            get
            {
                // MinValue and MaxValue starts are returned as they are, so the time arithmetic
                // below cannot overflow.
                if (StartTime == DateTime.MaxValue || StartTime == DateTime.MinValue)
                    return StartTime;

                if (ProgressPercent <= 0d)
                    return StartTime;

                var et = GetWorkingHoursTimeSpan();

                // Progress is counted in working minutes. For example, 50% of 8 working hours
                // gives 240 minutes, placed on the schedule from the start.
                var ratio = (ProgressPercent / 100d) * et.TotalMinutes;
                var other = TimeSpan.FromMinutes(ratio);
                return BaseGanttModel.ComputeEndTime(StartTime, other, Model.WorkTimeSchedule);
            }
        }

        public TimeSpan GetWorkingHoursTimeSpan()
        {
            var et = Effort;
            // With assignments and a schedule, the working hours between start and end are used
            // instead of the stored effort.
            if (Assignments.Count > 0 && Model.WorkTimeSchedule != null)
            {
                et = Model.WorkTimeSchedule.GetEffort(StartTime, EndTime);
            }

            return et;
        }

        public ActivitiesCollection ChildActivities
        {
            get { return _childActivities; }
        }
        #endregion Setters, getters and property accessors

        #region INotifyCollectionChanged

        public event NotifyCollectionChangedEventHandler ChildCollectionChanged;

        protected void OnChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            var handler = ChildCollectionChanged;
            if (handler != null)
                handler(sender, args);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected internal void OnPropertyChanged(string name)
        {
            OnPropertyChanged(name, null);
        }

        protected virtual void OnPropertyChanged(string name, object oldValue)
        {
            // Any time-related change clears the end cache, updates the milestone flag and raises
            // Times. An Assignments change also raises EndTime, because the end depends on the
            // assignments.
            if (name == "EndTime"
                || name == "StartTime"
                || name == "Effort"
                || name == "Duration"
                || name == "Assignments"
                || name == "IsMilestone")
            {
                OnTimesChanged();
                OnPropertyChanged("Times", oldValue);
            }

            if (name == "Assignments")
                OnPropertyChanged("EndTime");

            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedWithOldValueEventArgs(name, oldValue));
        }

        #endregion

        public virtual void OnAddedPredecessorDependency(IActivityDependency dependency)
        {
            // Only links that end at this task are watched, so the predecessor string follows
            // their edits.
            if (dependency.ToActivity == this)
            {
                ((INotifyPropertyChanged)dependency).PropertyChanged += dependency_PropertyChanged;

                UpdatePredecessorString();
            }
        }

        public virtual void OnRemovedPredecessorDependency(IActivityDependency dependency)
        {
            ((INotifyPropertyChanged)dependency).PropertyChanged -= dependency_PropertyChanged;
            UpdatePredecessorString();
        }

        void dependency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdatePredecessorString();
        }

        private void UpdatePredecessorString()
        {
            var preds = Model.Dependencies.GetPredecessors(this);
            // The string lists every current predecessor, with lag units set by the model.
            var predString = DataBoundGanttModel.ConstructPredecessorString(preds, Model.LagStringUnitsInHours);
            PredecessorIndexString = predString;
        }

        public void ShiftForwardTo(DateTime startTime)
        {
            // Only forward moves are allowed. An earlier target throws.
            if (StartTime > startTime)
                throw new Exception("Shifting activity and children backward is not allowed in BaseActivity.ShiftForwardTo.");

            // A summary with automatic times moves only the children that start before the target.
            // Its own start then follows through the rollup.
            if (ChildActivities.Count > 0 && Model.AutoCalculateSummaryTaskTimes)
            {
                using (new DelayUpdates())
                {
                    foreach (var i in ChildActivities)
                    {
                        if (i.StartTime < startTime)
                            i.ShiftForwardTo(startTime);
                    }
                }
            }
            else
            {
                // A single task is moved to a valid working start for its effort, and its
                // constraints still apply through StartTime.
                var newStart = Model.ConvertToValidStartTime(
                    startTime,
                    TimeSpan.Zero,
                    Effort);

                StartTime = newStart;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}; {1}/{2}hrs; ChildCount: {3} ",
                ActivityName,
                StartTime.ToShortDateString(),
                Effort.TotalHours,
                ChildActivities.Count);
        }
        #region IUIUpdateable Members

        public virtual void PartialUpdate(object tag)
        {
            // The tag comes from DelayUpdateUtil. Any tag other than the assignments one,
            // including null, triggers a full recalculation.
            if ((string)tag == "AssignmentsCollectionChanged")
            {
                OnPropertyChanged("Assignments");
                OnPropertyChanged("EndTime");
                OnPropertyChanged("Duration");
            }
            else
            {
                TotalUpdate();
            }
        }

        public virtual void TotalUpdate()
        {
            // A summary with automatic times takes its start, preferred start and end from its
            // children.
            if (ChildActivities.Count > 0 && Model.AutoCalculateSummaryTaskTimes)
            {
                var currentStartTime = StartTime;

                StartTime = ChildActivities.StartTime;
                PreferredStartTime = ChildActivities.PreferredStartTime;

                // While the children recalculate, the summary start can move while the end stays
                // the same. The effort is then recomputed for the new start rather than keeping
                // the old effort, which would shift the end.
                if (ChildActivities.isRecalculatingTimes
                    && currentStartTime != ChildActivities.StartTime
                    && EndTime != DateTime.MinValue
                    && EndTime != DateTime.MinValue
                    && EndTime == ChildActivities.EndTime)
                {
                    UpdateEndTime(EndTime);
                }
                else
                {
                    EndTime = ChildActivities.EndTime;
                }
            }
        }
        #endregion
    }
}

/*
 * Keeps summary values for the child activities of one parent: earliest start, earliest preferred
 * start, latest end, summed cumulative effort and average progress. Additions and removals pass
 * through OnCollectionChanged, and through ClearItems for a reset, which subscribe or unsubscribe
 * each child. Child time changes are queued with DelayUpdateUtil.TryDelayedUpdate with this
 * collection as the IUIUpdateable. A later PartialUpdate then either widens the summary from one
 * child or runs RecalculateTimes over all children. Summary times and the child PropertyChanged
 * subscription depend on Model.AutoCalculateSummaryTaskTimes, while progress upkeep and
 * ChildCollectionChanged forwarding are set up in both cases.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Represents a collection of activities. This class handles logic related maintaing
    /// summary start and end times, and summary effort.
    /// </summary>
    public partial class ActivitiesCollection : ObservableCollection<IActivity>, IUIUpdateable
    {

        #region Private fields

        /// <summary>
        /// The activity whose children these are; it is assigned as Parent to BaseActivity children
        /// and passed to CustomProgressCalculation, and UpdateProgressPercent does nothing while it
        /// is null.
        /// </summary>
        IActivity _parent;
        /// <summary>
        /// MaxValue start and MinValue end mean "no children", so the first child's start always
        /// compares earlier and its end always later in UpdateTimes.
        /// </summary>
        DateTime _startTime = DateTime.MaxValue;
        DateTime _endTime = DateTime.MinValue;
        /// <summary>
        /// Starting at MinValue, no child's preferred start is at or before it, so the first
        /// UpdateTimes call falls through to a full RecalculateTimes.
        /// </summary>
        DateTime _prefStartTime = DateTime.MinValue;
        TimeSpan _cumEffort = TimeSpan.Zero;
        /// <summary>
        /// True only while RecalculateTimes runs.
        /// </summary>
        internal bool isRecalculatingTimes;
        IGanttModel _model;
        /// <summary>
        /// -1 marks "not computed yet"; the getter reports it as 0, so the first incremental
        /// average starts from zero.
        /// </summary>
        double _progressPercent;

        IGanttModel Model
        {
            get
            {
                return _model;
            }
        }

        #endregion


        #region Constructor

        public ActivitiesCollection(IActivity parent, IGanttModel model)
        {
            _parent = parent;
            _model = model;
            _progressPercent = -1;
        }

        #endregion

        #region Collection implementation


        /// <summary>
        /// Unsubscribes the cleared children after base.ClearItems. base.ClearItems raises a
        /// Reset with no OldItems, so OnCollectionChanged cannot unsubscribe cleared children.
        /// </summary>
        protected override void ClearItems()
        {

            // The snapshot must be taken before base.ClearItems empties the list, otherwise
            // nothing is left to unsubscribe.
            IActivity[] children = this.ToArray();

            base.ClearItems();

            // Unsubscribe to child start/end times changes
            foreach (IActivity child in children)
            {
                // Count is already 0 here, so each UpdateProgressPercentForChild call sets
                // progress to 0.
                UnsubscribeToChildEvents(child);
            }

        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            base.OnCollectionChanged(e);

            if (e.OldItems != null)
            {
                foreach (IActivity activity in e.OldItems)
                {
                    UnsubscribeToChildEvents(activity);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IActivity activity in e.NewItems)
                {
                    // Count already includes the added items here, which
                    // UpdateProgressPercentForChild relies on when it treats Count - 1 as the
                    // previous size.
                    SubscribeToChildEvents(activity);
                }
            }

            // A Replace leaves Count unchanged, so after the per-item updates the average is
            // recomputed from every child; Replace always leaves at least one item, so Average has
            // input.
            if (e.Action == NotifyCollectionChangedAction.Replace && Model.CustomProgressCalculation == null)
            {
                ProgressPercent = this.Average(child => child.ProgressPercent);
            }

            // Once the last child is removed or the collection is cleared, the summary times go
            // back to the empty sentinels.
            // PreferredStartTime is reset to MaxValue here, while the field starts at MinValue.
            if ((e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset) && Count == 0 &&
                this.Model.AutoCalculateSummaryTaskTimes)
            {
                StartTime = DateTime.MaxValue;
                EndTime = DateTime.MinValue;
                PreferredStartTime = DateTime.MaxValue;
            }
        }


        /// <summary>
        /// Subscribe to events from all children
        /// </summary>
        /// <remarks>
        /// Only needed when we do automatic summary time management
        /// </remarks>
        protected virtual void SubscribeToChildEvents(IActivity activity)
        {

            // Progress is updated before the auto-calculation check, so the average is kept even
            // when summary times are not managed.
            UpdateProgressPercentForChild(activity, true);

            if (activity is BaseActivity)
            {
                ((BaseActivity)activity).Parent = _parent;
            }
            // Always subscribe to child collection changed events; so that we can autocompute
            // progress percent
            activity.ChildCollectionChanged += new NotifyCollectionChangedEventHandler(activity_ChildCollectionChanged);

            // Without automatic times the child PropertyChanged handler is never attached, so
            // later child time, effort and progress changes are not observed.
            if (Model.AutoCalculateSummaryTaskTimes == false)
                return;

            activity.PropertyChanged += new PropertyChangedEventHandler(activity_PropertyChanged);
            activity.AdjustStartTimeForConstraints += new AdjustStartTimeForConstraintsEventHandler(activity_AdjustStartTimeForConstraints);

            // Only a BaseActivity computes its constraints; another IActivity keeps its start.
            BaseActivity baseActivity = activity as BaseActivity;
            // Example: a child starting Monday whose constraints allow Wednesday at the earliest
            // is shifted forward to Wednesday below.
            DateTime constrainedStart = baseActivity != null ? baseActivity.ComputeConstrainedStartTime() : activity.StartTime;
            // Shift if required to accomodate start constraints
            if (activity.StartTime < constrainedStart)
            {
                activity.ShiftForwardTo(constrainedStart);
            }

            // Passing the child as tag lets PartialUpdate widen the summary from this child
            // instead of scanning all children.
            DelayUpdateUtil.TryDelayedUpdate(this, activity);
            // Adding a child counts as its effort changing from zero to its cumulative effort.
            UpdateEffort(TimeSpan.Zero, activity.CumulativeEffort);
        }

        /// <summary>
        /// Unsubscribe to events from all children
        /// </summary>
        protected virtual void UnsubscribeToChildEvents(IActivity activity)
        {
            // Count has already dropped here; see UpdateProgressPercentForChild for how the
            // removed child is taken out of the average.
            UpdateProgressPercentForChild(activity, false);

            if (activity is BaseActivity)
            {
                ((BaseActivity)activity).Parent = null;
            }

            activity.ChildCollectionChanged -= new NotifyCollectionChangedEventHandler(activity_ChildCollectionChanged);

            if (Model.AutoCalculateSummaryTaskTimes == false)
                return;

            activity.PropertyChanged -= new PropertyChangedEventHandler(activity_PropertyChanged);
            activity.AdjustStartTimeForConstraints -= new AdjustStartTimeForConstraintsEventHandler(activity_AdjustStartTimeForConstraints);
            // A null tag makes PartialUpdate run a full recalculation, because removing a child
            // can shrink the range, which the incremental widening in UpdateTimes cannot do.
            DelayUpdateUtil.TryDelayedUpdate(this, null);

            // Removing a child subtracts its whole cumulative effort from the total.
            UpdateEffort(activity.CumulativeEffort, TimeSpan.Zero);
        }

        void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A sender that is not an IActivity arrives as null.
            OnChildPropertyChanged(sender as IActivity, e);
        }

        /// <summary>
        /// Invoked when a child property changes.
        /// </summary>
        protected virtual void OnChildPropertyChanged(IActivity child, PropertyChangedEventArgs e)
        {
            // Time changes are only queued; the summary itself changes later through PartialUpdate
            // with this child as tag.
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime" ||
                e.PropertyName == "PreferredStartTime")
            {
                DelayUpdateUtil.TryDelayedUpdate(this, child);
            }

            if (e.PropertyName == "CumulativeEffort")
            {
                // Requires CumulativeEffort notifications to carry
                // PropertyChangedWithOldValueEventArgs; otherwise the cast throws
                // InvalidCastException. Example: total 10h, child goes from 3h to 5h, giving 10 -
                // 3 + 5 = 12h.
                UpdateEffort((TimeSpan)((PropertyChangedWithOldValueEventArgs)e).OldValue, child.CumulativeEffort);
            }

            // With a custom calculation, progress may depend on effort, so effort changes also
            // trigger a recompute.
            if (e.PropertyName == "ProgressPercent" ||
                (Model.CustomProgressCalculation != null && (e.PropertyName == "Effort" || e.PropertyName == "CumulativeEffort")))
            {
                UpdateProgressPercent();
            }
        }

        private void DelayUpdate(IActivity activity)
        {
            DelayUpdateUtil.TryDelayedUpdate(this, activity);
        }

        /// <summary>
        /// Applies only the difference through the setter, so a notification fires only when the
        /// total really changes.
        /// </summary>
        private void UpdateEffort(TimeSpan oldValue, TimeSpan newValue)
        {
            TimeSpan cumEffort = CumulativeEffort;
            cumEffort -= oldValue;
            cumEffort += newValue;

            CumulativeEffort = cumEffort;
        }

        #endregion

        #region Recalculate times

        /// <summary>
        /// Widens the summary from one child without scanning. A start or preferred start at or
        /// before the summary's, and an end at or after it, is copied directly. Anything else, such
        /// as a child moving inward that may have defined a bound, triggers a full scan. Example:
        /// summary 1..10, child becomes 0..12, which sets 0 and 12 directly; child becomes 2..9,
        /// which triggers a full RecalculateTimes.
        /// </summary>
        private void UpdateTimes(IActivity activity)
        {
            if (Model.AutoCalculateSummaryTaskTimes == false)
                return;

            bool needRecalc = false;

            if (activity.StartTime <= this.StartTime)
            {
                StartTime = activity.StartTime;
            }
            else
            {
                needRecalc = true;
            }

            if (activity.PreferredStartTime <= this.PreferredStartTime)
            {
                PreferredStartTime = activity.PreferredStartTime;
            }
            else
            {
                needRecalc = true;
            }

            // The end is checked only when no full scan is pending, since the scan sets the end
            // anyway.
            if (needRecalc == false)
            {
                if (activity.EndTime >= EndTime)
                {
                    EndTime = activity.EndTime;
                }
                else
                {
                    needRecalc = true;
                }
            }

            if (needRecalc)
            {
                RecalculateTimes();
            }
        }


        /// <summary>
        /// Recalculate start and end times of the current collection.
        /// </summary>
        public void RecalculateTimes()
        {

            if (Model.AutoCalculateSummaryTaskTimes == false)
                return;

            isRecalculatingTimes = true;
                        
            // With no children the summary keeps its current values; the reset to the empty
            // sentinels happens in OnCollectionChanged.
            if (this.Count > 0)
            {
                // Recalculate times from activities
                DateTime earliestStart = DateTime.MaxValue;
                DateTime latestEnd = DateTime.MinValue;
                DateTime earliestPredStart = DateTime.MaxValue;
                foreach (IActivity child in this)
                {
                    if (child.StartTime < earliestStart)
                    {
                        earliestStart = child.StartTime;
                    }

                    if (child.PreferredStartTime < earliestPredStart)
                    {
                        earliestPredStart = child.PreferredStartTime;
                    }
                    
                    if (child.EndTime > latestEnd)
                    {
                        latestEnd = child.EndTime;
                    }
                }

                // All three summary setters run inside one DelayUpdates scope.
                using (new DelayUpdates())
                {
                    StartTime = earliestStart;
                    EndTime = latestEnd;
                    PreferredStartTime = earliestPredStart;
                }
            }

            isRecalculatingTimes = false;
        }

        #endregion

        #region Recalculate Progress

        /// <summary>
        /// Full recompute of progress. Zero children gives 0. Otherwise the custom calculation is
        /// used if set, else the plain mean: children at 20, 40 and 90 give 150 / 3 = 50.
        /// </summary>
        private void UpdateProgressPercent()
        {
            if (_parent == null) return;

            if (Count == 0)
            {
                ProgressPercent = 0;
                return;
            }

            if (Model.CustomProgressCalculation != null)
            {
                ProgressPercent = Model.CustomProgressCalculation(_parent);
                return;
            }
            else
            {
                double totalProg = 0;

                foreach (IActivity child in this)
                {
                    totalProg += child.ProgressPercent;
                }

                ProgressPercent = totalProg / Count;
            }
        }

        private void UpdateProgressPercentForChild(IActivity child, bool added)
        {
            // The custom calculation takes the parent, so it is used only when a parent exists;
            // otherwise the average is adjusted from the previous mean.
            if (Model.CustomProgressCalculation != null && _parent != null)
            {
                ProgressPercent = Model.CustomProgressCalculation(_parent);
                return;
            }

            else
            {
                double totalProg;

                if (added)
                {
                    // Example: mean 50 over 2 children, Count now 3, new child at 80: 50 * 2 + 80
                    // = 180, and 180 / 3 = 60.
                    totalProg = ProgressPercent * (Count - 1);
                    totalProg += child.ProgressPercent;
                    ProgressPercent = totalProg / Count;
                }
                else
                {
                    // Removing the last child gives 0 instead of dividing by zero.
                    if (Count == 0)
                    {
                        ProgressPercent = 0;
                    }
                    else
                    {
                        // Example: mean 60 over 3 children, one at 80 removed, Count now 2: 60 * 3
                        // - 80 = 100, and 100 / 2 = 50.
                        totalProg = ProgressPercent * (Count + 1);
                        totalProg -= child.ProgressPercent;
                        ProgressPercent = totalProg / Count;
                    }
                }
            }
        }

        #endregion

        #region IUIUpdatable Members

        void IUIUpdateable.PartialUpdate(object tag)
        {
            // The tag is the child that was passed to TryDelayedUpdate; a null tag or any
            // non-activity tag falls back to a full recalculation.
            if (tag is IActivity)
            {
                UpdateTimes(tag as IActivity);
            }
            else
            {
                ((IUIUpdateable)this).TotalUpdate();
            }
        }

        void IUIUpdateable.TotalUpdate()
        {
            RecalculateTimes();
        }

        #endregion

        void activity_AdjustStartTimeForConstraints(object sender, AdjustStartTimeEventArgs args)
        {
            OnAdjustStartTimeForConstraints(args);
        }

        void activity_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Forwards the event with the original sender, not this collection.
            OnChildCollectionChanged(sender, e);
        }

    }

    public partial class ActivitiesCollection
    {
        /// <summary>
        /// Gets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime StartTime
        {
            get { return _startTime; }
            internal set
            {
                // Each summary setter raises a notification only on an actual change, which keeps
                // repeated recalculations from flooding listeners.
                if (_startTime != value)
                {
                    _startTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("StartTime"));
                }
            }
        }

        /// <summary>
        /// Gets the preferred start time.
        /// </summary>
        public DateTime PreferredStartTime
        {
            get { return _prefStartTime; }
            internal set
            {
                if (_prefStartTime != value)
                {
                    _prefStartTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("PreferredStartTime"));
                }
            }
        }



        /// <summary>
        /// Gets the end time.
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            internal set
            {
                if (_endTime != value)
                {
                    _endTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("EndTime"));
                }
            }
        }

        /// <summary>
        /// Gets the cumulative effort.
        /// </summary>
        public TimeSpan CumulativeEffort
        {
            get { return _cumEffort; }
            internal set
            {
                if (_cumEffort != value)
                {
                    _cumEffort = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CumulativeEffort"));
                }
            }
        }

        public double ProgressPercent
        {
            get 
            {
                // Hides the -1 "not computed" marker from callers.
                if (_progressPercent == -1)
                    return 0;

                return _progressPercent; 
            }
            internal set
            {
                if (_progressPercent != value)
                {
                    _progressPercent = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ProgressPercent"));
                }
            }
        }


        public event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        protected void OnAdjustStartTimeForConstraints(AdjustStartTimeEventArgs args)
        {
            // Raised with this collection as sender, so listeners receive every child's constraint
            // adjustment from one source.
            if (AdjustStartTimeForConstraints != null)
            {
                AdjustStartTimeForConstraints(this, args);
            }
        }

        public event NotifyCollectionChangedEventHandler ChildCollectionChanged;

        protected void OnChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (ChildCollectionChanged != null)
            {
                ChildCollectionChanged(sender, args);
            }
        }

    }

    public partial class ActivitiesCollection
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this public event first and then the base one, so subscribers to either event see
        /// each summary change.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }

            base.OnPropertyChanged(e);
        }
    }
}

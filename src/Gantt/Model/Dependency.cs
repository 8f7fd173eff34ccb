using System.ComponentModel;
using System;
using MelleRa.Windows.Controls.Gantt.Utils;
namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Represents a dependency between two activities. 
    /// The target activity starts a given Lag period after the source activity starts or finishes.
    /// </summary>
    public partial class Dependency : IActivityDependency, INotifyPropertyChanged, IDisposable, IUIUpdateable
    {

        /// <summary>
        /// Backing delegate for the custom PropertyChanged accessors, which add and remove handlers
        /// with a compare-and-swap.
        /// </summary>
        private PropertyChangedEventHandler _propertyChangedHandler;
        /// <summary>
        /// Re-entrancy guard. Shifting ToActivity raises StartTime changes that come back here
        /// through Activity_PropertyChanged.
        /// </summary>
        private bool ensuringActivityOrder = false;

        #region Constructor

        /// <summary>
        /// Creates a dependency where <paramref name="to"/> will start a given period after <paramref name="from"/> ends.
        /// </summary>
        /// <param name="model">The gantt model.</param>
        /// <param name="from">From activity</param>
        /// <param name="to">To activity</param>
        internal Dependency(IGanttModel model, IActivity from, IActivity to)
            : this(model, from, to, DependencyType.FinishToStart)
        {
        }

        /// <summary>
        /// Creates a dependency where <paramref name="to"/> will start a given period 
        /// after <paramref name="from"/> ends.
        /// </summary>
        /// <param name="model">The gantt model.</param>
        /// <param name="from">From activity</param>
        /// <param name="to">To activity</param>
        /// <param name="type">Type of dependency; start or finish</param>
        internal Dependency(IGanttModel model, IActivity from, IActivity to, DependencyType type)
        {
            // Every property is set before subscribing and before TryUpdate. OnPropertyChanged
            // calls MonitorThisChanges, and assigning Type or Lag here already queues an update.
            Model = model;
            FromActivity = from;
            ToActivity = to;
            Type = type;
            Lag = TimeSpan.Zero;

            // Subscribe to time changes etc of involved activities
            FromActivity.PropertyChanged += Activity_PropertyChanged;
            ToActivity.PropertyChanged += Activity_PropertyChanged;

            // Queues the first order check, unless the model is still being built.
            TryUpdate();
        }
        #endregion

        /// <summary>
        /// Called when the current dependency is removed
        /// </summary>
        public void Dispose()
        {
            // Handlers are detached first, so restoring the preferred start below does not run
            // this dependency's update again.
            FromActivity.PropertyChanged -= Activity_PropertyChanged;
            ToActivity.PropertyChanged -= Activity_PropertyChanged;

            // Drops any queued updates for this dependency, so none runs after disposal.
            DelayUpdateUtil.RemoveUpdates(this);

            // Without this link's constraint, ToActivity is moved back toward its own preferred
            // start.
            Model.ApplyPreferredStartTimeOnActivity(this.ToActivity, this.ToActivity.PreferredStartTime);
        }

        private IGanttModel Model
        {
            get;
            set;
        }

        #region IActivityDependency Members

        /// <summary>
        /// Gets from activity.
        /// </summary>
        /// <value>From activity.</value>
        public IActivity FromActivity
        {
            get
            {
                return _fromActivity;
            }
            private set
            {
                if (_fromActivity != value)
                {
                    _fromActivity = value;
                    OnPropertyChanged("FromActivity");
                }
            }
        }

        /// <summary>
        /// Gets to activity.
        /// </summary>
        /// <value>To activity.</value>
        public IActivity ToActivity
        {
            get
            {
                return _toActivity;
            }
            private set
            {
                if (_toActivity != value)
                {
                    _toActivity = value;
                    OnPropertyChanged("ToActivity");
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of dependency.
        /// </summary>
        /// <value>The type of dependency.</value>
        public DependencyType Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// Gets the lag between the two link site end.
        /// </summary>
        /// <value>The lag.</value>
        public TimeSpan Lag
        {
            get { return _lag; }
            set
            {
                if (_lag != value)
                {
                    _lag = value;
                    OnPropertyChanged("Lag");
                }
            }
        }

        /// <summary>
        /// Gets or sets an object that holds user data.
        /// </summary>
        /// <value>The user data.</value>
        public object Tag
        {
            get { return _tag; }
            set
            {
                if (_tag != value)
                {
                    _tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free add. If another thread replaced the delegate between the read and the
                // swap, CompareExchange returns a different value and the loop tries again with
                // the fresh delegate.
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler currentHandler = _propertyChangedHandler;
                do
                {
                    oldHandler = currentHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)
                        System.Delegate.Combine(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(
                        ref _propertyChangedHandler,
                        newHandler,
                        oldHandler);
                } while (currentHandler != oldHandler);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove.
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler currentHandler = _propertyChangedHandler;
                do
                {
                    oldHandler = currentHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)
                        System.Delegate.Remove(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(
                        ref _propertyChangedHandler,
                        newHandler,
                        oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        protected void OnPropertyChanged(string name)
        {
            if (_propertyChangedHandler != null)
            {
                _propertyChangedHandler(this, new PropertyChangedEventArgs(name));
            }
            // Runs even when there are no subscribers, so Type or Lag changes always queue an
            // order check.
            MonitorThisChanges(name);
        }
        #endregion

        #region Private methods

        private void TryUpdate()
        {
            if (DataBoundGanttModel.IsBuildingModel == false)
            {
                DelayUpdateUtil.TryDelayedUpdate(this, null);
            }
        }

        // Update constraints etc when my properties change
        private void MonitorThisChanges(string propertyName)
        {
            if (propertyName == "Type" || propertyName == "Lag")
            {
                TryUpdate();
            }
        }

        void Activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the times of either end affect this link's constraint. A SortOrder change on
            // the predecessor only changes the successor's displayed predecessor index.
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime")
            {
                TryUpdate();
            }
            else if (sender == FromActivity && e.PropertyName == "SortOrder")
            {
                if (ToActivity is BaseActivity)
                {
                    ((BaseActivity)ToActivity).OnPropertyChanged("PredecessorIndexString");
                }
            }
        }
        #endregion

        #region IUIUpdateable

        /// <summary>
        /// A dependency has no partial state, so any tag leads to a full order check.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            ((IUIUpdateable)this).TotalUpdate();
        }

        void IUIUpdateable.TotalUpdate()
        {
            EnsureActivityOrder();
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0} / {1}; {2}", FromActivity.ActivityName, ToActivity.ActivityName, Type);
        }
    }

    public partial class Dependency : IActivityDependency
    {
        private IActivity _fromActivity;
        private IActivity _toActivity;
        private DependencyType _type;
        private TimeSpan _lag;
        private object _tag;

        /// <summary>
        /// Determines whether new constraints are satisfied if an activity is moved.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="startTime">The start time.</param>
        /// <returns>
        /// 	<c>true</c> if the activity can be moved to the given start time; otherwise, <c>false</c>.
        /// </returns>
        public bool CanMoveActivityTo(IActivity activity, DateTime startTime)
        {
            // Only a move of the successor can break this constraint. Moving the predecessor, or
            // any other activity, is always allowed here.
            if (activity == _toActivity)
            {
                // Make sure new start time satisfies this constraint as well
                DateTime dummy2 = DateTime.MinValue;
                
                // Snaps the requested start to valid working time and gets the matching end into
                // dummy2 for the finish-based types.
                Model.ConvertToValidTimes(startTime, activity.Effort, ref startTime, ref dummy2);

                TimeSpan ts = ComputeErrorTimeSpan(FromActivity.StartTime, FromActivity.EndTime,
                    startTime, dummy2);

                // A negative gap means the proposed position overlaps the predecessor's side of
                // the link.
                if (ts < TimeSpan.Zero)
                {
                    return false;
                }

                // Besides a non-negative gap, the start must also be no earlier than the lag
                // allows.
                DateTime earliest = Model.ConvertToValidStartTime(startTime - ts, Lag, activity.Effort);
                if (startTime < earliest)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Computes the latest to activity start time.
        /// </summary>
        /// <returns></returns>
        public DateTime ComputeLatestToActivityStartTime()
        {
            DateTime dummy = DateTime.MinValue;
            switch (Type)
            {
                case DependencyType.StartToStart:
                    return Model.ConvertToValidStartTime(FromActivity.StartTime,
                        Lag, ToActivity.Effort);
                case DependencyType.FinishToFinish:
                    // Finish-based types work backward from the required finish to a start, using
                    // the successor's effort.
                    dummy = Model.GetStart(FromActivity.EndTime, ToActivity.Effort);
                    return Model.ConvertToValidStartTime(dummy, Lag,
                        ToActivity.Effort);
                case DependencyType.StartToFinish:
                    dummy = Model.GetStart(FromActivity.StartTime, ToActivity.Effort);
                    return Model.ConvertToValidStartTime(dummy, Lag,
                        ToActivity.Effort);
                case DependencyType.FinishToStart:
                default:
                    return Model.ConvertToValidStartTime(FromActivity.EndTime,
                        Lag, ToActivity.Effort);
            }
        }



        /// <summary>
        /// If the successor starts too early it is shifted forward. If it starts later than needed,
        /// the model may pull it back by way of its preferred start.
        /// </summary>
        public void EnsureActivityOrder()
        {
            if (Model.EnforceDependencyConstraints == false || ensuringActivityOrder == true)
                return;
            try
            {
                ensuringActivityOrder = true;

                // Tasks with progress stay in place when the model forbids shifting them. The
                // finally block still clears the guard.
                if (this.Model.CanShiftInProgressTasks == false && ToActivity.ProgressPercent > 0)
                    return;

                TimeSpan ts = ComputeErrorTimeSpan(FromActivity.StartTime, FromActivity.EndTime,
                    ToActivity.StartTime, ToActivity.EndTime);

                DateTime latestToStart = this.ComputeLatestToActivityStartTime();

                if (ToActivity.StartTime < latestToStart)
                {
                    // Ts for ToActivity needs shift forward.
                    // Ts is negative here

                    ts = -ts;
                    if (ts < TimeSpan.Zero)
                    {
                        ts = TimeSpan.Zero;
                    }

                    // ShiftForwardTo raises StartTime changes that lead back to this method; the
                    // ensuringActivityOrder guard stops the recursion.
                    ToActivity.ShiftForwardTo(latestToStart);
                }
                else if (ToActivity.StartTime > latestToStart)
                {
                    // The pull-back is skipped while the model is being built, so loaded start
                    // times are kept as they are.
                    if (!DataBoundGanttModel.IsBuildingModel)
                        this.Model.ApplyPreferredStartTimeOnActivity(this.ToActivity, latestToStart);
                }
            }
            finally
            {
                ensuringActivityOrder = false;
            }
        }

        /// <summary>
        /// Computes the error time span.
        /// </summary>
        /// <param name="fromStart">The from start.</param>
        /// <param name="fromEnd">The from end.</param>
        /// <param name="toStart">The to start.</param>
        /// <param name="toEnd">The to end.</param>
        /// <returns></returns>
        private TimeSpan ComputeErrorTimeSpan(DateTime fromStart, DateTime fromEnd, DateTime toStart, DateTime toEnd)
        {

            // Signed gap between the linked ends chosen by Type. For example, finish-to-start with
            // the predecessor ending at 10:00 and the successor starting at 09:00 gives -1h.
            TimeSpan ts = TimeSpan.Zero;
            switch (Type)
            {
                case DependencyType.StartToStart:
                    ts = toStart - fromStart;
                    break;
                case DependencyType.FinishToFinish:
                    ts = toEnd - fromEnd;
                    break;
                case DependencyType.StartToFinish:
                    ts = toEnd - fromStart;
                    break;
                case DependencyType.FinishToStart:
                default:
                    ts = toStart - fromEnd;
                    break;
            }

            return ts;
        }

    }
}

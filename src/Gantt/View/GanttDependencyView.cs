/*
 * Represents one dependency between two activities as an element whose StartTime and EndTime mark
 * the points in time its line connects. The dependency type decides which end of each activity is
 * used. The constructor subscribes to the dependency and to both activities, recomputing the times
 * on changes and re-raising their vertical-position changes. The element is Visible only when both
 * endpoint activities are visible and the control's optional per-dependency visibility binding
 * also gives Visible. Highlight changes are passed to the owning GanttControl, and Dispose
 * detaches from the same two activities captured at construction.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttDependencyView : FrameworkElement, IGanttControlDependencyView
    {
        /// <summary>
        /// StartActivity and EndActivity are captured here from the dependency, so Dispose later
        /// unsubscribes from these same objects even if the dependency's endpoints change
        /// afterwards.
        /// </summary>
        public GanttDependencyView(IActivityDependency dependency, 
            GanttFlatActivitiesList viewsCollection,
            GanttControl chart)
        {
            Dependency = dependency;

            StartActivity = dependency.FromActivity;
            EndActivity = dependency.ToActivity;
            
            ActivityViewsCollection = viewsCollection;

            // Computes the times before any subscription, replacing the registration-time
            // defaults.
            UpdateTimes();
            dependency.PropertyChanged += dependency_PropertyChanged;

            // Only StartTime and EndTime changes of either activity recompute the times; other
            // activity properties are ignored.
            dependency.FromActivity.PropertyChanged += Activity_PropertyChanged;
            dependency.ToActivity.PropertyChanged += Activity_PropertyChanged;

            // Each activity's vertical move is re-raised as this view's VerticalPositionChanged.
            StartActivity.VerticalPositionChanged += Activity_VerticalPositionChanged;
            EndActivity.VerticalPositionChanged += Activity_VerticalPositionChanged;

            // Must be set before the visibility bindings and UpdateVisibility, because
            // UserSpecifiedVisibility reads GanttControl, and a binding that changes
            // FromVisibility or ToVisibility calls UpdateVisibility at once.
            GanttControl = chart;

            // Each endpoint's IsVisible is turned into a Visibility, and a change on either side
            // re-runs UpdateVisibility.
            Binding vb = new Binding("StartActivity.IsVisible")
                             {
                                 RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                                 Converter = new BoolToVisibilityConverter()
                             };
            SetBinding(FromVisibilityProperty, vb);

            vb = new Binding("EndActivity.IsVisible")
                     {
                         RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                         Converter = new BoolToVisibilityConverter()
                     };
            SetBinding(ToVisibilityProperty, vb);

            // Binds the control's schedule; any change to it recomputes the times through
            // DepPropChanged.
            vb = new Binding("GanttControl.WorkTimeSchedule")
                     {
                         RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                     };
            SetBinding(WorkTimeScheduleProperty, vb);

            // Runs explicitly for the case where both bound visibilities equal the default Visible
            // and no callback fired.
            UpdateVisibility();
        }

        /// <summary>
        /// Unsubscribes every handler attached in the constructor; the bindings stay in place.
        /// </summary>
        public void Dispose()
        {
            Dependency.PropertyChanged -= dependency_PropertyChanged;

            StartActivity.PropertyChanged -= Activity_PropertyChanged;
            EndActivity.PropertyChanged -= Activity_PropertyChanged;

            StartActivity.VerticalPositionChanged -= Activity_VerticalPositionChanged;
            EndActivity.VerticalPositionChanged -= Activity_VerticalPositionChanged;
        }

        void Activity_VerticalPositionChanged(object sender, EventArgs e)
        {
            OnVerticalPositionChanged();
        }

        /// <summary>
        /// Sends one VerticalPositionChanged from this view for each move of either endpoint
        /// activity.
        /// </summary>
        private void OnVerticalPositionChanged()
        {
            if (VerticalPositionChanged != null)
                VerticalPositionChanged(this, EventArgs.Empty);
        }

        public event EventHandler VerticalPositionChanged;

        private WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule),
            typeof(GanttDependencyView),
            new PropertyMetadata(null, DepPropChanged));

        private Visibility ToVisibility
        {
            get { return (Visibility)GetValue(ToVisibilityProperty); }
            set { SetValue(ToVisibilityProperty, value); }
        }

        /// <summary>
        /// Bound to the end activity's IsVisible; a change re-evaluates overall visibility.
        /// </summary>
        internal static readonly DependencyProperty ToVisibilityProperty =
            DependencyProperty.Register("ToVisibility", typeof (Visibility),
            typeof(GanttDependencyView), new PropertyMetadata(Visibility.Visible, VisibilityChangedCallback));

        private Visibility FromVisibility
        {
            get { return (Visibility)GetValue(FromVisibilityProperty); }
            set { SetValue(FromVisibilityProperty, value); }
        }

        /// <summary>
        /// Bound to the start activity's IsVisible; a change re-evaluates overall visibility.
        /// </summary>
        internal static readonly DependencyProperty FromVisibilityProperty =
            DependencyProperty.Register("FromVisibility", typeof(Visibility),
            typeof(GanttDependencyView), new PropertyMetadata(Visibility.Visible, VisibilityChangedCallback));
        private static void VisibilityChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttDependencyView)d).UpdateVisibility();
        }

        /// <summary>
        /// Every source of visibility must be Visible; any Hidden or Collapsed value on any of them
        /// collapses the line.
        /// </summary>
        private void UpdateVisibility()
        {
            if (UserSpecifiedVisibility == Visibility.Visible
                  && ToVisibility == Visibility.Visible
                  && FromVisibility == Visibility.Visible)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Re-read on each UpdateVisibility, so a change in the bound dependency data shows up only
        /// when an endpoint's visibility changes next.
        /// </summary>
        private Visibility UserSpecifiedVisibility
        {
            get {
                    #pragma warning disable
                if (GanttControl.DependencyLineVisibilityBinding != null)
                {
                    // Evaluates the control's binding one-way against the dependency object and
                    // disposes the binder after reading a single value.
                    using (var x = new ValueBinder<Visibility>(Dependency, GanttControl.DependencyLineVisibilityBinding, BindingMode.OneWay))
                    {
                        return x.Value;
                    }
                }
                else return Visibility.Visible;
                #pragma warning restore
            }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttDependencyView),
            new PropertyMetadata(false, IsHighlightedChanged));

        private static void IsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttDependencyView)d).OnIsHighlightedChanged();
        }

        /// <summary>
        /// Passes this view's dependency and its new highlight state to the control.
        /// </summary>
        internal void OnIsHighlightedChanged()
        {
            GanttControl.OnDependencyHighlighted(this.Dependency, IsHighlighted);
        }
        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttDependencyView),
            new PropertyMetadata(false));

        /// <summary>
        /// Called when WorkTimeSchedule changes; it only recomputes the times.
        /// </summary>
        private static void DepPropChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            ((GanttDependencyView)source).UpdateTimes();
        }

        void Activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime")
            {
                UpdateTimes();
            }
        }

        /// <summary>
        /// Any dependency property change, including a change of Type, recomputes the times.
        /// </summary>
        void dependency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateTimes();
        }

        /// <summary>
        /// Chooses which edge of each activity the line joins. For example, with FinishToStart, a
        /// predecessor ending at 10:00 and a successor starting at 12:00 give StartTime 10:00 and
        /// EndTime 12:00.
        /// </summary>
        private void UpdateTimes()
        {
            switch (Dependency.Type)
            {
                case DependencyType.FinishToFinish:
                    StartTime = Dependency.FromActivity.EndTime;
                    EndTime = Dependency.ToActivity.EndTime;
                    break;

                case DependencyType.FinishToStart:
                    StartTime = Dependency.FromActivity.EndTime;
                    EndTime = Dependency.ToActivity.StartTime;
                    break;

                case DependencyType.StartToFinish:
                    StartTime = Dependency.FromActivity.StartTime;
                    EndTime = Dependency.ToActivity.EndTime;
                    break;

                case DependencyType.StartToStart:
                    StartTime = Dependency.FromActivity.StartTime;
                    EndTime = Dependency.ToActivity.StartTime;
                    break;

                // Any type not listed is drawn like FinishToStart.
                default:
                    StartTime = Dependency.FromActivity.EndTime;
                    EndTime = Dependency.ToActivity.StartTime;
                    break;
            }
        }

        public GanttControl GanttControl { get; private set;  }

        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// The default is read once, when the type registers its properties, and the constructor's
        /// UpdateTimes overwrites it.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime),
            typeof(GanttDependencyView),
            new PropertyMetadata(DateTime.UtcNow));

        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime),
            typeof(GanttDependencyView),
            new PropertyMetadata(DateTime.UtcNow));

        public IActivityDependency Dependency { get; private set; }

        #region IDependencyView Members

        public object DataSource
        {
            get { return Dependency; }
        }

        public DependencyType DependencyType
        {
            get { return Dependency.Type; }
        }

        /// <summary>
        /// A milestone endpoint is reported as fixed-shape, at either the end or the start.
        /// </summary>
        bool IDependencyView.IsEndFixedShape
        {
            get { return EndActivity.IsMilestone; }
        }

        bool IDependencyView.IsStartFixedShape
        {
            get { return StartActivity.IsMilestone; }
        }

        /// <summary>
        /// Both vertical adjustments are always zero, so the line meets each row at its unadjusted
        /// position.
        /// </summary>
        Double IDependencyView.StartItemYPosAdjustment
        {
            get { return 0.0; }
        }

        double IDependencyView.EndItemYPosAdjustment
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Row indices are the endpoint activities' current DisplayIndex values, read on each
        /// access.
        /// </summary>
        public int StartRowIndex
        {
            get { return StartActivity.DisplayIndex; }
        }

        public int EndRowIndex
        {
            get { return EndActivity.DisplayIndex; }
        }

        #endregion

        public IActivity StartActivity
        {
            get;
            private set;
        }

        public IActivity EndActivity
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the views collection passed to the constructor.
        /// </summary>
        private GanttFlatActivitiesList ActivityViewsCollection
        {
            get;
            set;
        }

        public override string ToString()
        {
            return string.Format("View Of: {0}", Dependency);
        }
    }
}

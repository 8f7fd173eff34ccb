using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Resources;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// The items control for chart rows.  All <see cref="IDependencyView"/>s will be generated as <see cref="GanttDependencyLine"/>, and other objects as its ItemsSource will be generated as <see cref="GanttTaskItemBar"/>.
    /// </summary>
    public class GanttChartRows : ItemsControl
    {
        #region DependencyProperty
        /// <summary>
        /// The defaults are read once when the class registers, so every instance starts with the
        /// same timestamp and not with the time it was created.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(GanttChartRows), new PropertyMetadata(DateTime.UtcNow, ViewRangeChanged));

        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(GanttChartRows), new PropertyMetadata(DateTime.UtcNow, ViewRangeChanged));

        public static readonly DependencyProperty BaseTimeScaleTypeProperty =
            DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(GanttChartRows), new PropertyMetadata(TimeScaleType.Hours, ViewRangeChanged));

        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(GanttChartRows), new PropertyMetadata(25.0, ViewRangeChanged));

        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChartRows), null);

        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttChartRows), new PropertyMetadata(20.0));
        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="GanttChartRows"/> class.
        /// </summary>
        public GanttChartRows()
        {
            Loaded += new RoutedEventHandler(GanttChartRows_Loaded);
            Unloaded += new RoutedEventHandler(GanttChartRows_Unloaded);
        }

        /// <summary>
        /// The menu is built on Loaded and removed on Unloaded, so between those events
        /// TaskContextMenu and mileStoneItem may be null.
        /// </summary>
        protected virtual void GanttChartRows_Unloaded(object sender, RoutedEventArgs e)
        {
            DestroyTaskContextMenu();

            TaskContextMenu = null;
        }

        protected virtual void GanttChartRows_Loaded(object sender, RoutedEventArgs e)
        {
            TaskContextMenu = CreateTaskContextMenu();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The ancestor is found on first use and then cached. Before the control is in the visual
        /// tree it returns null, and the next call searches again.
        /// </summary>
        GanttBase _gc;
        /// <summary>
        /// Gets the Gantt chart control which this GanttChartRows resides in.
        /// </summary>
        public GanttBase GC
        {
            get
            {
                if (_gc == null)
                {
                    _gc = this.FindAncestor<GanttBase>();
                }
                return _gc;
            }
        }

        /// <summary>
        /// Gets or sets the beginning timestamp of date range indication.  This is a dependency property.
        /// </summary>
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ending timestamp of date range indication.  This is a dependency property.
        /// </summary>
        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the interval type of base time unit.  This is a dependency property.
        /// </summary>
        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            internal set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of base time unit.  This is a dependency property.
        /// </summary>
        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="WorkTimeSchedule"/>. This is a dependency property.
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }
        #endregion

        #region Dependency Callbacks

        static void ViewRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GanttChartRows).OnViewRangeChanged();
        }

        void OnViewRangeChanged()
        {
            // Every change to the range, scale type or unit width comes through here, but the span
            // it computes is not stored or used.
            TimeSpan span = this.EndTime - this.StartTime;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raises the KeyDown event. This method is invoked whenever the KeyDown event is raised on this element, whether raised directly or tunneled to this element.  Marks the Up, Down, PageDown and PageUp keys as handled.
        /// </summary>
        /// <param name="e">Provides data for KeyDown event.</param>    
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Scroll keys are marked handled before the base call, so the items control does not
            // act on them itself.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.PageDown || e.Key == Key.PageUp)
                e.Handled = true;
            base.OnKeyDown(e);
        }
        #endregion

        #region Context menu

        protected virtual ContextMenu CreateTaskContextMenu()
        {
            System.Windows.Controls.ContextMenu cm = new System.Windows.Controls.ContextMenu();

            mileStoneItem = new System.Windows.Controls.MenuItem()
            {
                Header = LocalizedStrings.GetLocalizedString("ConvertToMilestoneString")
            };

            cm.Items.Add(mileStoneItem);

            mileStoneItem.Click += new RoutedEventHandler(mileStoneItem_Click);

            return cm;
        }

        /// <summary>
        /// Only unhooks the click handler. The menu item reference stays set until Loaded builds a
        /// new menu.
        /// </summary>
        protected virtual void DestroyTaskContextMenu()
        {
            if (mileStoneItem != null)
            {
                mileStoneItem.Click -= new RoutedEventHandler(mileStoneItem_Click);
            }
        }

        private System.Windows.Controls.MenuItem mileStoneItem;
        private GanttTaskItemBar _curCMTaskBar;

        /// <summary>
        /// Uses the bar recorded when the menu was last opened. Nothing resets _curCMTaskBar when
        /// the menu closes.
        /// </summary>
        void mileStoneItem_Click(object sender, RoutedEventArgs e)
        {
            if (!_curCMTaskBar.IsMilestone)
                GanttActivityView.ConvertToMilestone(_curCMTaskBar.ActivityView.Activity);
            else
            {
                // Turning a milestone back into a normal task needs the host Gantt control, and
                // this can be null before an ancestor is found.
                GanttActivityView.ConvertToNormalTask(_curCMTaskBar.ActivityView.Activity, GC);
            }
        }

        internal ContextMenu TaskContextMenu
        {
            get;
            set;
        }

        /// <summary>
        /// The milestone item is hidden for parent tasks and for tasks that are read-only in any
        /// way, while its header reflects the task's current state. Handlers of BeforeContextMenu
        /// can cancel the menu or change it before it opens.
        /// </summary>
        internal void ShowContextMenu(GanttTaskItemBar task, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Visibility visible = System.Windows.Visibility.Visible;

            if (task.IsParent)
                visible = System.Windows.Visibility.Collapsed;
            else
                visible = System.Windows.Visibility.Visible;

            if (task.IsMilestone)
            {
                mileStoneItem.Header = (LocalizedStrings.GetLocalizedString("ConvertToNormalTaskString"));
            }
            else
            {
                mileStoneItem.Header = (LocalizedStrings.GetLocalizedString("ConvertToMilestoneString"));
            }

            // This runs after the parent check and can only hide the item, so a read-only setting
            // always wins.
            if (task.IsEffortReadOnly || task.IsTaskReadOnly || task.IsReadOnly)
                visible = System.Windows.Visibility.Collapsed;

            mileStoneItem.Visibility = visible;

            BeforeContextMenuEventArgs args = new BeforeContextMenuEventArgs(this.TaskContextMenu, ContextMenuType.GanttControlTaskBar, task, e);
            GC.OnBeforeContextMenu(args);

            if (!args.Cancel && TaskContextMenu.IsOpenable())
            {
                TaskContextMenu.RefreshSeparatorVisibility();
                // The bar is recorded only when the menu actually opens, so a cancelled request
                // keeps the previous bar.
                _curCMTaskBar = task;
                TaskContextMenu.RefreshContextMenuOffsets(this, e);
                TaskContextMenu.IsOpen = true;
            }
        }

        #endregion
    }
}

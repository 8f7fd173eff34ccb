/*
 * Implements a Gantt control on top of GanttBase that pairs a FlexyTree/FlexyTable on the left
 * with chart rows on the right, and adds weekend shading, dependency views, time-change events and
 * row-position scroll sync. OnApplyTemplate finds the "FlexyTree" template part and binds its
 * FlatItemsSource into FlatTreeItemsSource; the change callback moves a CollectionChanged
 * subscription to the new list, and every list change refreshes display indexes. The FlexyTable
 * arrives later through NotifyFlexyTableLoad or NotifyFlexyTableTemplateApplied, which hides the
 * tree and hooks scroll and key handlers. DependencyListSource reaches DependencyViews through a
 * converter binding, and any replaced view list is disposed. Task edits go through
 * ConvertToValidTimes, where TaskTimeChanging handlers may adjust the times, and then
 * NotifyTimeChange, which raises TaskTimeChanged.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

namespace MelleRa.Windows.Controls.FlexyGantt
{
public class FlexyGantt : GanttBase
{
    public static readonly DependencyProperty CanUserReorderRowsProperty = DependencyProperty.Register("CanUserReorderRows", typeof(bool), typeof(FlexyGantt), new PropertyMetadata(false));
    public static readonly DependencyProperty CustomSourceListViewTemplateProperty = DependencyProperty.Register("CustomSourceListViewTemplate", typeof(ControlTemplate), typeof(FlexyGantt), new PropertyMetadata(null));

    /// <summary>
    /// Set to this instance in the constructor, so the control is reachable through a dependency
    /// property; the getter is private.
    /// </summary>
    public static readonly DependencyProperty SelfProperty = DependencyProperty.Register("Self", typeof(FlexyGantt), typeof(FlexyGantt), new PropertyMetadata(null));

    public static readonly DependencyProperty TreeHeaderContentProperty = DependencyProperty.Register("TreeHeaderContent", typeof(object), typeof(FlexyGantt), new PropertyMetadata("Name"));
    public static readonly DependencyProperty TaskItemTemplateProperty = DependencyProperty.Register("TaskItemTemplate", typeof(DataTemplate), typeof(FlexyGantt), new PropertyMetadata(null));
    public static readonly DependencyProperty TaskItemAdornerTemplateProperty = DependencyProperty.Register("TaskItemAdornerTemplate", typeof(DataTemplate), typeof(FlexyGantt), new PropertyMetadata(null));
    public static readonly DependencyProperty TasksListRowBackgroundTemplateProperty = DependencyProperty.Register("TasksListRowBackgroundTemplate", typeof(ControlTemplate), typeof(FlexyGantt), new PropertyMetadata(null));
    public static readonly DependencyProperty ParentTaskItemTemplateProperty = DependencyProperty.Register("ParentTaskItemTemplate", typeof(DataTemplate), typeof(FlexyGantt), new PropertyMetadata(null));

    /// <summary>
    /// Registered with a change callback and no explicit default. The callback unsubscribes the old
    /// list and subscribes the new one, so only the current list drives display-index refreshes.
    /// </summary>
    public static readonly DependencyProperty FlatTreeItemsSourceProperty = DependencyProperty.Register("FlatTreeItemsSource", typeof(FlatItemsSourceList), typeof(FlexyGantt), new PropertyMetadata(FlatTreeItemsSourceChanged));

        private DataTemplate weekendBGTemplate;
        /// <summary>
        /// Parses the XAML once on first use and caches it, so every weekend range shares one
        /// DataTemplate. The Grid's Width binds to the Width of its data context.
        /// </summary>
        private DataTemplate WeekendBGTemplate
        {
            get
            {
                if (weekendBGTemplate == null)
                {
                    String s = "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" >" +
                    "                                            <Grid Background=\"#AAEAEFF4\" HorizontalAlignment=\"Stretch\" VerticalAlignment=\"Stretch\" Width=\"{Binding Width}\"/>" +
                                              "                                        </DataTemplate>";
                    weekendBGTemplate = (DataTemplate)XamlReader.Load(s);
                }

                return weekendBGTemplate;
            }
        }

        /// <summary>
        /// Builds the chart background ranges that shade weekends; the handler recomputes ranges
        /// for the current view each time it is raised. Example: a view from Friday 10:00 to Monday
        /// 08:00 starts the loop at Friday 00:00 and adds Saturday 00:00 to Sunday 00:00 and Sunday
        /// 00:00 to Monday 00:00; Monday 00:00 is checked but is not a weekend day.
        /// </summary>
        private CustomRangesInfos GetWeekendChartBackgroundRanges()
        {
            CustomRangesInfos custInfos = new CustomRangesInfos();
            custInfos.ProvideRepeatingCustomRanges += (sender, args) =>
            {
                // No range is added when BottomTwoHeaders is empty or its first header is not a
                // day scale.
                if (BottomTwoHeaders.FirstOrDefault() == null ||
                    BottomTwoHeaders.FirstOrDefault().Type != TimeScaleType.Days)
                {
                    return;
                }

                // Starting at midnight of the view start includes a partially visible first day.
                // The loop stops once a day start reaches ViewEndTime, so a trailing partial
                // weekend day is still added.
                for (DateTime start = args.ViewStartTime.Date; start < args.ViewEndTime; start += TimeSpan.FromDays(1))
                {
                    if (start.DayOfWeek == DayOfWeek.Saturday || start.DayOfWeek == DayOfWeek.Sunday)
                    {
                        args.CustomRanges.Add(new CustomRangeInfo(start, start.AddDays(1), WeekendBGTemplate));
                    }
                }
            };
            return custInfos;
        }

        /// <summary>
        /// SetUpFGDepdencyViewBinding runs here, before any template is applied, so DependencyViews
        /// follows DependencyListSource from the start. This also installs weekend shading and
        /// turns off time-range-filtered rows by default.
        /// </summary>
        public FlexyGantt()
        {
            this.DefaultStyleKey = typeof(FlexyGantt);
            this.ForceParentTemplateEvenIfChildless = true;
            this.Self = this;
            this.WorkTimeSchedule = null;
            this.UpdateEndTimeOnMove = true;
            this.SetUpFGDepdencyViewBinding();
            this.CustomChartBackgroundRanges = this.GetWeekendChartBackgroundRanges();
            this.UseTimeRangeFilteredTasksInRows = false;
        }

        public bool UpdateEndTimeOnMove { get; set; }

        public bool ForceParentTemplateEvenIfChildless { get; set; }

    public bool CanUserReorderRows
    {
        get { return (bool)GetValue(CanUserReorderRowsProperty); }
        set { SetValue(CanUserReorderRowsProperty, value); }
    }

    public ControlTemplate CustomSourceListViewTemplate
    {
        get { return (ControlTemplate)GetValue(CustomSourceListViewTemplateProperty); }
        set { SetValue(CustomSourceListViewTemplateProperty, value); }
    }



    private FlexyGantt Self
    {
        get { return (FlexyGantt)GetValue(SelfProperty); }
        set { SetValue(SelfProperty, value); }
    }

        public Binding TaskListBinding { get; set; }
        public Binding ParentTaskListBinding { get; set; }

        public Binding TaskStartTimeBinding { get; set; }
        public Binding TaskEndTimeBinding { get; set; }
        public Binding RowHeightBinding { get; set; }

        public Binding ParentTaskStartTimeBinding { get; set; }
        public Binding ParentTaskEndTimeBinding { get; set; }

        public bool UseTimeRangeFilteredTasksInRows { get; set; }
        public TimeSpan TimeRangeFilteredTasksTimeBuffer { get; set; }
        public event EventHandler<FilterTasksByTimeRangeEventArgs> FilterTasksByTimeRange;
        /// <summary>
        /// Passes GanttChart.ComputedStartTime and ComputedEndTime as the range. Returns null when
        /// no handler is attached, and also when the handlers leave FilteredList unset, because it
        /// starts as null.
        /// </summary>
        internal IEnumerable RaiseFilterTasksByTimeRange(IEnumerable sourceList)
        {
            if (FilterTasksByTimeRange != null)
            {
                FilterTasksByTimeRangeEventArgs args = new FilterTasksByTimeRangeEventArgs(sourceList, GanttChart.ComputedStartTime, GanttChart.ComputedEndTime);
                FilterTasksByTimeRange(this, args);
                return args.FilteredList;
            }
            return null;
        }

    public object TreeHeaderContent
    {
        get { return GetValue(TreeHeaderContentProperty); }
        set { SetValue(TreeHeaderContentProperty, value); }
    }

    public DataTemplate TaskItemTemplate
    {
        get { return (DataTemplate)GetValue(TaskItemTemplateProperty); }
        set { SetValue(TaskItemTemplateProperty, value); }
    }

    public DataTemplate TaskItemAdornerTemplate
    {
        get { return (DataTemplate)GetValue(TaskItemAdornerTemplateProperty); }
        set { SetValue(TaskItemAdornerTemplateProperty, value); }
    }

    public ControlTemplate TasksListRowBackgroundTemplate
    {
        get { return (ControlTemplate)GetValue(TasksListRowBackgroundTemplateProperty); }
        set { SetValue(TasksListRowBackgroundTemplateProperty, value); }
    }

    public DataTemplate ParentTaskItemTemplate
    {
        get { return (DataTemplate)GetValue(ParentTaskItemTemplateProperty); }
        set { SetValue(ParentTaskItemTemplateProperty, value); }
    }

    public FlatItemsSourceList FlatTreeItemsSource
    {
        get { return (FlatItemsSourceList)GetValue(FlatTreeItemsSourceProperty); }
        set { SetValue(FlatTreeItemsSourceProperty, value); }
    }

    /// <summary>
    /// Rebuilds the dependency-view binding on each source change, which can replace
    /// DependencyViews; DependencyViewsChanged disposes the replaced list. It then detaches the old
    /// list before attaching the new one.
    /// </summary>
    private static void FlatTreeItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
            FlexyGantt fg = d as FlexyGantt;
            fg.SetUpFGDepdencyViewBinding();
            if (e.OldValue != null)
            {
                fg.OnFlatTreeItemsSourceCleared(e.OldValue as FlatItemsSourceList);
            }
            if (e.NewValue != null)
            {
                fg.OnFlatTreeItemsSourceSet(e.NewValue as FlatItemsSourceList);
            }

        }

        private void OnFlatTreeItemsSourceCleared(FlatItemsSourceList oldList)
        {
            oldList.CollectionChanged -= flatList_CollectionChanged;
        }

        private void OnFlatTreeItemsSourceSet(FlatItemsSourceList newList)
        {
            // Refreshes at once so indexes match the new list before any CollectionChanged
            // arrives.
            newList.CollectionChanged += flatList_CollectionChanged;
            RefreshDisplayIndex();
        }

        private void flatList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshDisplayIndex();
        }
        /// <summary>
        /// Delegates to the flat list and does nothing while no list is set, for example before the
        /// template supplies a FlexyTree.
        /// </summary>
        protected override void RefreshDisplayIndexOfChildren()
        {
            if (FlatTreeItemsSource != null)
            {
                FlatTreeItemsSource.RefreshDisplayIndexOfChildren();
            }
        }

        public static readonly DependencyProperty OverlappedTasksRenderingOptimizationProperty = DependencyProperty.Register("OverlappedTasksRenderingOptimization", typeof(OverlappedTasksRenderingOptimization), typeof(FlexyGantt), new PropertyMetadata(OverlappedTasksRenderingOptimization.None));

        public OverlappedTasksRenderingOptimization OverlappedTasksRenderingOptimization
        {
            get { return (OverlappedTasksRenderingOptimization)GetValue(OverlappedTasksRenderingOptimizationProperty); }
            set { SetValue(OverlappedTasksRenderingOptimizationProperty, value); }
        }

        public Binding  DependencyLineStartRowItemBinding { get; set; }

        public Binding  DependencyLineEndRowItemBinding { get; set; }

        public Binding  DependencyLineStartItemBinding { get; set; }

        public Binding  DependencyLineEndItemBinding { get; set; }

        public Binding  DependencyLineTypeBinding { get; set; }

        public Binding  DependencyLineIsStartFixedShapeBinding { get; set; }

        public Binding  DependencyLineIsEndFixedShapeBinding { get; set; }

        public Binding  DependencyLineStartItemYPosAdjustmentBinding { get; set; }

        public Binding  DependencyLineEndItemYPosAdjustmentBinding { get; set; }

        public static readonly DependencyProperty DependencyListSourceProperty = DependencyProperty.Register("DependencyListSource", typeof(IEnumerable), typeof(FlexyGantt), new PropertyMetadata(null));

        public IEnumerable DependencyListSource
        {
            get { return (IEnumerable)GetValue(DependencyListSourceProperty); }
            set { SetValue(DependencyListSourceProperty, value); }
        }


        /// <summary>
        /// Binds DependencyViews to this control's own DependencyListSource through
        /// DepListToDepViewListConverter, which receives the control. Each call creates a new
        /// converter and replaces the previous binding.
        /// </summary>
        private void SetUpFGDepdencyViewBinding()
        {
            Binding b = new Binding("DependencyListSource");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new DepListToDepViewListConverter(this);
            this.SetBinding(DependencyViewsProperty, b);
        }
        public static readonly DependencyProperty DependencyViewsProperty = DependencyProperty.Register("DependencyViews", typeof(FGDependencyViewList), typeof(FlexyGantt), new PropertyMetadata(null, DependencyViewsChanged));

        public FGDependencyViewList DependencyViews
        {
            get { return (FGDependencyViewList)GetValue(DependencyViewsProperty); }
            set { SetValue(DependencyViewsProperty, value); }
        }

        /// <summary>
        /// Disposes only the old list; the new value is left as the binding produced it.
        /// </summary>
        private static void DependencyViewsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyViewList oldList = e.OldValue as FGDependencyViewList;
            if (oldList != null)
            {
                oldList.Dispose();
            }
        }


        /// <summary>
        /// Raises DeleteDependencyClicked only. Removing the dependency from DependencyListSource
        /// is left to the handlers.
        /// </summary>
        protected internal virtual void OnDeleteDependencyClicked(DeleteDependencyClickedEventArgs args)
        {
            if (DeleteDependencyClicked != null)
            {
                DeleteDependencyClicked(this, args);
            }
        }

        public event EventHandler<DeleteDependencyClickedEventArgs> DeleteDependencyClicked;

        public FlexyTree FlexyTree { get; private set; }

        private FlexyTable _flexyTable;
        /// <summary>
        /// The setter acts only when the table instance changes. It hides the tree with Opacity 0
        /// rather than removing it, then raises FlexyTableCreated. It expects FlexyTree to have
        /// been found in OnApplyTemplate.
        /// </summary>
        public FlexyTable FlexyTable
        {
            get { return _flexyTable; }
            private set
            {
                if (_flexyTable != value)
                {
                    _flexyTable = value;
                    FlexyTree.Opacity = 0;
                    
                    OnFlexyTableCreated();
                }
            }
        }


        protected override bool CanRaiseTemplateApplied()
        {
            return true;
        }

        private FlexyGanttChartRows FlexyGanttChartRows { get; set; }

        /// <summary>
        /// Returns null until a FlexyTable has notified this control.
        /// </summary>
        protected internal override IGanttTableBase GetGanttTable()
        {
            return FlexyTable;
        }

        public event EventHandler FlexyTableCreated;

        protected virtual void OnFlexyTableCreated()
        {
            if (FlexyTableCreated != null)
            {
                FlexyTableCreated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Binds the tree's FlatItemsSource into FlatTreeItemsSource, so the change callback
        /// subscribes to that list. base.OnApplyTemplate runs before GanttChart is used.
        /// FlexyGanttChartRows is looked up once, on the chart's first Loaded, and kept after that;
        /// row lookups throw until then.
        /// </summary>
        public override void OnApplyTemplate()
    {
        FlexyTree = GetTemplateChild("FlexyTree") as FlexyTree;
        if (FlexyTree != null)
        {
                        Binding b = new Binding("FlatItemsSource");
                        b.Source = FlexyTree;
                        this.SetBinding(FlatTreeItemsSourceProperty, b);

                        FlexyTree.NodeExpansionStateChanged += new NodeExpansionStateChangedEventHandler(FlexyTree_NodeExpansionStateChanged);
        }

            base.OnApplyTemplate();
            GanttChart.Loaded += (sender, e) =>
                {
                    if (FlexyGanttChartRows == null)
                    {
                        FlexyGanttChartRows = GanttChart.GetChild<FlexyGanttChartRows>(true);
                    }
                };
    }

        /// <summary>
        /// Assigns FlexyTable before SetupScrollBarBindings, because that method hooks
        /// LayoutUpdated and KeyUp only when FlexyTable is non-null.
        /// </summary>
        internal void NotifyFlexyTableLoad(FlexyTable flexyTable)
        {
            FlexyTable = flexyTable;
            SetupScrollBarBindings(flexyTable.VerticalScrollBar);
        }

        /// <summary>
        /// Only records the table; scroll-bar and key hooks are added only through
        /// NotifyFlexyTableLoad.
        /// </summary>
        internal void NotifyFlexyTableTemplateApplied(FlexyTable flexyTable)
        {
            FlexyTable = flexyTable;
        }

        /// <summary>
        /// Computes the end as start plus duration, then lets TaskTimeChanging handlers adjust
        /// both. Example: start 09:00 with a duration of 2 hours gives an end of 11:00, and a
        /// handler may change these to 10:00 and 12:00. With no handler, the outputs are the
        /// unadjusted values.
        /// </summary>
        public void ConvertToValidTimes(object dataSource, DateTime startTime, TimeSpan duration, out DateTime adjustedStart, out DateTime computedEnd, TaskTimeChangingType type)
        {
            adjustedStart = startTime;
            computedEnd = adjustedStart + duration;
            OnTaskTimeChanging(dataSource, ref adjustedStart, ref computedEnd, type);
        }

        internal void NotifyTimeChange(object dataSource, DateTime startTime, DateTime endTime, TaskTimeChangingType type)
        {
            OnTaskTimeChanged(dataSource, startTime, endTime, type);
        }


        /// <summary>
        /// Handlers edit the settable StartTime and EndTime of TimesChangingEventArgs. These values
        /// are read back through the derived type into the ref parameters.
        /// </summary>
        protected virtual void OnTaskTimeChanging(object dataSource, ref DateTime start, ref DateTime end, TaskTimeChangingType type)
        {
            if (TaskTimeChanging != null)
            {
                TimesChangingEventArgs args = new TimesChangingEventArgs(dataSource, start, end, type);
                TaskTimeChanging(this, args);
                start = args.StartTime;
                end = args.EndTime;
            }
        }

        public event EventHandler<TimesChangingEventArgs> TaskTimeChanging;

        public event EventHandler<TimesChangeEventArgs> TaskTimeChanged;

        /// <summary>
        /// Reports the final times after a change; this runs through NotifyTimeChange.
        /// </summary>
        protected virtual void OnTaskTimeChanged(object dataSource, DateTime start, DateTime end, TaskTimeChangingType type)
        {
            if (TaskTimeChanged != null)
            {
                TimesChangeEventArgs args = new TimesChangeEventArgs(dataSource, start, end, type);
                TaskTimeChanged(this, args);
            }
        }

        /// <summary>
        /// In Extended mode, Ctrl alone toggles the item in SelectedItems. Any other modifier
        /// state, including Ctrl+Shift, replaces the selection with this single item. Nothing
        /// happens while no table is set.
        /// </summary>
        internal void SelectItem(object item)
        {
            if (FlexyTable != null)
            {
                if (FlexyTable.SelectionMode == DataGridSelectionMode.Extended && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (FlexyTable.SelectedItems.Contains(item))
                    {
                        FlexyTable.SelectedItems.Remove(item);
                    }
                    else
                    {
                        FlexyTable.SelectedItems.Add(item);
                    }
                }
                else
                {
                    FlexyTable.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Expanding or collapsing a node changes the number of visible rows, so the table's
        /// vertical scroll bar is updated.
        /// </summary>
        void FlexyTree_NodeExpansionStateChanged(object sender, NodeExpansionStateChangedEventArgs e)
        {
            if (FlexyTable != null)
            {
                FlexyTable.UpdateVerticalScrollBar();
            }
        }

        /// <summary>
        /// Subscribes to the scroll bar's value and size changes. The table's LayoutUpdated and
        /// KeyUp hooks are added only if FlexyTable is already set.
        /// </summary>
        internal void SetupScrollBarBindings(ScrollBar vertScrollBar)
        {
            vertScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
            vertScrollBar.SizeChanged += VerticalScrollBar_SizeChanged;
            if (FlexyTable != null)
            {
                FlexyTable.LayoutUpdated += GanttTable_LayoutUpdated;
                FlexyTable.AsControl.KeyUp += FlexyTable_KeyUp;
            }
        }

        private void FlexyTable_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+Home with no other modifier resynchronizes the chart with the table.
            if (e.Key == Key.Home && Keyboard.Modifiers == ModifierKeys.Control)
            {
                SyncChartToTableByRowPosition();
            }
        }

        /// <summary>
        /// Makes the base class synchronize by row position, which relies on the
        /// GetMatchingChartRow overloads below.
        /// </summary>
        protected override bool ShouldSyncChartToTableByRowPosition()
        {
            return true;
        }

        /// <summary>
        /// Finds the first TasksListControl under the chart rows and returns the child at index in
        /// its parent panel. The index must lie within that panel's Children. It throws before the
        /// chart has loaded, or when the control's parent is not a Panel.
        /// </summary>
        protected override UIElement GetMatchingChartRow(int index)
        {
            if (FlexyGanttChartRows == null)
            {
                throw new Exception("FlexyGanttChartRows is found to be null. This could happen if the FlexyGantt's template was customized in an unsupported way.");
            }
            TasksListControl tlc = FlexyGanttChartRows.GetChild<TasksListControl>(false);
            Panel parent = VisualTreeHelper.GetParent(tlc) as Panel;
            if (parent == null)
            {
                throw new Exception("Could not find the StackPanel that contains the GanttTaskItemBars. This could happen if the GanttControl's template was customized in an unsupported way.");
            }
            return parent.Children[index];
        }

        /// <summary>
        /// Matches a row by reference equality between each row's DataContext and the given data.
        /// Every child of the panel is cast to TasksListControl. It throws when no row holds that
        /// data.
        /// </summary>
        protected override UIElement GetMatchingChartRow(object flexyNodeData)
        {
            if (FlexyGanttChartRows == null)
            {
                throw new Exception("FlexyGanttChartRows is found to be null. This could happen if the FlexyGantt's template was customized in an unsupported way.");
            }
            TasksListControl tlc = FlexyGanttChartRows.GetChild<TasksListControl>(false);
            Panel parent = VisualTreeHelper.GetParent(tlc) as Panel;
            if (parent == null)
            {
                throw new Exception("Could not find the StackPanel that contains the GanttTaskItemBars. This could happen if the GanttControl's template was customized in an unsupported way.");
            }

            foreach (TasksListControl child in parent.Children)
            {
                if (child.DataContext == flexyNodeData)
                {
                    return child;
                }
            }
            throw new Exception("GetMatchingChartRow called for a row that's not in the chart visual.");
        }
    }
}

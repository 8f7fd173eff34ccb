/*
 * Each instance is one row of a Gantt chart: an ItemsControl that shows a node's tasks as
 * TaskItemControl containers and picks its item source and item template by whether the bound node
 * is a parent row. When the gantt's overlapped-task optimization is not None, containers are
 * grouped into OverlappingBlock lists. OnNewEntityAdded merges a container into the blocks it
 * overlaps, BlockIntact rebuilds chosen blocks, and UpdateMaxOverlappingTasksCount writes the
 * largest block row count back to the FlexyNodeData context. Block work starts once Loaded finds
 * the items panel, then follows collection changes and height changes. A TasksPositionTracker,
 * built from the items source when a cue template is set, decides whether the left and right
 * browse-to-task buttons show and where a click scrolls the chart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Every item container is a TaskItemControl that knows this row. The enclosing FlexyGantt and
    /// GanttChart are found from the parent rows element and cached.
    /// </summary>
    public class TasksListControl : ItemsControl
    {
        /// <summary>
        /// All bindings are wired here. Row height comes from the parent rows element, cue border
        /// height follows this control's own Height, and the parent-type flag, background and
        /// selection brushes come from the data context, so they change whenever the row is given a
        /// new node.
        /// </summary>
        public TasksListControl(FlexyGanttChartRows parent): base()
        {
            this.DefaultStyleKey = typeof(TasksListControl);
            // Stores the control in its own Self dependency property, which gives bindings a
            // property path back to the control.
            Self = this;
            this.parent = parent;
            Binding rowHeightBinding = new Binding("RowHeight");
            rowHeightBinding.Source = parent;
            this.SetBinding(HeightProperty, rowHeightBinding);
            this.HorizontalAlignment = HorizontalAlignment.Stretch;

            rowHeightBinding = new Binding("Height");
            rowHeightBinding.Source = this;
            this.SetBinding(CueBorderHeightProperty, rowHeightBinding);

            // This binding has no Source, so it resolves against the DataContext. A new node
            // therefore reaches IsParentTypeRowChanged and reloads the items and templates.
            Binding isParentTypeBinding = new Binding("IsParentType");
            isParentTypeBinding.Converter = new BoolToIntConverter();
            this.SetBinding(IsParentTypeRowNullableProperty, isParentTypeBinding);

            Binding viewWidthBinding = new Binding("ViewWidth");
            // Reading GanttChart here runs the ancestor lookup during construction, so the parent
            // rows element must already sit under the chart at this point.
            viewWidthBinding.Source = GanttChart;
            this.SetBinding(ViewWidthProperty, viewWidthBinding);

            Binding backgroundBinding = new Binding("TreeViewItem.Background");
            this.SetBinding(Control.BackgroundProperty, backgroundBinding);

            Binding selectionFillOpacityBinding = new Binding("TreeViewItem.SelectionFillOpacity");
            this.SetBinding(TasksListControl.SelectionFillOpacityProperty, selectionFillOpacityBinding);

            Binding selectionFillBinding = new Binding("TreeViewItem.SelectionFill");
            this.SetBinding(TasksListControl.SelectionFillProperty, selectionFillBinding);

            // The handler unsubscribes itself, so the initial block building runs once per
            // control.
            this.Loaded += new RoutedEventHandler(TasksListControl_Loaded);

            Binding taskBarCueBinding = new Binding("TaskBarBrowseToCueLeftTemplate");
            taskBarCueBinding.Source = FlexyGantt;
            this.SetBinding(TaskBarBrowseToCueLeftTemplateProperty, taskBarCueBinding);

            taskBarCueBinding = new Binding("TaskBarBrowseToCueRightTemplate");
            taskBarCueBinding.Source = FlexyGantt;
            this.SetBinding(TaskBarBrowseToCueRightTemplateProperty, taskBarCueBinding);

            // Clearing before binding is the same step the viewport handler repeats to refresh the
            // row background template.
            this.ClearValue(TasksListRowBackgroundTemplateProperty);
            SetTaskBarBackgroundTemplateBinding();

            this.SizeChanged += new SizeChangedEventHandler(TasksListControl_SizeChanged);
            // Each viewport change refreshes cue visibility, cue positions and the background
            // template for this row.
            GanttChart.ViewportTimeRangeChanged += new EventHandler(GanttChart_ViewportTimeRangeChanged);
        }

        /// <summary>
        /// Only a change in height rebuilds the blocks; a width-only change does nothing. ToArray
        /// hands BlockIntact a copy, because BlockIntact removes entries from blocks while walking
        /// the array it was given.
        /// </summary>
        void TasksListControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size s = e.NewSize;
            if (s.Height != e.PreviousSize.Height)
            {
                BlockIntact(blocks.ToArray());
            }
        }

        /// <summary>
        /// The template comes from the FlexyGantt ancestor, not from the data context.
        /// </summary>
        void SetTaskBarBackgroundTemplateBinding()
        {
            Binding taskBarCueBinding = new Binding("TasksListRowBackgroundTemplate");
            taskBarCueBinding.Source = FlexyGantt;
            this.SetBinding(TasksListRowBackgroundTemplateProperty, taskBarCueBinding);
        }

        /// <summary>
        /// Detaches the row from its data. Setting ItemsSource to null empties Items, which reaches
        /// OnItemsChanged as a Reset and clears the blocks whenever the optimization is not None.
        /// </summary>
        public void ClearBindings()
        {
            this.ClearValue(HeightProperty);
            this.ClearValue(ItemsControl.ItemTemplateProperty);
            this.ClearValue(VisibilityProperty);
            this.ClearValue(IsParentTypeRowNullableProperty);
            this.ItemsSource = null;
        }

        /// <summary>
        /// Block building happens only in ShrinkHeight mode. If the presenter has no visual child
        /// yet, its panel has not been generated, so the work waits for the presenter's own Loaded
        /// event.
        /// </summary>
        void TasksListControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= TasksListControl_Loaded;

            if (FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.ShrinkHeight)
            {
                DependencyObject presenter = this.GetChild<ItemsPresenter>(false);
                if (VisualTreeHelper.GetChildrenCount(presenter) > 0)
                {
                    ProcessItemsPresenter(presenter as ItemsPresenter);
                }
                else
                {
                    (presenter as ItemsPresenter).Loaded += new RoutedEventHandler(itemsPresenter_Loaded);
                }
            }
        }

        /// <summary>
        /// Runs at most once per presenter because it unsubscribes before processing.
        /// </summary>
        void itemsPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            ItemsPresenter presenter = sender as ItemsPresenter;
            presenter.Loaded -= itemsPresenter_Loaded;
            ProcessItemsPresenter(presenter);
        }

        /// <summary>
        /// Takes the presenter's first visual child as the items panel and feeds each child through
        /// OnNewEntityAdded, building blocks from the current containers, and then lets each block
        /// compute its indices and height. The foreach casts every panel child to TaskItemControl,
        /// so the panel must hold only those. With no child, only the max count is refreshed.
        /// </summary>
        void ProcessItemsPresenter(ItemsPresenter itemsPresenter)
        {
            if (VisualTreeHelper.GetChildrenCount(itemsPresenter) > 0)
            {
                this.tasksPanel = VisualTreeHelper.GetChild(itemsPresenter, 0) as Panel;
                foreach (TaskItemControl ctrl in this.tasksPanel.Children)
                {
                    OnNewEntityAdded(ctrl);
                }
                ComputeIndicesAndHeight();
            }

            UpdateMaxOverlappingTasksCount();
        }

        /// <summary>
        /// Publishes the largest row count over all blocks, with 1 as the floor. For example,
        /// blocks with row counts 1, 3 and 2 give 3, and an empty block list gives 1. The value is
        /// written only in ShrinkHeight mode and only when the DataContext is a FlexyNodeData.
        /// </summary>
        internal void UpdateMaxOverlappingTasksCount()
        {
            if (FlexyGantt.OverlappedTasksRenderingOptimization != OverlappedTasksRenderingOptimization.ShrinkHeight)
                return;

            int maxRowCount = 1;
            int rowCount;
            foreach (OverlappingBlock block in blocks)
            {
                rowCount = block.GetRowCount();
                maxRowCount = rowCount > maxRowCount ? rowCount : maxRowCount;
            }
            if (this.DataContext is FlexyNodeData)
            {
                (this.DataContext as FlexyNodeData).MaxOverlappingBlocksRowCount = maxRowCount;
            }
        }

        /// <summary>
        /// Recomputes indices and height for every block without regrouping, so it assumes the
        /// grouping is already current.
        /// </summary>
        internal void ComputeIndicesAndHeight()
        {
            foreach (OverlappingBlock block in blocks)
            {
                block.ComputeIndicesAndHeight();
            }
        }

        /// <summary>
        /// Removes the entity from its block and drops the block once it is empty, so no empty
        /// block stays in the list. Returns whether the entity was in the block.
        /// </summary>
        internal bool RemoveEntity(OverlappingBlock block, TaskItemControl entity)
        {
            bool result = block.Entities.Remove(entity);
            if (block.Entities.Count == 0)
            {
                RemoveBlock(block);
            }
            return result;
        }

        internal bool RemoveBlock(OverlappingBlock block)
        {
            return blocks.Remove(block);
        }

        /// <summary>
        /// Regroups the given blocks. It collects their entities, removes the blocks, and re-adds
        /// each entity through OnNewEntityAdded, so entities that no longer overlap split apart and
        /// entities that now touch another block merge with it. For example, a block holding tasks
        /// 8:00–10:00 and 9:00–11:00, after the second moves to 12:00–13:00, becomes two
        /// single-task blocks. An empty array skips the rebuild, but the max count is still
        /// refreshed.
        /// </summary>
        internal void BlockIntact(OverlappingBlock[] blocksList)
        {
            if (blocksList.Length > 0)
            {
                // Flattens all entities of the given blocks into one list, in block order.
                List<TaskItemControl> list = blocksList.SelectMany(b => b.Entities, 
                    (OverlappingBlock b, TaskItemControl e) => e).ToList();
                
                // The old blocks must go first, or OnNewEntityAdded would match each entity
                // against the block it came from and rebuild nothing.
                foreach (OverlappingBlock block in blocksList)
                {
                    blocks.Remove(block);
                }

                {
                    List<OverlappingBlock> newBlocks = new List<OverlappingBlock>();
                    OverlappingBlock block;
                    foreach (TaskItemControl entity in list)
                    {
                        block = OnNewEntityAdded(entity);
                        // Several entities can land in the same block. The Contains check keeps
                        // each block once, so ComputeIndicesAndHeight runs once per resulting
                        // block.
                        if (!newBlocks.Contains(block))
                        {
                            newBlocks.Add(block);
                        }
                    }
                    foreach (OverlappingBlock block1 in newBlocks)
                    {
                        block1.ComputeIndicesAndHeight();
                    }
                }
            }

            UpdateMaxOverlappingTasksCount();
        }

        /// <summary>
        /// Returns the first block that overlaps the entity when checked with the flag set to
        /// false, or null when none does. The list order decides which block wins when several
        /// match.
        /// </summary>
        internal OverlappingBlock GetIntersectingBlock(TaskItemControl entity)
        {
            OverlappingBlock block = null;
            foreach (OverlappingBlock b in this.blocks)
            {
                if (b.IsOverlapping(entity, false))
                {
                    block = b;
                    break;
                }
            }
            return block;
        }

        /// <summary>
        /// Same test as GetIntersectingBlock, but collects every matching block. The list is empty
        /// when none overlaps.
        /// </summary>
        internal List<OverlappingBlock> GetIntersectingBlocks(TaskItemControl entity)
        {
            List<OverlappingBlock> overlappingBlocks = new List<OverlappingBlock>();
            foreach (OverlappingBlock b in this.blocks)
            {
                if (b.IsOverlapping(entity, false))
                {
                    overlappingBlocks.Add(b);
                }
            }
            return overlappingBlocks;
        }

        /// <summary>
        /// Places an entity into the block structure and returns the block that now holds it. No
        /// overlap gives a new block of its own, one overlap adds it to that block, and two or more
        /// overlaps merge all of them into one new block. For example, blocks A{t1} and B{t2} with
        /// a new t3 that overlaps both become C{t3, t1, t2}, and A and B are removed.
        /// </summary>
        internal OverlappingBlock OnNewEntityAdded(TaskItemControl entity)
        {
            List<OverlappingBlock> overlappingBlocks = new List<OverlappingBlock>();
            OverlappingBlock newEntityBlock = null;

            foreach (OverlappingBlock b in this.blocks)
            {
                if (b.IsOverlapping(entity, true))
                {
                    overlappingBlocks.Add(b);
                }
            }
            if (overlappingBlocks.Count == 0)
            {
                newEntityBlock = new OverlappingBlock(entity);
                this.blocks.Add(newEntityBlock);
            }
            else if (overlappingBlocks.Count == 1)
            {
                overlappingBlocks[0].AddEntity(entity);
                newEntityBlock = overlappingBlocks[0];
            }
            else
            {
                newEntityBlock = new OverlappingBlock(entity);
                // The loop walks the separate overlappingBlocks list, so removing from blocks
                // inside it is allowed.
                foreach (OverlappingBlock block in overlappingBlocks)
                {
                    foreach (TaskItemControl e in block.Entities)
                    {
                        newEntityBlock.AddEntity(e);
                    }
                    blocks.Remove(block);
                }
                blocks.Add(newEntityBlock);
            }

            return newEntityBlock;
        }

        /// <summary>
        /// The row's current grouping of task containers. It is built by OnNewEntityAdded,
        /// regrouped by BlockIntact, and cleared on Reset.
        /// </summary>
        private List<OverlappingBlock> blocks = new List<OverlappingBlock>();

        private FlexyGanttChartRows parent;
        /// <summary>
        /// The lookup is cached once it is found. A null result is looked up again on the next
        /// read.
        /// </summary>
        private Gantt.GanttChart _gchart;
        public Gantt.GanttChart GanttChart
        {
            get
            {
                if (_gchart == null)
                {
                    _gchart = this.parent.FindAncestor<Gantt.GanttChart>();
                }
                return _gchart;
            }
        }
        /// <summary>
        /// Found and cached the same way as the chart, from the parent rows element's ancestors.
        /// </summary>
        private FlexyGantt _fgantt;
        protected internal FlexyGantt FlexyGantt
        {
            get
            {
                if (_fgantt == null)
                {
                    _fgantt = this.parent.FindAncestor<FlexyGantt>();
                }
                return _fgantt;
            }
        }

        public FlexyGanttChartRows ParentContainer
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// Holds this control itself, and is set once in the constructor.
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self",
            typeof(TasksListControl), typeof(TasksListControl), new PropertyMetadata(null));

        public TasksListControl Self
        {
            get
            {
                return (TasksListControl)GetValue(SelfProperty);
            }
            private set
            {
                SetValue(SelfProperty, value);
            }
        }

        public static readonly DependencyProperty SelectionFillOpacityProperty =
                DependencyProperty.Register("SelectionFillOpacity",
                typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty SelectionFillProperty = DependencyProperty.Register("SelectionFill",
                typeof(System.Windows.Media.Brush), typeof(TasksListControl), new PropertyMetadata(null));

        /// <summary>
        /// Bound in the constructor to the chart's ViewWidth.
        /// </summary>
        public static readonly DependencyProperty ViewWidthProperty =
                DependencyProperty.Register("ViewWidth",
                typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));
        public double ViewWidth
        {
            get
            {
                return (double)GetValue(ViewWidthProperty);
            }
            set
            {
                SetValue(ViewWidthProperty, value);
            }
        }

        /// <summary>
        /// Only the left cue template has a change callback. Setting it rebuilds the position
        /// tracker; a change to the right template alone does not.
        /// </summary>
        public static readonly DependencyProperty TaskBarBrowseToCueLeftTemplateProperty =
            DependencyProperty.Register("TaskBarBrowseToCueLeftTemplate",
            typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(CueTemplatePropertyChanged));

        public static readonly DependencyProperty TaskBarBrowseToCueRightTemplateProperty =
            DependencyProperty.Register("TaskBarBrowseToCueRightTemplate",
            typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(null));

        public static readonly DependencyProperty TasksListRowBackgroundTemplateProperty =
            DependencyProperty.Register("TasksListRowBackgroundTemplate",
            typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(null));

        public ControlTemplate TaskBarBrowseToCueLeftTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(TaskBarBrowseToCueLeftTemplateProperty);
            }
            set
            {
                SetValue(TaskBarBrowseToCueLeftTemplateProperty, value);
            }
        }
        public ControlTemplate TaskBarBrowseToCueRightTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(TaskBarBrowseToCueRightTemplateProperty);
            }
            set
            {
                SetValue(TaskBarBrowseToCueRightTemplateProperty, value);
            }
        }
        public ControlTemplate TasksListRowBackgroundTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(TasksListRowBackgroundTemplateProperty);
            }
            set
            {
                SetValue(TasksListRowBackgroundTemplateProperty, value);
            }
        }

        /// <summary>
        /// Stored as an int with a -1 default and fed through BoolToIntConverter. IsParentTypeRow
        /// is true only when the value is 1, and every change reloads the row's items and
        /// templates.
        /// </summary>
        public static readonly DependencyProperty IsParentTypeRowNullableProperty =
            DependencyProperty.Register("IsParentTypeRowNullable",
            typeof(int), typeof(TasksListControl), new PropertyMetadata(-1, IsParentTypeRowChanged));

        public bool IsParentTypeRow
        {
            get
            {
                return IsParentTypeRowNullable == 1;
            }
        }

        int IsParentTypeRowNullable
        {
            get
            {
                return (int)GetValue(IsParentTypeRowNullableProperty);
            }
            set
            {
                SetValue(IsParentTypeRowNullableProperty, value);
            }
        }

        /// <summary>
        /// The property is registered on TasksListControl, so the source is expected to be one.
        /// </summary>
        static void IsParentTypeRowChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs args)
        {
            (source as TasksListControl).UpdateItemsSourceAndTemplates();
        }

        /// <summary>
        /// Does nothing until the DataContext is a FlexyNodeData. It then binds ItemTemplate to the
        /// parent rows element's parent or normal task template and, when FlexyGantt has a row
        /// height binding, replaces the height binding with a copy of it. After that it chooses
        /// ItemsSource and rebuilds the cue tracker.
        /// </summary>
        void UpdateItemsSourceAndTemplates()
        {
            if (this.DataContext == null || !(this.DataContext is FlexyNodeData))
                return;

            if (IsParentTypeRow)
            {
                Binding parentTaskTmplBinding = new Binding("ParentTaskItemTemplate");
                parentTaskTmplBinding.Source = parent;
                this.SetBinding(ItemsControl.ItemTemplateProperty, parentTaskTmplBinding);
            }
            else
            {
                Binding taskTmplBinding = new Binding("TaskItemTemplate");
                taskTmplBinding.Source = parent;
                this.SetBinding(ItemsControl.ItemTemplateProperty, taskTmplBinding);
            }

            FlexyNodeData data = this.DataContext as FlexyNodeData;

            if (FlexyGantt.RowHeightBinding != null)
            {                
                Binding b = FlexyTable.CreateRowHeightBindingCopy(FlexyGantt.RowHeightBinding);
                this.SetBinding(HeightProperty, b);
            }

            // The source is chosen from data.IsParentType directly, while the template above
            // follows the converted IsParentTypeRow value.
            if (data.IsParentType)
            {
                if (parent.ParentTaskListBinding != null)
                {
                    // The list binding is evaluated against the node's Data. Value is read once
                    // here and the binder is disposed right after, so this call sets ItemsSource
                    // from the value it has at this moment.
                    ValueBinder<IEnumerable> vb = new ValueBinder<IEnumerable>(data.Data, parent.ParentTaskListBinding,
                        BindingMode.OneWay);
                    if (!FlexyGantt.UseTimeRangeFilteredTasksInRows)
                    {
                        this.ItemsSource = vb.Value;
                    }
                    else
                    {
                        // In time-range mode the raw list is wrapped together with the parent-task
                        // start and end bindings and the FlexyGantt instance.
                        this.ItemsSource = new TimeRangeFilteredItems(FlexyGantt, vb.Value, 
                            parent.ParentTaskStartTimeBinding, parent.ParentTaskEndTimeBinding);
                    }
                    vb.Dispose();
                }
                else
                {
                    // Without a list binding, the node's own data object becomes the only item, so
                    // the row shows a single bar for the node itself.
                    List<object> list = new List<object>();
                    list.Add(data.Data);
                    this.ItemsSource = list;
                }
            }
            else
            {
                if (parent.TaskListBinding != null)
                {
                    ValueBinder<IEnumerable> vb = new ValueBinder<IEnumerable>(data.Data, parent.TaskListBinding,
                        BindingMode.OneWay);
                    if (!FlexyGantt.UseTimeRangeFilteredTasksInRows)
                    {
                        this.ItemsSource = vb.Value;
                    }
                    else
                    {
                        // Same wrapping as for parent rows, but with the normal task start and end
                        // bindings.
                        this.ItemsSource = new TimeRangeFilteredItems(FlexyGantt, vb.Value, 
                            parent.TaskStartTimeBinding, parent.TaskEndTimeBinding);
                    }
                    vb.Dispose();
                }
                else
                {
                    List<object> list = new List<object>();
                    list.Add(data.Data);
                    this.ItemsSource = list;
                }
            }
            // Must run after ItemsSource is set, because the tracker is built from ItemsSource.
            InitBrowseToCueTracker();
        }

        /// <summary>
        /// The left cue sits at the scroll viewer's horizontal offset, and the right cue sits 30
        /// units inside the viewport's right edge. For example, offset 400 with viewport width 1000
        /// gives left 400 and right 1370.
        /// </summary>
        void GanttChart_ViewportTimeRangeChanged(object sender, EventArgs e)
        {
            UpdateBrowseToTaskCuesStates();
            BrowseToCueLeft = GanttChart.ScrollViewerElement.HorizontalOffset;
            BrowseToCueRight = BrowseToCueLeft + GanttChart.ScrollViewerElement.ViewportWidth - 30;
            // re-compute task bar background
            this.ClearValue(TasksListRowBackgroundTemplateProperty);
            SetTaskBarBackgroundTemplateBinding();
        }

        /// <summary>
        /// Keeps the blocks in step with the items whenever the optimization is not None. New
        /// containers are merged in and their blocks regrouped, and removed items have their
        /// containers taken out of blocks and those blocks regrouped. A Reset drops all blocks. The
        /// max count is refreshed at the end in every case.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.None)
                return;

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                List<OverlappingBlock> blocks = new List<OverlappingBlock>();
                TaskItemControl entity;
                OverlappingBlock block;
                foreach (object o in e.NewItems)
                {
                    // A container may not exist yet for a newly added item. Such items are skipped
                    // here and are not placed into any block by this call.
                    entity = this.ItemContainerGenerator.ContainerFromItem(o) as TaskItemControl;
                    if (entity == null)
                    {
                        continue;
                    }
                    block = OnNewEntityAdded(entity);
                    if (!blocks.Contains(block))
                    {
                        blocks.Add(block);
                    }
                }
                // Regrouping the touched blocks also computes their indices and height. The call
                // is made even when no container was found, which then only refreshes the max
                // count.
                BlockIntact(blocks.ToArray());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                List<OverlappingBlock> blocksUpdated = new List<OverlappingBlock>();
                foreach (object oldItem in e.OldItems)
                {
                    foreach (OverlappingBlock block in this.blocks)
                    {
                        // Containers are matched to the removed item by DataContext, because the
                        // item itself is no longer in Items.
                        var result = block.Entities.FirstOrDefault(e1 => e1.DataContext == oldItem);
                        if (result != null)
                        {
                            block.Entities.Remove(result);
                            if (!blocksUpdated.Contains(block))
                            {
                                blocksUpdated.Add(block);
                                break;
                            }
                        }
                    }
                }
                BlockIntact(blocksUpdated.ToArray());
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Blocks are cleared without rebuilding; they fill again only through later Add
                // changes, SizeChanged or the Loaded processing.
                this.blocks.Clear();
            }

            UpdateMaxOverlappingTasksCount();
        }

        /// <summary>
        /// Each generated container is given this row as its owner.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TaskItemControl(this);
        }

        /// <summary>
        /// ItemContainerAdded is raised before the base preparation runs, so handlers receive the
        /// container before the item is applied to it.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            TaskItemControl ctrl = element as TaskItemControl;
            if (ItemContainerAdded != null)
            {
                ItemContainerAdded(this, new TasksListControlChildEventArgs(ctrl));
            }
            base.PrepareContainerForItemOverride(element, item);
        }

        /// <summary>
        /// ItemContainerRemoved is raised only after the base clearing has run.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            if (ItemContainerRemoved != null)
            {
                ItemContainerRemoved(this, new TasksListControlChildEventArgs(element as TaskItemControl));
            }
        }

        public event EventHandler<TasksListControlChildEventArgs> ItemContainerAdded;
        public event EventHandler<TasksListControlChildEventArgs> ItemContainerRemoved;

        /// <summary>
        /// Bound in the constructor to this control's Height. The other cue border properties keep
        /// their defaults unless set from outside this class.
        /// </summary>
        public static readonly DependencyProperty CueBorderHeightProperty =
                DependencyProperty.Register("CueBorderHeight",
                typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ConnectorCueBorderVisibilityProperty =
                DependencyProperty.Register("ConnectorCueBorderVisibility",
                typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty CueBorderCanvasLeftProperty =
                DependencyProperty.Register("CueBorderCanvasLeft",
                typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty CueBorderCanvasTopProperty =
                DependencyProperty.Register("CueBorderCanvasTop",
                typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty CueBorderWidthProperty =
                DependencyProperty.Register("CueBorderWidth",
                typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ResizeCueVisibilityProperty =
                DependencyProperty.Register("ResizeCueVisibility",
                typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

        public double CueBorderHeight
        {
            get
            {
                return (double)GetValue(CueBorderHeightProperty);
            }
            set
            {
                SetValue(CueBorderHeightProperty, value);
            }
        }
        public Visibility ConnectorCueBorderVisibility
        {
            get
            {
                return (Visibility)GetValue(ConnectorCueBorderVisibilityProperty);
            }
            set
            {
                SetValue(ConnectorCueBorderVisibilityProperty, value);
            }
        }
        public double CueBorderCanvasLeft
        {
            get
            {
                return (double)GetValue(CueBorderCanvasLeftProperty);
            }
            set
            {
                SetValue(CueBorderCanvasLeftProperty, value);
            }
        }
        public double CueBorderCanvasTop
        {
            get
            {
                return (double)GetValue(CueBorderCanvasTopProperty);
            }
            set
            {
                SetValue(CueBorderCanvasTopProperty, value);
            }
        }
        public double CueBorderWidth
        {
            get
            {
                return (double)GetValue(CueBorderWidthProperty);
            }
            set
            {
                SetValue(CueBorderWidthProperty, value);
            }
        }

        public Visibility ResizeCueVisibility
        {
            get { return (Visibility)GetValue(ResizeCueVisibilityProperty); }
            set { SetValue(ResizeCueVisibilityProperty, value); }
        }

        public Border ResizeCueBorder { get; private set; }

        private Panel tasksPanel;

        /// <summary>
        /// Every template part is optional. Handlers and localized tooltips are attached only to
        /// the cue buttons that the template actually contains.
        /// </summary>
        public override void OnApplyTemplate()
        {
            this.ResizeCueBorder = this.GetTemplateChild("ResizeCueBorder") as Border;

            this.BrowseToTaskCueLeft = this.GetTemplateChild("BrowseToTaskCueLeft") as Button;
            this.BrowseToTaskCueRight = this.GetTemplateChild("BrowseToTaskCueRight") as Button;
            if (this.BrowseToTaskCueLeft != null)
            {
                this.BrowseToTaskCueLeft.MouseEnter += BrowseToTaskCue_MouseEnter;
                this.BrowseToTaskCueLeft.MouseLeave += BrowseToTaskCue_MouseLeave;
                this.BrowseToTaskCueLeft.Click += BrowseToTaskCue_Click;
                ToolTipService.SetToolTip(this.BrowseToTaskCueLeft, LocalizedStrings.GetLocalizedString("ScrollsToPrevHiddenTask"));
            }
            if (this.BrowseToTaskCueRight != null)
            {
                this.BrowseToTaskCueRight.MouseEnter += BrowseToTaskCue_MouseEnter;
                this.BrowseToTaskCueRight.MouseLeave += BrowseToTaskCue_MouseLeave;
                this.BrowseToTaskCueRight.Click += BrowseToTaskCue_Click;
                ToolTipService.SetToolTip(this.BrowseToTaskCueRight, LocalizedStrings.GetLocalizedString("ScrollsToNextHiddenTask"));
            }
        }

        /// <summary>
        /// Hovering shows the cue button at full opacity; leaving or clicking it drops it back to
        /// 0.5.
        /// </summary>
        void BrowseToTaskCue_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Button).Opacity = 1.0;
        }

        void BrowseToTaskCue_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Button).Opacity = 0.5;
        }

        /// <summary>
        /// The left cue anchors the chart at the tracker's next task start before VisualStartTime,
        /// the right cue at the next one after VisualEndTime, and then scrolls there. This uses
        /// _tracker without a null check.
        /// </summary>
        void BrowseToTaskCue_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).Opacity = 0.5;
            if (sender == this.BrowseToTaskCueLeft)
            {
                GanttChart.AnchorTime = _tracker.GetNextTaskStartTimeLeft(GanttChart.VisualStartTime);
            }
            else
            {
                GanttChart.AnchorTime = _tracker.GetNextTaskStartTimeRight(GanttChart.VisualEndTime);
            }
            GanttChart.ScrollToAnchorTime();
        }

        private Button BrowseToTaskCueLeft { get; set; }
        private Button BrowseToTaskCueRight { get; set; }

        /// <summary>
        /// These two flags gate the context menu. A mouse move arms processDown, a right-button
        /// press turns that into processUp and clears processDown, and the right-button release
        /// shows the menu only if processUp is set, then clears it. A right click with no move over
        /// the row since the last right press shows no menu.
        /// </summary>
        private bool processDown = false;
        private bool processUp = false;

        /// <summary>
        /// Selects the row's data item in FlexyGantt before the base handling.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.FlexyGantt.SelectItem(this.DataContext);
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            processDown = true;
            base.OnMouseMove(e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                if (processDown)
                {
                    processUp = true;
                }

                // The press is marked handled before the base call, so it does not bubble to
                // ancestors as unhandled.
                e.Handled = true;
                base.OnMouseRightButtonDown(e);
            }
            finally
            {
                processDown = false;
            }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                if (processUp)
                {
                    ParentContainer.ShowContextMenu(this, e);
                }
                base.OnMouseRightButtonUp(e);
            }
            finally
            {
                processUp = false;
            }
        }

        #region Browse to task cue, continued

        /// <summary>
        /// Answers the before and after queries and finds the next task start. It is created only
        /// by InitBrowseToCueTracker.
        /// </summary>
        private TasksPositionTracker _tracker;

        Visibility BrowseToTaskCueRightVisibility
        {
            get
            {
                return (Visibility)GetValue(BrowseToTaskCueRightVisibilityProperty);
            }
            set
            {
                SetValue(BrowseToTaskCueRightVisibilityProperty, value);
            }
        }

        Visibility BrowseToTaskCueLeftVisibility
        {
            get
            {
                return (Visibility)GetValue(BrowseToTaskCueLeftVisibilityProperty);
            }
            set
            {
                SetValue(BrowseToTaskCueLeftVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Updated on each viewport change from the scroll offset.
        /// </summary>
        public double BrowseToCueLeft
        {
            get
            {
                return (double)GetValue(BrowseToCueLeftProperty);
            }
            set
            {
                SetValue(BrowseToCueLeftProperty, value);
            }
        }

        public double BrowseToCueRight
        {
            get
            {
                return (double)GetValue(BrowseToCueRightProperty);
            }
            set
            {
                SetValue(BrowseToCueRightProperty, value);
            }
        }

        public static readonly DependencyProperty BrowseToTaskCueRightVisibilityProperty =
                DependencyProperty.Register("BrowseToTaskCueRightVisibility",
                typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty BrowseToTaskCueLeftVisibilityProperty =
                DependencyProperty.Register("BrowseToTaskCueLeftVisibility",
                typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty BrowseToCueLeftProperty =
        DependencyProperty.Register("BrowseToCueLeft",
        typeof(double), typeof(TasksListControl), new PropertyMetadata((double)0));

        public static readonly DependencyProperty BrowseToCueRightProperty =
                DependencyProperty.Register("BrowseToCueRight",
                typeof(double), typeof(TasksListControl), new PropertyMetadata((double)0));

        static void CueTemplatePropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs args)
        {
            TasksListControl ctrl = source as TasksListControl;            
            ctrl.InitBrowseToCueTracker();
        }

        /// <summary>
        /// When either cue template is set, any old tracker is disposed and a new one is built, but
        /// only for non-parent rows that have an ItemsSource. A parent row or a null source leaves
        /// the disposed instance in the field. When both templates are null, the existing tracker
        /// is only disposed.
        /// </summary>
        void InitBrowseToCueTracker()
        {
            if (this.TaskBarBrowseToCueLeftTemplate != null || this.TaskBarBrowseToCueRightTemplate != null)
            {
                if (_tracker != null)
                {
                    _tracker.Dispose();
                }

                if (!this.IsParentTypeRow && this.ItemsSource != null)
                {
                    // The tracker always uses FlexyGantt.TaskStartTimeBinding, whatever list
                    // binding produced the items.
                    _tracker = new TasksPositionTracker(FlexyGantt, this.ItemsSource, FlexyGantt.TaskStartTimeBinding);
                }
            }
            else
            {
                if (_tracker != null)
                {
                    _tracker.Dispose();
                }
            }
        }

        /// <summary>
        /// Each cue is visible only when a cue template is set, a tracker exists, and the tracker
        /// reports tasks past the visible end for the right cue or before the visible start for the
        /// left cue. Otherwise it is collapsed.
        /// </summary>
        private void UpdateBrowseToTaskCuesStates()
        {
            this.BrowseToTaskCueRightVisibility = (this.TaskBarBrowseToCueLeftTemplate != null && _tracker != null && _tracker.AreTasksAvailableAfter(GanttChart.VisualEndTime)) ?
                Visibility.Visible : Visibility.Collapsed;

            this.BrowseToTaskCueLeftVisibility = (this.TaskBarBrowseToCueRightTemplate != null && _tracker != null && _tracker.AreTasksAvailableBefore(GanttChart.VisualStartTime)) ?
                Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Passes a changed task time to the tracker and refreshes cue visibility. Without a
        /// tracker the change is ignored, and the item argument is not read.
        /// </summary>
        internal void UpdateItemForCue(object item, DateTime newValue, DateTime oldValue)
        {
            if (_tracker != null)
            {
                _tracker.UpdateTimes(newValue, oldValue);
                UpdateBrowseToTaskCuesStates();
            }
        }
        #endregion
    }
}

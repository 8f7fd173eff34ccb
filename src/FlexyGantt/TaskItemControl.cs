/*
 * Draws one task bar on a gantt row canvas and turns mouse drags and key presses into time changes
 * for the bound task. The constructor binds the view start, end and time-unit width from the row
 * container, and UpdateBindings binds StartTime and EndTime to the task content. A change to any
 * of these reaches OnRecomputeLocation through DelayUpdateUtil and TotalUpdate, which turns times
 * into CanvasLeft and BarWidth. Thumbs found on the first mouse enter feed ShiftTracker or a
 * FlexyTaskResizeTracker, and finished resizes write new times back and report them through
 * FlexyGantt.NotifyTimeChange. In ShrinkHeight mode, the overlap blocks touched before and after a
 * drag are handed back to the parent list control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.FlexyGantt;


namespace MelleRa.Windows.Controls.FlexyGantt 
{
    /// <summary>
    /// Renders task items and handles movement, length changes
    /// and overlap computations.
    /// </summary>
    public class TaskItemControl 
        : ContentControl, IUIUpdateable
    {
        #region private fields

        /// <summary>
        /// The list control that created this item, set once in the constructor and used for
        /// overlap blocks, cue borders and the row container bindings.
        /// </summary>
        private TasksListControl _parent;
        /// <summary>
        /// Filled on first access by the ParentContainer getter.
        /// </summary>
        private FlexyGanttChartRows _parentContainer;
        private GanttChart _ganttChart;
        private FlexyGantt _flexyGantt;

        /// <summary>
        /// Thumb handlers are attached on the first mouse enter only; clearing this flag stops a
        /// second subscription.
        /// </summary>
        private bool firstMouseEnter = true;
        /// <summary>
        /// processDown is set by any mouse move and cleared at each right-button press. processUp
        /// records that a move came before that press, so the right-button release knows whether to
        /// open the context menu.
        /// </summary>
        private bool processDown;
        private bool processUp;
        /// <summary>
        /// First visual child of the parent list's ItemsPresenter, found in the constructor.
        /// </summary>
        private Panel tasksPanel;
        /// <summary>
        /// Cleared by a change to the view start, end or unit width, so the next recompute skips
        /// resetting overlap blocks. TotalUpdate sets it back to true afterwards, so only that one
        /// recompute is affected.
        /// </summary>
        private bool needBlockUpdate = true;
        /// <summary>
        /// Set by the Loaded handler; until then OnRecomputeLocation leaves overlap blocks alone.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Exists only from a resize thumb's DragStarted to its DragCompleted; OnRecomputeLocation
        /// reads it when deciding on an overlap reset.
        /// </summary>
        private FlexyTaskResizeTracker _resizeTracker;
        /// <summary>
        /// Horizontal and vertical changes summed over the DragDelta events of the current drag,
        /// reset to zero at each drag start.
        /// </summary>
        private double currentDelta;
        private double currentDeltaY;
        /// <summary>
        /// Overlap block that intersected this bar when a drag or resize began. It is kept only in
        /// ShrinkHeight mode and released in EndUpdateOverlapTasks.
        /// </summary>
        private OverlappingBlock currentBlock;
        /// <summary>
        /// True while UpdateBindings attaches the StartTime binding, so the value that binding
        /// first pulls in is not reported to UpdateItemForCue as a move.
        /// </summary>
        private bool initingSTBinding;
        #endregion

        #region properties

        /// <summary>
        /// Gets the <see cref="TasksListControl"/> which creates
        /// and manage this control.
        /// </summary>
        public TasksListControl ParentListControl
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// Finds the nearest FlexyGanttChartRows ancestor lazily. A null result is not cached, so
        /// the search repeats until the control sits in a tree that has one.
        /// </summary>
        private FlexyGanttChartRows ParentContainer
        {
            get
            {
                if (_parentContainer == null)
                {
                    _parentContainer =
                        Extensions.FindAncestor<FlexyGanttChartRows>(this);
                }

                return _parentContainer;
            }
        }

        /// <summary>
        /// Same lazy ancestor lookup for the enclosing GanttChart; it stays null outside a chart,
        /// which makes OnRecomputeLocation return early.
        /// </summary>
        internal GanttChart GanttChart
        {
            get
            {
                if (_ganttChart == null)
                {
                    _ganttChart =
                        Gantt.Utils.Extensions.FindAncestor<GanttChart>(this);
                }

                return _ganttChart;
            }
        }

        /// <summary>
        /// Lazy lookup of the enclosing FlexyGantt. The drag-completed handlers use the _flexyGantt
        /// field directly, so they rely on this getter having run earlier, for example through the
        /// selection made at drag start.
        /// </summary>
        internal FlexyGantt FlexyGantt
        {
            get 
            {
                if (_flexyGantt == null)
                {
                    _flexyGantt =
                        Extensions.FindAncestor<FlexyGantt>(this);
                }
                
                return _flexyGantt;
            }
        }

        /// <summary>
        /// gets or sets the bar width.
        /// </summary>
        public double BarWidth
        {
            get { return (double)GetValue(BarWidthProperty); }
            set { SetValue(BarWidthProperty, value); }
        }

        /// <summary>
        /// Left edge in pixels computed from StartTime before any clipping to the visible range.
        /// GetShiftRectBounds compares CanvasLeft with it to find how much was cut off.
        /// </summary>
        internal double OriginalLeft { get; set; }

        /// <summary>
        /// Unclipped width from the same recompute; the end-resize drag measures its proposed width
        /// from this value instead of from BarWidth.
        /// </summary>
        internal double OriginalWidth { get; set; }

        /// <summary>
        /// Gets or sets the left edge of the bar, where the X-coordinate are is
        /// synchronized with the underlying canvas.
        /// </summary>
        public double CanvasLeft
        {
            // Written by OnRecomputeLocation and may be clipped. It is -10 for a bar outside the
            // view.
            get { return (double)GetValue(CanvasLeftProperty); }
            set { SetValue(CanvasLeftProperty, value); }
        }

        /// <summary>
        /// Gets or sets the top edge of the bar, where the X-coordinate are is
        /// synchronized with the underlying canvas.
        /// </summary>
        public double CanvasTop
        {
            get { return (double)GetValue(CanvasTopProperty); }
            set { SetValue(CanvasTopProperty, value); }
        }

        /// <summary>
        /// Gets or sets the internal height of the bar.
        /// </summary>
        public double InternalHeight
        {
            get { return (double)GetValue(InternalHeightProperty); }
            set { SetValue(InternalHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the templage of the adorners that will be 
        /// displayed for multiple selection.
        /// </summary>
        public DataTemplate AdornerTemplate
        {
            get { return (DataTemplate)GetValue(AdornerTemplateProperty); }
            set { SetValue(AdornerTemplateProperty, value); }
        }

        #endregion

        /// <summary>
        /// Initializes an instance of the <see cref="TaskItemControl"/> class.
        /// </summary>
        /// <param name="parent"></param>
        public TaskItemControl(TasksListControl parent)
        {
            // The constructor needs the parent's ItemsPresenter to already hold its panel as first
            // visual child; the as-cast leaves tasksPanel null if that child is not a Panel.
            this.DefaultStyleKey = typeof(TaskItemControl);

            _parent = parent;
            ItemsPresenter parentPresenter =
                    _parent.GetChild<ItemsPresenter>(false);

            tasksPanel = VisualTreeHelper.GetChild(parentPresenter, 0) as Panel;

            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

            // These three bindings all run ViewTimeChangedCallback, so a scroll or zoom on the row
            // container recomputes the bar's location without an overlap reset.
            Binding viewStartTimeBinding = new Binding("StartTime");
            viewStartTimeBinding.Source = _parent.ParentContainer;
            SetBinding(ViewStartTimeProperty, viewStartTimeBinding);

            Binding viewEndTimeBinding = new Binding("EndTime");
            viewEndTimeBinding.Source = _parent.ParentContainer;
            SetBinding(ViewEndTimeProperty, viewEndTimeBinding);

            Binding timeUnitWidthBinding = new Binding("BaseTimeUnitWidth");
            timeUnitWidthBinding.Source = _parent.ParentContainer;
            SetBinding(BaseTimeUnitWidthProperty, timeUnitWidthBinding);

            Binding HeightBinding = new Binding("Height");
            HeightBinding.Source = _parent;
            SetBinding(HeightProperty, HeightBinding);

            // CanvasTop must be set before the InternalHeight binding below, because its converter
            // subtracts the top margin twice. With a height of 30 and the default margin of 2, the
            // bar gets an internal height of 26.
            CanvasTop = MarginForBars;

            Binding internalHeightBinding = new Binding("Height");
            internalHeightBinding.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            internalHeightBinding.Converter = new HeightToInternalHeightConverter(this);
            SetBinding(InternalHeightProperty, internalHeightBinding);

            AdornerTemplate = new DataTemplate();

            Loaded += new RoutedEventHandler(TaskItemControl_Loaded);
        }

        /// <summary>
        /// Turns the templated parent's Height into the bar's inner height by subtracting CanvasTop
        /// once above and once below. It works one way only: writing back throws
        /// NotSupportedException.
        /// </summary>
        private class HeightToInternalHeightConverter
            : IValueConverter
        {
            private TaskItemControl TIC { get; set; }

            public HeightToInternalHeightConverter(TaskItemControl tic)
            {
                TIC = tic;
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The cast throws if the bound value is not a boxed double.
                double heightValue = (double)value;

                return (heightValue - TIC.CanvasTop * 2);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Thumb lookup waits for the first mouse enter. If no thumbs are found then, the lookup is
        /// not tried again, because the flag is already cleared.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (firstMouseEnter)
            {
                firstMouseEnter = false;
                HookupThumbs();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            ProcessLeftMouseDown();
        }

        /// <summary>
        /// Used by a left click and by the start of every drag or resize, so the row is selected in
        /// FlexyGantt before anything moves. The parent list control's data context is passed, not
        /// this task's.
        /// </summary>
        private void ProcessLeftMouseDown()
        {
            FlexyGantt.SelectItem(ParentListControl.DataContext);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Any movement arms processDown for the right-button logic below.
            processDown = true;
            base.OnMouseMove(e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                // The context menu is armed only if the pointer moved at least once before this
                // press. The finally clears processDown, so each later press needs a fresh move.
                // Marking the event handled keeps ancestors from reacting to it.
                if (processDown)
                {
                    processUp = true;
                }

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
                // Shows the row container's context menu for this bar only when the press armed
                // processUp. The flag is cleared whatever happens, so each press allows at most
                // one menu.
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

        /// <summary>
        /// The drag, end-resize and start-resize thumbs are assigned by HookupThumbs; any of them
        /// stays null if the template lacks it.
        /// </summary>
        private Thumb DragThumb { get; set; }

        private Thumb TaskResizeThumb { get; set; }

        private Thumb TaskStartResizeThumb { get; set; }

        private ContentPresenter AdornerPresenter { get; set; }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Null when the template has no ContentPresenter named adornerPresenter.
            AdornerPresenter = GetTemplateChild("adornerPresenter") as ContentPresenter;            
            base.OnApplyTemplate();
        }

        private void TaskItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The adorner binding is set on Loaded, when the FlexyGantt ancestor used as its
            // source can be found.
            InitAdornerBinding();

            isLoaded = true;
        }

        private void HookupThumbs()
        {
            // Collects every Thumb under this control and matches the names dragthumb, resizethumb
            // and resizestartthumb regardless of case. When several thumbs share a name, the last
            // one wins. Both resize thumbs share one DragStarted handler, which tells them apart
            // by sender.
            List<Thumb> thumbs = new List<Thumb>();
            this.GetChildren<Thumb>(ref thumbs, false, false);

            if (thumbs.Count > 0)
            {
                foreach (Thumb t in thumbs)
                {
                    if (t.Name.ToLower() == "dragthumb")
                    {
                        DragThumb = t;

                    }
                    else if (t.Name.ToLower() == "resizethumb")
                    {
                        TaskResizeThumb = t;
                    }
                    else if (t.Name.ToLower() == "resizestartthumb")
                    {
                        TaskStartResizeThumb = t;
                    }
                }

                if (DragThumb != null)
                {
                    DragThumb.DragStarted +=
                    new DragStartedEventHandler(DragThumb_DragStarted);
                    DragThumb.DragDelta +=
                        new DragDeltaEventHandler(DragThumb_DragDelta);
                    DragThumb.DragCompleted +=
                        new DragCompletedEventHandler(DragThumb_DragCompleted);
                }

                if (TaskResizeThumb != null)
                {
                    TaskResizeThumb.DragStarted +=
                    new DragStartedEventHandler(TaskResizeThumb_DragStarted);
                    TaskResizeThumb.DragDelta +=
                        new DragDeltaEventHandler(TaskResizeThumb_DragDelta);
                    TaskResizeThumb.DragCompleted +=
                        new DragCompletedEventHandler(TaskResizeThumb_DragCompleted);
                }

                if (TaskStartResizeThumb != null)
                {
                    TaskStartResizeThumb.DragStarted +=
                    new DragStartedEventHandler(TaskResizeThumb_DragStarted);
                    TaskStartResizeThumb.DragDelta +=
                        new DragDeltaEventHandler(TaskStartResizeThumb_DragDelta);
                    TaskStartResizeThumb.DragCompleted +=
                        new DragCompletedEventHandler(TaskStartResizeThumb_DragCompleted);
                }
            }
        }

        private void InitAdornerBinding()
        {
            // Binds AdornerTemplate to FlexyGantt's TaskItemAdornerTemplate through
            // DataTemplateConverter. OnRecomputeLocation clears and rebuilds this binding whenever
            // that template is set.
            Binding b = new Binding("TaskItemAdornerTemplate");
            b.Source = FlexyGantt;
            b.Converter = new DataTemplateConverter();
            SetBinding(AdornerTemplateProperty, b);
        }

        private Popup ResizeInfoPopup
        {
            get
            {
                // The popup belongs to the enclosing GanttChart and is shared by its bars; it is
                // null without a chart ancestor.
                if (this.GanttChart != null)
                    return this.GanttChart.ResizeInfoPopup;

                return null;
            }
        }

        private Border ResizeCueBorder
        {
            get
            {
                // The cue border belongs to the parent list control and is shared by every bar in
                // it.
                if (ParentListControl != null)
                    return ParentListControl.ResizeCueBorder;

                return null;
            }
        }

        private void TaskResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Starts an end or start resize. It selects the row, creates the tracker, lays the cue
            // border over the current bar, opens the info popup and records the overlap block.
            ProcessLeftMouseDown();

            _resizeTracker =
                new FlexyTaskResizeTracker(this);

            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = BarWidth;
                Canvas.SetLeft(ResizeCueBorder, CanvasLeft);
                Canvas.SetTop(ResizeCueBorder, CanvasTop);
                ResizeCueBorder.Height = InternalHeight;
            }

            if (ResizeInfoPopup != null)
            {
                Popup p = ResizeInfoPopup;
                double x = 0;
                // The popup sits 100 pixels left of the edge being dragged. With CanvasLeft 200
                // and BarWidth 80, it is at 180 for the end thumb and at 100 for the start thumb.
                // Only y is transformed into chart coordinates; the horizontal offset keeps the
                // untransformed x.
                if (sender == TaskResizeThumb)
                {
                    x = CanvasLeft + BarWidth - 100;
                }
                else
                {
                    x = CanvasLeft - 100;
                }
                
                double y = this.ActualHeight + 10;
                Point pos = this.TransformToVisual(this.GanttChart).Transform(new Point(x, y));

                p.HorizontalOffset = x;
                p.VerticalOffset = pos.Y;
                // The tracker becomes the popup's data context, so the popup's bindings resolve
                // against it during the drag.
                p.DataContext = _resizeTracker;
                p.IsOpen = true;
            }

            // The drag starts with no accumulated offset; both delta handlers add to this value.
            currentDelta = 0;
            ParentListControl.ResizeCueVisibility = Visibility.Visible;
            this.Focus();

            BeginUpdateOverlapTasks();
        }

        private void TaskResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The cue border and tracker update only while the resized bar would not have negative
            // width. With BarWidth 40, a summed delta of -30 gives a cue width of 10, while -50
            // leaves both at their last valid state. The tracker gets OriginalWidth plus the
            // delta, so a bar cut off at the view edge resizes from its full width.
            currentDelta += e.HorizontalChange;
            if (this.ResizeCueBorder != null)
            {
                if (BarWidth + currentDelta >= 0)
                {
                    this.ResizeCueBorder.Width = BarWidth + currentDelta;
                }
            }
            if (BarWidth + currentDelta >= 0)
            {
                _resizeTracker.ResizeTo(this.OriginalWidth + currentDelta);
            }
        }

        private void TaskStartResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Moving the start edge by the summed delta shifts the cue border's left edge and
            // narrows it by the same amount, keeping its right edge fixed. CanvasLeft 100,
            // BarWidth 60 and a delta of 20 give a cue starting at 120 with width 40. A delta
            // above BarWidth is ignored.
            currentDelta += e.HorizontalChange;
            if (this.ResizeCueBorder != null)
            {
                if (BarWidth - currentDelta >= 0)
                {
                    Canvas.SetLeft(this.ResizeCueBorder, CanvasLeft + currentDelta);
                    this.ResizeCueBorder.Width = BarWidth - currentDelta;
                }
            }

            if (BarWidth - currentDelta >= 0)
            {
                // The tracker receives the proposed left edge in canvas pixels.
                _resizeTracker.ResizeStartTo(this.CanvasLeft + currentDelta);
            }
        }

        private void TaskResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (!e.Canceled)
            {
                // On a drag that was not cancelled, the end becomes StartTime plus the tracker's
                // proposed duration and is reported as ResizeAtEnd.
                EndTime = StartTime + _resizeTracker.ProposedDuration;

                this._flexyGantt.NotifyTimeChange(
                    this.DataContext,
                    this.StartTime,
                    this.EndTime,
                    TaskTimeChangingType.ResizeAtEnd);
            }

            // Cancelled or not, the popup and cue are hidden and the tracker is dropped. The
            // remembered overlap block updates its time length before EndUpdateOverlapTasks lays
            // the blocks out again.
            if (ResizeInfoPopup != null)
                this.ResizeInfoPopup.IsOpen = false;
            ParentListControl.ResizeCueVisibility = Visibility.Collapsed;

            _resizeTracker = null;

            if (currentBlock != null)
                currentBlock.UpdateTimeLength();

            EndUpdateOverlapTasks();
        }

        private void TaskStartResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (!e.Canceled)
            {
                // The end time is saved first and assigned again after the new start, so the bar
                // keeps its end while the start moves, even if setting StartTime on an IActivity
                // shifted the end through its binding. Both assignments run inside one
                // DelayUpdates scope.
                DateTime oldEndTime = this.EndTime;

                using (new DelayUpdates())
                {
                    this.StartTime = _resizeTracker.ProposedStart;
                    this.EndTime = oldEndTime;
                }

                this._flexyGantt.NotifyTimeChange(
                    this.DataContext,
                    this.StartTime,
                    this.EndTime,
                    TaskTimeChangingType.ResizeAtStart);
            }

            if (ResizeInfoPopup != null)
                this.ResizeInfoPopup.IsOpen = false;
            ParentListControl.ResizeCueVisibility = Visibility.Collapsed;

            _resizeTracker = null;

            if (currentBlock != null)
                currentBlock.UpdateTimeLength();

            EndUpdateOverlapTasks();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape cancels the thumb that is dragging. If more than one reports dragging, the
            // start-resize thumb wins over the drag thumb, which wins over the end-resize thumb.
            if (e.Key == Key.Escape)
            {
                Thumb t = null;
                if (TaskResizeThumb != null && TaskResizeThumb.IsDragging)
                    t = TaskResizeThumb;
                if (DragThumb != null && DragThumb.IsDragging)
                    t = DragThumb;
                if (TaskStartResizeThumb != null && TaskStartResizeThumb.IsDragging)
                    t = TaskStartResizeThumb;

                if (t != null)
                {
                    t.CancelDrag();
                    e.Handled = true;
                }
            }

            // Arrow keys are marked handled before the base call, so they reach ancestors as
            // already handled.
            if (e.Key == Key.Right || e.Key == Key.Left ||
                e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        private void DragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Starts a move. It selects the row and gives ShiftTracker the grab point in this
            // control's coordinates, adding the thumb's vertical position inside the control to
            // the drag's vertical offset.
            ProcessLeftMouseDown();

            Thumb t = sender as Thumb;
            Point pos = t.TransformToVisual(this).Transform(new Point(0, 0));

            ShiftTracker.Global.StartTracking(
                this, e.HorizontalOffset, e.VerticalOffset + pos.Y);

            currentDelta = currentDeltaY = 0;
            this.Focus();

            BeginUpdateOverlapTasks();
        }

        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Offsets are summed and passed on as totals, so ShiftTracker always gets the full
            // displacement since the drag began.
            currentDelta += e.HorizontalChange;
            currentDeltaY += e.VerticalChange;
            ShiftTracker.Global.MouseMovedTo(
                currentDelta, currentDeltaY);
        }

        private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // ShiftTracker is told whether the drag was cancelled; the overlap blocks are laid out
            // again in either case.
            ShiftTracker.Global.EndTracking(e.Canceled);
            EndUpdateOverlapTasks();
        }

        private void BeginUpdateOverlapTasks()
        {
            // Only in ShrinkHeight mode, this remembers the block the bar is in before it moves,
            // so the block it leaves can be laid out again when the drag ends.
            if (FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.ShrinkHeight)
            {
                currentBlock = _parent.GetIntersectingBlock(this);
            }
        }

        private void EndUpdateOverlapTasks()
        {
            // Lays out the block remembered at drag start again, then every block the bar
            // intersects now. Outside ShrinkHeight mode it does nothing.
            if (FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.ShrinkHeight)
            {
                if (currentBlock != null)
                {
                    _parent.BlockIntact(new OverlappingBlock[] { currentBlock });
                    currentBlock = null;
                }

                List<OverlappingBlock> blocks = _parent.GetIntersectingBlocks(this);
                if (blocks != null && blocks.Count > 0)
                {
                    _parent.BlockIntact(blocks.ToArray());
                }
            }
        }

        /// <summary>
        /// Called when the content of a <see cref="T:System.Windows.Controls.ContentControl"/>
        /// changes.
        /// </summary>
        /// <param name="oldContent">The old value of the Content 
        /// property.</param>
        /// <param name="newContent">The new value of the Content 
        /// property.</param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            UpdateBindings();
        }

        private void UpdateBindings()
        {
            Binding taskStartTimeBinding;
            Binding taskEndTimeBinding;

            // For non-parent rows both container bindings are required and a missing one throws.
            // For parent rows a null binding is skipped, and that time keeps its previous value.
            if (!_parent.IsParentTypeRow)
            {
                if (_parent.ParentContainer.TaskStartTimeBinding == null)
                    throw new System.Exception("TaskStartTimeBinding is not set.");
                if (_parent.ParentContainer.TaskEndTimeBinding == null)
                    throw new System.Exception("TaskEndTimeBinding is not set.");

                taskStartTimeBinding = _parent.ParentContainer.TaskStartTimeBinding;
                taskEndTimeBinding = _parent.ParentContainer.TaskEndTimeBinding;
            }
            else
            {
                taskStartTimeBinding = _parent.ParentContainer.ParentTaskStartTimeBinding;
                taskEndTimeBinding = _parent.ParentContainer.ParentTaskEndTimeBinding;
            }

            using (new DelayUpdates())
            {
                if (taskStartTimeBinding != null)
                {
                    // Each binding copies the container binding's path, converter and mode but
                    // takes this control's content as source, so every bar reads its own task.
                    Binding newStartBinding = new Binding();
                    newStartBinding.Path = taskStartTimeBinding.Path;
                    newStartBinding.Converter = taskStartTimeBinding.Converter;
                    newStartBinding.Source = this.Content;
                    newStartBinding.Mode = taskStartTimeBinding.Mode;
                    // The finally clears the flag even if SetBinding throws, so later start
                    // changes are reported again.
                    initingSTBinding = true;

                    try
                    {
                        this.SetBinding(StartTimeProperty, newStartBinding);
                    }
                    finally
                    {
                        initingSTBinding = false;
                    }
                }

                if (taskEndTimeBinding != null)
                {
                    Binding newEndBinding = new Binding();
                    newEndBinding.Path = taskEndTimeBinding.Path;
                    newEndBinding.Converter = taskEndTimeBinding.Converter;
                    newEndBinding.Source = this.Content;
                    newEndBinding.Mode = taskEndTimeBinding.Mode;

                    this.SetBinding(EndTimeProperty, newEndBinding);
                }
            }
        }

        #region Global Properties mirrored from the parentContainer

        /// <summary>
        /// Gets or sets the viewable start time, mirrored from the 
        /// parentContainer.
        /// </summary>
        public DateTime ViewStartTime
        {
            get { return (DateTime)GetValue(ViewStartTimeProperty); }
            set { SetValue(ViewStartTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the viewable end time, mirrored from the parentContainer.
        /// </summary>
        public DateTime ViewEndTime
        {
            get { return (DateTime)GetValue(ViewEndTimeProperty); }
            set { SetValue(ViewEndTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of base time unit, mirrored from the parentContainer.
        /// </summary>
        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }
        #endregion

        #region Start/End time

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set
            {
                // When the content is an IActivity, the value goes to its PreferredStartTime and
                // StartTime, not to the dependency property. That property then changes only if
                // the binding made in UpdateBindings carries the new value back.
                if(this.Content is IActivity)
                {
                    ((IActivity)this.Content).PreferredStartTime = value;
                    ((IActivity)this.Content).StartTime = value;
                }
                else
                {
                    this.SetValue(StartTimeProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }
        #endregion

        #region Static callbacks
        private static void ViewTimeChangedCallback(
            DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            TaskItemControl tic = source as TaskItemControl;
            // Clearing needBlockUpdate makes the recompute caused by a view change only reposition
            // the bar. The cast assumes the source is a TaskItemControl.
            tic.needBlockUpdate = false;
            DelayUpdateUtil.TryDelayedUpdate(tic, null);
        }

        private static void TimeChangedCallback
            (DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            TaskItemControl tic = source as TaskItemControl;
            // Every start or end change requests a recompute.
            DelayUpdateUtil.TryDelayedUpdate(tic, null);

            // Start changes outside binding setup are also passed to the parent list with their
            // new and old values for the cue.
            if (args.Property == StartTimeProperty && !tic.initingSTBinding)
            {
                tic.ParentListControl.UpdateItemForCue(
                    tic.DataContext, 
                    (DateTime)args.NewValue, 
                    (DateTime)args.OldValue);
            }
        }
        #endregion

        #region DependencyProperty definitions

        #region DependencyProperties

        /// <summary>
        /// Identifies the BarWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty BarWidthProperty =
            DependencyProperty.Register("BarWidth", typeof(double), typeof(TaskItemControl), new System.Windows.PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the CanvasLeft dependency property.
        /// </summary>
        public static readonly DependencyProperty CanvasLeftProperty =
            DependencyProperty.Register("CanvasLeft", typeof(double), typeof(TaskItemControl), new System.Windows.PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the CanvasTop dependency property.
        /// </summary>
        public static readonly DependencyProperty CanvasTopProperty =
            DependencyProperty.Register("CanvasTop", typeof(double), typeof(TaskItemControl), new System.Windows.PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the InternalHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty InternalHeightProperty =
            DependencyProperty.Register("InternalHeight", typeof(double), typeof(TaskItemControl), new System.Windows.PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the AdornerTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty AdornerTemplateProperty =
            DependencyProperty.Register("AdornerTemplate", typeof(DataTemplate), typeof(TaskItemControl), null);
        #endregion

        #region Baseline bindings
        /// <summary>
        /// Identifies the ViewStartTime dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewStartTimeProperty =
            DependencyProperty.Register(
            "ViewStartTime", typeof(DateTime), typeof(TaskItemControl),
            new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(ViewTimeChangedCallback)));

        /// <summary>
        /// Identifies the ViewEndTime dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewEndTimeProperty =
            DependencyProperty.Register(
            "ViewEndTime", typeof(DateTime), typeof(TaskItemControl),
            new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(ViewTimeChangedCallback)));

        /// <summary>
        /// Identifies the BaseTimeUnitWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register(
            "BaseTimeUnitWidth", typeof(double), typeof(TaskItemControl),
            new PropertyMetadata(0.0, new PropertyChangedCallback(ViewTimeChangedCallback)));
        #endregion

        #region Start/End dependency properties

        /// <summary>
        /// Identifies the StartTime dependency property.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register(
            "StartTime", typeof(DateTime), typeof(TaskItemControl),
            new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(TimeChangedCallback)));

        /// <summary>
        /// Identifies the EndTime dependency property.
        /// </summary>
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register(
            "EndTime", typeof(DateTime), typeof(TaskItemControl),
            new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(TimeChangedCallback)));

        #endregion

        #endregion

        #region Recompute location

        /// <summary>
        /// Occurs when [location recomputed].
        /// </summary>
        public event EventHandler LocationRecomputed;

        /// <summary>
        /// Remember that the TaskItemControl is basked in a canvas whose left 
        /// edge is placed exactly ViewStartTime to the right of the left 
        /// edge of the parentContainer, and top edge is placed exactly RowTop 
        /// below the top edge of the parent container.
        /// </summary>
        private static double _milestoneWidth = 14.0;
        /// <summary>
        /// Gets or sets the width of the Milestone
        /// </summary>
        public static double MilestoneWidth
        {
            get
            {
                return _milestoneWidth;
            }
            // Static, so a new value applies to every milestone bar at its next recompute.
            set
            {
                _milestoneWidth = value;
            }
        }
        private void OnRecomputeLocation()
        {
            // Times are turned into base time units and multiplied by the unit width. With a day
            // base unit 20 pixels wide, a task starting 3 days after ViewStartTime and lasting 2
            // days gives a left of 60 and a width of 40.
            if (DataContext == null || GanttChart == null)
                return;

            FlexyGanttChartRows cdc = _parent.ParentContainer;

            double left =
                TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                cdc.GC.BaseTimeScaleType,
                this.ViewStartTime,
                StartTime, null)
                * cdc.GC.BaseTimeUnitWidth;

            double width = 0;

            // An end before the start gives zero width instead of a negative one.
            if (EndTime < StartTime)
            {
                width = 0;
            }
            else
            {
                width =
                        TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                        cdc.GC.BaseTimeScaleType,
                        StartTime,
                        EndTime, null)
                        * cdc.GC.BaseTimeUnitWidth;
            }

            // The unclipped values are stored before the visible geometry below changes left and
            // width.
            OriginalLeft = left;
            OriginalWidth = width;

            // A bar wholly left of zero, or starting past the view width, is parked at -10 with
            // zero width.
            if (OriginalLeft + OriginalWidth < 0 ||
                OriginalLeft > GanttChart.ViewWidth)
            {
                left = -10;
                width = 0;
            }
            else
            {
                //partially visible
                DateTime rStart = GanttChart.GetBarRenderStartTime(this.StartTime);
                DateTime rEnd = GanttChart.GetBarRenderEndTime(this.EndTime);
                // When the chart reports render times different from the task's, left and width
                // come from the render range instead, but only if that range is not empty.
                if (rStart != StartTime || rEnd != EndTime)
                {
                    if (rStart < rEnd)
                    {
                        width =
                        TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                        GanttChart.BaseTimeScaleType,
                        rStart,
                        rEnd, null)
                        * this.FlexyGantt.BaseTimeUnitWidth;

                        left = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                        GanttChart.BaseTimeScaleType,
                        this.ViewStartTime,
                        rStart, null)
                        * this.FlexyGantt.BaseTimeUnitWidth;
                    }
                }

                // Every bar that is at least partly visible gets a width of at least one pixel.
                if (width < 1)
                {
                    width = 1;
                }
            }

            // A task whose start equals its end becomes a milestone MilestoneWidth wide, centred
            // on its start. With the default 14 and a left of 60, it spans 53 to 67. This runs
            // after the off-screen case, so an off-screen milestone ends at -17 with width 14.
            if (StartTime == EndTime)
            {
                width = MilestoneWidth;
                left -= (MilestoneWidth / 2);
            }

            CanvasLeft = left;
            BarWidth = width;

            //reset rectangles whose time changed
            bool needRectReset = true;
            // No reset happens while ShiftTracker moves this bar. During a resize, the reset
            // happens only while the tracker reports no change, and that rule replaces the shift
            // check. A change to the view only (needBlockUpdate false) always skips the reset.
            if (ShiftTracker.Global.IsShifting &&
                ShiftTracker.Global.TrackingTaskItemControl == this)
            {
                needRectReset = false;
            }
            if (_resizeTracker != null)
            {
                needRectReset = !_resizeTracker.HasChanged;
            }
            needRectReset &= needBlockUpdate;

            // Before Loaded, the overlap blocks are left alone.
            if (isLoaded)
            {
                if (needRectReset)
                {
                    List<OverlappingBlock> blocks = _parent.GetIntersectingBlocks(this);
                    if (blocks != null)
                    {
                        _parent.BlockIntact(blocks.ToArray());
                    }
                }
            }

            // The adorner binding is rebuilt on each recompute while FlexyGantt has a task adorner
            // template.
            if (this.FlexyGantt.TaskItemAdornerTemplate != null)
            {
                this.ClearValue(TaskItemControl.AdornerTemplateProperty);
                this.InitAdornerBinding();
            }

            // Raised after each recompute that passes the early return at the top.
            if (LocationRecomputed != null)
            {
                LocationRecomputed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the marginForBars
        /// </summary>
        private static double marginForBars = 2.0;

        /// <summary>
        /// Accepts values from 0 to 5 only; any other value is dropped and the margin stays as it
        /// was. It is static and shared by all bars, and the constructor and UpdateTaskItem read
        /// it.
        /// </summary>
        public static double MarginForBars
        {
            get { return marginForBars; }
            set 
            {
                if (value < 0 || value > 5)
                    return;

                marginForBars = value; 
            }
        }

        #endregion

        /// <summary>
        /// Places the bar vertically. A non-overlapping bar fills the row minus the margin above
        /// and below. An overlapping bar takes a stacked slot: index 2 with itemHeight 10 and
        /// margin 2 gives a top of 22, and in a row only 20 high the top is clamped to 20.
        /// </summary>
        internal void UpdateTaskItem(int index, double itemHeight, bool isOverlapping)
        {
            if (isOverlapping == false)
            {
                CanvasTop = MarginForBars;
                InternalHeight = this.Height - MarginForBars * 2;

                // The task's IsOverlapping flag is kept in step when its data context supports
                // overlap info.
                ISupportsOverlapInfo overlapInfoHolder = this.DataContext as ISupportsOverlapInfo;
                if (overlapInfoHolder != null)
                    overlapInfoHolder.IsOverlapping = false;
            }
            else
            {
                // A NaN itemHeight leaves CanvasTop unchanged, but InternalHeight is still set to
                // it.
                if (itemHeight.ToString() != "NaN") //only if the RowHeight has been initialized 
                {
                    double top = index * itemHeight + MarginForBars;
                    if (top < this.Height)
                    {
                        CanvasTop = top;
                    }
                    else // if top position is more than the panel height
                    {
                        CanvasTop = this.Height;
                    }
                }
                InternalHeight = itemHeight;

                ISupportsOverlapInfo overlapInfoHolder = this.DataContext as ISupportsOverlapInfo;
                if (overlapInfoHolder != null)
                    overlapInfoHolder.IsOverlapping = true;
            }
        }

        #region synchronize connector cuerenderer

        /// <summary>
        /// Copies the bounds from GetShiftRectBounds onto the parent list's connector cue border
        /// and shows it.
        /// </summary>
        internal void InitCueBorderBounds()
        {
            Rect r = GetShiftRectBounds();

            ParentListControl.CueBorderCanvasLeft = r.X;
            ParentListControl.CueBorderWidth = r.Width;
            ParentListControl.CueBorderCanvasTop = r.Y;
            ParentListControl.CueBorderHeight = r.Height;                        

            ParentListControl.ConnectorCueBorderVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Widens the bar's rectangle over parts cut off by clipping. If CanvasLeft is past
        /// OriginalLeft, the left edge moves back by the difference and the width grows by it,
        /// capped at the chart's actual width: CanvasLeft 0 and OriginalLeft -80 give a left of -80
        /// and 80 more width. If the right edge then passes ViewWidth, the width grows again by the
        /// excess, with the same cap: a left of 450 and a width of 100 in a 500-wide view give a
        /// width of 150.
        /// </summary>
        internal Rect GetShiftRectBounds()
        {            
            double tiLeft = CanvasLeft;
            double tiWidth = BarWidth;

            double diff = 0;
            if (CanvasLeft > OriginalLeft)
            {
                diff = CanvasLeft - OriginalLeft;
                if (diff > GanttChart.ActualWidth) diff = GanttChart.ActualWidth;

                tiLeft -= diff;
                tiWidth += diff;
            }

            if (tiLeft + tiWidth > GanttChart.ViewWidth)
            {
                diff = tiLeft + tiWidth - GanttChart.ViewWidth;
                if (diff > GanttChart.ActualWidth) diff = GanttChart.ActualWidth;

                tiWidth += diff;
            }

            return new Rect
            {
                Width = tiWidth,
                X = tiLeft,
                Y = CanvasTop,
                Height = InternalHeight
            };
        }
        #endregion

        #region IUIUpdateable members

        /// <summary>
        /// The tag is ignored; a partial update does the same full recompute.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            ((IUIUpdateable)this).TotalUpdate();
        }

        void IUIUpdateable.TotalUpdate()
        {
            try
            {
                // needBlockUpdate is restored in finally, so a view-only change skips the overlap
                // reset for this one recompute only, even if it throws.
                OnRecomputeLocation();
            }
            finally
            {
                needBlockUpdate = true;
            }
        }

        #endregion

    }
}

/*
 * Draws one Gantt activity as a positioned bar, a summary bracket or a milestone diamond, and lets
 * the user drag thumbs to resize the duration, change the progress percent or draw a dependency
 * connector. The constructor binds the activity data from the templated parent's ActivityView.
 * OnContentChanged sets the ActivityView and applies the cached template, and OnApplyTemplate then
 * finds the named template parts, wires thumb handlers and more bindings, and asks for a UI
 * update. That update reaches OnRecomputeLocation through DelayUpdateUtil and TotalUpdate, which
 * turn start and end times into canvas coordinates clipped to the render range. The drag handlers
 * share currentDelta, the mouse-down point and chart-owned popups, and progress and resize drags
 * write to the activity only when not canceled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.UIConverters;


namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Implements IUIUpdateable so a deferred update requested through DelayUpdateUtil ends in
    /// TotalUpdate, which recomputes the bar's position and shape.
    /// </summary>
    public class GanttTaskItemBar : GanttChartViewItemBase, IUIUpdateable
    {
        private const bool RoundDown = true;
        private const bool RoundUp = false;
        

        /// <summary>
        /// Holds a template until content arrives: OnContentChanged copies it into Template and
        /// then clears it, so the template is applied only once an ActivityView exists and is not
        /// copied in again on later content changes.
        /// </summary>
        public static readonly DependencyProperty CachedControlTemplateProperty =
            DependencyProperty.Register("CachedControlTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar), new PropertyMetadata(null));

        

        /// <summary>
        /// Cache for the GC property; stays null until an ancestor lookup succeeds.
        /// </summary>
        GanttControl _gc;
        /// <summary>
        /// Looks up the nearest GanttControl ancestor of the owning items control on first use and
        /// caches it. Only a non-null result is kept, so an access made before the parent is in the
        /// visual tree returns null and the next access searches again.
        /// </summary>
        protected GanttControl GC
        {
            get
            {
                if (_gc == null)
                {
                    _gc = _parent.FindAncestor<GanttControl>();
                }
                return _gc;
            }
        }


        /// <summary>
        /// Same lazy, retry-until-found caching as GC, but the GanttChartRows search starts from
        /// this bar instead of from the parent.
        /// </summary>
        GanttChartRows _gcRows;
        /// <summary>
        /// Used only when the right button is released, to show the context menu.
        /// </summary>
        protected internal GanttChartRows GanttChartRows
        {
            get
            {
                if (_gcRows == null)
                {
                    _gcRows = this.FindAncestor<GanttChartRows>();
                }
                return _gcRows;
            }
        }

        /// <summary>
        /// The items control passed to the constructor; it is the binding source for the fills,
        /// strokes and most read-only flags.
        /// </summary>
        private GanttTaskItemsControl _parent;

        /// <summary>
        /// True between OnMouseEnter and OnMouseLeave; internal so other code in the assembly can
        /// read it.
        /// </summary>
        internal bool _mouseHover;

        /// <summary>
        /// First half of a two-step latch: any mouse move over the bar sets it, and
        /// right-button-down consumes it and always clears it.
        /// </summary>
        private bool processDown;

        /// <summary>
        /// Second half of the latch: set on right-button-down only when a move came before it, and
        /// cleared after right-button-up. The context menu therefore opens only for a right click
        /// that followed mouse movement over the bar.
        /// </summary>
        private bool processUp;

        /// <summary>
        /// Progress value computed during a progress-thumb drag; written to the activity only when
        /// the drag completes without cancelation.
        /// </summary>
        private double _proposedProgress;


        public ControlTemplate CachedControlTemplate
        {
            get { return (ControlTemplate)GetValue(CachedControlTemplateProperty); }
            set { SetValue(CachedControlTemplateProperty, value); }
        }

       
        /// <summary>
        /// Bound to the chart's ViewWidth in the constructor. OnRecomputeLocation compares bar
        /// positions against it to hide bars past the right edge, and GetShiftRectBounds uses it
        /// for right-side overflow.
        /// </summary>
        public static readonly DependencyProperty ViewWidthProperty =
            DependencyProperty.Register("ViewWidth", typeof(double), typeof(GanttTaskItemBar),
            new PropertyMetadata(0d, PropertyChangedCallback));

        public static readonly DependencyProperty SelectionFillOpacityProperty =
            DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));

        public static readonly DependencyProperty SelectionFillProperty =
            DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(GanttTaskItemBar), new PropertyMetadata(null));

        /// <summary>
        /// Private per-task look, handed to the base class through GetItemSpecificLookProperty.
        /// UpdateColors gives its non-null entries precedence over the default fills and strokes.
        /// </summary>
        private static readonly DependencyProperty TaskSpecificLookProperty =
            DependencyProperty.Register("TaskSpecificLook", typeof(TaskSpecificLook), typeof(GanttTaskItemBar),
            new PropertyMetadata(null, ItemSpecificColorsChanged));

        private static readonly Size PopupSize = new Size(250, 50);


        public double ViewWidth
        {
            get { return (double)GetValue(ViewWidthProperty); }
            set { SetValue(ViewWidthProperty, value); }
        }

        public double SelectionFillOpacity
        {
            get { return (double)GetValue(SelectionFillOpacityProperty); }
            set { SetValue(SelectionFillOpacityProperty, value); }
        }

        public Brush SelectionFill
        {
            get { return (Brush)GetValue(SelectionFillProperty); }
            set { SetValue(SelectionFillProperty, value); }
        }

        protected TaskSpecificLook TaskSpecificLook
        {
            get { return (TaskSpecificLook)GetValue(TaskSpecificLookProperty); }
            set { SetValue(TaskSpecificLookProperty, value); }
        }


        /// <summary>
        /// Supplies the Activity of the current ActivityView as the color binding's source, or null
        /// while no ActivityView is set.
        /// </summary>
        protected override object GetDataSourceForColorBinding()
        {
            if (ActivityView == null)
            {
                return null;
            }
            return ActivityView.Activity;
        }

        /// <summary>
        /// Passes the same Activity as the converter parameter, so a converter gets the activity
        /// both as value source and as parameter.
        /// </summary>
        protected override object GetConverterParamForColorBinding()
        {
            if (ActivityView == null)
            {
                return null;
            }
            return ActivityView.Activity;
        }

        /// <summary>
        /// Tells the base class which property receives the item-specific look; here it is the
        /// private TaskSpecificLookProperty.
        /// </summary>
        protected override DependencyProperty GetItemSpecificLookProperty()
        {
            return TaskSpecificLookProperty;
        }


        /// <summary>
        /// Raised from SetMouseUpPoint when a left press and release happen at the same position.
        /// </summary>
        public event EventHandler<TaskBarClickedEventArgs> Click;

        protected virtual void OnClick(TaskBarClickedEventArgs args)
        {
            if (Click != null)
            {
                Click(this, args);
            }
        }

        /// <summary>
        /// Position recorded at a left press or a thumb drag start; compared with the release
        /// position to detect a click, and reset after each release.
        /// </summary>
        private Point _mouseDownPoint;

        /// <summary>
        /// Called from the left-press handler with a bar-relative position and from each thumb
        /// DragStarted handler with the thumb's drag offsets.
        /// </summary>
        private void SetMouseDownPoint(Point pt)
        {
            _mouseDownPoint = pt;
        }


        /// <summary>
        /// Turns a press and release into a Click only when both positions are exactly equal, so
        /// any movement between them, even one unit, suppresses the click.
        /// </summary>
        private void SetMouseUpPoint(Point pt, object originalSource)
        {
          
            if (_mouseDownPoint == pt)
            {
                var targetElement = originalSource as FrameworkElement;

                if (targetElement != null)
                {

                    // The part is the enum value 1 when the element under the pointer is named
                    // backgroundBorder and 0 for any other element; an OriginalSource that is not
                    // a FrameworkElement raises no click.
                    TaskBarPart part = (TaskBarPart)(targetElement.Name == "backgroundBorder" ? 1 : 0);
                    OnClick(new TaskBarClickedEventArgs(part));
                    // Keyboard focus is taken only when the computed part equals TaskBarPart.Row.
                    if (part == TaskBarPart.Row)
                    {
                        this.Focus();
                    }
                }
            }
            // Clearing the stored point after every release means each click needs a fresh press;
            // a release with no new press compares against the origin.
            _mouseDownPoint = new Point(0, 0);
        }

       
        /// <summary>
        /// The parent must already expose GanttChart here, because the constructor binds to the
        /// chart and subscribes to its viewport event before the bar is loaded.
        /// </summary>
        public GanttTaskItemBar(GanttTaskItemsControl parent)
            : base(parent)
        {
            DefaultStyleKey = typeof(GanttTaskItemBar);
            // Publishing the bar through the Self dependency property makes the bar itself
            // available as a binding value.
            Self = this;
            _parent = parent;
           
            // Default milestone shape: a 14 by 14 diamond with its centre at (7, 7), which is why
            // OnRecomputeLocation shifts milestones 7 units left. UpdateColors replaces it when a
            // task-specific look supplies MilestonePoints.
            ResolvedMilestonePoints = new PointCollection()
            {
                new Point(0, 7),
                new Point(7, 0),
                new Point(14, 7),
                new Point(7, 14)
            };

            // Binding to GC here means GC is resolved from the parent's ancestors already during
            // construction.
            SetTaskBarAdornerTemplateBinding(); 

  
            // The activity data comes through the templated parent's ActivityView rather than
            // through this bar's own ActivityView property. Several of these targets are
            // registered with PropertyChangedCallback, and OnBoundPropertyChanged reacts to the
            // start, end, progress, parent and milestone values.
            SetBinding(StartTimeProperty, new Binding("ActivityView.Activity.StartTime") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            SetBinding(EndTimeProperty, new Binding("ActivityView.Activity.EndTime") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            SetBinding(EffortProperty, new Binding("ActivityView.Activity.Effort") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            SetBinding(IsParentProperty, new Binding("ActivityView.IsParent") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            // The collapsed indicator's visibility comes from ActivityView.IsExpanded through
            // ReverseBoolToVisibilityConverter.
            SetBinding(CollapsedIndicatorVisibilityProperty, new Binding("ActivityView.IsExpanded") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new ReverseBoolToVisibilityConverter() });
            SetBinding(IsMilestoneProperty, new Binding("ActivityView.Activity.IsMilestone") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            SetBinding(IsRegularTaskProperty, new Binding("ActivityView.IsRegularTask") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            SetBinding(ProgressPercentProperty, new Binding("ActivityView.Activity.ProgressPercent") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            // The assignment collection reaches the text property only after
            // ResourcesToTextConverter turns it into a string.
            SetBinding(ResourceTextProperty, new Binding("ActivityView.Activity.Assignments") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new ResourcesToTextConverter() });
    
            this.HorizontalAlignment = HorizontalAlignment.Left;
            // Height flows in a chain: the templated parent's Height becomes TaskItemHeight
            // through a converter, and the margins bound on the following lines are derived from
            // the templated parent's TaskItemHeight.
            SetBinding(TaskItemHeightProperty, new Binding("Height") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new RendererHeightToListViewItemHeightConverter() });
            SetBinding(ResolvedBarMarginProperty, new Binding("TaskItemHeight") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new TaskItemHeightToResolvedBarMarginConverter(this) });
            SetBinding(ProgressBarMarginProperty, new Binding("TaskItemHeight") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new TaskItemHeightToCompletedMarginConverter() });
            // Highlight state is routed through a converter that receives this bar.
            // HighlightChanged is only ever flipped, so each flip is a change that makes bindings
            // on it evaluate again, whatever the resulting bool value is.
            SetBinding(IsHighlightedProperty, new Binding("HighlightChanged") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new HighlightChangedToBoolConverter(this) });
            SetBinding(HighlightEffectProperty, new Binding("IsHighlighted") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new BoolToHighlightEffectConverter() });
            SetBinding(IsRelatedItemHighlightedProperty, new Binding("ActivityView.IsRelatedItemHighlighted") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });

            // ViewWidth and the two cue templates come from the chart and the control; a change to
            // either cue template runs BroseToCueTemplateChanged.
            SetBinding(ViewWidthProperty, new Binding("ViewWidth") { Source = this.GanttChart });
            SetBinding(TaskBarBrowseToCueLeftTemplateProperty, new Binding("TaskBarBrowseToCueLeftTemplate") { Source = GC });
            SetBinding(TaskBarBrowseToCueRightTemplateProperty, new Binding("TaskBarBrowseToCueRightTemplate") { Source = GC });

            

            // Left presses on the bar record the mouse-down point and select the activity; each
            // thumb gets the same handler in OnApplyTemplateDelayed.
            MouseLeftButtonDown += Common_MouseLeftButtonDown;
            // The viewport event handler is attached in the constructor, removed when the bar is
            // unloaded and attached again when it is loaded.
            this.GanttChart.ViewportTimeRangeChanged += GanttChart_ViewportTimeRangeChanged;
            // Removing before adding in the Loaded handler keeps a single subscription when Loaded
            // follows the constructor's own subscription, instead of a second one that would run
            // the handler twice per viewport change.
            Loaded += GanttTaskItemBar_Loaded;
            Unloaded += GanttTaskItemBar_Unloaded;
        }

        /// <summary>
        /// Re-subscribes after the bar returns to the tree; see the constructor for why the handler
        /// is removed first.
        /// </summary>
        private void GanttTaskItemBar_Loaded(object sender, RoutedEventArgs e)
        {
            this.GanttChart.ViewportTimeRangeChanged -= GanttChart_ViewportTimeRangeChanged;
            this.GanttChart.ViewportTimeRangeChanged += GanttChart_ViewportTimeRangeChanged;
        }

        /// <summary>
        /// Unsubscribing on unload stops the chart's event from holding a reference to a bar that
        /// is no longer shown.
        /// </summary>
        private void GanttTaskItemBar_Unloaded(object sender, RoutedEventArgs e)
        {
            this.GanttChart.ViewportTimeRangeChanged -= GanttChart_ViewportTimeRangeChanged;
        }

       
        /// <summary>
        /// Binds the adorner template to the control's TaskBarAdornerTemplate; OnRecomputeLocation
        /// clears and redoes this binding on each recompute when that template is set.
        /// </summary>
        private void SetTaskBarAdornerTemplateBinding()
        {
            var b = new Binding("TaskBarAdornerTemplate") { Source = GC };
            this.SetBinding(TaskBarAdornerTemplateProperty, b);
        }

        /// <summary>
        /// Bound only from OnRecomputeLocation, and only when the control has a
        /// TaskBarBackgroundTemplate, so without one this property keeps its default of null.
        /// </summary>
        private void SetTaskBarBackgroundTemplateBinding()
        {
            var b = new Binding("TaskBarBackgroundTemplate") { Source = GC };
            this.SetBinding(TaskBarBackgroundTemplateProperty, b);

        }


        /// <summary>
        /// Marks the activity as highlighted, flips HighlightChanged so highlight bindings evaluate
        /// again, and gives the tooltip its data.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            _mouseHover = true;
            base.OnMouseEnter(e);
            if (ActivityView != null)
            {
                ActivityView.IsHighlighted = true;
            }
            HighlightChanged = !HighlightChanged;
            // While a connection or shift is being tracked, the tooltip keeps its previous data
            // context, so no task tooltip content is set up during a connector drag.
            if (!ShiftAndConnectionTracker.Global.IsTracking)
            {
                TaskTooltip.DataContext = ActivityView;
            }
        }

        /// <summary>
        /// Reverses OnMouseEnter; the tooltip context is cleared unconditionally, even if it was
        /// never set because tracking was active.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _mouseHover = false;
            base.OnMouseLeave(e);
            if (ActivityView != null)
            {
                ActivityView.IsHighlighted = false;
            }
            HighlightChanged = !HighlightChanged;
            TaskTooltip.DataContext = null;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Arms the right-click latch; without a move over the bar first, a right click shows no
        /// context menu.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            processDown = true;
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Marks the event handled and converts an armed processDown into processUp. The finally
        /// block clears processDown even if the base call throws.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            try
            {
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

        /// <summary>
        /// Shows the context menu through GanttChartRows only for a latched press, then always
        /// clears the latch so the next right click needs a new move and press.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                if (processUp)
                {
                    this.GanttChartRows.ShowContextMenu(this, e);
                }
                base.OnMouseRightButtonUp(e);
            }
            finally
            {
                processUp = false;
            }
        }
        

        /// <summary>
        /// Default fills from the owning items control; both registered with DefaultColorsChanged
        /// so the resolved colors can follow them.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarFillProperty =
            DependencyProperty.Register("TaskItemBarFill", typeof(Brush), typeof(GanttTaskItemBar),
            new PropertyMetadata(null, DefaultColorsChanged));

        public static readonly DependencyProperty SummaryItemBarFillProperty =
            DependencyProperty.Register("SummaryItemBarFill", typeof(Brush), typeof(GanttTaskItemBar),
            new PropertyMetadata(null));

        /// <summary>
        /// Computed by UpdateColors from the task-specific look, the summary fill or the task fill;
        /// set there rather than bound.
        /// </summary>
        public static readonly DependencyProperty ResolvedBarFillProperty =
            DependencyProperty.Register("ResolvedBarFill", typeof(Brush), typeof(GanttTaskItemBar),
            new PropertyMetadata(null));

        /// <summary>
        /// Computed by UpdateColors from the task-specific progress fill or, when that is absent,
        /// from TaskItemProgressFill.
        /// </summary>
        public static readonly DependencyProperty ResolvedProgressFillProperty =
            DependencyProperty.Register("ResolvedProgressFill", typeof(Brush), typeof(GanttTaskItemBar),
            new PropertyMetadata(null));

        public static readonly DependencyProperty TaskItemProgressFillProperty =
            DependencyProperty.Register("TaskItemProgressFill", typeof(Brush), typeof(GanttTaskItemBar),
            new PropertyMetadata(null, DefaultColorsChanged));

        public static readonly DependencyProperty TaskBarAdornerTemplateProperty =
            DependencyProperty.Register("TaskBarAdornerTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar),
            new PropertyMetadata(null));


        public static readonly DependencyProperty TaskBarBackgroundTemplateProperty =
            DependencyProperty.Register("TaskBarBackgroundTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar),
            new PropertyMetadata(null));

        /// <summary>
        /// Metadata holds only a change callback, so the default value is null and both cues stay
        /// collapsed until a template is bound.
        /// </summary>
        public static readonly DependencyProperty TaskBarBrowseToCueLeftTemplateProperty =
            DependencyProperty.Register("TaskBarBrowseToCueLeftTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar),
            new PropertyMetadata(BroseToCueTemplateChanged));

        public static readonly DependencyProperty TaskBarBrowseToCueRightTemplateProperty =
            DependencyProperty.Register("TaskBarBrowseToCueRightTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar),
            new PropertyMetadata(BroseToCueTemplateChanged));

        /// <summary>
        /// Calls the viewport handler with a null sender so cue visibility and cue x positions
        /// refresh whenever a cue template changes, not only when the viewport moves.
        /// </summary>
        private static void BroseToCueTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((GanttTaskItemBar)sender).GanttChart_ViewportTimeRangeChanged(null, EventArgs.Empty);
        }

        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }



        public Brush ResolvedBarFill
        {
            get { return (Brush)GetValue(ResolvedBarFillProperty); }
            set { SetValue(ResolvedBarFillProperty, value); }
        }

        public Brush ResolvedProgressFill
        {
            get { return (Brush)GetValue(ResolvedProgressFillProperty); }
            set { SetValue(ResolvedProgressFillProperty, value); }
        }

        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }
        

        /// <summary>
        /// All six read-only flags share one callback, so a change to any of them re-evaluates
        /// every thumb's enabled state.
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
            DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public static readonly DependencyProperty IsEffortReadOnlyProperty =
            DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public static readonly DependencyProperty IsTaskReadOnlyProperty =
            DependencyProperty.Register("IsTaskReadOnly", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
            DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
            DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false, ReadOnlyStateChangedCallback));


        public ControlTemplate TaskBarAdornerTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarAdornerTemplateProperty); }
            set { SetValue(TaskBarAdornerTemplateProperty, value); }
        }

        public ControlTemplate TaskBarBackgroundTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBackgroundTemplateProperty); }
            set { SetValue(TaskBarBackgroundTemplateProperty, value); }
        }


        

        public ControlTemplate TaskBarBrowseToCueLeftTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueLeftTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueLeftTemplateProperty, value); }
        }


        public ControlTemplate TaskBarBrowseToCueRightTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueRightTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueRightTemplateProperty, value); }
        }


        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }


        public bool IsEffortReadOnly
        {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }
       

        public bool IsTaskReadOnly
        {
            get { return (bool)GetValue(IsTaskReadOnlyProperty); }
            set { SetValue(IsTaskReadOnlyProperty, value); }
        }


        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }
        

        public bool IsStartTimesReadOnly
        {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }
        

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        

        /// <summary>
        /// Forwards to the instance method; these properties are registered on GanttTaskItemBar, so
        /// the sender is a bar.
        /// </summary>
        private static void ReadOnlyStateChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var item = sender as GanttTaskItemBar;
            item.UpdateThumbsReadOnlyStates();
        }

        /// <summary>
        /// Thumbs are looked up when the template is applied, so before that every branch is
        /// skipped; OnApplyTemplateDelayed calls this again once the parts exist.
        /// </summary>
        private void UpdateThumbsReadOnlyStates()
        {
            if (ProgressPercentResizeThumb != null)
            {
                // The progress thumb needs the global, per-task and progress flags all false.
                ProgressPercentResizeThumb.IsEnabled = (IsReadOnly == false) && (IsTaskReadOnly == false) && (IsProgressPercentReadOnly == false);
            }
            if (TaskResizeThumb != null)
            {
                // The duration resize thumb follows the effort flag rather than a duration flag.
                TaskResizeThumb.IsEnabled = (IsReadOnly == false) && (IsTaskReadOnly == false) && (IsEffortReadOnly == false);
            }
            if (DepConnectorThumb != null)
            {
                // The connector stays usable if either start times or dependency lines are
                // editable; for example IsStartTimesReadOnly true with IsDepLinesReadOnly false
                // still enables it.
                DepConnectorThumb.IsEnabled = (IsReadOnly == false) && (IsTaskReadOnly == false) && ((IsStartTimesReadOnly == false) || (IsDepLinesReadOnly == false));
            }
        }
        
                
        public Effect HighlightEffect
        {
            get { return (Effect)GetValue(HighlightEffectProperty); }
            set { SetValue(HighlightEffectProperty, value); }
        }


        public static readonly DependencyProperty HighlightEffectProperty =
            DependencyProperty.Register("HighlightEffect", typeof(Effect), typeof(GanttTaskItemBar), new PropertyMetadata(null));


        /// <summary>
        /// Read-only from outside through a private setter; the constructor assigns the bar itself.
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(GanttTaskItemBar), typeof(GanttTaskItemBar),
            new PropertyMetadata(null));



        public GanttTaskItemBar Self
        {
            get { return (GanttTaskItemBar)GetValue(SelfProperty); }
            private set { SetValue(SelfProperty, value); }
        }


        

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false));


        


        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false, IsRelatedItemHighlightedChanged));


        /// <summary>
        /// A related item's highlight flip is passed on by flipping this bar's HighlightChanged.
        /// </summary>
        private static void IsRelatedItemHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = (GanttTaskItemBar)d;
            me.HighlightChanged = !me.HighlightChanged;
        }


        /// <summary>
        /// Toggle flag; only changes of its value matter, never the value itself.
        /// </summary>
        public bool HighlightChanged
        {
            get { return (bool)GetValue(HighlightChangedProperty); }
            set { SetValue(HighlightChangedProperty, value); }
        }


        /// <summary>
        /// Starts true; every caller inverts it and none assigns a fixed value.
        /// </summary>
        public static readonly DependencyProperty HighlightChangedProperty =
            DependencyProperty.Register("HighlightChanged", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(true));
        


        public Visibility CollapsedIndicatorVisibility
        {
            get { return (Visibility)GetValue(CollapsedIndicatorVisibilityProperty); }
            set { SetValue(CollapsedIndicatorVisibilityProperty, value); }
        }



        public static readonly DependencyProperty CollapsedIndicatorVisibilityProperty =
            DependencyProperty.Register("CollapsedIndicatorVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
            new PropertyMetadata(Visibility.Collapsed, PropertyChangedCallback));


        public bool IsParent
        {
            get { return (bool)GetValue(IsParentProperty); }
            set { SetValue(IsParentProperty, value); }
        }


        public static readonly DependencyProperty IsParentProperty =
            DependencyProperty.Register("IsParent", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false, PropertyChangedCallback));


        public bool IsMilestone
        {
            get { return (bool)GetValue(IsMilestoneProperty); }
            set { SetValue(IsMilestoneProperty, value); }
        }



        public static readonly DependencyProperty IsMilestoneProperty =
            DependencyProperty.Register("IsMilestone", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(false, PropertyChangedCallback));


        public bool IsRegularTask
        {
            get { return (bool)GetValue(IsRegularTaskProperty); }
            set { SetValue(IsRegularTaskProperty, value); }
        }

        public static readonly DependencyProperty IsRegularTaskProperty =
            DependencyProperty.Register("IsRegularTask", typeof(bool), typeof(GanttTaskItemBar),
            new PropertyMetadata(true, PropertyChangedCallback));



        public TimeSpan Effort
        {
            get { return (TimeSpan)GetValue(EffortProperty); }
            set { SetValue(EffortProperty, value); }
        }

        public static readonly DependencyProperty EffortProperty =
            DependencyProperty.Register("Effort", typeof(TimeSpan), typeof(GanttTaskItemBar),
            new PropertyMetadata(TimeSpan.Zero, PropertyChangedCallback));
        

        public double ProgressPercent
        {
            get { return (double)GetValue(ProgressPercentProperty); }
            set { SetValue(ProgressPercentProperty, value); }
        }

        public static readonly DependencyProperty ProgressPercentProperty =
            DependencyProperty.Register("ProgressPercent", typeof(double), typeof(GanttTaskItemBar),
            new PropertyMetadata(0d, PropertyChangedCallback));

       

      
        /// <summary>
        /// One margin shared by every bar, since the field is static.
        /// </summary>
        static double marginForBars = 2;

        /// <summary>
        /// Negative values are ignored, leaving the previous margin in place.
        /// </summary>
        public static double MarginForBars
        {
            get { return marginForBars; }
            set
            {
                if (value< 0)
                {
                    return;
                }
                marginForBars = value;
            }
        }


        public Thickness ResolvedBarMargin
        {
            get { return (Thickness)GetValue(ResolvedBarMarginProperty); }
            set { SetValue(ResolvedBarMarginProperty, value); }
        }


        /// <summary>
        /// The default Thickness is built from marginForBars once when the type initializes (the
        /// field above is initialized first, to 2), so a later MarginForBars change does not change
        /// this default; the constructor also binds this property.
        /// </summary>
        public static readonly DependencyProperty ResolvedBarMarginProperty =
            DependencyProperty.Register("ResolvedBarMargin", typeof(Thickness), typeof(GanttTaskItemBar), new PropertyMetadata(new Thickness(0, marginForBars, 0, marginForBars)));


        public double TaskItemHeight
        {
            get { return (double)GetValue(TaskItemHeightProperty); }
            set { SetValue(TaskItemHeightProperty, value); }
        }


        public static readonly DependencyProperty TaskItemHeightProperty =
            DependencyProperty.Register("TaskItemHeight", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));



        /// <summary>
        /// Progress width measured on the unclipped bar, OriginalWidth times percent over 100; the
        /// progress drag computes its percentage from this value.
        /// </summary>
        public double OriginalCompletedWidth
        { get; private set; }


        /// <summary>
        /// Progress width as drawn, after subtracting any part clipped on the left and limiting it
        /// to BarWidth.
        /// </summary>
        public double CompletedWidth
        {
            get { return (double)GetValue(CompletedWidthProperty); }
            set { SetValue(CompletedWidthProperty, value); }
        }


        public static readonly DependencyProperty CompletedWidthProperty =
            DependencyProperty.Register("CompletedWidth", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));


        /// <summary>
        /// Drawn width: the clipped width for regular tasks, the same width for summary tasks
        /// (whose polygon adds 14 on top), and always 14 for milestones.
        /// </summary>
        public double BarWidth
        {
            get { return (double)GetValue(BarWidthProperty); }
            private set { SetValue(BarWidthProperty, value); }
        }


        public static readonly DependencyProperty BarWidthProperty =
            DependencyProperty.Register("BarWidth", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));





        public string ResourceText
        {
            get { return (string)GetValue(ResourceTextProperty); }
            set { SetValue(ResourceTextProperty, value); }
        }

        public static readonly DependencyProperty ResourceTextProperty =
            DependencyProperty.Register("ResourceText", typeof(string), typeof(GanttTaskItemBar),
            new PropertyMetadata(String.Empty));



        /// <summary>
        /// Collapsed by OnRecomputeLocation when the unclipped bar lies completely left of 0 or
        /// right of ViewWidth.
        /// </summary>
        public Visibility ContentVisibility
        {
            get { return (Visibility)GetValue(ContentVisibilityProperty); }
            set { SetValue(ContentVisibilityProperty, value); }
        }


        public static readonly DependencyProperty ContentVisibilityProperty =
            DependencyProperty.Register("ContentVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Visible));



        /// <summary>
        /// Always CanvasLeft plus BarWidth after a recompute, so for summary tasks it stops 14
        /// short of the polygon's right edge.
        /// </summary>
        public double CanvasRight
        {
            get { return (double)GetValue(CanvasRightProperty); }
            set { SetValue(CanvasRightProperty, value); }
        }


        public static readonly DependencyProperty CanvasRightProperty =
            DependencyProperty.Register("CanvasRight", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));



        public double CanvasLeft
        {
            get { return (double)GetValue(CanvasLeftProperty); }
            set { SetValue(CanvasLeftProperty, value); }
        }

        public static readonly DependencyProperty CanvasLeftProperty =
            DependencyProperty.Register("CanvasLeft", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));



        /// <summary>
        /// Unclipped left position from the view start to the task start; for a task clipped on the
        /// left, CanvasLeft is larger.
        /// </summary>
        public double OriginalLeft
        { get; private set; }



        /// <summary>
        /// Unclipped width from start to end time; the resize drag adds its delta to this value.
        /// </summary>
        public double OriginalWidth
        { get; private set; }



        /// <summary>
        /// Set from GetShiftRectBounds by InitCueBorderBounds after every recompute.
        /// </summary>
        public double CueBorderCanvasLeft
        {
            get { return (double)GetValue(CueBorderCanvasLeftProperty); }
            set { SetValue(CueBorderCanvasLeftProperty, value); }
        }


        public static readonly DependencyProperty CueBorderCanvasLeftProperty =
            DependencyProperty.Register("CueBorderCanvasLeft", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));



        public double CueBorderWidth
        {
            get { return (double)GetValue(CueBorderWidthProperty); }
            set { SetValue(CueBorderWidthProperty, value); }
        }


        public static readonly DependencyProperty CueBorderWidthProperty =
            DependencyProperty.Register("CueBorderWidth", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));


        public IActivityView ActivityView
        {
            get { return (IActivityView)GetValue(ActivityViewProperty); }
            set { SetValue(ActivityViewProperty, value); }
        }


        public static readonly DependencyProperty ActivityViewProperty =
            DependencyProperty.Register("ActivityView", typeof(IActivityView), typeof(GanttTaskItemBar), new PropertyMetadata(null));




        /// <summary>
        /// Polygon points for the summary bracket or the milestone diamond, in coordinates relative
        /// to CanvasLeft.
        /// </summary>
        public PointCollection ParentItemPoints
        {
            get { return (PointCollection)GetValue(ParentItemPointsProperty); }
            set { SetValue(ParentItemPointsProperty, value); }
        }

        public static readonly DependencyProperty ParentItemPointsProperty =
            DependencyProperty.Register("ParentItemPoints", typeof(PointCollection), typeof(GanttTaskItemBar), new PropertyMetadata(null));







        /// <summary>
        /// Visible only during a progress or resize drag; both DragCompleted handlers collapse it
        /// again.
        /// </summary>
        public Visibility ResizeCueVisibility
        {
            get { return (Visibility)GetValue(ResizeCueVisibilityProperty); }
            set { SetValue(ResizeCueVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ResizeCueVisibilityProperty =
            DependencyProperty.Register("ResizeCueVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Collapsed));


        public Thickness ProgressBarMargin
        {
            get { return (Thickness)GetValue(ProgressBarMarginProperty); }
            set { SetValue(ProgressBarMarginProperty, value); }
        }

        public static readonly DependencyProperty ProgressBarMarginProperty =
            DependencyProperty.Register("ProgressBarMargin", typeof(Thickness), typeof(GanttTaskItemBar), new PropertyMetadata(null));


        /// <summary>
        /// The drag popups belong to the chart and are shared by all bars; each getter returns null
        /// while no chart is available, and every caller checks for that.
        /// </summary>
        internal System.Windows.Controls.Primitives.Popup MovingInfoPopup
        {
            get
            {
                if (this.GanttChart != null)
                {
                    return this.GanttChart.MovingInfoPopup;
                }
                return null;
            }
        }


        private System.Windows.Controls.Primitives.Popup ResizeInfoPopup
        {
            get
            {
                if (this.GanttChart != null)
                {
                    return this.GanttChart.ResizeInfoPopup;
                }
                return null;
            }
        }

        internal System.Windows.Controls.Primitives.Popup ConnectingInfoPopup
        {
            get
            {
                if (this.GanttChart != null)
                {
                    return this.GanttChart.ConnectingInfoPopup;
                }
                return null;
            }
        }


        private System.Windows.Controls.Primitives.Popup ProgressResizePopup
        {
            get
            {
                if (this.GanttChart != null)
                {
                    return this.GanttChart.ProgressResizePopup;
                }
                return null;
            }
        }
       
        /// <summary>
        /// Template parts assigned in OnApplyTemplateDelayed; each is null when the template lacks
        /// a part of that name, and every use checks for null.
        /// </summary>
        internal Rectangle BarRectangle
        { get; set; }



        internal Polygon BarPolygon
        { get; set; }



        internal Rectangle ProgressRect
        { get; set; }


        
        private System.Windows.Controls.Border ResizeCueBorder
        { get; set; }


        internal Line ConnectorCueLine
        { get; set; }



        /// <summary>
        /// Drag thumbs from the template; their enabled state comes from UpdateThumbsReadOnlyStates
        /// and their visibility and position from OnRecomputeLocation.
        /// </summary>
        private System.Windows.Controls.Primitives.Thumb TaskResizeThumb
        { get; set; }


        private System.Windows.Controls.Primitives.Thumb ProgressPercentResizeThumb
        { get; set; }


        private System.Windows.Controls.Primitives.Thumb DepConnectorThumb
        { get; set; }


       

        public Double DepConnectorThumbHeight
        {
            get { return (Double)GetValue(DepConnectorThumbHeightProperty); }
            set { SetValue(DepConnectorThumbHeightProperty, value); }
        }


        public static readonly DependencyProperty DepConnectorThumbHeightProperty =
            DependencyProperty.Register("DepConnectorThumbHeight", typeof(Double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));


        public Visibility ConnectorCueBorderVisibility
        {
            get { return (Visibility)GetValue(ConnectorCueBorderVisibilityProperty); }
            set { SetValue(ConnectorCueBorderVisibilityProperty, value); }
        }

       
        public static readonly DependencyProperty ConnectorCueBorderVisibilityProperty =
            DependencyProperty.Register("ConnectorCueBorderVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
                new PropertyMetadata(Visibility.Collapsed));


        public Visibility ConnectorCueVisibility
        {
            get { return (Visibility)GetValue(ConnectorCueVisibilityProperty); }
            set { SetValue(ConnectorCueVisibilityProperty, value); }
        }


        public static readonly DependencyProperty ConnectorCueVisibilityProperty =
            DependencyProperty.Register("ConnectorCueVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
                new PropertyMetadata(Visibility.Collapsed));



        public double DepConnectorThumbWidth
        {
            get { return (double)GetValue(DepConnectorThumbWidthProperty); }
            set { SetValue(DepConnectorThumbWidthProperty, value); }
        }

       
        public static readonly DependencyProperty DepConnectorThumbWidthProperty =
            DependencyProperty.Register("DepConnectorThumbWidth", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));




        /// <summary>
        /// Starts as the default diamond from the constructor; only UpdateColors replaces it.
        /// </summary>
        private PointCollection ResolvedMilestonePoints
        { get; set; }


        /// <summary>
        /// Picks each resolved brush by precedence: a non-null entry in the task-specific look
        /// first, then the default for the kind of task. The bar fill alone depends on the kind of
        /// task; for example a summary task with no task-specific fill gets SummaryItemBarFill.
        /// </summary>
        protected override void UpdateColors()
        {
            // A milestone counts like a parent here, so it also gets the summary fill.
            if (TaskSpecificLook != null && TaskSpecificLook.TaskItemBarFill != null)
            {
                ResolvedBarFill = TaskSpecificLook.TaskItemBarFill;
            }
            else if (IsParent || IsMilestone)
            {
                ResolvedBarFill = this.SummaryItemBarFill;
            }
            else
            {
                ResolvedBarFill = TaskItemBarFill;
            }


            // The progress fill ignores IsParent and IsMilestone.
            if (TaskSpecificLook != null && TaskSpecificLook.TaskItemProgressFill != null)
            {
                ResolvedProgressFill = TaskSpecificLook.TaskItemProgressFill;
            }
            else
            {
                ResolvedProgressFill = TaskItemProgressFill;
            }

            // The strokes fall back to this bar's own TaskItemBarStroke and SummaryItemBarStroke,
            // which OnApplyTemplateDelayed binds to the owning items control.
            if (TaskSpecificLook != null)
            {
                this.ResolvedBarStroke = TaskSpecificLook.TaskItemBarStroke != null ? TaskSpecificLook.TaskItemBarStroke : this.TaskItemBarStroke;
            }
            else
            {
                this.ResolvedBarStroke = this.TaskItemBarStroke;
            }

            if (TaskSpecificLook != null)
            {
                this.ResolvedSummaryItemBarStroke = TaskSpecificLook.SummaryItemBarStroke != null ? TaskSpecificLook.SummaryItemBarStroke : this.SummaryItemBarStroke;
            }
            else
            {
                this.ResolvedSummaryItemBarStroke = this.SummaryItemBarStroke;
            }

            
            // New milestone points only show after the polygon is rebuilt, so a deferred update is
            // requested that ends in OnRecomputeLocation.
            if (TaskSpecificLook != null && TaskSpecificLook.MilestonePoints != null)
            {
                ResolvedMilestonePoints = TaskSpecificLook.MilestonePoints;
                DelayUpdateUtil.TryDelayedUpdate(this, null);
            }
        }


        /// <summary>
        /// Content is the activity view for this bar: it sets ActivityView, applies the cached
        /// template and sets up the color binding and progress.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // The work runs inside a DelayUpdates scope that ends when the using block is left.
            using (var x = new DelayUpdates())
            {
                if (newContent != null)
                {
                    // Content that does not implement IActivityView leaves ActivityView null, and
                    // OnRecomputeLocation then does nothing.
                    ActivityView = newContent as IActivityView;
                    // Applying the template here, with ActivityView already set, means the
                    // template's bindings see a valid activity view.
                    this.Template = CachedControlTemplate;
                    // Cleared so a later content change keeps the current template; from then on
                    // Template is set again only if CachedControlTemplate is assigned anew.
                    CachedControlTemplate = null;
                    OnActivityViewVisualized();
                }
                else
                {
                    ActivityView = null;
                }
            }
        }


        /// <summary>
        /// Order matters: the color binding is set up first, then progress is enabled and read for
        /// the first time.
        /// </summary>
        private void OnActivityViewVisualized()
        {
            UpdateColorBinding();
            SetupAndUpdateProgressPercent();
        }


        private System.Windows.Controls.ToolTip TaskTooltip
        { get; set; }


        private System.Windows.Controls.Button BrowseToTaskCueLeft
        { get; set; }

        private System.Windows.Controls.Button BrowseToTaskCueRight
        { get; set; }

        /// <summary>
        /// OnRecomputeLocation returns early until this is true, because it needs the thumbs,
        /// shapes and cue parts found in the template.
        /// </summary>
        private bool IsTemplateApplied { get; set; }


        /// <summary>
        /// Template parts are resolved right away; the name "Delayed" does not mean any deferral
        /// here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            OnApplyTemplateDelayed();
        }

        /// <summary>
        /// Finds the parts by name, wires the thumbs, sets the bindings that need the control or
        /// parent, and ends by asking for a deferred layout.
        /// </summary>
        private void OnApplyTemplateDelayed()
        {
            this.BarPolygon = this.GetTemplateChild("BarPolygon") as Polygon;
            this.BarRectangle = this.GetTemplateChild("BarRectangle") as Rectangle;
            this.ProgressRect = this.GetTemplateChild("ProgressRect") as Rectangle;
            this.ResizeCueBorder = this.GetTemplateChild("ResizeCueBorder") as System.Windows.Controls.Border;
            this.TaskResizeThumb = this.GetTemplateChild("TaskResizeThumb") as System.Windows.Controls.Primitives.Thumb;
            this.ProgressPercentResizeThumb = this.GetTemplateChild("ProgressPercentResizeThumb") as System.Windows.Controls.Primitives.Thumb;
            this.DepConnectorThumb = this.GetTemplateChild("DepConnectorThumb") as System.Windows.Controls.Primitives.Thumb;
            this.ConnectorCueLine = this.GetTemplateChild("ConnectorCueLine") as Line;
            this.TaskTooltip = this.GetTemplateChild("TaskTooltip") as ToolTip;

            this.BrowseToTaskCueLeft = this.GetTemplateChild("BrowseToTaskCueLeft") as Button;
            this.BrowseToTaskCueRight = this.GetTemplateChild("BrowseToTaskCueRight") as Button;
            


            // When the chart hides assigned resource text, the ResourceNameText block is collapsed
            // once here; switching the option later does not show it again.
            if (this.GanttChart.ShowAssignedResourcesText == false)
            {
                var tb = this.GetTemplateChild("ResourceNameText") as TextBlock;
                if (tb != null)
                {
                    tb.Visibility = Visibility.Collapsed;
                }
            }


            // Each thumb gets its drag handlers plus the common left-press handler, so a press on
            // a thumb also records the down point and selects the activity.
            if (this.TaskResizeThumb != null)
            {
                this.TaskResizeThumb.DragStarted += TaskResizeThumb_DragStarted;
                this.TaskResizeThumb.DragDelta += TaskResizeThumb_DragDelta;
                this.TaskResizeThumb.DragCompleted += TaskResizeThumb_DragCompleted;
                this.TaskResizeThumb.MouseLeftButtonDown += Common_MouseLeftButtonDown;
            }


            if (ProgressPercentResizeThumb != null)
            {
                this.ProgressPercentResizeThumb.DragStarted += ProgressPercentResizeThumb_DragStarted;
                this.ProgressPercentResizeThumb.DragDelta += ProgressPercentResizeThumb_DragDelta;
                this.ProgressPercentResizeThumb.DragCompleted += ProgressPercentResizeThumb_DragCompleted;
                this.ProgressPercentResizeThumb.MouseLeftButtonDown += Common_MouseLeftButtonDown;
            }

            if (this.DepConnectorThumb != null)
            {
                this.DepConnectorThumb.DragStarted += DepConnectorThumb_DragStarted;
                this.DepConnectorThumb.DragDelta += DepConnectorThumb_DragDelta;
                this.DepConnectorThumb.DragCompleted += DepConnectorThumb_DragCompleted;
                this.DepConnectorThumb.MouseLeftButtonDown += Common_MouseLeftButtonDown;
            }
           

            // The tooltip content binding copies the converter and path from the control's
            // ToolTipContentBinding but passes this bar's ActivityView, as it is when the template
            // is applied, as converter parameter.
            if (this.TaskTooltip != null)
            {
                if (GC.ToolTipContentBinding != null)
                {
                    var b = new Binding()
                    {
                        Converter = GC.ToolTipContentBinding.Converter,
                        ConverterParameter = this.ActivityView,
                        Path = GC.ToolTipContentBinding.Path
                    };

                    this.TaskTooltip.SetBinding(ToolTip.ContentProperty, b);
                }

                // The tooltip is shown or hidden from whether the templated parent's Content is
                // null, through NullToVisibilityConverter.
                var b2 = new Binding("Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new NullToVisibilityConverter() };
                this.TaskTooltip.SetBinding(ToolTip.VisibilityProperty, b2);
            }

            // Strokes and default fills come from the owning items control, and the custom color
            // binding from the control's TaskColorsBinding.
            this.SetBinding(GanttChartViewItemBase.TaskItemBarStrokeProperty,
                    new Binding("TaskItemBarStroke") { Source = this._parent }
                );

            this.SetBinding(GanttChartViewItemBase.SummaryItemBarStrokeProperty,
                    new Binding("SummaryItemBarStroke") { Source = this._parent }
                );

            this.SetBinding(GanttChartViewItemBase.CustomColorBindingProperty,
                    new Binding("TaskColorsBinding") { Source = this.GC }
                );

            this.SetBinding(TaskItemBarFillProperty,
                    new Binding("TaskItemBarFill") { Source = this._parent }
                );

            this.SetBinding(SummaryItemBarFillProperty,
                    new Binding("SummaryItemBarFill") { Source = this._parent }
                );

            this.SetBinding(TaskItemProgressFillProperty,
                    new Binding("TaskItemProgressFill") { Source = this._parent }
                );

            this.SetBinding(BackgroundProperty, new Binding("ActivityView.Background") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            this.SetBinding(SelectionFillOpacityProperty, new Binding("ActivityView.SelectionFillOpacity") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            this.SetBinding(SelectionFillProperty, new Binding("ActivityView.SelectionFill") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });

            // Global read-only flags come from the parent items control, while the per-task flag
            // comes from the ActivityView.
            this.SetBinding(IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this._parent });
            this.SetBinding(IsStartTimesReadOnlyProperty, new Binding("IsStartTimesReadOnly") { Source = this._parent });
            this.SetBinding(IsProgressPercentReadOnlyProperty, new Binding("IsProgressPercentReadOnly") { Source = this._parent });
            this.SetBinding(IsDepLinesReadOnlyProperty, new Binding("IsDepLinesReadOnly") { Source = this._parent });
            this.SetBinding(IsEffortReadOnlyProperty, new Binding("IsEffortReadOnly") { Source = this._parent });
            this.SetBinding(IsTaskReadOnlyProperty, new Binding("ActivityView.IsReadOnly") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            
            // Called directly because property callbacks fire only on a change: if every bound
            // flag equals its false default, no callback would ever set the thumbs that were just
            // found.
            UpdateThumbsReadOnlyStates();

            // Both cue buttons share one click handler and the same localized tooltip.
            if (this.BrowseToTaskCueLeft != null)
            {
                this.BrowseToTaskCueLeft.Click +=BrowseToTaskCue_Click;
                ToolTipService.SetToolTip(BrowseToTaskCueLeft, LocalizedStrings.GetLocalizedString("ScrollToTask"));  
            }

            if (this.BrowseToTaskCueRight != null)
            {
                this.BrowseToTaskCueRight.Click += BrowseToTaskCue_Click;
                ToolTipService.SetToolTip(BrowseToTaskCueRight, LocalizedStrings.GetLocalizedString("ScrollToTask"));  
            }
            

            // Set before OnUpdateUI so the deferred recompute it triggers is not skipped by the
            // template check.
            IsTemplateApplied = true;
            OnUpdateUI();


        }


        /// <summary>
        /// Both the left and right cue scroll the chart so the task's start time becomes the
        /// anchor.
        /// </summary>
        private void BrowseToTaskCue_Click(object sender, RoutedEventArgs e)
        {
            this.GanttChart.AnchorTime = StartTime;
            this.GanttChart.ScrollToAnchorTime();
        }
            


        /// <summary>
        /// Position is taken relative to this bar, so SetMouseUpPoint, which also uses bar
        /// coordinates, can compare the two.
        /// </summary>
        void Common_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetMouseDownPoint(e.GetPosition(this));
            GC.SelectItem(ActivityView);
        }

        /// <summary>
        /// The base handler runs first; click detection then uses the release position in the same
        /// bar coordinates as the press.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
		    base.OnMouseLeftButtonUp(e);
            SetMouseUpPoint(e.GetPosition(this), e.OriginalSource);
        }

        #region DepConnector Thumb Event Handlers

        /// <summary>
        /// Begins a connector drag: selects the activity, starts global tracking from the thumb
        /// offsets and resets both accumulated deltas.
        /// </summary>
        void DepConnectorThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            GC.SelectItem(ActivityView);
            SetMouseDownPoint(new Point(e.HorizontalOffset, e.VerticalOffset));
            ShiftAndConnectionTracker.Global.StartTracking(this, e.HorizontalOffset, e.VerticalOffset);

            HighlightChanged = !HighlightChanged;
            // Both deltas are shared fields; resetting them at each drag start stops a previous
            // drag's offset from leaking into this one.
            currentDelta = currentDeltaY = 0;

            this.Focus();
            // Focus lets OnKeyDown receive Escape during the drag, and a Z index of 10 raises the
            // bar above its siblings on the same canvas until the drag completes.
            this.SetValue(Canvas.ZIndexProperty, 10);
        }

        /// <summary>
        /// Adds each event's horizontal and vertical change to the running totals and reports the
        /// totals to the tracker.
        /// </summary>
        void DepConnectorThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            currentDelta += e.HorizontalChange;
            currentDeltaY += e.VerticalChange;

            ShiftAndConnectionTracker.Global.MouseMovedTo(currentDelta, currentDeltaY);


            if (this.ConnectorCueLine != null)
            {
                // The cue line's end follows the pointer: its start stays fixed and its end is the
                // start plus the accumulated offsets.
                this.ConnectorCueLine.X2 = this.ConnectorCueLine.X1 + currentDelta;
                this.ConnectorCueLine.Y2 = this.ConnectorCueLine.Y1 + currentDeltaY;
            }

        }

        /// <summary>
        /// Ends connector tracking and restores the bar's highlight and Z index.
        /// </summary>
        void DepConnectorThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The canceled flag is handed to the tracker, so an Escape cancel through OnKeyDown
            // reaches it as well.
            ShiftAndConnectionTracker.Global.EndTracking(e.Canceled);


            HighlightChanged = !HighlightChanged;

            // Restores the default Z index set at drag start.
            SetValue(Canvas.ZIndexProperty, 0);

        }
        #endregion

        #region ProgressPercent Thumb Event Handlers

        /// <summary>
        /// Starts a progress drag: selects the activity, remembers the current percent as the
        /// proposal, shows the cue at the current progress width and opens the percent popup.
        /// </summary>
        void ProgressPercentResizeThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            GC.SelectItem(
                    ActivityView
                );
            SetMouseDownPoint(new Point(e.HorizontalOffset, e.VerticalOffset));
            _proposedProgress = ProgressPercent;



            // The cue border starts exactly over the drawn progress part of the bar.
            if (this.ResizeCueBorder != null)
            {
                this.ResizeCueBorder.Width = CompletedWidth;
                Canvas.SetLeft(this.ResizeCueBorder, this.CanvasLeft);
            }


            // The popup opens 200 units left of the bar's left edge; its vertical offset is the
            // bar's Height minus 50, converted into chart coordinates.
            if (this.ProgressResizePopup != null)
            {
                var p = ProgressResizePopup;
                p.HorizontalOffset = this.CanvasLeft - 200;
                double d = -50 + this.Height;

                var pp = this.TransformToVisual(this.GanttChart).Transform(new Point(0, d));
                p.VerticalOffset = pp.Y;

                // The popup shows the activity's stored percent followed by a percent sign; the
                // drag handler replaces it with the proposed value.
                p.DataContext = ActivityView.Activity.ProgressPercent.ToString() + "%";
                p.IsOpen = true;
            }


            // Only the horizontal delta matters for progress, so currentDeltaY is not reset here.
            currentDelta = 0;
            this.ResizeCueVisibility = Visibility.Visible;

            this.Focus();
        }

        /// <summary>
        /// Keeps two widths apart: the cue width is limited to the drawn bar, and the percentage is
        /// computed on the unclipped bar so a bar clipped at the left still gives correct percents.
        /// </summary>
        void ProgressPercentResizeThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            currentDelta += e.HorizontalChange;

            // Cue width is limited to 0 through BarWidth; for example with CompletedWidth 30,
            // BarWidth 150 and a delta of 200 it becomes 150.
            double completedWidth = CompletedWidth + currentDelta;
            if (completedWidth < 0)
            {
                completedWidth = 0;
            }
            else if (completedWidth > BarWidth)
            {
                completedWidth = BarWidth;
            }


            // For example OriginalWidth 200, OriginalCompletedWidth 50 and a delta of 30 give 80,
            // so the proposal is 80 / 200 * 100 = 40.
            double opCompletedWidth = OriginalCompletedWidth + currentDelta;
            if (opCompletedWidth > OriginalWidth)
            {
                opCompletedWidth = OriginalWidth;
            }
            if (opCompletedWidth < 0)
            {
                opCompletedWidth = 0;
            }

            // Rounded to a whole percent before being stored, so the committed value never has a
            // fraction.
            _proposedProgress = (int)Math.Round(opCompletedWidth / OriginalWidth * 100);

            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = completedWidth;
            }
            if (this.ProgressResizePopup != null)
            {
                ((FrameworkElement)ProgressResizePopup).DataContext = _proposedProgress.ToString() + "%";
            }
        }

        /// <summary>
        /// Commits the proposal only for a completed drag; the popup and cue are hidden either way.
        /// </summary>
        void ProgressPercentResizeThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (!e.Canceled)
            {
                ActivityView.Activity.ProgressPercent = _proposedProgress;
            }
            if (this.ProgressResizePopup != null)
            {
                ProgressResizePopup.IsOpen = false;
            }
            
            this.ResizeCueVisibility = Visibility.Collapsed;
        }

        #endregion

        #region TaskResize Thumb Event Handlers

        /// <summary>
        /// Starts a duration resize: selects the activity, creates a new TaskResizeTracker for this
        /// bar, positions the cue and opens the resize popup.
        /// </summary>
        void TaskResizeThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            GC.SelectItem(ActivityView);
            SetMouseDownPoint(new Point(e.HorizontalOffset, e.VerticalOffset));
            // A tracker exists only from drag start to drag completion; the delta and completion
            // handlers rely on it.
            _resizeTracker = new TaskResizeTracker(this);



            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = GetVisualBoundingWidth();
                Canvas.SetLeft(ResizeCueBorder, GetVisualBoundingLeft());
            }


            // The popup holds the tracker as DataContext, so it shows the proposal while the drag
            // runs.
            if (ResizeInfoPopup != null)
            {
                var p = ResizeInfoPopup;
                // Wide bars anchor the popup 200 units left of the right edge, narrow ones at the
                // left edge; for example CanvasLeft 100 and CanvasRight 450 give width 350, so
                // left is 250.
                double width = this.CanvasRight - this.CanvasLeft;
                double left = 0;
                if (width > 200)
                {
                    left = this.CanvasRight - 200;
                }
                else
                {
                    left = this.CanvasLeft;
                }
                // Placed 10 units below the bar; only the transformed Y is used, and the
                // horizontal offset stays in bar canvas units.
                double d = this.Height + 10;
                var pp = this.TransformToVisual(this.GanttChart).Transform(new Point(left, d));
                p.HorizontalOffset = left;
                p.VerticalOffset = pp.Y;
                p.DataContext = _resizeTracker;

                p.IsOpen = true;
            }


            currentDelta = 0;
            this.ResizeCueVisibility = Visibility.Visible;
            HighlightChanged = !HighlightChanged;
            this.Focus();

        }

        /// <summary>
        /// Grows or shrinks the cue and the proposal with the pointer; each one stops updating once
        /// its width would turn negative.
        /// </summary>
        void TaskResizeThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            currentDelta += e.HorizontalChange;

            // The cue keeps its last valid width instead of turning negative; for a summary task
            // this includes the 14 extra bracket units.
            if (ResizeCueBorder != null && (GetVisualBoundingWidth() + currentDelta >= 0))
            {
                ResizeCueBorder.Width = GetVisualBoundingWidth() + currentDelta;
            }
            // The check uses the drawn BarWidth but the tracker gets OriginalWidth plus the delta;
            // with BarWidth 40 and a delta of -50 no update is made and the tracker keeps its last
            // value.
            if (BarWidth + currentDelta >= 0)
            {
                _resizeTracker.ResizeTo(OriginalWidth + currentDelta);
            }
        }

        /// <summary>
        /// Writes the proposed duration and raises the time-changed notification with the proposed
        /// end, then hides the popup and cue.
        /// </summary>
        void TaskResizeThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Duration is assigned before the notification is raised, so anything handling it sees
            // the new duration.
            if (!e.Canceled)
            {
                ActivityView.Activity.Duration = _resizeTracker.ProposedDuration;
                GC.RaiseActivityTimeChanged(
                        ActivityView.Activity,
                        ActivityTimeChangeType.DurationResized,
                        _resizeTracker.ProposedEnd
                    );
            }

            if (ResizeInfoPopup != null)
            {
                ResizeInfoPopup.IsOpen = false;
            }
            this.ResizeCueVisibility = Visibility.Collapsed;

            HighlightChanged = !HighlightChanged;
            // Dropping the tracker marks the end of the resize drag.
            _resizeTracker = null;
        }
        #endregion

        /// <summary>
        /// Live only during a resize drag; created in TaskResizeThumb_DragStarted and cleared in
        /// TaskResizeThumb_DragCompleted.
        /// </summary>
        TaskResizeTracker _resizeTracker;

        /// <summary>
        /// Running drag offsets shared by all three thumbs; each DragStarted resets the ones it
        /// uses.
        /// </summary>
        double currentDelta;
        double currentDeltaY;


        /// <summary>
        /// Handles Escape during a drag and swallows vertical navigation keys so they go no further
        /// than this bar.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // If thumb is dragging, cancel drag operation if escape pressed
            if (e.Key == Key.Escape)
            {
                // If more than one thumb reported dragging, the last check wins: connector over
                // progress over resize.
                Thumb thumb = null;

                if (TaskResizeThumb != null && TaskResizeThumb.IsDragging)
                {
                    thumb = TaskResizeThumb;
                }
                if (ProgressPercentResizeThumb != null && ProgressPercentResizeThumb.IsDragging)
                {
                    thumb = ProgressPercentResizeThumb;
                }
                if (DepConnectorThumb != null && DepConnectorThumb.IsDragging)
                {
                    thumb = DepConnectorThumb;
                }
                if (thumb != null)
                {
                    thumb.CancelDrag();
                    e.Handled = true;
                }
            }
            // Marking these keys handled before the base call stops the usual bubbling handlers of
            // ancestors from acting on them.
            if (e.Key == Key.Up || e.Key == Key.Down ||
                e.Key == Key.PageDown || e.Key == Key.PageUp)
            {
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Asks for a deferred update instead of recomputing at once; the deferred call lands in
        /// TotalUpdate.
        /// </summary>
        public override void OnUpdateUI()
        {
            DelayUpdateUtil.TryDelayedUpdate(this, null);
        }

        /// <summary>
        /// The tag is ignored: every partial update is done as a full recompute.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            ((IUIUpdateable)this).TotalUpdate();
        }

        void IUIUpdateable.TotalUpdate()
        {
            OnRecomputeLocation();
        }


        /// <summary>
        /// Start, end and progress changes refresh the cached progress end time; parent and
        /// milestone changes pick the bar fill again, since UpdateColors depends on both.
        /// </summary>
        protected override void OnBoundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == GanttChartViewItemBase.StartTimeProperty ||
                e.Property == GanttChartViewItemBase.EndTimeProperty ||
                e.Property == ProgressPercentProperty)
            {
                UpdateProgressPercent();
            }

            if (e.Property == IsParentProperty || e.Property == IsMilestoneProperty)
            {
                UpdateColors();
            }
            base.OnBoundPropertyChanged(e);
        }


        /// <summary>
        /// False until the first ActivityView is visualized; until then UpdateProgressPercent does
        /// nothing, so binding changes that come before content do not read the activity.
        /// </summary>
        bool _ppSetup;


        private void SetupAndUpdateProgressPercent()
        {
            _ppSetup = true;
            UpdateProgressPercent();
        }


        /// <summary>
        /// Copies the activity's ProgressEndTime once setup has run and an ActivityView is present.
        /// </summary>
        private void UpdateProgressPercent()
        {
            if (_ppSetup && ActivityView != null)
            {
                ProgressEndTime = ActivityView.Activity.ProgressEndTime;
            }
        }

        private DateTime ProgressEndTime { get; set; }


        

        /// <summary>
        /// Canvas x positions for the two browse cues, set from the scroll viewer in the viewport
        /// handler.
        /// </summary>
        public double BrowseToCueLeft
        {
            get { return (double)GetValue(BrowseToCueLeftProperty); }
            set { SetValue(BrowseToCueLeftProperty, value); }
        }

        public double BrowseToCueRight
        {
            get { return (double)GetValue(BrowseToCueRightProperty); }
            set { SetValue(BrowseToCueRightProperty, value); }
        }

        public static readonly DependencyProperty BrowseToCueLeftProperty =
            DependencyProperty.Register("BrowseToCueLeft", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d));

        public static readonly DependencyProperty BrowseToCueRightProperty =
            DependencyProperty.Register("BrowseToCueRight", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d)); 
        

        /// <summary>
        /// Collapsed by default and set by UpdateBrowseToTaskCuesStates on each viewport change and
        /// recompute.
        /// </summary>
        private Visibility BrowseToTaskCueRightVisibility
        {
            get { return (Visibility)GetValue(BrowseToTaskCueRightVisibilityProperty); }
            set { SetValue(BrowseToTaskCueRightVisibilityProperty, value); }
        }

        private Visibility BrowseToTaskCueLeftVisibility
        {
            get { return (Visibility)GetValue(BrowseToTaskCueLeftVisibilityProperty); }
            set { SetValue(BrowseToTaskCueLeftVisibilityProperty, value); }
        }


        public static readonly DependencyProperty BrowseToTaskCueRightVisibilityProperty =
            DependencyProperty.Register("BrowseToTaskCueRightVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty BrowseToTaskCueLeftVisibilityProperty =
            DependencyProperty.Register("BrowseToTaskCueLeftVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Collapsed));





        /// <summary>
        /// Refreshes cue visibility and places the cues at the edges of the visible area; for
        /// example HorizontalOffset 500 and ViewportWidth 800 give left 500 and right 1270.
        /// </summary>
        private void GanttChart_ViewportTimeRangeChanged(object sender, EventArgs e)
        {
            UpdateBrowseToTaskCuesStates();

            // The right cue sits 30 units inside the right edge of the viewport.
            BrowseToCueLeft = this.GanttChart.ScrollViewerElement.HorizontalOffset;
            BrowseToCueRight = BrowseToCueLeft + this.GanttChart.ScrollViewerElement.ViewportWidth - 30;

        }

        /// <summary>
        /// The right cue shows when the task starts at or after the visible end, and the left cue
        /// when it ends at or before the visible start; each also needs the template named in its
        /// condition to be non-null.
        /// </summary>
        private void UpdateBrowseToTaskCuesStates()
        {
            this.BrowseToTaskCueRightVisibility = ( this.TaskBarBrowseToCueLeftTemplate != null && this.StartTime >= this.GanttChart.VisualEndTime) ? Visibility.Visible : Visibility.Collapsed;
            this.BrowseToTaskCueLeftVisibility = (this.TaskBarBrowseToCueRightTemplate != null && this.EndTime <= this.GanttChart.VisualStartTime) ? Visibility.Visible : Visibility.Collapsed;

        }
        



        /// <summary>
        /// Maps start and end times to x and width in canvas units, clips them to the chart's
        /// render range, then builds the shape, thumbs and progress width for the task's kind.
        /// </summary>
        public void OnRecomputeLocation()
        {
            // Nothing changes when there is no activity view or the start is after the end; the
            // bar keeps its previous layout.
            if (ActivityView == null || this.StartTime > this.EndTime)
            {
                return;
            }
            // Template parts are required below, so layout waits until OnApplyTemplateDelayed has
            // run.
            if (!IsTemplateApplied)
            {
                return;
            }
            // Position is the time units from the view start to the task start times the base unit
            // width; for example 3 units at width 40 give x 120.
            double x = (
                    TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                            BaseTimeScaleType,
                            this.ViewStartTime,
                            this.StartTime,
                            this.WorkTimeSchedule
                ) * GC.BaseTimeUnitWidth
                );

            double w = (
                    TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                            BaseTimeScaleType,
                            this.StartTime,
                            this.EndTime,
                            this.WorkTimeSchedule
                )
                ) * GC.BaseTimeUnitWidth;

            // Stored before any clipping, so the progress math and GetShiftRectBounds can tell how
            // much was cut off.
            OriginalLeft = x;
            OriginalWidth = w;

            // A bar completely left of 0 or starting past ViewWidth is parked at -10 with width 0
            // and its content collapsed; for example OriginalLeft -300 with width 200 ends at -100
            // and is hidden.
            if ((OriginalLeft + OriginalWidth < 0) || (OriginalLeft > ViewWidth))
            {
                x = -10;
                w = 0;

                this.ContentVisibility = Visibility.Collapsed;
            }
            else
            {
                this.ContentVisibility = Visibility.Visible;

                // The chart decides the time range actually drawn; if it differs from the task's
                // times, x and w are taken from it.
                DateTime renderStartTime = GanttChart.GetBarRenderStartTime(this.StartTime);
                DateTime renderEndTime = GanttChart.GetBarRenderEndTime(this.EndTime);

                // When the render range is empty or reversed, the unclipped x and w are kept.
                if (!(renderStartTime == this.StartTime && renderEndTime == this.EndTime))
                {
                    if (renderStartTime < renderEndTime)
                    {
                        w = (
                                TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                                        BaseTimeScaleType,
                                        renderStartTime,
                                        renderEndTime,
                                        this.WorkTimeSchedule
                                ) * GC.BaseTimeUnitWidth
                         );

                        x = (
                                TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                                        BaseTimeScaleType,
                                        this.ViewStartTime,
                                        renderStartTime,
                                        this.WorkTimeSchedule
                                ) * GC.BaseTimeUnitWidth
                         );
                    }
                }
            }


            // Summary tasks and milestones use the polygon; CanvasLeft moves 7 units left so the
            // 14-unit-wide shape is centred on the start.
            if (IsParent || IsMilestone)
            {
                // The polygon is 14 wider than w with 7 extra on each side; this shift lines up
                // its body with x.
                this.CanvasLeft = x - 7;

                PointCollection points = new PointCollection();
                // Bracket shape: a top edge of w plus 14, with a downward point of depth 7 at each
                // end; for example w 100 and height 20 put the right tip at (107, 20).
                if (IsParent)
                {
                    points.Add(new Point(0, 0));
                    points.Add(new Point(w + 14, 0));
                    points.Add(new Point(w + 14, TaskItemHeight - 7));
                    points.Add(new Point(w + 7, TaskItemHeight));
                    points.Add(new Point(w, TaskItemHeight - 7));

                    points.Add(new Point(14, TaskItemHeight - 7));
                    points.Add(new Point(7, TaskItemHeight));
                    points.Add(new Point(0, TaskItemHeight - 7));
                    BarWidth = w;
                    CompletedWidth = 0;
                    OriginalCompletedWidth = 0;
                }
                else
                {
                    // Milestones use the resolved diamond, fixed at 14 units wide, and never show
                    // progress.
                    points = ResolvedMilestonePoints;
                    BarWidth = 14;
                    CompletedWidth = 0;
                    OriginalCompletedWidth = 0;
                }

                this.ParentItemPoints = points;

                if (this.BarPolygon != null)
                {
                    this.BarPolygon.Visibility = Visibility.Visible;
                }
                if (this.BarRectangle != null)
                {
                    this.BarRectangle.Visibility = Visibility.Collapsed;
                }


                // Summary tasks get a resize thumb only when the control does not compute summary
                // times itself; it sits 4 units inside the polygon's right edge. Milestones never
                // get one.
                if (this.TaskResizeThumb != null)
                {
                    if (IsParent)
                    {
                        // AutoCalculateSummaryTaskTimes hides the thumb so summary durations
                        // cannot be dragged.
                        if (GC.AutoCalculateSummaryTaskTimes)
                        {
                            this.TaskResizeThumb.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            Canvas.SetLeft(this.TaskResizeThumb, this.GetVisualBoundingLeft() + this.GetVisualBoundingWidth() - 4);
                            this.TaskResizeThumb.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {

                        this.TaskResizeThumb.Visibility = Visibility.Collapsed;
                    }
                }

                // Neither summary tasks nor milestones show a progress thumb.
                if (this.ProgressPercentResizeThumb != null)
                {
                    this.ProgressPercentResizeThumb.Visibility = Visibility.Collapsed;
                }
            }
            else
            {


                // Regular tasks use the rectangle, drawn at the clipped position and width.
                this.CanvasLeft = x;
                BarWidth = w;

                // The connector thumb is 2 units smaller than the bar in each direction.
                this.DepConnectorThumbHeight = this.TaskItemHeight - 2;
                this.DepConnectorThumbWidth = this.BarWidth - 2;


                if (this.BarPolygon != null)
                {
                    this.BarPolygon.Visibility = Visibility.Collapsed;
                }
                if (this.BarRectangle != null)
                {
                    this.BarRectangle.Visibility = Visibility.Visible;
                }

                if (this.TaskResizeThumb != null)
                {
                    this.TaskResizeThumb.Visibility = Visibility.Visible;
                    // Resize thumb placed 4 units inside the bar's right edge.
                    Canvas.SetLeft(this.TaskResizeThumb, this.CanvasLeft + BarWidth - 4);
                }

                // Progress width on the unclipped bar; for example 40 percent of OriginalWidth 200
                // is 80.
                var t = OriginalWidth * (ProgressPercent) / 100;

                // A zero-width bar, which includes every parked off-screen bar, shows no progress,
                // and a negative percent also gives none.
                if (BarWidth == 0)
                {
                    CompletedWidth = 0;
                    OriginalCompletedWidth = 0;
                }
                else if (t < 0)
                {
                    CompletedWidth = 0;
                    OriginalCompletedWidth = 0;
                }
                else
                {
                    // For example OriginalLeft -50 clipped to x 0 removes 50, so 80 becomes 30
                    // drawn units, limited to 0 through BarWidth.
                    OriginalCompletedWidth = t;
                    t -= (x - OriginalLeft);
                    if (t < 0)
                    {
                        t = 0;
                    }
                    if (t > BarWidth)
                    {
                        t = BarWidth;
                    }
                    CompletedWidth = t;
                }

                // Bars of 10 units or less hide the progress thumb; otherwise it sits 2 units left
                // of the progress end.
                if (ProgressPercentResizeThumb != null)
                {
                    if (BarWidth > 10)
                    {
                        ProgressPercentResizeThumb.Visibility = Visibility.Visible;
                        Canvas.SetLeft(this.ProgressPercentResizeThumb, this.CanvasLeft + this.CompletedWidth - 2);
                    }
                    else
                    {
                        ProgressPercentResizeThumb.Visibility = Visibility.Collapsed;
                    }
                }


            }
            // Computed for every kind of task; GetRenderEndTime and the resize popup read it.
            this.CanvasRight = this.CanvasLeft + this.BarWidth;

            InitCueBorderBounds();

            // When the control has such a template, the adorner and background bindings are
            // cleared and set up again on every recompute.
            if (this.GC.TaskBarAdornerTemplate != null)
            {
                this.ClearValue(TaskBarAdornerTemplateProperty);
                this.SetTaskBarAdornerTemplateBinding();
            }

            if (this.GC.TaskBarBackgroundTemplate != null)
            {
                this.ClearValue(TaskBarBackgroundTemplateProperty);
                this.SetTaskBarBackgroundTemplateBinding();
            }

            // Times may have changed, so cue visibility is refreshed here as well as on viewport
            // changes.
            UpdateBrowseToTaskCuesStates();
        }



        /// <summary>
        /// Copies the shift bounds into the cue border properties.
        /// </summary>
        internal void InitCueBorderBounds()
        {
            Rect r = GetShiftRectBounds();

            this.CueBorderCanvasLeft = r.X;
            this.CueBorderWidth = r.Width;
        }


        /// <summary>
        /// Same conversion as the unclipped x in OnRecomputeLocation, with no render-range
        /// clipping.
        /// </summary>
        public double ConvertTimeToX(DateTime time)
        {
            return
                MelleRa.Windows.Controls.Gantt.Utils.TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                            this.BaseTimeScaleType,
                            this.ViewStartTime,
                            time,
                            this.WorkTimeSchedule
                    )

                * this.GC.BaseTimeUnitWidth;
        }


        /// <summary>
        /// Returns the unclipped start position, which can be negative or differ from CanvasLeft.
        /// </summary>
        internal double GetStartTimeCanvasLeft()
        {
            return OriginalLeft;
        }

        internal double GetVisualBoundingLeft()
        {
            return CanvasLeft;
        }

        /// <summary>
        /// Converts CanvasLeft back to a time counted from the view start; for summary tasks and
        /// milestones CanvasLeft is already shifted 7 units left.
        /// </summary>
        public DateTime GetRenderStartTime()
        {
            return TimeComputingUtils.ConvertToEndTimeInBaseScaleType(
                    this.BaseTimeScaleType,
                    this.ViewStartTime,
                    0,
                    this.CanvasLeft / this.BaseTimeUnitWidth,
                    this.WorkTimeSchedule
                );
        }

        /// <summary>
        /// Same conversion for CanvasRight, so clipped bars give the clipped end time.
        /// </summary>
        public DateTime GetRenderEndTime()
        {
            return TimeComputingUtils.ConvertToEndTimeInBaseScaleType(
                    this.BaseTimeScaleType,
                    this.ViewStartTime,
                    0,
                    this.CanvasRight / this.BaseTimeUnitWidth,
                    this.WorkTimeSchedule
                );
        }


        /// <summary>
        /// Widens the drawn bounds to cover clipped-off parts: left by the amount cut at the left,
        /// right by the overflow past ViewWidth, each capped at the chart's ActualWidth.
        /// </summary>
        internal Rect GetShiftRectBounds()
        {
            var left = GetVisualBoundingLeft();
            var width = GetVisualBoundingWidth();

            // Applies only when clipping moved the bar right; for summary tasks CanvasLeft is 7
            // less than x, so an unclipped bracket adds nothing.
            double preShift = 0;
            if (CanvasLeft > OriginalLeft)
            {
                preShift = CanvasLeft - OriginalLeft;
                if (preShift > this.GanttChart.ActualWidth)
                {
                    preShift = this.GanttChart.ActualWidth;
                }

                left -= preShift;
                width += preShift;
            }
            // For example left 700, width 200 and ViewWidth 800 give an overflow of 100, so width
            // becomes 300.
            if (left + width > this.ViewWidth)
            {
                double postShift = left + width - this.ViewWidth;
                if (postShift > this.GanttChart.ActualWidth)
                {
                    postShift = this.GanttChart.ActualWidth;
                }
                width += postShift;
            }

            return new Rect { Width = width, X = left };
        }

        /// <summary>
        /// Summary tasks add 14 for the bracket ends; milestones already have BarWidth 14, so they
        /// use it unchanged.
        /// </summary>
        private double GetVisualBoundingWidth()
        {
            if (IsParent)
            {
                return BarWidth + 14;
            }
            else
            {
                return BarWidth;
            }
        }


    }
}

/*
 * Draws the time-scaled part of a Gantt view as a WPF items control. It converts between
 * horizontal pixel positions and times, keeps the visible time window in step with scrolling, and
 * exposes brushes, read-only flags and info popups for its template and row visuals. The shown
 * range depends on AnchorTime, BaseTimeScaleType, BaseTimeUnitWidth, ViewWidth and ResizeToFit,
 * and a change to any of them flips the ViewSpanChanged flag, which re-runs the converter bindings
 * behind ComputedStartTime and ComputedEndTime. Direct template parts are resolved in
 * OnApplyTemplate, while deeper parts (pager buttons, virtualized rows, row panels, background)
 * are searched in the Loaded handler, so most helpers need both to have run. Horizontal movement
 * goes through the outer ScrollViewer, or through AnchorTime when ResizeToFit is on; vertical
 * scrolling goes to one of two scroll viewers chosen by UseChartVirtualization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttChart : ItemsControl
    {
        internal bool IsLoaded
        {
            get { return _loaded; }
        }

        /// <summary>
        /// Set to true by the Loaded handler and never cleared here; UpdateViewWidth checks it so
        /// ViewWidth is not copied from ActualWidth before the control has loaded.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Set/Get whether the ganttChart gridlines needs to be visible or not
        /// </summary>
        private bool _isGridVisible = true;
        /// <summary>
        /// A plain CLR property, not a dependency property, so it cannot be bound or styled. Its
        /// default of true means grid mode is applied to the scroll viewers once the Loaded handler
        /// calls SetBehaviorForGridVisibility.
        /// </summary>
        public bool IsGridVisible
        {
            get { return _isGridVisible; }
            set
            {
                // Equal values return early, so assigning the current value leaves the scroll
                // viewers untouched.
                if (_isGridVisible != value)
                {
                    _isGridVisible = value;
                    SetBehaviorForGridVisibility();
                }
            }
        }


        /// <summary>
        /// Modifies the scrollViewers visual(behaviors) based on the GridVisible value
        /// </summary>
        private void SetBehaviorForGridVisibility()
        {
            // Both vertical scroll viewers are configured whatever UseChartVirtualization says.
            // Either may still be null before OnApplyTemplate or the Loaded handler has found it;
            // the helper skips nulls, and the Loaded handler calls this method again once both are
            // known.
            SetScrollViewerBehaviorForGridVisibility(VerticalScrollViewerElementUnVirtualized);
            SetScrollViewerBehaviorForGridVisibility(VerticalScrollViewerElementVirtualized);

            if (UnvirtualizedContentControl != null)
            {
                UnvirtualizedContentControl.MouseWheel -= (s, e) =>
                {
                    e.Handled = true;
                };
            }
        }

      
        //Modifies the ScrollViewer visual(behavior) according to the IsGrridVisible value
        private void SetScrollViewerBehaviorForGridVisibility(ScrollViewer verticalScrollViewerElement)
        {
            // A null viewer is skipped, so this can run before the template parts exist.
            if (verticalScrollViewerElement != null)
            {
                // Hidden differs from Disabled: the viewer keeps its scrollable extent and can
                // still be scrolled from code while no bar is shown. So in grid mode vertical
                // position can be driven from elsewhere, and only the bar and wheel input are
                // removed.
                verticalScrollViewerElement.VerticalScrollBarVisibility = (IsGridVisible == true) ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Auto;
              
                if (IsGridVisible == true)
                {
                    //Since background is needed need to set it to null
                    verticalScrollViewerElement.Background = null;
                    //Remove the mouse wheel scroll capability from the vertical scrollviewer
                    verticalScrollViewerElement.SetIsMouseWheelScrollingEnabled(false);

                }
                else
                {
                    //Set to transparent mouse click hit test need this otherwise click thro will not occur
                    verticalScrollViewerElement.Background = new SolidColorBrush(Colors.Transparent);
                    //Add the mouse wheel scroll capability to the vertical scrollviewer
                    verticalScrollViewerElement.SetIsMouseWheelScrollingEnabled(true);
                }
            }
        }
        /// <summary>
        /// Gets or sets the Highlight value for timeunit
        /// </summary>
        public Brush TimeUnitHighlightFill
        {
            get { return (Brush)GetValue(TimeUnitHighlightFillProperty); }
            set { SetValue(TimeUnitHighlightFillProperty, value); }
        }

        /// <summary>
        /// The metadata default is null, but the constructor assigns a fixed brush as a local
        /// value. A local value outranks a style setter, so styling this property has no visible
        /// effect unless the local value is cleared.
        /// </summary>
        public static readonly DependencyProperty TimeUnitHighlightFillProperty = DependencyProperty.Register(
            "TimeUnitHighlightFill",
            typeof(Brush), typeof(GanttChart),
            new PropertyMetadata(null));

        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        /// <summary>
        /// Like the other brush properties after it, this one has no change callback and defaults
        /// to null, so nothing in this class reacts when it changes.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarFillProperty = DependencyProperty.Register(
            "TaskItemBarFill",
            typeof(Brush), typeof(GanttChart),
            new PropertyMetadata(null));

        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }

        public static readonly DependencyProperty SummaryItemBarFillProperty = DependencyProperty.Register(
            "SummaryItemBarFill",
            typeof(Brush), typeof(GanttChart),
            new PropertyMetadata(null));

        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        public static readonly DependencyProperty TaskItemBarStrokeProperty = DependencyProperty.Register(
            "TaskItemBarStroke",
            typeof(Brush), typeof(GanttChart),
            new PropertyMetadata(null));

        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        public static readonly DependencyProperty SummaryItemBarStrokeProperty = DependencyProperty.Register(
            "SummaryItemBarStroke",
            typeof(Brush), typeof(GanttChart),
            new PropertyMetadata(null));

        public Brush DependencyLineBarStroke
        {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }

        public static readonly DependencyProperty DependencyLineBarStrokeProperty = DependencyProperty.Register(
            "DependencyLineBarStroke",
            typeof(Brush), typeof(GanttChart),
            new PropertyMetadata(null));

        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }

        public static readonly DependencyProperty TaskItemProgressFillProperty = DependencyProperty.Register(
            "TaskItemProgressFill",
            typeof(Brush), typeof(GanttChart),
            new PropertyMetadata(null));

        public Brush NonWorkingTimeBackground
        {
            get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
            set { SetValue(NonWorkingTimeBackgroundProperty, value); }
        }

        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty = DependencyProperty.Register(
            "NonWorkingTimeBackground",
            typeof(Brush), typeof(GanttChart),
            new PropertyMetadata(null));

        public Brush WorkingTimeBackground
        {
            get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
            set { SetValue(WorkingTimeBackgroundProperty, value); }
        }

        public static readonly DependencyProperty WorkingTimeBackgroundProperty = DependencyProperty.Register(
            "WorkingTimeBackground",
            typeof(Brush), typeof(GanttChart),
            new PropertyMetadata(null));

        /// <summary>
        /// An auto-property with no change notification. The constructor sets it to true, and
        /// bindings that read it will not see later changes.
        /// </summary>
        public bool ShowAssignedResourcesText { get; set; }

        public ObservableCollection<IDependencyView> DependencyViews
        {
            get { return (ObservableCollection<IDependencyView>)GetValue(DependencyViewsProperty); }
            // The setter is private and no change callback is registered, so outside code can only
            // change the contents of the collection.
            private set { SetValue(DependencyViewsProperty, value); }
        }


        public static readonly DependencyProperty DependencyViewsProperty = DependencyProperty.Register(
            "DependencyViews",
            typeof(ObservableCollection<IDependencyView>), typeof(GanttChart),
            new PropertyMetadata(null));

        /// <summary>
        /// IsReadOnly and the four narrower flags below are independent booleans that default to
        /// false. This class never combines them, so turning on IsReadOnly does not set the others.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool), typeof(GanttChart),
            new PropertyMetadata(false));

        public bool IsEffortReadOnly
        {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsEffortReadOnlyProperty = DependencyProperty.Register(
            "IsEffortReadOnly",
            typeof(bool), typeof(GanttChart),
            new PropertyMetadata(false));

        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty = DependencyProperty.Register(
            "IsProgressPercentReadOnly",
            typeof(bool), typeof(GanttChart),
            new PropertyMetadata(false));

        public bool IsStartTimesReadOnly
        {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsStartTimesReadOnlyProperty = DependencyProperty.Register(
            "IsStartTimesReadOnly",
            typeof(bool), typeof(GanttChart),
            new PropertyMetadata(false));

        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsDepLinesReadOnlyProperty = DependencyProperty.Register(
            "IsDepLinesReadOnly",
            typeof(bool), typeof(GanttChart),
            new PropertyMetadata(false));

        public ObservableCollection<SpecialLineInfo> SpecialLineInfos
        {
            get { return (ObservableCollection<SpecialLineInfo>)GetValue(SpecialLineInfosProperty); }
            // The constructor creates this collection once; with the private setter, callers add
            // or remove entries instead of replacing it.
            private set { SetValue(SpecialLineInfosProperty, value); }
        }

        public static readonly DependencyProperty SpecialLineInfosProperty = DependencyProperty.Register(
            "SpecialLineInfos",
            typeof(ObservableCollection<SpecialLineInfo>), typeof(GanttChart),
            new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the list of time-span-headers in the chart
        /// </summary>
        public TimeScaleHeaderDefinitions TimeScaleHeaders
        {
            get { return (TimeScaleHeaderDefinitions)GetValue(TimeScaleHeadersProperty); }
            private set { SetValue(TimeScaleHeadersProperty, value); }
        }

        public static readonly DependencyProperty TimeScaleHeadersProperty = DependencyProperty.Register(
            "TimeScaleHeaders",
            typeof(TimeScaleHeaderDefinitions), typeof(GanttChart),
            new PropertyMetadata(null));

        public DateTime ComputedStartTime
        {
            get { return (DateTime)GetValue(ComputedStartTimeProperty); }
            private set { SetValue(ComputedStartTimeProperty, value); }
        }

        /// <summary>
        /// The default is computed once, when the class is first initialized: local today minus 30
        /// days, with its ticks relabeled as UTC rather than converted. The constructor binds this
        /// property right away, so the binding's converter normally supplies the value.
        /// </summary>
        public static readonly DependencyProperty ComputedStartTimeProperty = DependencyProperty.Register(
            "ComputedStartTime",
            typeof(DateTime), typeof(GanttChart),
            new PropertyMetadata(new DateTime((DateTime.Today - TimeSpan.FromDays(30)).Ticks, DateTimeKind.Utc)));

        public DateTime ComputedEndTime
        {
            get { return (DateTime)GetValue(ComputedEndTimeProperty); }
            private set { SetValue(ComputedEndTimeProperty, value); }
        }

        /// <summary>
        /// Same rule as ComputedStartTime, but 30 days after local today, so the default span is 60
        /// days.
        /// </summary>
        public static readonly DependencyProperty ComputedEndTimeProperty = DependencyProperty.Register(
            "ComputedEndTime",
            typeof(DateTime), typeof(GanttChart),
            new PropertyMetadata(new DateTime((DateTime.Today + TimeSpan.FromDays(30)).Ticks, DateTimeKind.Utc)));


        /// <summary>
        /// Represents the actual time that is shown in the left most portion of chart
        /// </summary>
        public DateTime VisualStartTime
        {
            get { return (DateTime)GetValue(VisualStartTimeProperty); }
            private set { SetValue(VisualStartTimeProperty, value); }
        }

        /// <summary>
        /// The real value is written by ScrollViewerElement_LayoutUpdated. That handler also raises
        /// ViewportTimeRangeChanged when this value or VisualEndTime moves.
        /// </summary>
        public static readonly DependencyProperty VisualStartTimeProperty = DependencyProperty.Register(
            "VisualStartTime",
            typeof(DateTime), typeof(GanttChart),
            new PropertyMetadata(new DateTime((DateTime.Today - TimeSpan.FromDays(30)).Ticks, DateTimeKind.Utc), VisibleTimeSpanChanged));

        /// <summary>
        /// Represents the actual time that is shown in the right most portion of chart
        /// </summary>
        public DateTime VisualEndTime
        {
            get { return (DateTime)GetValue(VisualEndTimeProperty); }
            private set { SetValue(VisualEndTimeProperty, value); }
        }

        /// <summary>
        /// Written together with VisualStartTime on each layout pass of the horizontal scroll
        /// viewer. In ResizeToFit mode it equals ComputedEndTime; otherwise it is the time at the
        /// right edge of the viewport.
        /// </summary>
        public static readonly DependencyProperty VisualEndTimeProperty = DependencyProperty.Register(
            "VisualEndTime",
            typeof(DateTime), typeof(GanttChart),
            new PropertyMetadata(new DateTime((DateTime.Today + TimeSpan.FromDays(30)).Ticks, DateTimeKind.Utc), VisibleTimeSpanChanged));

        private static void VisibleTimeSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Pixels per unit of BaseTimeScaleType. ConvertXToTime divides by it and ConvertTimeToX
        /// multiplies by it, so at the default 25, a 100 px offset is 4 units. Each change flips
        /// ViewSpanChanged.
        /// </summary>
        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        public static readonly DependencyProperty BaseTimeUnitWidthProperty = DependencyProperty.Register(
            "BaseTimeUnitWidth",
            typeof(double), typeof(GanttChart),
            new PropertyMetadata(25.0, ViewSpanChangedAffected));


        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            private set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        /// <summary>
        /// Defaults to Hours. As with BaseTimeUnitWidth, each change flips ViewSpanChanged so the
        /// computed range is evaluated again.
        /// </summary>
        public static readonly DependencyProperty BaseTimeScaleTypeProperty = DependencyProperty.Register(
            "BaseTimeScaleType",
            typeof(TimeScaleType), typeof(GanttChart),
            new PropertyMetadata(TimeScaleType.Hours, ViewSpanChangedAffected));

        /// <summary>
        /// The bottom most two headers.
        /// </summary>
        public TimeScaleHeaderDefinitions BottomTwoHeaders
        {
            get { return (TimeScaleHeaderDefinitions)GetValue(BottomTwoHeadersProperty); }
            // BringTimeIntoView reads BottomTwoHeaders from the enclosing GanttBase, not from this
            // property.
            set { SetValue(BottomTwoHeadersProperty, value); }
        }

        public static readonly DependencyProperty BottomTwoHeadersProperty = DependencyProperty.Register(
            "BottomTwoHeaders",
            typeof(TimeScaleHeaderDefinitions), typeof(GanttChart),
            new PropertyMetadata(null));

        public CustomRangesInfos CustomChartBackgroundRanges
        {
            get { return (CustomRangesInfos)GetValue(CustomChartBackgroundRangesProperty); }
            set { SetValue(CustomChartBackgroundRangesProperty, value); }
        }

        public static readonly DependencyProperty CustomChartBackgroundRangesProperty = DependencyProperty.Register(
            "CustomChartBackgroundRanges",
            typeof(CustomRangesInfos), typeof(GanttChart),
            new PropertyMetadata(null));

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register(
            "RowHeight",
            typeof(double), typeof(GanttChart),
            new PropertyMetadata(20.0));

        /// <summary>
        /// When true, ViewWidth follows ActualWidth and horizontal scrolling is disabled. ScrollBy
        /// and BringTimeIntoView then move the view by changing AnchorTime instead of the scroll
        /// offset, and ViewWidth skips its 300 to 10000 range check.
        /// </summary>
        public bool ResizeToFit
        {
            get { return (bool)GetValue(ResizeToFitProperty); }
            set { SetValue(ResizeToFitProperty, value); }
        }

        public static readonly DependencyProperty ResizeToFitProperty = DependencyProperty.Register(
            "ResizeToFit",
            typeof(bool), typeof(GanttChart),
            new PropertyMetadata(false, ResizeToFitChanged));

        /// <summary>
        /// Applies the scroll bar mode and width first; clearWidth is true, so turning fit mode off
        /// drops the width it wrote. Then it flips ViewSpanChanged. Here e.Property is
        /// ResizeToFitProperty, so the ViewWidth range check in ViewSpanChangedAffected does not
        /// run for this call.
        /// </summary>
        private static void ResizeToFitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = d as GanttChart;
            chart.OnResizeToFitChanged(true);
            ViewSpanChangedAffected(d, e);
        }

        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        /// <summary>
        /// There is no change callback. The getters that pick a vertical scroll viewer, panel or
        /// content control read this flag on every call, so switching it redirects them at once.
        /// </summary>
        public static readonly DependencyProperty UseChartVirtualizationProperty = DependencyProperty.Register(
            "UseChartVirtualization",
            typeof(bool), typeof(GanttChart),
            new PropertyMetadata(false));

        void OnResizeToFitChanged(bool clearWidth)
        {
            // Does nothing until the template supplies ScrollViewerElement. OnApplyTemplate calls
            // it again with clearWidth false, so re-applying the template keeps the current
            // ViewWidth.
            if (ScrollViewerElement == null)
                return;

            if (ResizeToFit)
            {
                ScrollViewerElement.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                // UpdateViewWidth returns early until Loaded has run, so before then only the
                // scroll bar mode changes here.
                this.UpdateViewWidth();
            }
            else
            {
                ScrollViewerElement.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                if (clearWidth)
                {
                    // Clearing the local value lets ViewWidth fall back to a styled, bound or
                    // default (2000) value. That change goes through the range check, because
                    // ResizeToFit is already false.
                    this.ClearValue(ViewWidthProperty);
                }
            }
        }


        /// <summary>
        /// Represents the start time relative to which the chart is shown
        /// </summary>
        public DateTime AnchorTime
        {
            get { return (DateTime)GetValue(AnchorTimeProperty); }
            set { SetValue(AnchorTimeProperty, value); }
        }

        /// <summary>
        /// DateTime.UtcNow.Date is taken once, at type initialization. A chart created on a later
        /// day in the same process starts from that earlier date unless AnchorTime is set.
        /// </summary>
        public static readonly DependencyProperty AnchorTimeProperty = DependencyProperty.Register(
            "AnchorTime",
            typeof(DateTime), typeof(GanttChart),
            new PropertyMetadata(DateTime.UtcNow.Date, AnchorTimeChangedHandler));


        private static void AnchorTimeChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The view span flag flips, and ViewTimeRangeChanged is raised, before
            // AnchorTimeChanged fires.
            ViewSpanChangedAffected(d, e);
            (d as GanttChart).OnAnchorTimeChanged();
        }

        /// <summary>
        /// Shared change callback for every property that alters the computed range. The boolean's
        /// value carries no meaning; only the flip matters, because the two constructor bindings
        /// watch ViewSpanChanged and run their converters again on each change.
        /// ViewTimeRangeChanged is raised afterwards.
        /// </summary>
        private static void ViewSpanChangedAffected(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = d as GanttChart;

            if (e.Property == ViewWidthProperty)
            {
                // The range check applies only outside fit mode, because in fit mode ViewWidth is
                // copied from ActualWidth, whatever its size. For example, 250 throws with
                // ResizeToFit false but is accepted with it true. When it throws, the flag is not
                // flipped and no event is raised.
                if (!chart.ResizeToFit)
                {
                    if ((double)e.NewValue < 300.0 || (double)e.NewValue > 10000.0)
                    {
                        throw new Exception("GanttChart.ViewWidth has to be in the range 300 to 10000");
                    }
                }
            }

            chart.ViewSpanChanged = !chart.ViewSpanChanged;
            chart.OnViewTimeRangeChanged();
        }

        /// <summary>
        /// Gets or sets the work time schedule used for computing the chart.
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule
        {
            // ConvertTimeToX passes this schedule to its conversion, but ConvertXToTime does not.
            // There is no change callback, so changing the schedule does not flip ViewSpanChanged.
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        public static readonly DependencyProperty WorkTimeScheduleProperty = DependencyProperty.Register(
            "WorkTimeSchedule",
            typeof(WorkTimeSchedule), typeof(GanttChart),
            new PropertyMetadata(null));

        public ControlTemplate ItemsContainerTemplate
        {
            get { return (ControlTemplate)GetValue(ItemsContainerTemplateProperty); }
            set { SetValue(ItemsContainerTemplateProperty, value); }
        }

        public static readonly DependencyProperty ItemsContainerTemplateProperty = DependencyProperty.Register(
            "ItemsContainerTemplate",
            typeof(ControlTemplate), typeof(GanttChart),
            new PropertyMetadata(null));

        public Style ScrollBarStyle
        {
            get { return (Style)GetValue(ScrollBarStyleProperty); }
            set { SetValue(ScrollBarStyleProperty, value); }
        }

        public static readonly DependencyProperty ScrollBarStyleProperty = DependencyProperty.Register(
            "ScrollBarStyle",
            typeof(Style), typeof(GanttChart),
            new PropertyMetadata(null));

        /// <summary>
        /// The constructor points this at the chart itself, which gives bindings a property path
        /// that yields the chart instance.
        /// </summary>
        public GanttChart Self
        {
            get { return (GanttChart)GetValue(SelfProperty); }
            set { SetValue(SelfProperty, value); }
        }

        public static readonly DependencyProperty SelfProperty = DependencyProperty.Register(
            "Self",
            typeof(GanttChart), typeof(GanttChart),
            new PropertyMetadata(null));

        public GanttChart()
        {
            // The default style key makes WPF look up the theme style and template registered for
            // GanttChart; OnApplyTemplate depends on that template's named parts.
            this.DefaultStyleKey = typeof(GanttChart);

            this.Self = this;
            this.ShowAssignedResourcesText = true;
            this.SpecialLineInfos = new ObservableCollection<SpecialLineInfo>();

            this.TimeUnitHighlightFill = new SolidColorBrush(
                Color.FromArgb(255, 186, 221, 233));

            // The binding path is the chart's own ViewSpanChanged, so each flip makes the
            // converter run again and write a new ComputedStartTime. The converter is also given
            // the chart instance. RefreshComputedStartTime forces the same re-run by re-attaching
            // this binding.
            this.SetBinding(ComputedStartTimeProperty,
                new Binding("ViewSpanChanged") { RelativeSource = new RelativeSource(RelativeSourceMode.Self), Converter = new AnchorTimeToStartTimeConverter(this) });

            this.SetBinding(ComputedEndTimeProperty,
                new Binding("ViewSpanChanged") { RelativeSource = new RelativeSource(RelativeSourceMode.Self), Converter = new AnchorTimeToEndTimeConverter(this) });

            // Loaded is wired here because pager buttons, row panels and the background control
            // can only be found once the visual tree under the template exists.
            this.Loaded += this.GanttChartView_Loaded;
        }

        public double ViewWidth
        {
            get { return (double)GetValue(ViewWidthProperty); }
            set { SetValue(ViewWidthProperty, value); }
        }

        /// <summary>
        /// The pixel width of the chart content. The default is 2000; outside ResizeToFit it must
        /// stay between 300 and 10000. GetBarRenderEndTime uses it as the right edge for clipping.
        /// </summary>
        public static readonly DependencyProperty ViewWidthProperty = DependencyProperty.Register(
            "ViewWidth",
            typeof(double), typeof(GanttChart),
            new PropertyMetadata(2000.0, ViewSpanChangedAffected));


        internal bool ViewSpanChanged
        {
            get { return (bool)GetValue(ViewSpanChangedProperty); }
            set { SetValue(ViewSpanChangedProperty, value); }
        }

        /// <summary>
        /// Internal toggle that starts as true; ViewSpanChangedAffected only ever inverts it.
        /// </summary>
        internal static readonly DependencyProperty ViewSpanChangedProperty = DependencyProperty.Register(
            "ViewSpanChanged",
            typeof(bool), typeof(GanttChart),
            new PropertyMetadata(true));

        /// <summary>
        /// Non-null only between StartPanning and EndPanning. While it exists, ScrollBy in fit mode
        /// passes pixel deltas to it instead of converting them itself.
        /// </summary>
        GanttChartPanningUtil panningUtil;

        internal void StartPanning()
        {
            if (panningUtil != null)
            {
                // A helper left over from a StartPanning without EndPanning is detached first, so
                // only one helper can write AnchorTime.
                panningUtil.AnchorTimeChanged -= panningUtil_AnchorTimeChanged;
            }
            // The helper is built from the anchor, scale type and unit width as they are when
            // panning starts.
            panningUtil =
                new GanttChartPanningUtil(this.AnchorTime, this.BaseTimeScaleType, this.BaseTimeUnitWidth);
            panningUtil.AnchorTimeChanged += panningUtil_AnchorTimeChanged;
        }

        /// <summary>
        /// Unhooks and drops the helper when a pan ends, so later ScrollBy calls move from the
        /// current anchor again.
        /// </summary>
        internal void EndPanning()
        {
            if (panningUtil != null)
            {
                panningUtil.AnchorTimeChanged -= panningUtil_AnchorTimeChanged;
                panningUtil = null;
            }
        }

        void panningUtil_AnchorTimeChanged(object sender, EventArgs e)
        {
            // Copies the helper's current anchor into AnchorTime, which triggers
            // AnchorTimeChangedHandler and so recomputes the range and raises both events.
            AnchorTime = panningUtil.CurAnchorTime;
        }

        /// <summary>
        /// Scroll the chart. This method not to be confused with ScrollByTime which changes the anchor time instead of scrolling.
        /// </summary>
        /// <param name="x"></param>
        public void ScrollBy(double x)
        {
            // Outside fit mode, x is a pixel delta on the horizontal offset; ScrollViewer clamps
            // offsets outside 0 to ScrollableWidth. UpdateLayout runs the layout pass now, so the
            // new offset is applied before the method returns.
            if (!ResizeToFit)
            {
                var hOffset = ScrollViewerElement.HorizontalOffset;
                hOffset = hOffset + x;
                ScrollViewerElement.ScrollToHorizontalOffset(hOffset);

                this.ScrollViewerElement.UpdateLayout();
                return;
            }

            if (panningUtil != null)
            {
                // In fit mode with a pan in progress, the helper turns the delta into a new anchor
                // and reports it through its AnchorTimeChanged event.
                panningUtil.ApplyXChange(x);
                return;
            }

            // Otherwise the pixels become base units and then a time span. For example, x = 50 at
            // width 25 is 2 units of BaseTimeScaleType added to AnchorTime; a negative x moves the
            // anchor earlier.
            TimeSpan ts = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(this.BaseTimeScaleType, x / this.BaseTimeUnitWidth);
            AnchorTime = AnchorTime + ts;
        }

        internal void RefreshComputedStartTime()
        {
            // Re-attaching the existing ParentBinding makes its converter run again without
            // flipping ViewSpanChanged. This needs the constructor's binding to still be in place
            // on ComputedStartTimeProperty.
            Binding b = GetBindingExpression(ComputedStartTimeProperty).ParentBinding;
            this.SetBinding(ComputedStartTimeProperty, b);
        }


        /// <summary>
        /// Sets the start time while retaining the view-span. 
        /// </summary>
        public void SetStartTime(DateTime startTime)
        {
            // Moves AnchorTime by the same offset that currently separates it from
            // ComputedStartTime. For example, with anchor 10:00 and start 08:00, a request for
            // 12:00 sets the anchor to 14:00.
            DateTime currentStartTime = this.ComputedStartTime;

            if (startTime == currentStartTime)
            {
                return;
            }

            TimeSpan timeSpanChange = this.AnchorTime - currentStartTime;
            this.AnchorTime = startTime + timeSpanChange;
        }

        /// <summary>
        /// Scroll the chart, if necessary, so that the specified datetime is visible. 
        /// </summary>
        /// <param name="time"></param>
        public void BringTimeIntoView(DateTime time)
        {
            // Visibility is judged from the horizontal offset and viewport width, and the view
            // moves only when the time falls outside that window.
            if (time < GetCurrentLeftMostVisibleTime() || time > GetCurrentRightMostVisibleTime())
            {
                if (!ResizeToFit)
                {
                    // Outside fit mode, the anchor becomes the time itself and the view scrolls to
                    // the same offset ScrollToAnchorTime uses.
                    this.AnchorTime = time;
                    var sv = this.ScrollViewerElement;
                    var ho = sv.HorizontalOffset;
                    sv.ScrollToHorizontalOffset(sv.ScrollableWidth / 2 + sv.ActualWidth / 2 - 20);
                }
                else
                {
                    // In fit mode, the start is placed one unit of the enclosing GanttBase's first
                    // bottom header before the requested time, leaving that margin on the left.
                    // Without a GanttBase or its headers, the margin is zero and the time becomes
                    // the start.
                    TimeSpan ts = TimeSpan.Zero;
                    GanttBase gb = this.FindAncestor<GanttBase>();
                    if (gb != null && gb.BottomTwoHeaders != null)
                    {
                        ts = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(gb.BottomTwoHeaders[0].Type, 1);
                    }

                    SetStartTime(time - ts);
                }
            }
        }

        /// <summary>
        /// Sets the endTime. If this in turn requires the start-time to change, the start-time is retained.
        /// I.e. the start-time remains unchanged and instead the time-unit-width gets adjusted to accomodate the endTime
        /// </summary>
        public void TrySetEndTime(DateTime endTime)
        {
            // Keeps the start fixed and changes the unit width instead. An endTime equal to the
            // current start matches neither branch and returns without any change.
            DateTime currentStartTime = this.ComputedStartTime;
            DateTime currentEndTime = this.ComputedEndTime;

            if (endTime == this.ComputedEndTime)
            {
                return;
            }

            if (endTime < currentStartTime)
            {
                throw new Exception("Specified endTime cannot be less that the current stat time of the chart view.");
            }

            if (endTime > currentStartTime)
            {
                GanttBase ganttBase = this.FindAncestor<GanttBase>();
                if (ganttBase == null)
                {
                    throw new Exception("SetEndTime can be called only when GanttChart is inside a GanttBase instance.");
                }

                TimeScaleType baseScaleType = this.BaseTimeScaleType;

                // Both spans are measured in base units from the current start, so their ratio
                // shows how far the unit width must shrink or grow.
                double oldTimespan = TimeComputingUtils.ConvertTimeSpanToTimeUnits(baseScaleType, currentEndTime - currentStartTime);
                double newTimeSpan = TimeComputingUtils.ConvertTimeSpanToTimeUnits(baseScaleType, endTime - currentStartTime);
                double oldBaseTimeUnitWidth = this.BaseTimeUnitWidth;
                // The width scales so that the new span fills the pixels the old span filled. For
                // example, an old span of 48 units at 25 px is 1200 px; a new span of 96 units
                // gives 48 * 25 / 96 = 12.5 px, before clamping to the GanttBase minimum and
                // maximum.
                double newBaseTimeUnitWidth = oldTimespan * oldBaseTimeUnitWidth / newTimeSpan;

                if (newBaseTimeUnitWidth < ganttBase.BaseTimeUnitWidthMinimum)
                {
                    newBaseTimeUnitWidth = ganttBase.BaseTimeUnitWidthMinimum;
                }

                if (newBaseTimeUnitWidth > ganttBase.BaseTimeUnitWidthMaximum)
                {
                    newBaseTimeUnitWidth = ganttBase.BaseTimeUnitWidthMaximum;
                }

                // The width is written to the GanttBase, not to this chart. The start captured at
                // entry is then restored through SetStartTime, which moves the anchor if the width
                // change shifted ComputedStartTime.
                ganttBase.BaseTimeUnitWidth = newBaseTimeUnitWidth;
                SetStartTime(currentStartTime);
            }
        }

        public void ScrollToAnchorTime()
        {
            // The offset formula places the middle of the scrollable content roughly 20 pixels in
            // from the viewport's left edge. For example, ScrollableWidth 1400 and ActualWidth 600
            // give 700 + 300 - 20 = 980. Without a ScrollViewerElement it does nothing.
            if (this.ScrollViewerElement != null)
            {
                this.ScrollViewerElement.ScrollToHorizontalOffset
                    (this.ScrollViewerElement.ScrollableWidth / 2 + this.ScrollViewerElement.ActualWidth / 2 - 20);
            }
        }

        public double ContentGridHeight
        {
            get { return (double)GetValue(ContentGridHeightProperty); }
            private set { SetValue(ContentGridHeightProperty, value); }
        }

        /// <summary>
        /// Set only by UpdateChartContentHeight when the scroll viewer or its content presenter
        /// changes size. AfterPrint binds TopContainerGrid's height to it.
        /// </summary>
        public static readonly DependencyProperty ContentGridHeightProperty = DependencyProperty.Register(
            "ContentGridHeight",
            typeof(double), typeof(GanttChart),
            new PropertyMetadata((double)0));

        /// <summary>
        /// Pins TopContainerGrid to the full content height so every row is laid out for printing.
        /// It needs ScrollViewerElement_Loaded to have set TopContainerGrid, and in virtualized
        /// mode it needs the Loaded handler to have found the virtualizing panel.
        /// </summary>
        internal void BeforePrint()
        {
            var extentheight = double.NaN;
            if (!this.UseChartVirtualization)
            {
                // Unvirtualized: the grid's desired height already covers all rows; the header's
                // desired height is added because both share the top grid.
                var sc = VerticalScrollViewerElementUnVirtualized.GetChild<ScrollContentPresenter>();
                var grid = sc.GetChild<Grid>();
                var desiredSize = grid.DesiredSize;
                extentheight = desiredSize.Height + TimeSpanHeaders.DesiredSize.Height;
            }
            else
            {
                // Virtualized: the panel's scroll extent stands in for the total rows height, plus
                // the header height.
                extentheight = this.VirtualizedVerticalUIScrollInfo.ExtentHeight + TimeSpanHeaders.DesiredSize.Height;
            }

            //Set height for Top grid since this grid's height is star
            this.TopContainerGrid.Height = extentheight;
            this.TopContainerGrid.UpdateLayout();
        }

        internal void AfterPrint()
        {
            // Replaces the fixed height set by BeforePrint with a binding to ContentGridHeight
            // again, so the two calls must be used as a pair.
            Binding b = new Binding("ContentGridHeight") { Source = this };
            this.TopContainerGrid.SetBinding(Grid.HeightProperty, b);
            this.TopContainerGrid.UpdateLayout();
        }

        public double ConvertTimeToX(DateTime time)
        {
            // ComputedStartTime maps to x = 0. If the conversion yields 2 units for a time, the
            // result is 2 * BaseTimeUnitWidth, so 50 px at the default width.
            return TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, ComputedStartTime, time, this.WorkTimeSchedule) * BaseTimeUnitWidth;
        }

        public DateTime GetCurrentLeftMostVisibleTime()
        {
            // Reads ScrollViewerElement directly, so the template must already have been applied.
            return ConvertXToTime(this.ScrollViewerElement.HorizontalOffset);
        }

        public DateTime GetCurrentRightMostVisibleTime()
        {
            return ConvertXToTime(this.ScrollViewerElement.HorizontalOffset + this.ScrollViewerElement.ViewportWidth);
        }

        public bool ApplyBarWidthOptimization { get; set; }

        public DateTime GetBarRenderStartTime(DateTime actualStartTime)
        {
            if (this.ApplyBarWidthOptimization)
            {
                // With the optimization on, a bar starting before the chart is cut off at 10 px
                // left of x = 0, i.e. relative to ComputedStartTime and not to the current scroll
                // position.
                DateTime vsTime = this.ConvertXToTime(-10);
                if (actualStartTime < vsTime)
                {
                    return vsTime;
                }
            }

            return actualStartTime;
        }

        public DateTime GetBarRenderEndTime(DateTime actualEndTime)
        {
            if (this.ApplyBarWidthOptimization)
            {
                // Likewise, the end is capped 10 px past ViewWidth, so very long bars are drawn
                // only slightly beyond the chart's right edge.
                DateTime veTime = this.ConvertXToTime(this.ViewWidth + 10);
                if (actualEndTime > veTime)
                {
                    return veTime;
                }
            }

            return actualEndTime;
        }

        public DateTime ConvertXToTime(double xPos)
        {
            TimeScaleType scaleType = BaseTimeScaleType;

            // For example, x = 100 at width 25 is 4 base units after ComputedStartTime. A negative
            // x gives times before it. Unlike ConvertTimeToX, no WorkTimeSchedule is passed here.
            double timeUnits = xPos / BaseTimeUnitWidth;
            return ComputedStartTime + TimeComputingUtils.ConvertTimeUnitsToTimeSpan(scaleType, timeUnits);
        }

        public ScrollViewer ScrollViewerElement { get; private set; } // This is the horizontal ScrollViewer for the chart

        internal ScrollViewer VerticalScrollViewerElementUnVirtualized { get; private set; } // Vertical ScrollViewer

        internal ScrollViewer VerticalScrollViewerElementVirtualized { get; private set; } // Vertical ScrollViewer

        /// <summary>
        /// Chooses a viewer by UseChartVirtualization on every read. The virtualized one stays null
        /// until the Loaded handler has found it.
        /// </summary>
        public ScrollViewer VerticalScrollViewerElement
        {
            get
            {
                if (this.UseChartVirtualization)
                    return this.VerticalScrollViewerElementVirtualized;
                return this.VerticalScrollViewerElementUnVirtualized;
            }
        }

        public VirtualizingPanel VirtualizingPanel { get; private set; }

        public Panel NonVirtualizingPanel { get; private set; }

        internal IScrollInfo VirtualizedVerticalUIScrollInfo
        {
            // Null if the virtualizing panel is missing or does not implement IScrollInfo;
            // BeforePrint uses it in virtualized mode.
            get { return this.VirtualizingPanel as IScrollInfo; }
        }

        /// <summary>
        /// One content control that holds all the requisite content for the chart
        /// </summary>
        public ChartContentControl TopContentControl
        {
            get
            {
                if (!this.UseChartVirtualization)
                {
                    return this.UnvirtualizedContentControl;
                }
                else
                {
                    return this.VirtualizedContentControl;
                }
            }
        }

        internal ChartContentControl UnvirtualizedContentControl { get; private set; }

        internal ChartContentControl VirtualizedContentControl { get; private set; }

        /// <summary>
        /// In virtualized mode this returns an element found under the virtualized scroll viewer,
        /// so it needs the Loaded handler to have run; otherwise it returns the unvirtualized
        /// content control.
        /// </summary>
        public UIElement MouseWheelHandlingUIElement
        {
            get
            {
                if (this.UseChartVirtualization)
                {
                    return this.VerticalScrollViewerElementVirtualized.GetChild<UIElement>();
                }
                return this.UnvirtualizedContentControl;
            }
        }

        public RepeatButton TimeScaleShiftRightButton { get; private set; }

        public RepeatButton TimeScaleShiftLeftButton { get; private set; }

        public TimeSpanHeaders TimeSpanHeaders { get; private set; } // Time Scale Header

        /// <summary>
        /// Set in OnApplyTemplate. It hosts the info popups assigned through the properties below
        /// and is searched for the background control on Loaded.
        /// </summary>
        private Grid TopGrid { get; set; }

        Popup _resizeInfoPopup;
        public Popup ResizeInfoPopup
        {
            get { return _resizeInfoPopup; }
            set
            {
                // A popup is adopted as a child of TopGrid, so TopGrid must already exist when
                // this is assigned. A popup parented anywhere else throws. One already in TopGrid
                // is not added twice, and the previous popup is not removed from TopGrid.
                if (_resizeInfoPopup != value)
                {
                    _resizeInfoPopup = value;
                    if (_resizeInfoPopup != null)
                    {
                        if (_resizeInfoPopup.Parent != null && _resizeInfoPopup.Parent != this.TopGrid)
                            throw new Exception("The assigned ResizeInfoPopup is already parented, which is not supported.");
                        if (_resizeInfoPopup.Parent != this.TopGrid)
                            this.TopGrid.Children.Add(_resizeInfoPopup);
                    }
                }
            }
        }

        Popup _progressResizePopup;
        public Popup ProgressResizePopup
        {
            get { return _progressResizePopup; }
            set
            {
                // Same adoption rules as ResizeInfoPopup.
                if (_progressResizePopup != value)
                {
                    _progressResizePopup = value;
                    if (_progressResizePopup != null)
                    {
                        if (_progressResizePopup.Parent != null  && _progressResizePopup.Parent != this.TopGrid)
                            throw new Exception("The assigned ProgressResizePopup is already parented, which is not supported.");
                        if (_progressResizePopup.Parent != this.TopGrid)
                            this.TopGrid.Children.Add(_progressResizePopup);
                    }
                }
            }
        }

        Popup _movingInfoPopup;
        public Popup MovingInfoPopup
        {
            get { return _movingInfoPopup; }
            set
            {
                // Same adoption rules as ResizeInfoPopup.
                if (_movingInfoPopup != value)
                {
                    _movingInfoPopup = value;
                    if (_movingInfoPopup != null)
                    {
                        if (_movingInfoPopup.Parent != null && _movingInfoPopup.Parent != this.TopGrid)
                            throw new Exception("The assigned MovingInfoPopup is already parented, which is not supported.");
                        if (_movingInfoPopup.Parent != this.TopGrid)
                            this.TopGrid.Children.Add(_movingInfoPopup);
                    }
                }
            }
        }

        Popup _connectingInfoPopup;
        public Popup ConnectingInfoPopup
        {
            get { return _connectingInfoPopup; }
            set
            {
                // Same adoption rules as ResizeInfoPopup.
                if (_connectingInfoPopup != value)
                {
                    _connectingInfoPopup = value;
                    if (_connectingInfoPopup != null)
                    {
                        if (_connectingInfoPopup.Parent != null && _connectingInfoPopup.Parent != this.TopGrid)
                            throw new Exception("The assigned ConnectingInfoPopup is already parented, which is not supported.");
                        if (_connectingInfoPopup.Parent != this.TopGrid)
                            this.TopGrid.Children.Add(_connectingInfoPopup);
                    }
                }
            }
        }

        /// <summary>
        /// Filled by the Loaded handler with the first GanttChartBackground among TopGrid's
        /// children; that search overwrites any value assigned here before Loaded.
        /// </summary>
        public Control BackgroundControl { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-cast yields null if the template lacks this part, and the code below checks
            // for that before hooking events.
            this.ScrollViewerElement = this.GetTemplateChild("ScrollViewerElement") as ScrollViewer;
            if (ScrollViewerElement != null)
            {
                ScrollViewerElement.LayoutUpdated += ScrollViewerElement_LayoutUpdated;
                ScrollViewerElement.Loaded += ScrollViewerElement_Loaded;
                //DataContext must be explicitly attached so that, when ScrollViewer is templatedin ganttTasklist,
                //the template has still has access to these data contexts
                ScrollViewerElement.DataContext = this;
            }
            // TopGrid is read before any popup is assigned, because the popup setters add children
            // to it.
            this.TopGrid = this.GetTemplateChild("TopGrid") as Grid;
            this.VerticalScrollViewerElementUnVirtualized = this.GetTemplateChild("VerticalScrollViewerElement") as ScrollViewer;
            this.UnvirtualizedContentControl = this.GetTemplateChild("UnvirtualizedContentControl") as ChartContentControl;

            this.VirtualizedContentControl = this.GetTemplateChild("VirtualizedContentControl") as ChartContentControl;
            this.TimeSpanHeaders = this.GetTemplateChild("TimeSpanHeaders") as TimeSpanHeaders;

            // The template's ResizeInfoPopup is used only when none was assigned beforehand, while
            // the other popups below are replaced from the template each time. A local null
            // DataContext stops a popup from inheriting the chart's DataContext.
            if (this.ResizeInfoPopup == null)
            {
                this.ResizeInfoPopup = GetTemplateChild("ResizeInfoPopup") as Popup;
                this.ResizeInfoPopup.DataContext = null;
            }

            // Unlike the other template popups, this one keeps its inherited DataContext.
            this.ProgressResizePopup = GetTemplateChild("ProgressResizePopup") as Popup;

            this.MovingInfoPopup = GetTemplateChild("MovingInfoPopup") as Popup;
            if (this.MovingInfoPopup != null)
            {
                this.MovingInfoPopup.DataContext = null;
            }
            this.ConnectingInfoPopup = GetTemplateChild("ConnectingInfoPopup") as Popup;
            if (this.ConnectingInfoPopup != null)
            {
                this.ConnectingInfoPopup.DataContext = null;
            }

            // TemplateApplied is raised before the ResizeToFit mode is applied. Passing false
            // keeps a ViewWidth that already exists when the template is applied again.
            OnTempalteApplied();
            OnResizeToFitChanged(false);
        }

        internal ScrollContentPresenter ScrollContentPresenter { get; set; }
        internal Grid TopContainerGrid { get; private set; }

        void ScrollViewerElement_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs its body once per chart, because ScrollContentPresenter is cached. It finds the
            // grid inside the presenter and the scroll viewer inside that grid.
            if (this.ScrollContentPresenter == null)
            {
                this.ScrollContentPresenter = this.ScrollViewerElement.GetChild<ScrollContentPresenter>();
                this.TopContainerGrid = ScrollContentPresenter.GetChild<Grid>();
                // while disabling mouse wheel scroll need to local add keyboard support
                var sv = TopContainerGrid.GetChild<ScrollViewer>();
                sv.KeyDown += sv_KeyDown;
                // Height is recalculated whenever the presenter resizes, as well as when the outer
                // scroll viewer does.
                ScrollContentPresenter.SizeChanged += ScrollContentPresenter_SizeChanged;
            }

        }

        void sv_KeyDown(object sender, KeyEventArgs e)
        {
            // The modifier check requires Control alone, so Ctrl+Shift+Left is not swallowed.
            // Marking the event handled keeps Ctrl+Left from bubbling on to ancestors as an
            // unhandled key.
            if (e.Key == Key.Left && Keyboard.Modifiers == ModifierKeys.Control)
                e.Handled = true;
        }

        public event EventHandler AnchorTimeChanged;

        /// <summary>
        /// Invoked when the anchor time is changed.
        /// </summary>
        protected virtual void OnAnchorTimeChanged()
        {
            // Raised from AnchorTimeChangedHandler after the range flag has flipped.
            if (AnchorTimeChanged != null)
            {
                AnchorTimeChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler ViewTimeRangeChanged;

        /// <summary>
        /// Invoked when comptuedstart and the comuptedendtime is changed.
        /// </summary>
        protected virtual void OnViewTimeRangeChanged()
        {
            // Raised from ViewSpanChangedAffected on every change of a property that affects the
            // computed range.
            if (ViewTimeRangeChanged != null)
            {
                ViewTimeRangeChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler ViewportTimeRangeChanged;

        /// <summary>
        /// Invoked when Visiblestart and the Visibleendtime is changed.
        /// </summary>
        protected virtual void OnViewportTimeRangeChanged()
        {
            // Raised only from the layout handler, and only when VisualStartTime or VisualEndTime
            // actually changed.
            if (ViewportTimeRangeChanged != null)
            {
                ViewportTimeRangeChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler TemplateApplied;

        /// <summary>
        /// Invoked when chart's template is updated
        /// </summary>
        protected virtual void OnTempalteApplied()
        {
            if (TemplateApplied != null)
            {
                TemplateApplied(this, EventArgs.Empty);
            }
        }

        public event EventHandler<GanttChartRowEventArgs> LoadingRow;

        public event EventHandler<GanttChartRowEventArgs> UnloadingRow;

        internal void OnLoadingRow(GanttChartRowEventArgs args)
        {
            if (this.LoadingRow != null)
            {
                this.LoadingRow(this, args);
            }
        }

        internal void OnUnloadingRow(GanttChartRowEventArgs args)
        {
            if (this.UnloadingRow != null)
            {
                this.UnloadingRow(this, args);
            }
        }

        private void GanttChartView_Loaded(object sender, RoutedEventArgs e)
        {
            // Set first so UpdateViewWidth, called at the end, is allowed to copy ActualWidth in
            // fit mode.
            _loaded = true;
            if (this.ScrollViewerElement != null)
            {
                // The pager buttons are searched only once; after a later Loaded, the buttons and
                // their click handlers stay from the first search.
                if (this.TimeScaleShiftLeftButton == null)
                {

                    List<RepeatButton> result = new List<RepeatButton>();
                    this.ScrollViewerElement.GetChildren<RepeatButton>(ref result, false, true);
                    foreach (var decPagerBtn in result)
                    {
                        // The buttons are matched by template name; if a name is missing, that
                        // button stays null and gets no handler or tooltip.
                        if (decPagerBtn.Name == "TimeScaleShiftLeftPageButton")
                        {
                            this.TimeScaleShiftLeftButton = decPagerBtn;
                        }
                        if (decPagerBtn.Name == "TimeScaleShiftRightPageButton")
                        {
                            this.TimeScaleShiftRightButton = decPagerBtn;
                        }
                    }

                    if (this.TimeScaleShiftLeftButton != null)
                    {
                        this.TimeScaleShiftLeftButton.Click += new RoutedEventHandler(TimeScaleShiftLeftButton_Click);
                        ToolTipService.SetToolTip(this.TimeScaleShiftLeftButton,
                            LocalizedStrings.GetLocalizedString("TimeScaleLeftButtonTooltipString"));
                    }

                    if (this.TimeScaleShiftRightButton != null)
                    {
                        this.TimeScaleShiftRightButton.Click += new RoutedEventHandler(TimeScaleShiftRightButton_Click);
                        ToolTipService.SetToolTip(this.TimeScaleShiftRightButton, LocalizedStrings.GetLocalizedString("TimeScaleRightButtonTooltipString"));
                    }
                }

                // Unhooking before hooking keeps a single subscription when Loaded fires more than
                // once.
                this.ScrollViewerElement.SizeChanged -= ScrollViewerElement_SizeChanged;
                this.ScrollViewerElement.SizeChanged += ScrollViewerElement_SizeChanged;

                // A direct call computes the content height now; the handler ignores its
                // arguments, so nulls are accepted.
                ScrollViewerElement_SizeChanged(null, null);
            }

            if (this.VirtualizedContentControl != null)
            {
                // The first visual child of the virtualized content control must be a Grid, and
                // its first GanttChartRows child supplies both the virtualized scroll viewer and
                // the virtualizing panel.
                var g = this.VirtualizedContentControl.GetVisualChildren().First() as Grid;
                foreach (var item in g.Children)
                {
                    if (item is GanttChartRows)
                    {
                        this.VerticalScrollViewerElementVirtualized = (item as GanttChartRows).GetChild<ScrollViewer>();
                        // panel that hold rows
                        this.VirtualizingPanel = (item as GanttChartRows).GetChild<SmoothScrollVirtualizingStackPanel>();

                        break;

                    }
                }
            }

            if (this.VerticalScrollViewerElementUnVirtualized != null)
            {
                var sc = this.VerticalScrollViewerElementUnVirtualized.GetChild<ScrollContentPresenter>();
                var rows = sc.GetChild<GanttChartRows>();
                // The panel found under the rows element holds another panel, and that inner
                // panel's children are the row visuals GetRowVisualForItem searches.
                var panel = rows.GetChild<Panel>(true);
                if (panel != null)
                {
                    this.NonVirtualizingPanel = panel.GetChild<Panel>();
                }
            }

            // TopGrid must have come from the template by now, and the loop stops at the first
            // background control.
            foreach (var item in TopGrid.Children)
            {
                if (item is GanttChartBackground)
                {
                    this.BackgroundControl = item as GanttChartBackground;
                    break;
                }
            }

            this.SizeChanged += new SizeChangedEventHandler(GanttChart_SizeChanged);

            // Runs after _loaded is true, so in fit mode ViewWidth takes the loaded ActualWidth.
            this.UpdateViewWidth();

            // Looks like GridVisibility behavior Needs to be applied after apply template
            this.SetBehaviorForGridVisibility();
        }

        /// <summary>
        /// Null when the viewer is missing or its template has no vertical ScrollBar.
        /// </summary>
        internal ScrollBar GetNonVirtualizedVerticalScrollBar()
        {
            return GetScrollBarFromScrollViewerElement(this.VerticalScrollViewerElementUnVirtualized);
        }

        internal ScrollBar GetVirtualizedVerticalScrollBar()
        {
            return GetScrollBarFromScrollViewerElement(this.VerticalScrollViewerElementVirtualized);
        }

        /// <summary>
        /// Reads whichever vertical viewer UseChartVirtualization selects; that viewer must already
        /// be resolved.
        /// </summary>
        internal double GetVerticalScrollOffset()
        {
            if (!this.UseChartVirtualization)
                return this.VerticalScrollViewerElementUnVirtualized.VerticalOffset;
            else
                return this.VerticalScrollViewerElementVirtualized.VerticalOffset;
        }

        internal void SetVerticalScrollOffset(double offset)
        {
            if (!this.UseChartVirtualization)
                this.VerticalScrollViewerElementUnVirtualized.ScrollToVerticalOffset(offset);
            else
                this.VerticalScrollViewerElementVirtualized.ScrollToVerticalOffset(offset);
        }

        internal double GetVerticalScrollPercent()
        {
            AutomationPeer peer;
            
            // An existing automation peer is reused; otherwise one is created. Its scroll pattern
            // exposes the scroll position as a percentage.
            if (this.UseChartVirtualization)
                peer = FrameworkElementAutomationPeer.FromElement(VerticalScrollViewerElementVirtualized)
                       ?? FrameworkElementAutomationPeer.CreatePeerForElement(VerticalScrollViewerElementVirtualized);
            else
                peer = FrameworkElementAutomationPeer.FromElement(VerticalScrollViewerElementUnVirtualized)
                       ?? FrameworkElementAutomationPeer.CreatePeerForElement(VerticalScrollViewerElementUnVirtualized);

            var iSp = peer.GetPattern(PatternInterface.Scroll) as IScrollProvider;
            // UI Automation reports 0 to 100, or -1 when the viewer cannot scroll vertically.
            return iSp.VerticalScrollPercent;
        }

        internal void SetVerticalScrollPercent(double verticalPercent)
        {
            AutomationPeer peer;

            if (this.UseChartVirtualization)
                peer = FrameworkElementAutomationPeer.FromElement(VerticalScrollViewerElementVirtualized)
                       ?? FrameworkElementAutomationPeer.CreatePeerForElement(VerticalScrollViewerElementVirtualized);
            else
                peer = FrameworkElementAutomationPeer.FromElement(VerticalScrollViewerElementUnVirtualized)
                       ?? FrameworkElementAutomationPeer.CreatePeerForElement(VerticalScrollViewerElementUnVirtualized);

            var iSp = peer.GetPattern(PatternInterface.Scroll) as IScrollProvider;
            // A viewer that cannot scroll vertically is left alone; the horizontal argument passed
            // is 0.
            if (iSp.VerticallyScrollable)
            {
                iSp.SetScrollPercent(0, verticalPercent);
            }
        }

        ScrollBar GetScrollBarFromScrollViewerElement(ScrollViewer scrollViewer)
        {
            // Expects the scroll viewer's template to hold a Border containing a Grid whose
            // children include the scroll bars. It returns the first vertical one found, or null.
            ScrollBar sb = null;
            if (scrollViewer != null)
            {
                Border br = scrollViewer.GetChild<Border>();
                Grid g = br.GetChild<Grid>();
                foreach (var element in g.Children)
                {
                    if (element is ScrollBar)
                    {
                        if ((element as ScrollBar).Orientation == System.Windows.Controls.Orientation.Vertical)
                        {
                            sb = element as ScrollBar;
                            break;
                        }
                    }
                }
            }

            return sb;
        }

        public FrameworkElement GetRowVisualForItem(object item)
        {
            // Rows are matched by comparing references with the row's DataContext. In virtualized
            // mode, a row that is not currently realized is not found and null is returned.
            var panel = this.UseChartVirtualization ? this.VirtualizingPanel : this.NonVirtualizingPanel;

            foreach (FrameworkElement child in panel.Children)
            {
                if (child.DataContext == item)
                {
                    return child;
                }
            }

            return null;
        }

        void GanttChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateViewWidth();
        }

        void UpdateViewWidth()
        {
            // Before Loaded, ActualWidth is not copied. In fit mode the copy also skips the range
            // check, so a width of 250 is accepted.
            if (!_loaded)
                return;

            if (this.ResizeToFit)
            {
                this.ViewWidth = this.ActualWidth;
            }
        }

        void ScrollContentPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChartContentHeight();
        }

        void ScrollViewerElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChartContentHeight();
        }

        void UpdateChartContentHeight()
        {
            // The provider works the content height out from the chart; assigning
            // ContentGridHeight updates TopContainerGrid through its binding.
            this.ContentGridHeight = GanttChartViewGridContentHeightProvider.ConvertSVHeightToGanttChartGridContentHeight(this);
        }


        void TimeScaleShiftRightButton_Click(object sender, RoutedEventArgs e)
        {
            this.PageRight();
        }

        void TimeScaleShiftLeftButton_Click(object sender, RoutedEventArgs e)
        {
            this.PageLeft();
        }

        public void PageLeft()
        {
            TimeScaleType tst = TimeScaleType.Hours;
            if (this.TimeScaleHeaders.Count > 0)
            {
                tst = this.TimeScaleHeaders[0].Type;
            }


            // Only an offset of exactly 0 counts as the left edge. There the anchor moves back by
            // the whole computed span and the view jumps to the far right, so the user appears to
            // continue into the previous span.
            if (this.ScrollViewerElement.HorizontalOffset == 0)
            {
                this.AnchorTime -= (this.ComputedEndTime - this.ComputedStartTime);
                this.ScrollViewerElement.ScrollToHorizontalOffset(this.ScrollViewerElement.ScrollableWidth);
                return;
            }

            DateTime leftMost = GetCurrentLeftMostVisibleTime();
            DateTime rightMost = GetCurrentRightMostVisibleTime();
            TimeSpan viewSpan = rightMost - leftMost;
            // A page ends where the current view starts. For example, a visible 10:00 to 14:00
            // gives newRight 06:00, and scrolling to its x shows 06:00 to 10:00; offsets below 0
            // are clamped by the ScrollViewer.
            DateTime newRight = leftMost - viewSpan;
            double newHOffset = ConvertTimeToX(newRight);
            this.ScrollViewerElement.ScrollToHorizontalOffset(newHOffset);
        }

        public void PageRight()
        {
            TimeScaleType tst = TimeScaleType.Hours;
            if (this.TimeScaleHeaders.Count > 0)
            {
                tst = this.TimeScaleHeaders[0].Type;
            }

            // At the exact right edge the anchor moves forward by the whole computed span and the
            // view jumps back to offset 0.
            if (this.ScrollViewerElement.HorizontalOffset == this.ScrollViewerElement.ScrollableWidth)
            {
                this.AnchorTime += (this.ComputedEndTime - this.ComputedStartTime);
                this.ScrollViewerElement.ScrollToHorizontalOffset(0);
                return;
            }

            var rightMost = GetCurrentRightMostVisibleTime();
            // The current right edge becomes the new left edge; for example, 10:00 to 14:00
            // becomes 14:00 to 18:00.
            double newHOffset = ConvertTimeToX(rightMost);
            this.ScrollViewerElement.ScrollToHorizontalOffset(newHOffset);
        }

        void ScrollViewerElement_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass, so the old values are kept to raise
            // ViewportTimeRangeChanged only on a real change.
            DateTime oldVST = this.VisualStartTime;
            DateTime oldVET = this.VisualEndTime;
            if (ResizeToFit)
            {
                // In fit mode the whole computed range is on screen, so the visual range equals
                // it.
                this.VisualStartTime = this.ComputedStartTime;
                this.VisualEndTime = this.ComputedEndTime;
            }
            else
            {
                this.VisualStartTime = ConvertXToTime(ScrollViewerElement.HorizontalOffset);
                this.VisualEndTime = ConvertXToTime(ScrollViewerElement.HorizontalOffset + ScrollViewerElement.ViewportWidth);
            }

            if (oldVST != VisualStartTime || oldVET != VisualEndTime) OnViewportTimeRangeChanged();
        }



        public Visibility TimeScalePagerButtonsVisibility
        {
            get { return (Visibility)GetValue(TimeScalePagerButtonsVisibilityProperty); }
            set { SetValue(TimeScalePagerButtonsVisibilityProperty, value); }
        }

        public static readonly DependencyProperty TimeScalePagerButtonsVisibilityProperty = DependencyProperty.Register("TimeScalePagerButtonsVisibility", typeof(Visibility), typeof(GanttChart), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Set after the first arrange pass and never reset, so the chart scrolls to its anchor
        /// only once.
        /// </summary>
        bool adjustedScrollPos = false;

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size result = base.ArrangeOverride(finalSize);


            // The first arrange is the earliest point where ScrollableWidth and ActualWidth are
            // known for ScrollToAnchorTime.
            if (this.adjustedScrollPos == false)
            {
                this.ScrollToAnchorTime();
                this.adjustedScrollPos = true;
            }

            return result;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Marking the wheel event handled before calling the base method stops it from
            // bubbling past the chart.
            e.Handled = true;
            base.OnMouseWheel(e);
        }

        internal bool ProcessMouseWheel(MouseWheelEventArgs e)
        {
            // Only Shift alone turns the wheel into horizontal scrolling. The delta uses integer
            // division, so one notch (Delta 120) moves 100 px left and Delta -120 moves 100 px
            // right, while a partial notch such as 60 moves nothing. Returning false leaves the
            // event to the caller.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                double currentOffset = this.ScrollViewerElement.HorizontalOffset;
                currentOffset += (-e.Delta / 120) * 100;
                this.ScrollViewerElement.ScrollToHorizontalOffset(currentOffset);
                return true;
            }
            return false;
        }

        internal void UpdateLocalizedStrings()
        {
            // Reapplies localized header text and pager tooltips after a language change; parts
            // not yet found are skipped.
            if (this.TimeSpanHeaders != null)
            {
                this.TimeSpanHeaders.UpdateLocalizedStrings();
            }

            if (this.TimeScaleShiftLeftButton != null)
            {
                ToolTipService.SetToolTip(this.TimeScaleShiftLeftButton,
                    LocalizedStrings.GetLocalizedString("TimeScaleLeftButtonTooltipString"));
            }

            if (this.TimeScaleShiftRightButton != null)
            {
                ToolTipService.SetToolTip(this.TimeScaleShiftRightButton,
                    LocalizedStrings.GetLocalizedString("TimeScaleRightButtonTooltipString"));
            }
        }
    }
}

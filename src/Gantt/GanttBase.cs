using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Printing;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt
{
    public abstract class GanttBase : ItemsControl
    {
        private SpecialLineInfo todayLine;
        private bool isLoaded;
        private bool _refreshDisplayIndexOnLayoutUpdated;

        /// <summary>
        /// Returns the table (grid) component of this gantt control.
        /// </summary>
        protected internal abstract IGanttTableBase GetGanttTable();

        /// <summary>
        /// Refreshes the display index of the child items.
        /// </summary>
        protected abstract void RefreshDisplayIndexOfChildren();

        /// <summary>
        /// Determines whether the chart should be synchronized to the table by row position.
        /// </summary>
        protected abstract bool ShouldSyncChartToTableByRowPosition();

        /// <summary>
        /// Returns the chart row matching the specified row index.
        /// </summary>
        protected abstract UIElement GetMatchingChartRow(int index);

        /// <summary>
        /// Returns the chart row matching the specified data context.
        /// </summary>
        protected abstract UIElement GetMatchingChartRow(object context);

        #region Events

        /// <summary>
        /// Raised before a context menu is shown.
        /// </summary>
        public event EventHandler<BeforeContextMenuEventArgs> BeforeContextMenu;

        /// <summary>
        /// Raises the BeforeContextMenu event.
        /// </summary>
        /// <param name="args">BeforeContextMenuEventArgs object that provides the arguments for the BeforeContextMenu event.</param>
        protected internal virtual void OnBeforeContextMenu(BeforeContextMenuEventArgs args)
        {
            if (BeforeContextMenu != null)
                BeforeContextMenu(this, args);
        }

        /// <summary>
        /// Raised when a dependency line is added, not including dependency lines added step by step via drag-dropping.
        /// </summary>
        public event EventHandler<DependencyLineEventArgs> DependencyLineAdded;

        /// <summary>
        /// Raises the DependencyLineAdded event.
        /// </summary>
        /// <param name="args">DependencyLineEventArgs object that provides the arguments for the DependencyLineAdded event.</param>
        protected internal void OnDependencyLineAdded(DependencyLineEventArgs args)
        {
            if (DependencyLineAdded != null)
                DependencyLineAdded(this, args);
        }

        /// <summary>
        /// Raised when a dependency line is removed.
        /// </summary>
        public event EventHandler<DependencyLineEventArgs> DependencyLineRemoved;

        /// <summary>
        /// Raises the DependencyLineRemoved event.
        /// </summary>
        /// <param name="args">DependencyLineEventArgs object that provides the arguments for the DependencyLineRemoved event.</param>
        protected internal void OnDependencyLineRemoved(DependencyLineEventArgs args)
        {
            if (DependencyLineRemoved != null)
                DependencyLineRemoved(this, args);
        }
        #endregion
        /// <summary>
        /// Identifies the UseChartVirtualization dependency property.
        /// </summary>
        public static readonly DependencyProperty UseChartVirtualizationProperty =
            DependencyProperty.Register(
                "UseChartVirtualization",
                typeof(bool),
                typeof(GanttBase),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the DependencyLineBarStroke dependency property.
        /// </summary>
        public static readonly DependencyProperty DependencyLineBarStrokeProperty =
            DependencyProperty.Register(
                "DependencyLineBarStroke",
                typeof(Brush),
                typeof(GanttBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the DependencyLookBinding dependency property.
        /// </summary>
        public static readonly DependencyProperty DependencyLookBindingProperty =
            DependencyProperty.Register(
                "DependencyLookBinding",
                typeof(Binding),
                typeof(GanttBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the RowHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register(
                "RowHeight",
                typeof(double),
                typeof(GanttBase),
                new PropertyMetadata(20d));

        /// <summary>
        /// Identifies the ScrollBarStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ScrollBarStyleProperty =
            DependencyProperty.Register(
                "ScrollBarStyle",
                typeof(Style),
                typeof(GanttBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the GanttChartHeaderBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty GanttChartHeaderBackgroundProperty =
            DependencyProperty.Register(
                "GanttChartHeaderBackground",
                typeof(Brush),
                typeof(GanttBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the ChartItemsContainerTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty ChartItemsContainerTemplateProperty =
            DependencyProperty.Register(
                "ChartItemsContainerTemplate",
                typeof(ControlTemplate),
                typeof(GanttBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the TaskBarBrowseToCueLeftTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskBarBrowseToCueLeftTemplateProperty =
            DependencyProperty.Register(
                "TaskBarBrowseToCueLeftTemplate",
                typeof(ControlTemplate),
                typeof(GanttBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the TaskBarBrowseToCueRightTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskBarBrowseToCueRightTemplateProperty =
            DependencyProperty.Register(
                "TaskBarBrowseToCueRightTemplate",
                typeof(ControlTemplate),
                typeof(GanttBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the BaseTimeScaleType dependency property which determines
        /// the base of time scale headers. All headers will be consistent to this base.
        /// Base scale must be weeks or less specificity. Default is hours.
        /// This property cannot be set directly. It is a property of a computed nature which
        /// is derived from the headers list itself.
        /// </summary>
        public static readonly DependencyProperty BaseTimeScaleTypeProperty =
            DependencyProperty.Register(
                "BaseTimeScaleType",
                typeof(TimeScaleType),
                typeof(GanttBase),
                new PropertyMetadata(TimeScaleType.Hours, new PropertyChangedCallback(BaseTimeScaleType_Changed)));

        private static void BaseTimeScaleType_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttBase self = d as GanttBase;
            self.OnBaseTimeScaleTypeChanged();
        }

        /// <summary>
        /// Raised when the computed, read-only property BaseTimeScaleType changes.
        /// </summary>
        public event EventHandler<EventArgs> BaseTimeScaleTypeChanged;
        protected void OnBaseTimeScaleTypeChanged()
        {
            // Raise OnBaseTimeScaleTypeChanged event
            if (BaseTimeScaleTypeChanged != null)
            {
                BaseTimeScaleTypeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Identifies the time scale headers definitions dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeScaleHeadersProperty =
            DependencyProperty.Register(
                "TimeScaleHeaders",
                typeof(TimeScaleHeaderDefinitions),
                typeof(GanttBase),
                new PropertyMetadata(null, new PropertyChangedCallback(HeadersChangedCallback)));

        /// <summary>
        /// Identifies the ComputedGridHeaderHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty ComputedGridHeaderHeightProperty =
            DependencyProperty.Register(
                "ComputedGridHeaderHeight",
                typeof(double),
                typeof(GanttBase),
                new PropertyMetadata(DataGrid.ColumnHeaderHeightProperty.GetMetadata(typeof(DataGrid)).DefaultValue));

        /// <summary>
        /// Identifies the time line infos definitions dependency property.
        /// </summary>
        public static readonly DependencyProperty SpecialLineInfosProperty =
            DependencyProperty.Register(
                "SpecialLineInfos",
                typeof(ObservableCollection<SpecialLineInfo>),
                typeof(GanttBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the bottom two time scale headers dependency property.
        /// This is the property that holds the bottom two headers of the headers collection,
        /// that are viewable according to the current time unit width.
        /// </summary>
        public static readonly DependencyProperty BottomTwoHeadersProperty =
            DependencyProperty.Register(
                "BottomTwoHeaders",
                typeof(TimeScaleHeaderDefinitions),
                typeof(GanttBase),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the CustomChartBackgroundRanges Dependency Property.
        /// </summary>
        public static readonly DependencyProperty CustomChartBackgroundRangesProperty =
            DependencyProperty.Register(
                "CustomChartBackgroundRanges",
                typeof(CustomRangesInfos),
                typeof(GanttBase),
                new PropertyMetadata(null));
        /// <summary>
        /// Identifies the WorkingTimeBackground Dependency Property.
        /// </summary>
        public static readonly DependencyProperty WorkingTimeBackgroundProperty =
            DependencyProperty.Register(
            "WorkingTimeBackground",
                typeof(Brush),
                typeof(GanttBase),
                new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        /// <summary>
        /// Identifies the NonWorkingTimeBackground Dependency Property.
        /// </summary>
        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty =
            DependencyProperty.Register(
                "NonWorkingTimeBackground",
                typeof(Brush),
                typeof(GanttBase),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(170, 234, 239, 244))));

        /// <summary>
        /// Identifies the BaseTimeUnitWidthMinimum dependency property.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthMinimumProperty =
            DependencyProperty.Register(
            "BaseTimeUnitWidthMinimum",
            typeof(double),
            typeof(GanttBase),
            new PropertyMetadata(10.0, new PropertyChangedCallback(BaseTimeUnitWidthMinimumChangedStatic)));

        /// <summary>
        /// Identifies the BaseTimeUnitWidthMaximum dependency property.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthMaximumProperty =
            DependencyProperty.Register(
            "BaseTimeUnitWidthMaximum",
            typeof(double),
            typeof(GanttBase),
            new PropertyMetadata(100.0, new PropertyChangedCallback(BaseTimeUnitWidthMaximumChangedStatic)));

        /// <summary>
        /// Identifies the BaseTimeUnitWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register(
                "BaseTimeUnitWidth",
                typeof(double),
                typeof(GanttBase),
                new PropertyMetadata(25.0, new PropertyChangedCallback(BaseTimeUnitWidthChangedStatic)));

        /// <summary>
        /// Identifies the WorkTimeSchedule dependency property.
        /// </summary>
        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register(
                "WorkTimeSchedule",
                typeof(WorkTimeSchedule),
                typeof(GanttBase),
                new PropertyMetadata(WorkTimeSchedule.Schedule8X5, new PropertyChangedCallback(WorkTimeScheduleChangedCallback)));

        /// <summary>
        /// Identifies the IsStartTimesReadOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
            DependencyProperty.Register(
                "IsStartTimesReadOnly",
                typeof(bool),
                typeof(GanttBase),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the IsReadOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(
                "IsReadOnly",
                typeof(bool),
                typeof(GanttBase),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the IsEffortReadOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEffortReadOnlyProperty =
            DependencyProperty.Register(
                "IsEffortReadOnly",
                typeof(bool),
                typeof(GanttBase),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the IsProgressPercentReadOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
            DependencyProperty.Register(
                "IsProgressPercentReadOnly",
                typeof(bool),
                typeof(GanttBase),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the MinTimeUnitWidthForHeaderVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty MinTimeUnitWidthForHeaderVisibilityProperty =
            DependencyProperty.Register("MinTimeUnitWidthForHeaderVisibility",
            typeof(double),
            typeof(GanttBase),
            new PropertyMetadata(10.0, new PropertyChangedCallback(MTUWFHVChangedStatic)));

        /// <summary>
        /// Identifies the RoundTimeEditsTo dependency property.
        /// </summary>
        public static readonly DependencyProperty RoundTimeEditsToProperty =
            DependencyProperty.Register(
                "RoundTimeEditsTo",
                typeof(RoundToOptions),
                typeof(GanttBase),
                new PropertyMetadata(RoundToOptions.Auto));

        public GanttBase()
        {
            Loaded += new RoutedEventHandler(GanttBase_Loaded);
            Unloaded += new RoutedEventHandler(GanttBase_Unloaded);
            // The today line is kept in todayLine so UpdateLocalizedStrings can re-translate its
            // tooltip even after other lines are added to SpecialLineInfos.
            SpecialLineInfos = new ObservableCollection<SpecialLineInfo>();
            SpecialLineInfos.Add(new SpecialLineInfo
            {
                LineDateTime = DateTime.Today,
                LineBrush = new SolidColorBrush(Color.FromArgb(255, 201, 202, 202)),
                ToolTipText = LocalizedStrings.GetLocalizedString("TodayString")
            });
            todayLine = SpecialLineInfos[0];
            TimeScaleHeaders = new TimeScaleHeaderDefinitions(
                new TimeScaleHeaderDefinition { Type = TimeScaleType.Weeks },
                new TimeScaleHeaderDefinition { Type = TimeScaleType.Days });
            // The setter callback has already subscribed to this collection, so this second
            // handler makes OnHeadersChanged run twice for every collection change on the initial
            // headers.
            TimeScaleHeaders.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(headers_CollectionChanged);
            // OnHeadersChanged is called explicitly so that BaseTimeScaleType and BottomTwoHeaders
            // are derived from the default headers.
            OnHeadersChanged();
            ApplyBarWidthOptimization = true;
            HighlightBehavior = GanttHighlightBehavior.None;

            ZoomOptions = ChartZoomOptions.MouseWheelZoomOnTimeScaleHeaders |
                ChartZoomOptions.MouseWheelZoomOnGanttChart |
                ChartZoomOptions.LeftMouseButtonDownDrag;
            ScrollOptions = ChartScrollOptions.CtrlAndLeftMouseButtonDownDrag;
            ApplyBarWidthOptimization = true;
            GanttContextMenu = CreateGanttContextMenu();
            LayoutUpdated += new EventHandler(GanttBase_LayoutUpdated);
            SizeChanged += new SizeChangedEventHandler(GanttBase_SizeChanged);
        }

        protected virtual ContextMenu CreateGanttContextMenu()
        {
            return new ContextMenu();
        }

        private ContextMenu GanttContextMenu { get; set; }

        /// <summary>
        /// Updates the localized strings of control components.
        /// </summary>
        public void UpdateLocalizedStrings()
        {
            if (todayLine != null)
            {
                todayLine.ToolTipText = LocalizedStrings.GetLocalizedString("TodayString");
            }

            if (GetGanttTable() != null)
            {
                GetGanttTable().UpdateLocalizedStrings();
            }

            if (GanttChart != null)
            {
                GanttChart.UpdateLocalizedStrings();
            }
        }

        /// <summary>
        /// Whether or not to apply bar width optimization for sibling tasks tasks with the same dates.
        /// Default is true.
        /// </summary>
        public bool ApplyBarWidthOptimization { get; set; }

        /// <summary>
        /// Whether or not the chart should use UI virtualization.
        /// </summary>
        public bool UseChartVirtualization
        {
            get
            {
                return (bool)GetValue(UseChartVirtualizationProperty);
            }
            set
            {
                SetValue(UseChartVirtualizationProperty, value);
            }
        }

        /// <summary>
        /// Represents the height offset by which the Gannt chart should be offset.
        /// Rows in the Gantt chart which are above this offset will be virtualized.
        /// </summary>
        public double VirtualizationHeightOffset { get; set; }

        /// <summary>
        /// Zooms the UI by the specified uniform factor.
        /// This method zooms the following properties but using this factor:
        ///     GanttBase.RowHeight
        ///     GanttBase.BaseTimeUnitWidth
        ///     GanttBase.BaseTimeUnitWidthMaximum
        ///     GanttBase.BaseTimeUnitWidthMinimum
        ///     GanttBase.MinTimeUnitWidthForHeaderVisibility
        /// </summary>
        /// <param name="factor"></param>
        public void ZoomUIByFactor(double factor)
        {
            // Each value is rounded up. Maximum and minimum are set before the width, so the
            // width's range check runs against the already scaled bounds; e.g. a factor of 1.5
            // takes 25 to 38 inside 15..150.
            if (factor <= 0)
            {
                throw new NotSupportedException("ZoomUIFactor has to be called with a factor > 0");
            }
            if (factor == 1)
            {
                return;
            }
            RowHeight = Math.Ceiling(factor * RowHeight);
            MinTimeUnitWidthForHeaderVisibility = Math.Max(10, Math.Ceiling(factor * MinTimeUnitWidthForHeaderVisibility));
            BaseTimeUnitWidthMaximum = Math.Ceiling(factor * BaseTimeUnitWidthMaximum);
            BaseTimeUnitWidthMinimum = Math.Ceiling(factor * BaseTimeUnitWidthMinimum);
            BaseTimeUnitWidth = Math.Ceiling(factor * BaseTimeUnitWidth);
        }

        /// <summary>
        /// Determines whether the control is loaded and ready. Uses the Loaded and Unloaded events.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }
        }

        private void GanttBase_Loaded(object s, RoutedEventArgs e)
        {
            isLoaded = true;
        }

        /// <summary>
        /// Gets or sets the licence key that the application was given for its host.
        /// </summary>
        public string LicenseKey { get; set; }

        private void CheckLicensing()
        {
            string errorMessage;
            if (!GanttUtils.A(this.LicenseKey, out errorMessage))
            {
                new LicenseWarning().Invoke(this, false);
            }
        }

        private void GanttBase_Unloaded(object s, RoutedEventArgs e)
        {
            isLoaded = false;
        }

        /// <summary>
        /// Determines whether or not mouse movement over the chart rows is mirrored on the grid rows,
        /// so that their backgrounds stay synchronized.
        /// Default is false.
        /// </summary>
        public bool SyncRowBackgrounds { get; set; }

        /// <summary>
        /// Determines the influence this gantt chart while performing row highlighting.
        /// </summary>
        public GanttHighlightBehavior HighlightBehavior { get; set; }

        /// <summary>
        /// Determines the brush used for the dependency line bars.
        /// </summary>
        public Brush DependencyLineBarStroke
        {
            get
            {
                return (Brush)GetValue(DependencyLineBarStrokeProperty);
            }
            set
            {
                SetValue(DependencyLineBarStrokeProperty, value);
            }
        }

        /// <summary>
        /// Determines the binding used for the look of the dependency lines.
        /// </summary>
        public Binding DependencyLookBinding
        {
            get
            {
                return (Binding)GetValue(DependencyLookBindingProperty);
            }
            set
            {
                SetValue(DependencyLookBindingProperty, value);
            }
        }

        #region Export and printing

        /// <summary>
        /// Exports the gantt as a bitmap image into the specified stream.
        /// </summary>
        /// <param name="stream">The stream the image is written to.</param>
        /// <param name="exportOptions">Determines which portions of the gantt get exported.</param>
        public void ExportAsBmpImageToStream(Stream stream, PrintOptions exportOptions)
        {
            WriteableBitmap bitmap = ExportAsWriteableBitmap(exportOptions);
            // The print canvas is cleared only after its pixels have been captured into the
            // bitmap.
            PrintCanvas.Children.Clear();
            byte[] buffer = PrintingUtils.GetBuffer(bitmap);
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Exports the gantt as a WriteableBitmap.
        /// </summary>
        /// <param name="exportOptions">Determines which portions of the gantt get exported.</param>
        /// <returns>The bitmap containing the exported visuals.</returns>
        public WriteableBitmap ExportAsWriteableBitmap(PrintOptions exportOptions)
        {
            WriteableBitmap bitmap = null;
            GanttPrintVisuals.OriginalState originalState = null;
            switch (exportOptions)
            {
                case PrintOptions.WYSIWYG:
                    // WYSIWYG captures the whole control. Only the chart background is whitened,
                    // through OnBeforePrintingChart; the grid is not resized.
                    originalState = new GanttPrintVisuals.OriginalState { IsPrintingChart = true };
                    OnBeforePrintingChart(originalState);
                    bitmap = GetBitmapWithWhiteGridBG(this, false, ref originalState);
                    break;
                case PrintOptions.Grid:
                    bitmap = GetBitmapWithWhiteGridBG(GetGanttTable().AsControl, true, ref originalState);
                    break;
                case PrintOptions.Chart:
                    originalState = PrepareChartForPrinting(originalState);
                    bitmap = new WriteableBitmap(GanttChart.TopContainerGrid, new TranslateTransform());
                    break;
                case PrintOptions.VisibleChart:
                    originalState = PrepareChartForPrinting(originalState);
                    // The scrolled-off part left of the viewport is shifted out of view, so only
                    // the visible width of the chart remains.
                    AppendVisibleChartAsImageToCanvas(PrintCanvas, GanttChart.ActualWidth);
                    bitmap = new WriteableBitmap(PrintCanvas, new TranslateTransform());
                    break;
                case PrintOptions.Full:
                case PrintOptions.Full2:
                    // Layout order is grid, then splitter, then chart, left to right. A white
                    // rectangle at z-index -1 fills gaps, because the bitmaps can be transparent.
                    PrintCanvas.Children.Clear();
                    double chartWidth = GanttChart.ActualWidth;
                    originalState = PrepareChartForPrinting(originalState);
                    WriteableBitmap chartBitmap = null;
                    if (exportOptions == PrintOptions.Full2)
                    {
                        AppendVisibleChartAsImageToCanvas(PrintCanvas2, chartWidth);
                        chartBitmap = new WriteableBitmap(PrintCanvas2, new TranslateTransform());
                    }
                    else
                    {
                        chartBitmap = new WriteableBitmap(GanttChart.TopContainerGrid, new TranslateTransform());
                    }
                    WriteableBitmap gridBitmap = GetBitmapWithWhiteGridBG(GetGanttTable().AsControl, true, ref originalState);
                    AppendAsImageToCanvas(PrintCanvas, gridBitmap, 0);
                    WriteableBitmap splitterBitmap = new WriteableBitmap(GanttSplitter, new TranslateTransform());
                    AppendAsImageToCanvas(PrintCanvas, splitterBitmap, GetGanttTable().AsControl.ActualWidth);
                    AppendAsImageToCanvas(PrintCanvas, chartBitmap, GetGanttTable().AsControl.ActualWidth + GanttSplitter.ActualWidth);
                    Rectangle background = new Rectangle
                    {
                        Width = GetGanttTable().AsControl.ActualWidth + GanttSplitter.ActualWidth + chartBitmap.PixelWidth,
                        Height = GetGanttTable().AsControl.ActualHeight
                    };
                    background.Fill = new SolidColorBrush(Colors.White);
                    PrintCanvas.Children.Add(background);
                    Canvas.SetZIndex(background, -1);
                    bitmap = new WriteableBitmap(PrintCanvas, new TranslateTransform());
                    break;
            }
            // All temporary print changes to grid sizes, columns and chart background are undone
            // here. A null state is skipped.
            AfterPrintMethod(originalState);
            return bitmap;
        }

        private void AppendVisibleChartAsImageToCanvas(Canvas canvas, double chartWidth)
        {
            canvas.Children.Clear();
            WriteableBitmap bitmap = new WriteableBitmap(GanttChart.TopContainerGrid, new TranslateTransform());
            double horizontalOffset = GanttChart.ScrollViewerElement.HorizontalOffset;
            // The image is moved left by the scroll offset and given a width of offset plus
            // viewport, with no stretching, so the canvas shows just the visible slice.
            AppendAsImageToCanvas(canvas, bitmap, -horizontalOffset);
            ((Image)canvas.Children[0]).Stretch = Stretch.None;
            ((Image)canvas.Children[0]).Width = horizontalOffset + chartWidth;
        }

        internal void AppendAsImageToCanvas(Canvas canvas, WriteableBitmap w, double canvasLeft)
        {
            AppendAsImageToCanvas(canvas, w, canvasLeft, 0);
        }

        internal void AppendAsImageToCanvas(Canvas canvas, WriteableBitmap w, double canvasLeft, double canvasTop)
        {
            Image image = new Image();
            image.Source = w;
            Canvas.SetLeft(image, canvasLeft);
            Canvas.SetTop(image, canvasTop);
            canvas.Children.Add(image);
        }

        private WriteableBitmap GetBitmapWithWhiteGridBG(UIElement ui, bool prepareGridForPrinting, ref GanttPrintVisuals.OriginalState oState)
        {
            IGanttTableBase table = GetGanttTable();
            if (prepareGridForPrinting)
            {
                oState = PrepareGridForPrinting(table, oState);
            }
            // A transparent grid would capture as black or see-through, so a white background is
            // set just for the capture and then put back.
            bool backgroundChanged = false;
            if (table.AsControl.Background == null)
            {
                table.AsControl.Background = new SolidColorBrush(Colors.White);
                backgroundChanged = true;
            }
            WriteableBitmap bitmap = new WriteableBitmap(ui, new TranslateTransform());
            if (backgroundChanged)
            {
                table.AsControl.Background = null;
            }
            return bitmap;
        }

        private GanttPrintVisuals PrintVisuals { get; set; }

        internal bool IsPrinting { get; private set; }

        /// <summary>
        /// Prints the gantt, fitting it into the specified number of pages.
        /// </summary>
        /// <param name="options">Determines which portions of the gantt get printed.</param>
        /// <param name="fitGanttWidthInXPages">Number of pages the gantt width should fit in.</param>
        /// <param name="fitGanttHeightInYPages">Number of pages the gantt height should fit in.</param>
        public void Print(PrintOptions options, uint fitGanttWidthInXPages, uint fitGanttHeightInYPages)
        {
            PrintDocument document = new PrintDocument();
            IsPrinting = false;
            bool hasEndUserMadeAPrinterSelection = false;
            Timer timer = null;
            // The print dialog gives no cancel event. This timer polls every 2 seconds, and once
            // PrintBitmap has returned with no BeginPrint fired, it raises AfterPrint so listeners
            // see the end of a cancelled print. A completed print raises AfterPrint from EndPrint
            // instead.
            timer = new Timer((state) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    if (!IsPrinting)
                    {
                        if (!hasEndUserMadeAPrinterSelection)
                        {
                            timer.Change(2000, Timeout.Infinite);
                            return;
                        }
                        FireAfterPrint(null, null);
                    }
                });
            }, null, 2000, Timeout.Infinite);
            document.BeginPrint += new EventHandler<BeginPrintEventArgs>((s, e) =>
            {
                IsPrinting = true;
                PrintVisuals = new GanttPrintVisuals(this, options, Size.Empty, fitGanttWidthInXPages, fitGanttHeightInYPages);
            });
            document.PrintPage += new EventHandler<PrintPageEventArgs>((s, e) =>
            {
                // GanttPrintVisuals advances CurrentPrintedPage itself. Pages are requested until
                // it reports the last one.
                e.PageVisual = PrintVisuals.GetVisual(PrintVisuals.CurrentPrintedPage, e.PrintableArea.Width, e.PrintableArea.Height);
                e.HasMorePages = !PrintVisuals.IsLastPagePrinted;
            });
            document.EndPrint += new EventHandler<EndPrintEventArgs>((s, e) =>
            {
                timer.Dispose();
                IsPrinting = false;
                PrintVisuals.Dispose();
                PrintVisuals = null;
                OnAfterPrint(EventArgs.Empty);
            });
            document.PrintBitmap(string.Empty);
            // This flag is set only after PrintBitmap returns, which lets the timer tell an open
            // dialog apart from a dismissed one.
            hasEndUserMadeAPrinterSelection = true;
        }

        /// <summary>
        /// Prints the gantt.
        /// </summary>
        /// <param name="options">Determines which portions of the gantt get printed.</param>
        public void Print(PrintOptions options)
        {
            Print(options, 0, 0);
        }

        /// <summary>
        /// Raises the BeforePrint event.
        /// </summary>
        protected internal virtual void OnBeforePrint(PrintEventArgs args)
        {
            if (BeforePrint != null)
                BeforePrint(this, args);
        }

        /// <summary>
        /// Raised before printing.
        /// </summary>
        public event EventHandler<PrintEventArgs> BeforePrint;

        /// <summary>
        /// Raises the AfterPrint event.
        /// </summary>
        protected virtual void OnAfterPrint(EventArgs args)
        {
            if (AfterPrint != null)
                AfterPrint(this, args);
        }

        /// <summary>
        /// Raised after printing.
        /// </summary>
        public event EventHandler AfterPrint;

        private void FireAfterPrint(OnPrintEndHanlder onPrintEnd, object tag)
        {
            if (onPrintEnd != null)
            {
                onPrintEnd(tag);
            }
            OnAfterPrint(EventArgs.Empty);
        }

        internal void RefreshDisplayIndexOfTableChildrenDirect()
        {
            VirtualizationHeightOffset = 0;
            int index = 0;
            foreach (object item in GetGanttTable().ItemsSource)
            {
                if (item is IHasDisplayIndexInfo)
                {
                    ((IHasDisplayIndexInfo)item).DisplayIndex = index;
                }
                index++;
            }
        }

        private void OnBeforePrintingChart(GanttPrintVisuals.OriginalState os)
        {
            if (Background == null && GanttChart.Background == null)
            {
                os.ChartBackground = GanttChart.TopContainerGrid.Background;
                GanttChart.TopContainerGrid.Background = new SolidColorBrush(Colors.White);
                os.ChartBGChanged = true;
            }
        }

        internal virtual GanttPrintVisuals.OriginalState PrepareChartForPrinting(GanttPrintVisuals.OriginalState originalState)
        {
            if (originalState == null)
            {
                originalState = new GanttPrintVisuals.OriginalState();
            }
            originalState.IsPrintingChart = true;
            OnBeforePrintingChart(originalState);
            GanttChart.BeforePrint();
            return originalState;
        }

        private GanttPrintVisuals.OriginalState PrepareGridForPrinting(IGanttTableBase table, GanttPrintVisuals.OriginalState ostate)
        {
            GanttPrintVisuals.OriginalState state = ostate != null ? ostate : new GanttPrintVisuals.OriginalState();
            BeforePrintFullTable(table, state);
            state.IsPrintingTable = true;
            table.SetRealWidthsAndHeightsOnGrid();
            // The template's first row and column are grown to the grid's full desired size, so
            // rows and columns outside the viewport appear in the capture. BeforePrintFullTable
            // saves the originals first.
            TopGridContainer.RowDefinitions[0].Height = new GridLength(table.CalculateGridDesiredHeight());
            TopGridContainer.ColumnDefinitions[0].Width = new GridLength(table.CalculateGridDesiredWidth());
            TopGridContainer.UpdateLayout();
            return state;
        }

        private GanttPrintVisuals.OriginalState BeforePrintFullTable(IGanttTableBase table, GanttPrintVisuals.OriginalState originalState)
        {
            originalState.GridRowHeight = TopGridContainer.RowDefinitions[0].Height;
            originalState.GridColWidth = TopGridContainer.ColumnDefinitions[0].Width;
            originalState.RowHeaderWidth = table.RowHeaderWidth;
            originalState.RowHeight = table.GridRowHeight;
            originalState.ColumnWidths = new List<object>();
            for (int i = 0; i < table.ColCount; i++)
            {
                originalState.ColumnWidths.Add(table.GetColWidth(i));
            }
            return originalState;
        }

        private void AfterPrintMethod(object tag)
        {
            if (tag == null)
            {
                return;
            }
            GanttPrintVisuals.OriginalState state = tag as GanttPrintVisuals.OriginalState;
            if (state.IsPrintingChart)
            {
                if (state.ChartBGChanged)
                {
                    GanttChart.TopContainerGrid.Background = state.ChartBackground;
                }
                GanttChart.AfterPrint();
            }
            if (state.IsPrintingTable)
            {
                TopGridContainer.RowDefinitions[0].Height = state.GridRowHeight;
                TopGridContainer.ColumnDefinitions[0].Width = state.GridColWidth;
                IGanttTableBase table = GetGanttTable();
                table.RowHeaderWidth = state.RowHeaderWidth;
                // Column widths are restored by index. This assumes ColCount has not changed since
                // the widths were saved.
                for (int i = 0; i < table.ColCount; i++)
                {
                    table.SetColWidth(i, state.ColumnWidths[i]);
                }
                table.GridRowHeight = state.RowHeight;
                table.AsControl.UpdateLayout();
            }
        }

        protected delegate void OnPrintEndHanlder(object tag);

        #endregion

        private void GanttBase_LayoutUpdated(object sender, EventArgs e)
        {
            // The refresh is deferred until the chart has loaded. The flag is cleared even if the
            // refresh throws, so a failure does not repeat on every layout pass.
            if (_refreshDisplayIndexOnLayoutUpdated)
            {
                if (GanttChart == null || !GanttChart.IsLoaded)
                {
                    return;
                }
                try
                {
                    RefreshDisplayIndexOfChildren();
                }
                finally
                {
                    _refreshDisplayIndexOnLayoutUpdated = false;
                }
            }
        }

        internal void RefreshDisplayIndex()
        {
            _refreshDisplayIndexOnLayoutUpdated = true;
        }

        /// <summary>
        /// Raised before zooming happens.
        /// </summary>
        public event EventHandler<BeforeZoomEventArgs> BeforeZooming;

        /// <summary>
        /// Raised when zooming happens.
        /// </summary>
        public event ZoomedEventHandler Zoomed;

        /// <summary>
        /// Determines whether the zoomed in or zoomed out ZoomedEvent should be fired or not by the arguments.
        /// </summary>
        /// <param name="zoomedIn">Fire the zoomed out or zoomed in event.</param>
        protected void OnZoomed(bool zoomedIn)
        {
            if (Zoomed != null)
            {
                Zoomed(this, new ZoomedEventArgs(zoomedIn));
            }
        }

        /// <summary>
        /// Specifies the how this gantt control should perform scrolling.
        /// </summary>
        public ChartScrollOptions ScrollOptions { get; set; }
        /// <summary>
        /// Specifies the how this gantt control should perform zooming.
        /// </summary>
        public ChartZoomOptions ZoomOptions { get; set; }

        /// <summary>
        /// Determines the height of the rows.
        /// </summary>
        public double RowHeight
        {
            get
            {
                return (double)GetValue(RowHeightProperty);
            }
            set
            {
                SetValue(RowHeightProperty, value);
            }
        }

        /// <summary>
        /// Determines the style for the chart's scrollbars.
        /// </summary>
        public Style ScrollBarStyle
        {
            get
            {
                return (Style)GetValue(ScrollBarStyleProperty);
            }
            set
            {
                SetValue(ScrollBarStyleProperty, value);
            }
        }

        /// <summary>
        /// Determines the brush used for the chart header.
        /// </summary>
        public Brush GanttChartHeaderBackground
        {
            get
            {
                return (Brush)GetValue(GanttChartHeaderBackgroundProperty);
            }
            set
            {
                SetValue(GanttChartHeaderBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Determines the style to used for the chart's UI virtualization support.
        /// </summary>
        public ControlTemplate ChartItemsContainerTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(ChartItemsContainerTemplateProperty);
            }
            set
            {
                SetValue(ChartItemsContainerTemplateProperty, value);
            }
        }

        /// <summary>
        /// Determines the Left template for the task bar's browse to cue.
        /// </summary>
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

        /// <summary>
        /// Determines the Right template for the task bar's browse to cue.
        /// </summary>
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

        /// <summary>
        /// A computed, read-only value which gets derived from the time scale headers.
        /// </summary>
        public TimeScaleType BaseTimeScaleType
        {
            get
            {
                return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty);
            }
            private set
            {
                SetValue(BaseTimeScaleTypeProperty, value);
            }
        }

        /// <summary>
        /// Determines the definition for the time span headers.
        /// </summary>
        public TimeScaleHeaderDefinitions TimeScaleHeaders
        {
            get
            {
                return (TimeScaleHeaderDefinitions)GetValue(TimeScaleHeadersProperty);
            }
            set
            {
                SetValue(TimeScaleHeadersProperty, value);
            }
        }

        /// <summary>
        /// Determines the computed height of the grid header.
        /// </summary>
        public double ComputedGridHeaderHeight
        {
            get
            {
                return (double)GetValue(ComputedGridHeaderHeightProperty);
            }
            internal set
            {
                SetValue(ComputedGridHeaderHeightProperty, value);
            }
        }

        /// <summary>
        /// Determines the definition for the time line marks.
        /// </summary>
        public ObservableCollection<SpecialLineInfo> SpecialLineInfos
        {
            get
            {
                return (ObservableCollection<SpecialLineInfo>)GetValue(SpecialLineInfosProperty);
            }
            set
            {
                SetValue(SpecialLineInfosProperty, value);
            }
        }

        /// <summary>
        /// Returns the colection from the time scale headers which are considered bottom most on screen.
        /// This collection gets derived from the time scale headers collection.
        /// </summary>
        public TimeScaleHeaderDefinitions BottomTwoHeaders
        {
            get
            {
                return (TimeScaleHeaderDefinitions)GetValue(BottomTwoHeadersProperty);
            }
        }

        /// <summary>
        /// Determines the custom gantt chart background colored ranges.
        /// </summary>
        public CustomRangesInfos CustomChartBackgroundRanges
        {
            get
            {
                return (CustomRangesInfos)GetValue(CustomChartBackgroundRangesProperty);
            }
            set
            {
                SetValue(CustomChartBackgroundRangesProperty, value);
            }
        }

        /// <summary>
        /// Determines the background color for working hours on the gantt chart (vertical stripes).
        /// </summary>
        public Brush WorkingTimeBackground
        {
            get
            {
                return (Brush)GetValue(WorkingTimeBackgroundProperty);
            }
            set
            {
                SetValue(WorkingTimeBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Determines the background color for non working hours on the gantt chart (vertical stripes).
        /// </summary>
        public Brush NonWorkingTimeBackground
        {
            get
            {
                return (Brush)GetValue(NonWorkingTimeBackgroundProperty);
            }
            set
            {
                SetValue(NonWorkingTimeBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Determines the time unit's column width of the innermost wedges headers in pixels.
        /// </summary>
        public double BaseTimeUnitWidth
        {
            get
            {
                return (double)GetValue(BaseTimeUnitWidthProperty);
            }
            set
            {
                using (new DelayUpdates())
                {
                    SetValue(BaseTimeUnitWidthProperty, value);
                }
            }
        }

        /// <summary>
        /// Determines the minimum value for BaseTimeUnitWidth. Default is 10.
        /// </summary>
        public double BaseTimeUnitWidthMinimum
        {
            get
            {
                return (double)GetValue(BaseTimeUnitWidthMinimumProperty);
            }
            set
            {
                if (value <= 0)
                    throw new Exception("GanttBase.BaseTimeUnitWidthMinimum cannot be less than or equal to 0.");
                using (new DelayUpdates())
                {
                    SetValue(BaseTimeUnitWidthMinimumProperty, value);
                }
            }
        }

        /// <summary>
        /// Determines the maximum value for BaseTimeUnitWidth. Default is 100.
        /// </summary>
        public double BaseTimeUnitWidthMaximum
        {
            get
            {
                return (double)GetValue(BaseTimeUnitWidthMaximumProperty);
            }
            set
            {
                using (new DelayUpdates())
                {
                    SetValue(BaseTimeUnitWidthMaximumProperty, value);
                }
            }
        }

        private static void BaseTimeUnitWidthChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttBase self = d as GanttBase;
            // These checks run after the value is already stored. A throw here surfaces to the
            // caller, so callers clamp first, as ValidateAndSetBaseTimeUnitWidth does.
            if ((double)e.NewValue < self.BaseTimeUnitWidthMinimum)
                throw new Exception("GanttBase.BaseTimeUnitWidth cannot be less than " + self.BaseTimeUnitWidthMinimum.ToString() + ".");
            if ((double)e.NewValue > self.BaseTimeUnitWidthMaximum)
                throw new Exception("GanttBase.BaseTimeUnitWidth cannot be greater than " + self.BaseTimeUnitWidthMaximum.ToString() + ".");
            self.OnHeadersChanged();
            // Zoomed is raised with true when the width shrank.
            self.OnZoomed(((double)e.OldValue) > ((double)e.NewValue));
        }

        private static void BaseTimeUnitWidthMaximumChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttBase baseControl = d as GanttBase;
            // Only the maximum is checked against the minimum. A minimum raised above the current
            // maximum is not rejected here.
            if ((double)e.NewValue < baseControl.BaseTimeUnitWidthMinimum)
                throw new Exception("GanttBase.BaseTimeUnitWidthMaximum cannot be less than the BaseTimeUnitWidthMinimum value.");
        }

        private static void BaseTimeUnitWidthMinimumChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((double)e.NewValue <= 0)
                throw new Exception("GanttBase.BaseTimeUnitWidthMinimum cannot be less than or equal to 0.");
        }

        /// <summary>
        /// Determines the work time schedule for the gantt chart's timeline
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule
        {
            get
            {
                return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty);
            }
            set
            {
                SetValue(WorkTimeScheduleProperty, value);
            }
        }

        /// <summary>
        /// Determines whether or not the task start times can be edited by the user via the UI.
        /// </summary>
        public bool IsStartTimesReadOnly
        {
            get
            {
                return (bool)GetValue(IsStartTimesReadOnlyProperty);
            }
            set
            {
                SetValue(IsStartTimesReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// Determines whether or not the Gantt grid's items can be edited by the user.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// Determines whether or not the resource's efforts can be edited by the user via the UI.
        /// </summary>
        public bool IsEffortReadOnly
        {
            get
            {
                return (bool)GetValue(IsEffortReadOnlyProperty);
            }
            set
            {
                SetValue(IsEffortReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// Determines whether or not the resource's progress percent can be edited by the user via the UI.
        /// </summary>
        public bool IsProgressPercentReadOnly
        {
            get
            {
                return (bool)GetValue(IsProgressPercentReadOnlyProperty);
            }
            set
            {
                SetValue(IsProgressPercentReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// Determines the minimum width the time unit should have when displaying the timespan headers on screen.
        /// Default is 10.
        /// </summary>
        public double MinTimeUnitWidthForHeaderVisibility
        {
            get
            {
                return (double)GetValue(MinTimeUnitWidthForHeaderVisibilityProperty);
            }
            set
            {
                SetValue(MinTimeUnitWidthForHeaderVisibilityProperty, value);
            }
        }

        private static void MTUWFHVChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The floor of 10 is fixed; ZoomUIByFactor scales no lower than that.
            if ((double)e.NewValue < 10)
                throw new Exception("MinTimeUnitWidthForHeaderVisibility cannot be less than 10.");
        }

        private void Chart_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            bool handle = false;
            if (Keyboard.Modifiers == ModifierKeys.None
                && sender == TimeSpanHeaders
                && (ZoomOptions & ChartZoomOptions.MouseWheelZoomOnTimeScaleHeaders) == ChartZoomOptions.MouseWheelZoomOnTimeScaleHeaders)
            {
                handle = true;
            }
            if (!handle && Keyboard.Modifiers == ModifierKeys.Control
                && (sender as DependencyObject).FindAncestor<GanttChart>() == GanttChart
                && (ZoomOptions & ChartZoomOptions.MouseWheelZoomOnGanttChart) == ChartZoomOptions.MouseWheelZoomOnGanttChart)
            {
                handle = true;
            }

            if (handle)
            {
                e.Handled = true;
                // One wheel notch reports a delta of 120, so each notch is one zoom step. Integer
                // division drops deltas smaller than a notch, which then zoom by zero steps.
                int steps = e.Delta / 120;
                ZoomBySteps(steps);
            }

            if (!e.Handled)
            {
                bool handled = false;
                if (GanttChart != null)
                {
                    handled = GanttChart.ProcessMouseWheel(e);
                }
                e.Handled = handled;

                // hook up grid scrolling with mouse wheel
                if (!handled && GanttChart.IsGridVisible && GetGanttTable() != null)
                {
                    GanttTableBase dg = GetGanttTable().AsControl as GanttTableBase;
                    IScrollProvider p = dg.GetScrollProvider();
                    // The mouse wheel event is still marked handled even when no scroll provider
                    // exists, so the wheel never falls through to the page.
                    if (p != null) // need to check because with zero columns, all data is null and sb max = 0
                    {
                        if (e.Delta > 0)
                        {
                            p.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
                        }
                        else
                        {
                            p.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
                        }
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Zooms in or out by a certain number of steps depending on the sign of integer steps.
        /// Each step increments or decrements the value of BaseTimeUnitWidth by one-tenth its current value.
        /// </summary>
        /// <param name="steps">Determines how many steps of incrementing or decrementing the BaseTimeUnitWidth property.</param>
        public void ZoomBySteps(int steps)
        {
            // A negative count of steps means zoomedIn, and each such step narrows the width by
            // 10%. Steps compound: two steps from 25 give 25 × 0.9 × 0.9 = 20.25, and two steps up
            // give 30.25.
            bool zoomedIn = steps < 0;
            steps = Math.Abs(steps);
            double newBTUW = BaseTimeUnitWidth;
            for (int i = 0; i < steps; i++)
            {
                if (zoomedIn)
                {
                    newBTUW = newBTUW - (newBTUW * 0.1);
                }
                else
                {
                    newBTUW = newBTUW + (newBTUW * 0.1);
                }
            }
            ValidateAndSetBaseTimeUnitWidth(newBTUW);
        }

        internal void ValidateAndSetBaseTimeUnitWidth(double newWidth)
        {
            // The first header, the outermost one, decides the smallest allowed width. Enforcing
            // its visibility threshold keeps at least that header readable after zooming.
            TimeScaleType type = TimeScaleHeaders.First().Type;
            int multiplyBy = 1;
            if (type == TimeScaleType.Custom)
            {
                if (TimeScaleHeaders.First().CustomTimeScaleTypeHint == null)
                {
                    throw new Exception("CustomTimeScaleTypeHint is not set in TimeScaleHeaderDefinition of TimeScaleType.Custom.");
                }
                type = TimeScaleHeaders.First().CustomTimeScaleTypeHint.EquivalentType;
                multiplyBy = TimeScaleHeaders.First().CustomTimeScaleTypeHint.EquivalentUnits;
            }

            // typeScaleFactor is how many base units fit into one unit of the first header. E.g.
            // with Days as the base and Weeks in the first header, the factor is about 7; a
            // MinTimeUnitWidthForHeaderVisibility of 10 then forces newWidth to be at least about
            // 1.43 pixels.
            double typeScaleFactor = TimeComputingUtils.ConvertToApproxUnitsOfBaseType(BaseTimeScaleType, type, multiplyBy);
            double typeScaleWidth = typeScaleFactor * newWidth;
            if (typeScaleWidth < MinTimeUnitWidthForHeaderVisibility)
            {
                newWidth = MinTimeUnitWidthForHeaderVisibility / typeScaleFactor;
            }

            // Min and max clamps are applied after the header-visibility bump, so the maximum wins
            // if the two conflict. This keeps BaseTimeUnitWidthChangedStatic from throwing.
            if (newWidth < BaseTimeUnitWidthMinimum)
                newWidth = BaseTimeUnitWidthMinimum;
            if (newWidth > BaseTimeUnitWidthMaximum)
                newWidth = BaseTimeUnitWidthMaximum;

            // A handler of BeforeZooming can veto the change; in that case the width is left
            // untouched.
            if (OnBeforeZooming(newWidth))
                BaseTimeUnitWidth = newWidth;
        }

        /// <summary>
        /// Called before zooming. Setting cancel to true cancels zooming.
        /// </summary>
        /// <param name="newBTUW"></param>
        /// <returns></returns>
        protected virtual bool OnBeforeZooming(double newBTUW)
        {
            if (BeforeZooming != null)
            {
                BeforeZoomEventArgs e = new BeforeZoomEventArgs(newBTUW);
                BeforeZooming(this, e);
                return !e.Cancel;
            }
            else
            {
                return true;
            }
        }

        private static void WorkTimeScheduleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttBase self = d as GanttBase;
            self.OnWorkTimeScheduleChanged();
        }

        protected virtual void OnWorkTimeScheduleChanged()
        {
            UpdateCalendarSettingInScaleHeaders();
        }

        private static void HeadersChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttBase self = d as GanttBase;
            TimeScaleHeaderDefinitions oldHeaders = e.OldValue as TimeScaleHeaderDefinitions;
            if (oldHeaders != null)
            {
                oldHeaders.CollectionChanged -= self.headers_CollectionChanged;
            }
            TimeScaleHeaderDefinitions newHeaders = e.NewValue as TimeScaleHeaderDefinitions;
            if (newHeaders != null)
            {
                newHeaders.CollectionChanged += self.headers_CollectionChanged;
            }
            self.OnHeadersChanged();
        }

        private void headers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnHeadersChanged();
        }

        private void UpdateCalendarSettingInScaleHeaders()
        {
            if (TimeScaleHeaders != null)
            {
                foreach (TimeScaleHeaderDefinition header in TimeScaleHeaders)
                {
                    header.SetValue(TimeScaleHeaderDefinition.WorkTimeScheduleProperty, WorkTimeSchedule);
                }
            }
        }

        /// <summary>
        /// The last header is the innermost one and sets the base scale type. The loop walks from
        /// the innermost header outwards, collecting up to two headers that are wide enough to be
        /// seen.
        /// </summary>
        internal virtual void OnHeadersChanged()
        {
            UpdateCalendarSettingInScaleHeaders();
            TimeScaleHeaderDefinitions headers = TimeScaleHeaders;
            TimeScaleHeaderDefinitions visibleHeaders = new BottomTwoHeaderDefinitions();
            if (headers != null && headers.Count > 0)
            {
                int numHeaders = headers.Count;
                TimeScaleType baseLCDScaleType = GetBaseScaleTypeLCD(headers[numHeaders - 1]);
                if (headers != null)
                {
                    for (int i = numHeaders - 1; i >= 0; i--)
                    {
                        if (IsHeaderViewable(headers[i], baseLCDScaleType))
                        {
                            visibleHeaders.Add(headers[i]);
                            if (visibleHeaders.Count == 2)
                            {
                                break;
                            }
                        }
                    }
                }
                // BottomTwoHeaders is only replaced when its contents differ, so bindings to it do
                // not refresh on every zoom step.
                if (!TimeScaleHeaderDefinitions.IsContentEqual((TimeScaleHeaderDefinitions)GetValue(BottomTwoHeadersProperty), visibleHeaders))
                {
                    SetValue(BottomTwoHeadersProperty, visibleHeaders);
                }
                this.BaseTimeScaleType = baseLCDScaleType;
                foreach (TimeScaleHeaderDefinition h in headers)
                {
                    h.BaseTimeScaleType = baseLCDScaleType;
                }
            }
            else
            {
                SetValue(BottomTwoHeadersProperty, null);
            }
        }

        private TimeScaleType GetBaseScaleTypeLCD(TimeScaleHeaderDefinition lastHeader)
        {
            TimeScaleType baseLCDScaleType = lastHeader.Type;
            if (baseLCDScaleType == TimeScaleType.Custom)
            {
                // A Custom header without a hint falls back to Days here. IsHeaderViewable still
                // throws for that same header.
                baseLCDScaleType = TimeScaleType.Days;
                if (lastHeader.CustomTimeScaleTypeHint != null)
                {
                    baseLCDScaleType = lastHeader.CustomTimeScaleTypeHint.EquivalentType;
                }
            }
            baseLCDScaleType = AdjustBaseScaleType(baseLCDScaleType);
            return baseLCDScaleType;
        }

        internal static TimeScaleType AdjustBaseScaleType(TimeScaleType type)
        {
            // Scale types larger than Weeks are collapsed to Days, because the base must be weeks
            // or finer.
            if (type > TimeScaleType.Weeks)
            {
                return TimeScaleType.Days;
            }
            else
            {
                return type;
            }
        }

        public bool IsHeaderViewable(TimeScaleHeaderDefinition def, TimeScaleType baseScaleType)
        {
            TimeScaleType type = def.Type;
            int multiplyBy = 1;
            if (type == TimeScaleType.Custom)
            {
                if (def.CustomTimeScaleTypeHint == null)
                {
                    throw new Exception("CustomTimeScaleTypeHint is not set in TimeScaleHeaderDefinition of TimeScaleType.Custom.");
                }
                type = def.CustomTimeScaleTypeHint.EquivalentType;
                multiplyBy = def.CustomTimeScaleTypeHint.EquivalentUnits;
            }
            // A header is viewable when one of its units, converted into base units and multiplied
            // by BaseTimeUnitWidth, reaches MinTimeUnitWidthForHeaderVisibility.
            double typeScaleWidth = TimeComputingUtils.ConvertToApproxUnitsOfBaseType(baseScaleType, type, multiplyBy) * BaseTimeUnitWidth;
            if (typeScaleWidth < MinTimeUnitWidthForHeaderVisibility)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the chart control portion of the GanttBase referenced by the GanttChart property.
        /// </summary>
        public GanttChart GanttChart { get; protected set; }
        private TimeSpanHeaders TimeSpanHeaders { get; set; }

        public GridSplitter GanttSplitter { get; protected set; }

        public Grid TopGridContainer { get; protected set; }

        internal Canvas PrintCanvas { get; set; }

        internal Canvas PrintCanvas2 { get; set; }

        public override void OnApplyTemplate()
        {

            PrintCanvas = GetTemplateChild("printCanvas1") as Canvas;
            PrintCanvas2 = GetTemplateChild("printCanvas2") as Canvas;

            GanttChart = GetTemplateChild("GanttChart") as GanttChart;
            GanttSplitter = GetTemplateChild("GanttSplitter") as GridSplitter;
            TopGridContainer = GetTemplateChild("TopGridContainer") as Grid;

            base.OnApplyTemplate();

            RaiseTemplateApplied();

            if (GanttChart != null)
            {
                GanttChart.ApplyBarWidthOptimization = ApplyBarWidthOptimization;
                // The headers are resolved lazily on the chart's Loaded event, because they exist
                // only after the chart's template has been applied. The null check stops a second
                // Loaded from attaching the wheel handler twice.
                GanttChart.Loaded += new RoutedEventHandler((sender, args) =>
                {
                    if (TimeSpanHeaders == null)
                    {
                        TimeSpanHeaders = GanttChart.TimeSpanHeaders;
                        if (TimeSpanHeaders != null)
                        {
                            TimeSpanHeaders.MouseWheel += new MouseWheelEventHandler(Chart_MouseWheel);
                        }
                    }

                    ScrollBar t = GanttChart.GetNonVirtualizedVerticalScrollBar();
                    if (t != null)
                    {
                        t.ValueChanged += new RoutedPropertyChangedEventHandler<double>(chartVertSB_ValueChanged);
                    }
                    t = GanttChart.GetVirtualizedVerticalScrollBar();
                    if (t != null)
                    {
                        t.ValueChanged += new RoutedPropertyChangedEventHandler<double>(chartVertSB_ValueChanged);
                    }

                    GanttChart.MouseWheelHandlingUIElement.MouseWheel += new MouseWheelEventHandler(Chart_MouseWheel);
                });

                // The scroll content presenter is created only after layout, so the wheel hook is
                // posted to the dispatcher.
                Dispatcher.BeginInvoke(() =>
                {
                    if (GanttChart.ScrollContentPresenter != null)
                    {
                        GanttChart.ScrollContentPresenter.MouseWheel += new MouseWheelEventHandler(Chart_MouseWheel);
                    }
                });
            }

            CheckLicensing();
        }

        private void chartVertSB_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // When ignoreChartScroll is set, the change came from SyncGridAndChartRow and is
                // skipped for one notification only. It is then cleared either way.
                if (!ignoreChartScroll && GanttChart.IsGridVisible == false && GetGanttTable() != null && GetGanttTable().AsControl is DataGrid)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        SyncGridWithChartScrollPosition();
                    });
                }
            }
            finally
            {
                ignoreChartScroll = false;
            }
        }

        private void SyncChartWithGridScrollPosition()
        {
            if (GetGanttTable() != null && GetGanttTable().AsControl is DataGrid)
            {
                double percent = ((DataGrid)GetGanttTable().AsControl).GetVerticalScrollPosition();
                GanttChart.SetVerticalScrollPercent(percent);
            }
        }

        private void SyncGridWithChartScrollPosition()
        {
            if (GetGanttTable() != null && GetGanttTable().AsControl is DataGrid)
            {
                double percent = GanttChart.GetVerticalScrollPercent();
                
                ((DataGrid)GetGanttTable().AsControl).ScrollToPercent(ScrollDirection.Up, percent);
            }
        }

        private void GanttBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (GanttChart != null && GanttChart.IsGridVisible==false && GetGanttTable() != null)
            {
                DataGrid dg = GetGanttTable().AsControl as DataGrid;
                if (dg != null)
                    dg.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
        }

        #region TemplateApplied event and related methods
        public event EventHandler TemplateApplied;

        protected void RaiseTemplateApplied()
        {
            // TemplateApplied fires at most once per instance, and only once the derived class
            // says its parts are ready.
            if (_templateAppliedRaised)
                return;
            if (!CanRaiseTemplateApplied())
                return;
            _templateAppliedRaised = true;
            OnTempalteApplied();
        }

        private void OnTempalteApplied()
        {
            if (GanttChart != null)
            {
                GanttChart.Loaded += new RoutedEventHandler(GanttChart_Loaded);
            }

            if (TemplateApplied != null)
            {
                TemplateApplied(this, EventArgs.Empty);
            }
        }

        private bool _templateAppliedRaised = false;

        protected abstract bool CanRaiseTemplateApplied();
        #endregion

        private bool processDown = false;
        private bool processUp = false;
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // A right button press only counts after mouse movement over the control, and a
            // release only counts after a press that counted. The menu therefore opens on a
            // right-click sequence that started inside this control.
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
                // The press is marked handled so the Silverlight plug-in does not show its own
                // menu.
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
                    ShowContextMenu(e);
                }
                base.OnMouseRightButtonUp(e);
            }
            finally
            {
                processUp = false;
            }
        }

        private void ShowContextMenu(MouseButtonEventArgs e)
        {
            BeforeContextMenuEventArgs args = new BeforeContextMenuEventArgs(GanttContextMenu, ContextMenuType.Gantt, this, e);
            OnBeforeContextMenu(args);

            // Handlers may cancel the menu or change its items. It opens only when IsOpenable says
            // it has something to show.
            if (!args.Cancel && GanttContextMenu.IsOpenable())
            {
                GanttContextMenu.RefreshSeparatorVisibility();
                GanttContextMenu.RefreshContextMenuOffsets(this, e);
                GanttContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Returns the RoundToOptions interval set for drag/drop editing and sizing
        /// of tasks on the chart.
        /// </summary>
        public RoundToOptions RoundTimeEditsTo
        {
            get { return (RoundToOptions)GetValue(RoundTimeEditsToProperty); }
            set { SetValue(RoundTimeEditsToProperty, value); }
        }

        internal static CultureInfo EnglishCulture
        {
            get
            {
                if (_englishCulture == null)
                    _englishCulture = new CultureInfo("en-us");
                return _englishCulture;
            }
        }
        private static CultureInfo _englishCulture;

        /// <summary>
        /// Round up time
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public TimeSpan RoundUp(TimeSpan ts)
        {
            // The span is rounded by adding it to a midnight and rounding that date-time, so spans
            // of a day or more round the same way as their time of day. E.g. with FifteenMinutes,
            // 1h07m becomes 1h15m.
            DateTime dt = DateTime.UtcNow.Date;
            DateTime result = dt + ts;
            result = RoundTime(result, GetActualRoundToOption());
            return result - dt;
        }

        public DateTime RoundUp(DateTime date)
        {
            return RoundTime(date, GetActualRoundToOption());
        }

        /// <summary>
        /// Round down time
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public TimeSpan RoundDown(TimeSpan ts)
        {
            // The same midnight anchor as RoundUp is used, so the span is truncated on its
            // time-of-day part only.
            DateTime dt = DateTime.UtcNow.Date;
            DateTime result = dt + ts;

            result = RoundTimeDown(result, GetActualRoundToOption());
            return result - dt;
        }

        public DateTime RoundDown(DateTime date)
        {
            return RoundTimeDown(date, GetActualRoundToOption());
        }

        /// <summary>
        /// Any explicit option is returned as set. Auto follows BaseTimeScaleType: Minutes gives
        /// None, Hours gives Minute, Days gives FifteenMinutes, and Weeks, Months or Years give
        /// Day. Any other scale type returns Auto, which the rounding methods leave unchanged.
        /// </summary>
        public RoundToOptions GetActualRoundToOption()
        {
            if (RoundTimeEditsTo != RoundToOptions.Auto)
                return RoundTimeEditsTo;

            RoundToOptions roundTo = RoundTimeEditsTo;
            switch (BaseTimeScaleType)
            {
                case TimeScaleType.Days:
                    roundTo = RoundToOptions.FifteenMinutes;
                    break;
                case TimeScaleType.Minutes:
                    roundTo = RoundToOptions.None;
                    break;
                case TimeScaleType.Hours:
                    roundTo = RoundToOptions.Minute;
                    break;
                case TimeScaleType.Months:
                    roundTo = RoundToOptions.Day;
                    break;
                case TimeScaleType.Weeks:
                    roundTo = RoundToOptions.Day;
                    break;
                case TimeScaleType.Years:
                    roundTo = RoundToOptions.Day;
                    break;
            }
            return roundTo;
        }

        protected virtual DateTime RoundTime(DateTime dateTime, RoundToOptions roundTo)
        {
            DateTime result;
            int hourValue = dateTime.Hour;
            switch (roundTo)
            {
                case RoundToOptions.None:
                case RoundToOptions.Auto:
                    return dateTime;
                case RoundToOptions.HalfDay:
                    // A time already on midnight or noon is kept; any other time moves up to the
                    // next half-day boundary, e.g. 09:10 becomes 12:00 and 14:00 becomes the
                    // following midnight.
                    if (dateTime.Date == dateTime || dateTime.Date + TimeSpan.FromHours(12) == dateTime)
                        return dateTime;
                    else
                        if (hourValue < 12)
                        return dateTime.Date + TimeSpan.FromHours(12);
                    else
                        return dateTime.Date + TimeSpan.FromDays(1);
                case RoundToOptions.Day:
                    // This is nearest-day rounding rather than a true round-up: only times after
                    // 12:xx move to the next midnight, so 12:40 rounds down to the same day's
                    // midnight because Hour is 12, not above it.
                    if (dateTime.Date < dateTime && dateTime.Hour > 12)
                    {
                        return dateTime.Date + TimeSpan.FromDays(1);
                    }
                    else
                        return dateTime.Date;
                case RoundToOptions.Hour:
                    // Rebuilding from the parts drops seconds and ticks and stamps the result as
                    // Utc whatever the input Kind was; if anything was dropped the result moves up
                    // one hour, e.g. 10:00:05 becomes 11:00.
                    result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hourValue, 0, 0, DateTimeKind.Utc);
                    if (result < dateTime)
                        return result + TimeSpan.FromHours(1);
                    else
                        return result;
                case RoundToOptions.ThirtyMinutes:
                    // Minute 0 stays, 1 to 30 becomes 30, and 31 to 59 carries into the next hour,
                    // e.g. 10:31 becomes 11:00. Seconds are ignored, so 10:00:40 stays at 10:00.
                    int minuteValue = dateTime.Minute;
                    if (minuteValue == 0)
                    {
                        // leave it
                        minuteValue = 0;
                    }
                    else
                        if (minuteValue <= 30)
                    {
                        minuteValue = 30;
                    }
                    else if (minuteValue <= 59)
                    {
                        minuteValue = 0;
                        hourValue++;
                    }
                    // An hour carried past 23 wraps to midnight of the next day, e.g. 23:45
                    // becomes 00:00 the following day. The day is advanced before the date parts
                    // are read, so month and year ends roll over correctly.
                    if (hourValue > 23)
                    {
                        hourValue = 0;
                        dateTime = dateTime + TimeSpan.FromDays(1);
                    }

                    result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
                        hourValue,
                        minuteValue, 0, DateTimeKind.Utc);
                    return result;
                case RoundToOptions.FifteenMinutes:
                    // Minutes are moved up to the next quarter, e.g. 10:07 becomes 10:15 and 10:46
                    // becomes 11:00. Minute 0 stays, and seconds are ignored as in the
                    // thirty-minute case.
                    int minuteValue2 = dateTime.Minute;
                    if (minuteValue2 == 0)
                    {
                        // leave it
                        minuteValue2 = 0;
                    }
                    else
                        if (minuteValue2 <= 15)
                    {
                        minuteValue2 = 15;
                    }
                    else if (minuteValue2 <= 30)
                    {
                        minuteValue2 = 30;
                    }
                    else if (minuteValue2 <= 45)
                    {
                        minuteValue2 = 45;
                    }
                    else if (minuteValue2 <= 59)
                    {
                        minuteValue2 = 0;
                        hourValue++;
                    }

                    if (hourValue > 23)
                    {
                        hourValue = 0;
                        dateTime = dateTime + TimeSpan.FromDays(1);
                    }
                    result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
                        hourValue,
                        minuteValue2, 0, DateTimeKind.Utc);
                    return result;
                case RoundToOptions.Minute:
                    // Seconds and ticks are dropped; if any were present the result moves up one
                    // minute, e.g. 10:05:01 becomes 10:06.
                    result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hourValue, dateTime.Minute, 0, DateTimeKind.Utc);
                    if (result < dateTime)
                        return result + TimeSpan.FromMinutes(1);
                    else
                        return result;
                default:
                    return dateTime;
            }
        }

        protected virtual DateTime RoundTimeDown(DateTime dateTime, RoundToOptions roundTo)
        {
            DateTime result;
            int hourValue = dateTime.Hour;
            switch (roundTo)
            {
                case RoundToOptions.None:
                case RoundToOptions.Auto:
                    return dateTime;
                case RoundToOptions.HalfDay:
                    // Midnight and noon are kept; other times fall back to the boundary before
                    // them, e.g. 09:10 becomes 00:00 and 14:00 becomes 12:00.
                    if (dateTime.Date == dateTime || dateTime.Date + TimeSpan.FromHours(12) == dateTime)
                        return dateTime;
                    else
                        if (hourValue < 12)
                        return dateTime.Date;
                    else
                        return dateTime.Date + TimeSpan.FromHours(12);
                case RoundToOptions.Day:
                    return dateTime.Date;
                case RoundToOptions.Hour:
                    result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hourValue, 0, 0, DateTimeKind.Utc);
                    return result;
                case RoundToOptions.ThirtyMinutes:
                    int minuteValue = dateTime.Minute;
                    // Minutes 0 to 29 become 0 and 30 to 59 become 30. Seconds are dropped and the
                    // result is stamped as Utc.
                    if (minuteValue == 0 || minuteValue < 30)
                    {
                        minuteValue = 0;
                    }
                    else
                        if (minuteValue == 30 || minuteValue <= 59)
                    {
                        minuteValue = 30;
                    }
                    result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
                        hourValue,
                        minuteValue, 0, DateTimeKind.Utc);
                    return result;
                case RoundToOptions.FifteenMinutes:
                    int minuteValue2 = dateTime.Minute;
                    // Minutes are truncated to the quarter below, e.g. 10:44 becomes 10:30.
                    // Seconds are dropped.
                    if (minuteValue2 == 0 || minuteValue2 < 15)
                    {
                        minuteValue2 = 0;
                    }
                    else if (minuteValue2 == 15 || minuteValue2 < 30)
                    {
                        minuteValue2 = 15;
                    }
                    else if (minuteValue2 == 30 || minuteValue2 < 45)
                    {
                        minuteValue2 = 30;
                    }
                    else if (minuteValue2 == 45 || minuteValue2 <= 59)
                    {
                        minuteValue2 = 45;
                    }

                    result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
                        hourValue,
                        minuteValue2, 0, DateTimeKind.Utc);
                    return result;
                case RoundToOptions.Minute:
                    result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hourValue, dateTime.Minute, 0, DateTimeKind.Utc);
                    return result;
                default:
                    return dateTime;
            }
        }

        protected bool ValidateGridVerticalScrollBarMax(ScrollBar gridVertScrollBar)
        {
            if (GetGanttTable() == null || GetGanttTable().ValidateGridVerticalScrollBarMax == false)
                return false;
            if (GanttChart.UnvirtualizedContentControl == null) //no point in doing this when there's no data
            {
                return true;
            }

            // The grid's scroll maximum should be the chart's content height minus the grid's
            // viewport. It is raised when too low, and lowered only when it is more than 5 pixels
            // too high, to avoid fighting small layout jitter.
            double HACK = GanttChart.UnvirtualizedContentControl.ActualHeight - GetGanttTable().VerticalScrollBar.ActualHeight;
            if (gridVertScrollBar.Maximum < HACK)
            {
                gridVertScrollBar.Maximum = HACK;
                return true;
            }
            else if (gridVertScrollBar.Maximum > HACK + 5)
            {
                gridVertScrollBar.Maximum = HACK;
                return true;
            }
            else
                return false;
        }

        private void GanttChart_Loaded(object sender, RoutedEventArgs e)
        {
            if (GanttChart != null)
            {
                if (GanttChart.ScrollViewerElement != null)
                {
                    // The same handlers are removed before they are added, so repeated Loaded
                    // events do not subscribe twice.
                    ScrollContentPresenter sc = GanttChart.ScrollViewerElement.GetChild<ScrollContentPresenter>(false); //contains the grid
                    Grid g = sc.GetChild<Grid>(false);
                    //prevent mouse events from cascading to the rows and changing their backgrounds
                    g.MouseMove -= Chart_MouseMove;
                    g.MouseLeave -= Chart_MouseLeave;

                    g.MouseMove += Chart_MouseMove;
                    g.MouseLeave += Chart_MouseLeave;
                }
            }
        }

        private void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            if (SyncRowBackgrounds)
            {
                var t = GetGanttTable();
                if (t != null)
                {
                    t.SimulateMouseLeave();
                }
            }
        }

        private void Chart_MouseMove(object sender, MouseEventArgs e)
        {
            if (SyncRowBackgrounds)
            {
                var t = GetGanttTable();
                if (t != null)
                {
                    FrameworkElement f = t as FrameworkElement;
                    Point p = e.GetPosition(f);
                    // The pointer is mapped to the same Y on the grid, with X fixed at 10 so the
                    // hit lands inside the first column.
                    p = new Point(10, p.Y);
                    t.SimulateMouseMoveAt(p);
                }
            }
        }

        internal void GanttTable_MouseWheel(object sender, MouseWheelEventArgs args)
        {
            //sync chart when using mouse wheel
            if (UseChartVirtualization)
            {
                // Scroll sync waits for the grid's next layout pass, when its new offset is known.
                // The handler removes itself through the dispatcher, because removing it inside
                // LayoutUpdated itself would alter the event during the callback.
                GetGanttTable().AsControl.LayoutUpdated += new EventHandler(GanttTable_LayoutUpdatedAfterVerticalScrollForVirtualizedMode);
            }
            else
            {
                GetGanttTable().AsControl.LayoutUpdated += new EventHandler(GanttTable_LayoutUpdatedAfterVerticalScrollForNonVirtualizedMode);
            }
        }

        internal void GanttTable_LayoutUpdated(object sender, EventArgs e)
        {
            if (GetGanttTable() == null) return;
            if (!UseChartVirtualization)
            {
                ScrollBar gridVertScrollBar = GetGanttTable().VerticalScrollBar;
                if (gridVertScrollBar != null)
                {
                    ValidateGridVerticalScrollBarMax(gridVertScrollBar);
                }
            }
        }

        internal void VerticalScrollBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ScrollBar gridVertScrollBar = sender as ScrollBar;
            VerticalScrollBarChangedCommon(gridVertScrollBar, gridVertScrollBar.Value);
        }

        internal void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            VerticalScrollBarChangedCommon(sender as ScrollBar, e.NewValue);
        }

        protected void VerticalScrollBarChangedCommon(ScrollBar sbar, double newValue)
        {
            try
            {
                if (ignoreGridScroll)
                    return;
                if (!UseChartVirtualization)
                {
                    // Scrolling in grid
                    if (GanttChart.IsGridVisible) // Scroll bar wont be visible when grid is collapsed
                        SyncScrollBarsForNonVirtualizedMode(sbar, newValue);
                }
                else
                {
                    // Scrolling in chart
                    SyncScrollBarsForVirtualizedMode(newValue);
                }
            }
            finally
            {
                ignoreGridScroll = false;
            }
        }

        private void SyncScrollBarsForVirtualizedMode(double newValue)
        {
            if (GanttChart != null && GanttChart.VirtualizingPanel != null)
            {
                if (GetGanttTable() == null)
                {
                    GanttChart.VerticalScrollViewerElementVirtualized.ScrollToVerticalOffset(newValue);
                    return;
                }

                GetGanttTable().AsControl.LayoutUpdated += new EventHandler(GanttTable_LayoutUpdatedAfterVerticalScrollForVirtualizedMode);
            }
        }

        private void GanttTable_LayoutUpdatedAfterVerticalScrollForVirtualizedMode(object sender, EventArgs e)
        {
            try
            {
                double offset = GetGanttTable().GetCurrentVerticalScrollOffset();

                GanttChart.VerticalScrollViewerElementVirtualized.ScrollToVerticalOffset(offset);
                
                if (GanttChart.IsGridVisible == false)
                {
                    SyncAsynchronously();
                }
            }
            finally
            {
                Dispatcher.BeginInvoke(() =>
                {
                    // Each scroll adds a new delegate instance, and this removes one matching
                    // handler per pass.
                    GetGanttTable().AsControl.LayoutUpdated -= GanttTable_LayoutUpdatedAfterVerticalScrollForVirtualizedMode;
                });
            }
        }

        private void SyncScrollBarsForNonVirtualizedMode(ScrollBar scrollbar, double newValue)
        {
            if (GanttChart != null && GanttChart.VerticalScrollViewerElementUnVirtualized != null)
            {
                if (GetGanttTable() != null && ShouldSyncChartToTableByRowPosition())
                {
                    GetGanttTable().AsControl.LayoutUpdated += new EventHandler(GanttTable_LayoutUpdatedAfterVerticalScrollForNonVirtualizedMode);
                }
            }
        }

        private void GanttTable_LayoutUpdatedAfterVerticalScrollForNonVirtualizedMode(object sender, EventArgs e)
        {
            try
            {
                SyncChartToTableByRowPosition();
            }
            finally
            {
                Dispatcher.BeginInvoke(() =>
                {
                    GetGanttTable().AsControl.LayoutUpdated -= GanttTable_LayoutUpdatedAfterVerticalScrollForNonVirtualizedMode;
                });
            }
        }

        private Timer syncTimer;
        private void SyncAsynchronously()
        {
            var td = GetGanttTable();
            if (td == null) return;

            // Restarting the timer debounces bursts of scrolling: only the last request within 200
            // ms resyncs the chart.
            if (syncTimer != null)
                syncTimer.Dispose();
            syncTimer = new Timer((state) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    SyncChartToTableByRowPosition();
                });
            }, null, 200, Timeout.Infinite);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = base.MeasureOverride(availableSize);
            // With unbounded space in both directions, the control falls back to 400×400 rather
            // than reporting an infinite size.
            if (double.IsPositiveInfinity(size.Width) && double.IsPositiveInfinity(size.Height))
            {
                return new Size(400, 400);
            }
            return size;
        }

        internal void SyncChartToTableByRowPosition()
        {
            //HACK for the initial state of a scrollcontrol- assumes the scrollcontrol is positioned at the top left:
            if (this.ActualHeight == 0)
            {
                return;
            }
            FrameworkElement r = GetGanttTable().ALoadedRow as FrameworkElement;
            if (r == null)
            {
                // Row was not yet created
                return;
            }
            int rowIndex = GetGanttTable().GetRowIndex(r);
            UIElement rchart = UseChartVirtualization ?
                GetMatchingChartRow(r.DataContext) :
                GetMatchingChartRow(rowIndex);
            // When the chart has not yet built the row for the first loaded grid row, the next
            // loaded grid rows are tried. In non-virtualized mode the same rowIndex is reused for
            // every try.
            if (rchart == null)
            {
                // returned null if chart data has not caught up to grid with bound data
                r = GetGanttTable().AnotherLoadedRow as FrameworkElement;
                rchart = UseChartVirtualization ?
                    (r != null ? GetMatchingChartRow(r.DataContext) : null) :
                    GetMatchingChartRow(rowIndex);
            }
            if (rchart == null)
            {
                r = GetGanttTable().YetAnotherLoadedRow as FrameworkElement;
                rchart = UseChartVirtualization ?
                    (r != null ? GetMatchingChartRow(r.DataContext) : null) :
                    GetMatchingChartRow(rowIndex);
            }
            if (rchart != null)
            {
                SyncGridAndChartRow(r, rchart);
            }
        }

        /// <summary>
        /// Synchronizes a chart row with a UI element
        /// </summary>
        /// <param name="chartRowIndex">Chart row index</param>
        /// <param name="uiElement">UI that is to be aligned with the chart row</param>
        public void SyncChartRowYToUI(int chartRowIndex, FrameworkElement uiElement)
        {
            if (UseChartVirtualization)
            {
                // Rows are matched by index, which is only meaningful when every chart row is
                // realized.
                throw new Exception("SyncChartRowYToUI is not supported when UseChartVirtualization is true.");
            }
            UIElement t2 = GetMatchingChartRow(chartRowIndex);
            if (t2 != null)
            {
                SyncGridAndChartRow(uiElement, t2);
                if (GanttChart.IsGridVisible == false)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        SyncGridWithChartScrollPosition();
                    });
                }
            }

        }

        private void SyncGridAndChartRow(FrameworkElement gridRow, UIElement chartRow)
        {
            Point pt = gridRow.TransformToVisual(this).Transform(new Point());
            double rowposY = pt.Y;
            Point pt2 = chartRow.TransformToVisual(this).Transform(new Point());
            double rowposChartY = pt2.Y;
            double diff = rowposChartY - rowposY;
            // Offsets within 1 pixel are ignored so rounding differences do not start an endless
            // scroll loop.
            if (Math.Abs(diff) > 1)
            {
                double value = GanttChart.GetVerticalScrollOffset();
                value += diff;
                // This flag suppresses the next chart scrollbar notification, so the chart scroll
                // does not echo back into the grid.
                ignoreChartScroll = true; //prevent the row of another master grid from syncing this vert scrollbar
                GanttChart.SetVerticalScrollOffset(value);
            }
        }

        internal bool ignoreChartScroll = false;
        internal bool ignoreGridScroll = false;
    }
}

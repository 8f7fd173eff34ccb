/*
 * A WPF element that draws one dependency arrow between two task bars on the Gantt chart. The
 * constructor wires bindings for the stroke, the look, the start and end times, the row height,
 * visibility and highlighting. It also binds PolylinePoints through two converters, which produce
 * the line path and the arrow geometry. When content arrives it becomes the DependencyView, whose
 * VerticalPositionChanged events, like OnApplyTemplate, call OnUpdateUI to request a delayed
 * update. The IUIUpdateable members then run OnRecomputeLocation, which turns times and row
 * indices into polyline points. Mouse handlers toggle highlighting and open the dependencies
 * context menu through the ancestor GanttDependenciesControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Represents the visual line that connects two task bars.
    /// </summary>
    public class GanttDependencyLine : GanttChartViewItemBase, IUIUpdateable
    {
        #region Fields

        private const bool RoundDown = true;
        private const bool RoundUp = false;

        /// <summary>
        /// Cache for the ancestor GanttDependenciesControl, filled lazily by the GDC property.
        /// </summary>
        private GanttDependenciesControl _gdc;

        //Is the mouse hovering over the dependency line 
        internal bool _mouseHover = false;
        /// <summary>
        /// processDown is set by a mouse move and consumed by the next right-button press;
        /// processUp is set by that press and consumed by the right-button release. Together they
        /// let the context menu open only for a press that followed a move over the line.
        /// </summary>
        bool processDown = false;
        bool processUp = false;

        #endregion

        #region Properties

        /// <summary>
        /// Looks up the ancestor on first use and caches it; while none is found the field stays
        /// null and the search is repeated on the next access.
        /// </summary>
        private GanttDependenciesControl GDC
        {
            get
            {
                if (_gdc == null)
                {
                    _gdc = this.FindAncestor<GanttDependenciesControl>();
                }

                return _gdc;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Sets up every binding the line needs, so the element can recompute itself once it has
        /// content and a template.
        /// </summary>
        public GanttDependencyLine(GanttDependenciesControl parent)
            : base(parent)
        {
            // Makes the theme style keyed on this type apply to the line.
            this.DefaultStyleKey = typeof(GanttDependencyLine);

            // Default value should not be null.
            PolylinePoints = new PointCollection();

            // The parent's stroke becomes DependencyLineBarStroke, the fallback brush that
            // UpdateColors uses when no specific look supplies one.
            Binding b = new Binding("DependencyLineBarStroke");
            b.Source = parent;
            SetBinding(GanttChartViewItemBase.DependencyLineBarStrokeProperty, b);

            // The look binding comes from GanttBase rather than from the parent control.
            b = new Binding("DependencyLookBinding");
            b.Source = GanttBase;
            SetBinding(CustomColorBindingProperty, b);

            // StartTime and EndTime are resolved against the templated parent and drive the x
            // positions in OnRecomputeLocation; a value of DateTime.MinValue makes that method
            // return early.
            b = new Binding("DependencyView.StartTime");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            SetBinding(GanttDependencyLine.StartTimeProperty, b);

            b = new Binding("DependencyView.EndTime");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            SetBinding(EndTimeProperty, b);

            // RowHeight comes from the parent's GC and sets both the row centres and the half-row
            // offsets of every point.
            b = new Binding("RowHeight");
            b.Source = parent.GC;
            SetBinding(RowHeightProperty, b);

            b = new Binding("DependencyView.Visibility");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            SetBinding(GanttDependencyLine.VisibilityProperty, b);

            // The same PolylinePoints source feeds two converters, one for the line path and one
            // for the arrow, so assigning a new collection refreshes both geometries.
            b = new Binding("PolylinePoints");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            b.Converter = new PointsToArrowLinePathConverter();
            SetBinding(PolylineGeometryProperty, b);

            b = new Binding("PolylinePoints");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            b.Converter = new PointsToArrowGeometryConverter();
            SetBinding(ArrowGeometryProperty, b);

            // HighlightChanged is only a trigger: flipping it makes the binding run the converter
            // again, and the converter is handed this line so it can compute IsHighlighted.
            b = new Binding("HighlightChanged");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            b.Converter = new UIConverters.DepLineHighlightChangedToBoolConverter(this);
            SetBinding(IsHighlightedProperty, b);

            // IsHighlighted is converted into the Effect stored in HighlightEffect.
            b = new Binding("IsHighlighted");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            b.Converter = new ValueConverters.BoolToHighlightEffectConverter();
            SetBinding(HighlightEffectProperty, b);

            // Changes arriving here go through IsRelatedItemHighlightedChanged, which flips
            // HighlightChanged.
            b = new Binding("DependencyView.IsRelatedItemHighlighted");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            SetBinding(IsRelatedItemHighlightedProperty, b);

            // Keeps OnRecomputeLocation from running until OnApplyTemplate has run.
            IsTemplateApplied = false;
            // At this point DependencyView is still null, so the data source and converter
            // parameter handed to the color binding are null; OnContentChanged calls this again
            // once a view is set.
            UpdateColorBinding();
        }

        #endregion

        #region Public and overriden methods

        /// <summary>
        /// Names DependencySpecificLookProperty as the item-specific look property of this item
        /// type.
        /// </summary>
        protected override DependencyProperty GetItemSpecificLookProperty()
        {
            return DependencySpecificLookProperty;
        }

        /// <summary>
        /// The data item behind the dependency view is the source for the color binding, or null
        /// while there is no view.
        /// </summary>
        protected override object GetDataSourceForColorBinding()
        {
            if (DependencyView == null)
                return null;

            return DependencyView.DataSource;
        }

        /// <summary>
        /// The converter parameter is the same data item as the binding source.
        /// </summary>
        protected override object GetConverterParamForColorBinding()
        {
            if (DependencyView == null)
                return null;

            return DependencyView.DataSource;
        }

        #endregion

        #region IsHighlighted

        public static readonly DependencyProperty HighlightEffectProperty =
            DependencyProperty.Register("HighlightEffect", typeof(Effect), typeof(GanttDependencyLine), new PropertyMetadata(null));
        /// <summary>
        /// Gets or sets the Effect to apply on the dependency line.
        /// </summary>
        public Effect HighlightEffect
        {
            get { return (Effect)GetValue(HighlightEffectProperty); }
            set { SetValue(HighlightEffectProperty, value); }
        }

        /// <summary>
        /// The value of this property has no meaning by itself; only its changes matter, since each
        /// flip re-evaluates the IsHighlighted binding. The default is true.
        /// </summary>
        public static readonly DependencyProperty HighlightChangedProperty =
            DependencyProperty.Register("HighlightChanged", typeof(bool), typeof(GanttDependencyLine), new PropertyMetadata(true));
        /// <summary>
        /// Gets or sets whether the IsHighlighted Dependency Property changed.
        /// </summary>
        public bool HighlightChanged
        {
            get { return (bool)GetValue(HighlightChangedProperty); }
            set { SetValue(HighlightChangedProperty, value); }
        }


        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttDependencyLine), new PropertyMetadata(false));
        /// <summary>
        /// Gets or sets whether the dependency line is highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether an element related to the dependency line element is highlighted.
        /// This property is used for data binding.
        /// </summary>
        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttDependencyLine),
            new PropertyMetadata(false, new PropertyChangedCallback(IsRelatedItemHighlightedChanged)));
        /// <summary>
        /// Flips the toggle so that a change in a related element's highlight also re-evaluates
        /// this line's IsHighlighted.
        /// </summary>
        private static void IsRelatedItemHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttDependencyLine line = (GanttDependencyLine)d;
            line.HighlightChanged = !line.HighlightChanged;
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Gets or sets the default style of the dependency line path.
        /// </summary>
        public Style PathStyle
        {
            get { return (Style)GetValue(PathStyleProperty); }
            set { SetValue(PathStyleProperty, value); }
        }
        /// <summary>
        /// UpdateColors sets this from the specific look or clears it, so with no look the style
        /// falls back to whatever the template or style provides.
        /// </summary>
        public static readonly DependencyProperty PathStyleProperty =
            DependencyProperty.Register("PathStyle", typeof(Style), typeof(GanttDependencyLine), new PropertyMetadata(null));

        /// <summary>
        /// Set of points that will be joined together in a Polyline and rendered on the dependency 
        /// line.
        /// </summary>
        public PointCollection PolylinePoints
        {
            get { return (PointCollection)GetValue(PolylinePointsProperty); }
            set { SetValue(PolylinePointsProperty, value); }
        }
        /// <summary>
        /// The metadata default is one PointCollection instance shared by all lines, which is why
        /// the constructor assigns each line its own collection.
        /// </summary>
        public static readonly DependencyProperty PolylinePointsProperty =
            DependencyProperty.Register("PolylinePoints", typeof(PointCollection), typeof(GanttDependencyLine), new PropertyMetadata(new PointCollection()));

        /// <summary>
        /// The Geometry/Data of the dependency line.
        /// </summary>
        public Geometry PolylineGeometry
        {
            get { return (Geometry)GetValue(PolylineGeometryProperty); }
            set { SetValue(PolylineGeometryProperty, value); }
        }
        public static readonly DependencyProperty PolylineGeometryProperty =
            DependencyProperty.Register("PolylineGeometry", typeof(Geometry), typeof(GanttDependencyLine), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the geometry of the dependency line arrow.
        /// </summary>
        public Geometry ArrowGeometry
        {
            get { return (Geometry)GetValue(ArrowGeometryProperty); }
            set { SetValue(ArrowGeometryProperty, value); }
        }
        public static readonly DependencyProperty ArrowGeometryProperty =
            DependencyProperty.Register("ArrowGeometry", typeof(Geometry), typeof(GanttDependencyLine), new PropertyMetadata(null));

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }
        /// <summary>
        /// Row height changes are routed to PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttDependencyLine), new PropertyMetadata(0.0, PropertyChangedCallback));

        /// <summary>
        /// Gets or sets the view that provide information about the dependency for building the dependency line.
        /// </summary>
        public IDependencyView DependencyView
        {
            get { return (IDependencyView)GetValue(DependencyViewProperty); }
            set { SetValue(DependencyViewProperty, value); }
        }
        /// <summary>
        /// DependencyViewChanged moves the event subscription whenever the view is replaced.
        /// </summary>
        public static readonly DependencyProperty DependencyViewProperty =
            DependencyProperty.Register("DependencyView", typeof(IDependencyView), typeof(GanttDependencyLine), new PropertyMetadata(null, DependencyViewChanged));
        /// <summary>
        /// Removes the handler from the old view before adding it to the new one, so a detached
        /// view no longer schedules updates for this line. A value that is not an IDependencyView
        /// becomes null through the as cast.
        /// </summary>
        private static void DependencyViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttDependencyLine line = d as GanttDependencyLine;
            if (e.OldValue != null)
            {
                line.UnsubscribeToEvents(e.OldValue as IDependencyView);
            }

            if (e.NewValue != null)
            {
                line.SubscribeToEvents(e.NewValue as IDependencyView);
            }
        }

        /// <summary>
        /// Protected accessor over a private dependency property; changes to it are routed to
        /// ItemSpecificColorsChanged.
        /// </summary>
        protected DependencySpecificLook DependencySpecificLook
        {
            get { return (DependencySpecificLook)GetValue(DependencySpecificLookProperty); }
            set { SetValue(DependencySpecificLookProperty, value); }
        }
        private static readonly DependencyProperty DependencySpecificLookProperty =
            DependencyProperty.Register("DependencySpecificLook", typeof(DependencySpecificLook), typeof(GanttDependencyLine),
            new PropertyMetadata(null, ItemSpecificColorsChanged));

        /// <summary>
        /// A brush from the specific look takes precedence over the bound DependencyLineBarStroke.
        /// The path style is taken from the look when present; otherwise the local value is cleared
        /// so it no longer overrides the style.
        /// </summary>
        protected override void UpdateColors()
        {
            if (DependencySpecificLook != null && DependencySpecificLook.LineBrush != null)
                this.ResolvedBarStroke = DependencySpecificLook.LineBrush;
            else
                this.ResolvedBarStroke = this.DependencyLineBarStroke;

            if (DependencySpecificLook != null && DependencySpecificLook.DependencyLinePathStyle != null)
                this.PathStyle = DependencySpecificLook.DependencyLinePathStyle;
            else
                this.ClearValue(PathStyleProperty);
        }

        #endregion

        #region DependencyView related event handlers and methods

        /// <summary>
        /// Only VerticalPositionChanged is tracked; other changes reach the line through its
        /// bindings.
        /// </summary>
        private void SubscribeToEvents(IDependencyView view)
        {
            view.VerticalPositionChanged += new EventHandler(view_VerticalPositionChanged);
        }

        /// <summary>
        /// Removal works because a new delegate for the same instance method compares equal to the
        /// one that was added.
        /// </summary>
        private void UnsubscribeToEvents(IDependencyView view)
        {
            view.VerticalPositionChanged -= new EventHandler(view_VerticalPositionChanged);
        }

        /// <summary>
        /// A vertical move of either task changes the y values, so a recompute is scheduled.
        /// </summary>
        private void view_VerticalPositionChanged(object sender, EventArgs e)
        {
            OnUpdateUI();
        }

        #endregion

        #region GanttDependencyLine OnContentChanged()

        /// <summary>
        /// Content that is not an IDependencyView sets DependencyView to null, the same as null
        /// content.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // The view is assigned inside a DelayUpdates scope, which is disposed before
            // UpdateColorBinding runs.
            using (DelayUpdates justOneLayoutUpdate = new DelayUpdates())
            {
                if (newContent != null)
                {
                    DependencyView = newContent as IDependencyView;
                }
                else
                {
                    DependencyView = null;
                }
            }

            // Runs after the view has been set, so the color binding picks up the new view's data
            // source.
            UpdateColorBinding();
        }

        #endregion

        #region MouseEnter, MouseLeave, MouseRightButtonDown and MouseRightButtonUp

        /// <summary>
        /// Set whether the dependency line is highlighted when the mouse is over it.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs"/> 
        /// instance containing the event data.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Highlights the underlying view and flips HighlightChanged so the line's own
            // IsHighlighted is recomputed.
            _mouseHover = true;
            base.OnMouseEnter(e);
            if (DependencyView != null)
                DependencyView.IsHighlighted = true;
            this.HighlightChanged = !HighlightChanged;
        }

        /// <summary>
        /// Set whether the dependency line is highlighted when the mouse leaves it.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs"/> 
        /// instance containing the event data.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Undoes the hover highlight in the same way OnMouseEnter applied it.
            _mouseHover = false;
            base.OnMouseLeave(e);
            if (DependencyView != null)
                DependencyView.IsHighlighted = false;
            this.HighlightChanged = !HighlightChanged;
        }

        /// <summary>
        /// Arms the right-click sequence; a press without a preceding move over the line will not
        /// open the menu.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            processDown = true;

            base.OnMouseMove(e);
        }

        /// <summary>
        /// The press is marked handled before the base call. The finally block clears processDown
        /// on every press, so each menu needs a new move first.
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
        /// Opens the menu only when the matching press armed processUp, and the finally block
        /// disarms it even if showing the menu throws.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                if (processUp)
                {
                    GDC.ShowDependenciesContextMenu(this, e);
                }

                base.OnMouseRightButtonUp(e);
            }
            finally
            {
                processUp = false;
            }
        }

        #endregion

        #region OnApplyTemplate and VisibilityPropertyChanged


        /// <summary>
        /// False from construction until OnApplyTemplate; it gates OnRecomputeLocation.
        /// </summary>
        private bool IsTemplateApplied { get; set; }
        /// <summary>
        /// Setting the flag before OnUpdateUI lets the scheduled recompute pass its guard.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            IsTemplateApplied = true;
            OnUpdateUI();
        }

        /// <summary>
        /// Determines the starting and ending points (columns number / rows number) of the dependency.
        /// Before passing this information, it also computes the points using information about the starting and ending time.
        /// It then computes the actual location of the line, by translating the <see cref="GanttDependencyLine.PolylinePoints"/>
        /// using information from the <see cref="GanttChartRows"/>.
        /// </summary>
        public void OnRecomputeLocation()
        {
            // Returns early and keeps the previous points when there is no view, the line is
            // collapsed, there is no template, either time is unset, or the view span is empty. It
            // also returns when both row indices are -1 and no points exist yet.
            if (DependencyView == null || Visibility == Visibility.Collapsed || !IsTemplateApplied || StartTime == DateTime.MinValue || EndTime == DateTime.MinValue || ViewStartTime == ViewEndTime || (DependencyView.StartRowIndex == -1 && DependencyView.EndRowIndex == -1 && PolylinePoints.Count == 0))
            {
                return;
            }

            // s and e are the row indices of the start and end tasks; y values are built from them
            // as row multiples.
            int s = DependencyView.StartRowIndex;
            int e = DependencyView.EndRowIndex;

            switch (DependencyView.DependencyType)
            {
                #region FS

                case DependencyType.FinishToStart:
                    // x is the number of base-scale units from the view start to StartTime times
                    // the unit width; for example 3 units at a width of 20 give xStart = 60. The y
                    // value is the centre of row s plus the virtualization offset; for example s =
                    // 2 and RowHeight 24 give 48 + 12 = 60.
                    double xStart = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, ViewStartTime, StartTime, this.WorkTimeSchedule) * GanttBase.BaseTimeUnitWidth;
                    // compensate for virtualized rows
                    double yStart = (s * RowHeight) + RowHeight / 2 + GanttBase.VirtualizationHeightOffset;
                    // yStart0 keeps the row centre before the item adjustment, so the end y is
                    // measured on the row grid and not from the adjusted start.
                    double yStart0 = yStart;
                    yStart += DependencyView.StartItemYPosAdjustment;
                    PointCollection values = new PointCollection();
                    // A start above the visible area (negative y) adds no point.
                    if (yStart >= 0)
                    {
                        values.Add(new Point(OptimizedX(xStart), yStart));
                    }

                    // xEnd adds the span from StartTime to EndTime to xStart.
                    double xEnd = xStart + TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, StartTime, EndTime, this.WorkTimeSchedule) * GanttBase.BaseTimeUnitWidth;
                    // For example, with s = 2, e = 5 and RowHeight 24, yEnd = yStart0 + 72.
                    double yEnd = yStart0 + ((e - s) * RowHeight);
                    // The end is moved half a row toward the start, onto the near edge of the end
                    // row; continuing the example, 60 + 72 = 132 becomes 120.
                    if (yEnd > yStart)
                    {
                        yEnd -= RowHeight / 2;
                    }
                    else if (yEnd < yStart)
                    {
                        yEnd += RowHeight / 2;
                    }
                    yEnd += DependencyView.EndItemYPosAdjustment;
                    // When both y values are equal no corner point is added and the line is a
                    // single horizontal segment.
                    if (yEnd != yStart)
                    {
                        // A shape that is not fixed gets its end pushed 7 units to the right.
                        if (!DependencyView.IsEndFixedShape)
                        {
                            xEnd += 7;
                        }

                        if (yStart >= 0)
                        {
                            // For a fixed end shape that lies no more than 7 units to the right of
                            // the start, the line either detours or has its end clamped.
                            if (xEnd <= xStart + 7 && DependencyView.IsEndFixedShape)
                            {
                                if (xEnd > xStart)
                                {
                                    // A small detour: with xStart 100 and xEnd 105, the points are
                                    // (115, y), (115, y + 10) and (105, y + 10), and then the end
                                    // point follows.
                                    values.Add(new Point(OptimizedX(xStart + 15), yStart));
                                    values.Add(new Point(OptimizedX(xStart + 15), yStart + 10));
                                    values.Add(new Point(OptimizedX(xEnd), yStart + 10));
                                }
                                else
                                {
                                    // An end at or left of the start is clamped to xStart + 7, so
                                    // the line runs a little to the right of the start.
                                    values.Add(new Point(OptimizedX(xStart + 7), yStart));
                                    xEnd = xStart + 7;
                                }

                            }
                            else
                            {
                                values.Add(new Point(OptimizedX(xEnd), yStart));
                            }
                        }
                        else
                        {
                            // When the start lies above the view, both y values become yStart +
                            // RowHeight / 2, and a short stub is drawn from 17 units to 7 units
                            // left of the computed end. If that y is still not positive, no end
                            // point is added.
                            yEnd = yStart = yStart + RowHeight / 2;
                            xEnd = xEnd - 7;
                            xStart = xEnd - 10;
                            values.Add(new Point(OptimizedX(xStart), yStart));
                        }
                    }

                    // The end point needs a strictly positive y, while the start accepts zero.
                    if (yEnd > 0)
                    {
                        values.Add(new Point(OptimizedX(xEnd), yEnd));
                    }
                    // A new collection is assigned rather than the old one being modified, so the
                    // bindings on PolylinePoints see a change.
                    PolylinePoints = values;
                    break;

                #endregion

                #region SS

                // Start-to-start runs the vertical leg 10 units left of the start x, then across
                // to the end x.
                case DependencyType.StartToStart:
                    xStart = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, ViewStartTime, StartTime, this.WorkTimeSchedule) * GanttBase.BaseTimeUnitWidth;
                    yStart = (s * RowHeight) + RowHeight / 2 + GanttBase.VirtualizationHeightOffset;
                    yStart0 = yStart;
                    yStart += DependencyView.StartItemYPosAdjustment;
                    values = new PointCollection();
                    if (yStart >= 0)
                    {
                        values.Add(new Point(OptimizedX(xStart), yStart));
                    }

                    xEnd = xStart + TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, StartTime, EndTime, this.WorkTimeSchedule) * GanttBase.BaseTimeUnitWidth;
                    yEnd = yStart0 + ((e - s) * RowHeight);
                    yEnd += DependencyView.EndItemYPosAdjustment;
                    // When the rows differ, the corner points at xStart - 10 are each added only
                    // if their own y is on screen.
                    if (yEnd != yStart)
                    {
                        if (yStart >= 0)
                        {
                            values.Add(new Point(OptimizedX(xStart - 10), yStart));
                        }
                        if (yEnd > 0)
                        {
                            values.Add(new Point(OptimizedX(xStart - 10), yEnd));
                        }
                    }
                    if (yEnd > 0)
                    {
                        values.Add(new Point(OptimizedX(xEnd), yEnd));
                    }
                    PolylinePoints = values;
                    break;

                #endregion

                #region FF

                // Finish-to-finish runs the vertical leg 10 units right of whichever x is larger,
                // then back to the end x.
                case DependencyType.FinishToFinish:
                    xStart = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, ViewStartTime, StartTime, this.WorkTimeSchedule) * GanttBase.BaseTimeUnitWidth;
                    yStart = (s * RowHeight) + RowHeight / 2 + GanttBase.VirtualizationHeightOffset;
                    yStart0 = yStart;
                    yStart += DependencyView.StartItemYPosAdjustment;
                    values = new PointCollection();
                    if (yStart >= 0)
                    {
                        values.Add(new Point(OptimizedX(xStart), yStart));
                    }
                    xEnd = xStart + TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, StartTime, EndTime, this.WorkTimeSchedule) * GanttBase.BaseTimeUnitWidth;
                    yEnd = yStart0 + ((e - s) * RowHeight);
                    yEnd += DependencyView.EndItemYPosAdjustment;
                    if (yEnd != yStart)
                    {
                        // With xStart 100 and xEnd 80 the leg is at 110; with xEnd 130 it is at
                        // 140.
                        if (xEnd < xStart)
                        {
                            if (yStart >= 0)
                            {
                                values.Add(new Point(OptimizedX(xStart + 10), yStart));
                            }
                            if (yEnd > 0)
                            {
                                values.Add(new Point(OptimizedX(xStart + 10), yEnd));
                            }
                        }
                        else
                        {
                            if (yStart >= 0)
                            {
                                values.Add(new Point(OptimizedX(xEnd + 10), yStart));
                            }
                            if (yEnd > 0)
                            {
                                values.Add(new Point(OptimizedX(xEnd + 10), yEnd));
                            }
                        }
                    }
                    if (yEnd > 0)
                    {
                        values.Add(new Point(OptimizedX(xEnd), yEnd));
                    }
                    PolylinePoints = values;
                    break;

                #endregion

                #region SF

                // Start-to-finish has two routes depending on whether the end lies left of the
                // start.
                case DependencyType.StartToFinish:
                    xStart = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, ViewStartTime, StartTime, this.WorkTimeSchedule) * GanttBase.BaseTimeUnitWidth;
                    yStart = (s * RowHeight) + RowHeight / 2 + GanttBase.VirtualizationHeightOffset;
                    yStart0 = yStart;
                    yStart += DependencyView.StartItemYPosAdjustment;
                    values = new PointCollection();
                    if (yStart >= 0)
                    {
                        values.Add(new Point(OptimizedX(xStart), yStart));
                    }

                    xEnd = xStart + TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, StartTime, EndTime, this.WorkTimeSchedule) * GanttBase.BaseTimeUnitWidth;
                    yEnd = yStart0 + ((e - s) * RowHeight);
                    yEnd += DependencyView.EndItemYPosAdjustment;
                    if (yEnd != yStart)
                    {
                        // For an end at or left of the start, the line goes horizontally to xEnd
                        // and then vertically to the near edge of the end row. This branch accepts
                        // yEnd = 0, unlike the others.
                        if (xEnd <= xStart)
                        {
                            if (yStart >= 0)
                            {
                                values.Add(new Point(OptimizedX(xEnd), yStart));
                            }

                            if (yEnd >= 0)
                            {
                                // The closing y is pulled half a row toward the start, as in the
                                // finish-to-start case.
                                double closingPointY = yEnd > yStart
                                    ? (yEnd - (RowHeight / 2))
                                    : (yEnd + (RowHeight / 2));

                                values.Add(new Point(OptimizedX(xEnd), closingPointY));
                            }
                        }
                        else //if ArrowEnd.x > ArrowStart.x
                        {
                            // For an end right of the start, the line goes 10 units left, drops
                            // half a row, crosses to 10 units right of the end, runs to the end
                            // row and comes back to xEnd.
                            if (yStart >= 0)
                            {
                                values.Add(new Point(OptimizedX(xStart - 10), yStart));
                            }
                            if (yStart >= 0)
                            {
                                values.Add(new Point(OptimizedX(xStart - 10), yStart + RowHeight / 2));
                            }
                            if (yStart >= 0)
                            {
                                values.Add(new Point(OptimizedX(xEnd + 10), yStart + RowHeight / 2));
                            }
                            if (yEnd > 0)
                            {
                                values.Add(new Point(OptimizedX(xEnd + 10), yEnd));
                            }
                            if (yEnd > 0)
                            {
                                values.Add(new Point(OptimizedX(xEnd), yEnd));
                            }
                        }
                    }
                    else
                    {
                        // On the same row only the end point is added after the start.
                        if (yEnd > 0)
                        {
                            values.Add(new Point(OptimizedX(xEnd), yEnd));
                        }
                    }
                    PolylinePoints = values;
                    break;

                    #endregion
            }
        }

        /// <summary>
        /// Clamps x to the range from -50 to ViewWidth + 50, so points far off-screen still leave
        /// the line visibly crossing the edge; for example x = -300 becomes -50.
        /// </summary>
        double OptimizedX(double x)
        {
            if (x < -50)
                return -50;
            else if (x > GanttChart.ViewWidth + 50)
            {
                return GanttChart.ViewWidth + 50;
            }
            else
                return x;
        }

        /// <summary>
        /// Does not recompute right away; DelayUpdateUtil.TryDelayedUpdate is asked to update this
        /// line, with a null tag.
        /// </summary>
        public override void OnUpdateUI()
        {
            // Delay the update
            DelayUpdateUtil.TryDelayedUpdate(this, null);
        }

        #endregion

        #region IUIUpdateable

        /// <summary>
        /// The tag is ignored, and a partial update does the same full recompute.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            // there is no partial update in the dependency line
            (this as IUIUpdateable).TotalUpdate();
        }

        /// <summary>
        /// A total update rebuilds the points from scratch through OnRecomputeLocation.
        /// </summary>
        void IUIUpdateable.TotalUpdate()
        {
            OnRecomputeLocation();
        }

        #endregion
    }
}

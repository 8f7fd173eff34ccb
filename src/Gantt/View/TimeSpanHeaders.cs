/*
 * Hosts the time-scale header rows and turns mouse input on them into zooming or scrolling of the
 * enclosing Gantt control. A left-button press starts either a TimeSpanHeaderZoomTracker or a
 * TimeSpanHeaderScrollTracker, depending on ChartZoomOptions, ChartScrollOptions and the held
 * modifier keys. Moves go to whichever tracker is dragging, and button-up stops both. An optional
 * zoomSlider template part, wired through ZoomSliderBinder, is shown centred over the visible
 * chart while the pointer is inside and collapsed on leave. The panel's height is also reported to
 * the GanttBase ancestor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Utils;


namespace MelleRa.Windows.Controls.Gantt.View
{
    [TemplatePart(Name = TimeSpanHeaders.ZoomSliderPartName, Type = typeof(Slider))]
    public class TimeSpanHeaders : ScalePanelRendererBase
	{ 

        #region Internal & protected members

        private GanttChart gchart;
        private GanttBase gcontrol;
        TimeSpanHeaderScrollTracker headerScrollTracker;
        TimeSpanHeaderZoomTracker headerZoomTracker;

        #endregion

		#region Contructors

		public TimeSpanHeaders()
		{
			this.DefaultStyleKey = typeof(TimeSpanHeaders);
			this.SizeChanged += new SizeChangedEventHandler(TimeSpanHeaders_SizeChanged);
            this.Cursor = Cursors.Hand;
			headerScrollTracker = new TimeSpanHeaderScrollTracker(this);
			headerZoomTracker = new TimeSpanHeaderZoomTracker(this);
		}

		/// <summary>
		/// A height of 4 or less never reaches ComputedGridHeaderHeight; the ancestor is looked up
		/// afresh on each size change.
		/// </summary>
		void TimeSpanHeaders_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.NewSize != Size.Empty && e.NewSize.Height > 4)
			{
				// update header height
				GanttBase gchart = this.FindAncestor<GanttBase>();

				if (gchart != null)
				{
					gchart.ComputedGridHeaderHeight = e.NewSize.Height;
				}
			}
		}

		#endregion

        #region Overrides and component handlers

        public const string ZoomSliderPartName = "zoomSlider";
        Slider ZoomSlider
        {
            get;
            set;
        }

        ZoomSliderBinder ZoomSliderBinder
        {
            get;
            set;
        }

        /// <summary>
        /// The slider part is optional; without it ZoomSliderBinder stays null and the wheel and
        /// mouse-enter handlers skip their slider work.
        /// </summary>
        public override void OnApplyTemplate()
        {
            ZoomSlider = GetTemplateChild(ZoomSliderPartName) as Slider;
            if (ZoomSlider != null)
            {
                ZoomSlider.HorizontalAlignment = HorizontalAlignment.Left;
                ZoomSliderBinder = new ZoomSliderBinder(ZoomSlider, this.GanttBase);
            }

            base.OnApplyTemplate();
        }
		#endregion

		#region Event handling

        /// <summary>
        /// Both ancestor lookups cache the first non-null result; a null result is looked up again
        /// on the next read.
        /// </summary>
        internal GanttChart GanttChart
        {
            get
            {
                if (gchart == null)
                {
                    gchart = this.FindAncestor<GanttChart>();
                }
                return gchart;
            }
        }

        public GanttBase GanttBase
        {
            get
            {
                if (gcontrol == null)
                {
                    gcontrol = this.FindAncestor<GanttBase>();
                }

                return gcontrol;
            }
        }

		#endregion

		#region Internal handlers

        /// <summary>
        /// Slider values are refreshed before the base handles the wheel.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (ZoomSliderBinder != null)
            {
                ZoomSliderBinder.UpdateZoomValues();
            }
            base.OnMouseWheel(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Centres the slider on the visible part of the chart: with HorizontalOffset 300,
            // ViewportWidth 800 and a slider Width of 200, the left margin is 300 + 400 - 100 =
            // 600.
            if (ZoomSliderBinder != null && 
                GanttChart != null && GanttBase != null && 
                (GanttBase.ZoomOptions & ChartZoomOptions.ShowZoomSliderInHeader) == ChartZoomOptions.ShowZoomSliderInHeader)
            {
                var sv = GanttChart.ScrollViewerElement;

                double offset = sv.HorizontalOffset + sv.ViewportWidth / 2 - ZoomSlider.Width / 2;
                ZoomSlider.Margin = new Thickness(offset, 0, 0, 0);

                ZoomSliderBinder.UpdateZoomValues();

                ZoomSlider.Visibility = Visibility.Visible;

                SetVisualState(true);
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Collapsing does not depend on the zoom options, so a slider shown on enter is hidden
            // on every leave.
            if (ZoomSlider != null)
            {
                ZoomSlider.Visibility = Visibility.Collapsed;
            }
            SetVisualState(false);
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Both checks read GanttBase with no null test, so they require this panel to sit inside a
        /// GanttBase.
        /// </summary>
        bool ShouldZoomWithLeftMouse()
        {
            return (GanttBase.ZoomOptions & ChartZoomOptions.LeftMouseButtonDownDrag) == ChartZoomOptions.LeftMouseButtonDownDrag 
                && Keyboard.Modifiers == ModifierKeys.None;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||: scrolling starts with the plain-drag option and no
        /// modifiers, or with the Ctrl-drag option and exactly Ctrl held.
        /// </summary>
        bool ShouldScrollWithLeftMouse()
        {
            return (GanttBase.ScrollOptions & ChartScrollOptions.LeftMouseButtonDownDrag) == ChartScrollOptions.LeftMouseButtonDownDrag
                && Keyboard.Modifiers == ModifierKeys.None ||
                (GanttBase.ScrollOptions & ChartScrollOptions.CtrlAndLeftMouseButtonDownDrag) == ChartScrollOptions.CtrlAndLeftMouseButtonDownDrag
                && Keyboard.Modifiers == ModifierKeys.Control;
        }

        /// <summary>
        /// Stars the mouse left button trcking
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Zoom has priority, and scrolling is tried only when no zoom drag started; this local
            // result decides only that and is not written to e.Handled.
            bool handled = false;

            if (ShouldZoomWithLeftMouse())
            {
                handled = headerZoomTracker.StartDragging(e, true);
            }

            if (!handled && ShouldScrollWithLeftMouse())
            {
                handled = headerScrollTracker.StartDragging(e, true);
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Zoom is checked first, so each move goes to only one tracker.
            if (headerZoomTracker.IsDragging)
            {
                headerZoomTracker.MouseMovedTo(e);
            }
            else if (headerScrollTracker.IsDragging)
            {
                headerScrollTracker.MouseMovedTo(e);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Both trackers are reset, whichever one was dragging.
            headerZoomTracker.IsDragging = false;
            headerScrollTracker.IsDragging = false;
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// The named states must exist in the control template for the change to show.
        /// </summary>
        void SetVisualState(bool fullyVisible)
        {
            if (fullyVisible)
            {
                VisualStateManager.GoToState(this, "FullyVisible", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "FullyTransparent", true);
            }
        }
		#endregion

		#region Private methods

        /// <summary>
        /// Expects each item's container to be generated and to hold a TimeSpanHeader; each header
        /// rebuild also renews the shared time-unit cache for its range.
        /// </summary>
        internal void UpdateLocalizedStrings()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var cp = ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;

                TimeSpanHeader header = cp.GetChild<TimeSpanHeader>(false);
                header.UpdateTimeUnits();

            }
        }

        #endregion
    }
}

/*
 * Draws the chart-area background for one time-scale level as an items control whose containers
 * are GanttTimeUnitBackground elements. Its time units come from the header's TimeUnitsCache for
 * the current view range when that cache returns them, and are rebuilt by the base renderer only
 * otherwise. TimeSpanHeader is what fills that cache. A change to WorkTimeSchedule or HeaderInfo
 * triggers a rebuild, while scale-time updates are passed to DelayUpdateUtil instead of rebuilding
 * at once.
 */
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
	public class GanttChartScaleBackground : ScaleRendererBase
	{
        #region Public properties
        /// <summary>
        /// Defaults to -1 until a HeaderInfo arrives; OnHeaderInfoChanged then sets it from
        /// BottomTwoHeaderDefinitions.
        /// </summary>
        public static readonly DependencyProperty LevelProperty =
			DependencyProperty.Register("Level", typeof(int), typeof(GanttChartScaleBackground), new PropertyMetadata(-1));

        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChartScaleBackground),
            new PropertyMetadata(null, new PropertyChangedCallback(CalendarChangedCallback)));


        #endregion

		GanttChart _ganttChart;
		/// <summary>
		/// The ancestor lookup repeats on each read until it finds a GanttChart; the first non-null
		/// result is cached, and a null result is looked up again next time.
		/// </summary>
		public GanttChart GanttChart
		{
			get
			{
				if (_ganttChart == null)
				{
					_ganttChart = this.FindAncestor<GanttChart>();
				}

				return _ganttChart;
			}
		}

		#region Contructors

		public GanttChartScaleBackground()
		{
			this.DefaultStyleKey = typeof(GanttChartScaleBackground);
		}

		#endregion

		#region Overrides and component handlers

		protected override WorkTimeSchedule GetWorkTimeSchedule()
		{
			return this.WorkTimeSchedule;
		}
        protected override bool RequireTimeUnitText
        {
            get { return false; }
        }

		public int Level
		{
			get { return (int)GetValue(LevelProperty); }
			set { SetValue(LevelProperty, value); }
		}

		public WorkTimeSchedule WorkTimeSchedule
		{
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
			set { SetValue(WorkTimeScheduleProperty, value); }
		}

        static void CalendarChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((GanttChartScaleBackground)sender).UpdateTimeUnits();
        }

        /// <summary>
        /// Level is updated before the base handler runs; when HeaderInfo becomes null, Level keeps
        /// its last value.
        /// </summary>
        protected override void OnHeaderInfoChanged()
        {
			if (this.HeaderInfo != null)
			{
				this.Level = BottomTwoHeaderDefinitions.GetIndex(this.HeaderInfo);
			}
            base.OnHeaderInfoChanged();
        }
        #endregion

        #region Scale rendering

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GanttTimeUnitBackground(this);
        }

		/// <summary>
		/// The element is cast to ICanClearBindings, so each container must implement it, as
		/// GanttCustomRangeBackground does; its bindings are dropped after the base clears the
		/// item.
		/// </summary>
		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
			base.ClearContainerForItemOverride(element, item);
			((ICanClearBindings)element).ClearBindings();
		}

        /// <summary>
        /// Items that already are GanttTimeUnitBackground elements are shown as they are; any other
        /// item gets a new container from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is GanttTimeUnitBackground)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A non-null cache result for the exact view start and end becomes TimeUnits and ends the
        /// call; otherwise the base rebuilds. With no HeaderInfo, TimeUnits is set to null first
        /// and the base still runs.
        /// </summary>
        public override void UpdateTimeUnits()
        {
            if (this.HeaderInfo != null)
            {
                var units = this.HeaderInfo.TimeUnitsCache.GetTimeUnitsCacheForRange(this.ViewStartTime, this.ViewEndTime);

                if (units != null)
                {
                    this.TimeUnits = units;
                    return;
                }
            }
            else
            {
                TimeUnits = null;
            }

            base.UpdateTimeUnits();
        }
        #endregion


        protected override void OnUpdatedScaleTimes()
        {
            // hack the update cycle to make fast rendering
            DelayUpdateUtil.TryDelayedUpdate(this, null, typeof(TimeSpanHeader));
        }
	}
}

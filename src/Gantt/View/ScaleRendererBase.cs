/*
 * Builds, for one header definition and the current view time range, a list of time units with
 * whole-pixel widths. A change to the header, the unit width, the scale type or either view time
 * schedules a deferred rebuild through DelayUpdateUtil. UpdateTimeUnits then steps through the
 * range in units of the header's type. For each step, AddTimeUnit resolves the label, converts the
 * span to pixels and carries the fractional remainder forward. It collapses the control when the
 * first two units are both too narrow, and it stops once the total reaches the chart's view width.
 * Subclasses supply the work-time schedule and may turn off label text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public abstract class ScaleRendererBase : ItemsControl, IUIUpdateable
    {
        private GanttBase _gc = null;
        /// <summary>
        /// Searched for lazily among the visual ancestors and cached once found. It stays null, and
        /// is searched for again, until the control sits under a GanttBase.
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

        public ScaleRendererBase()
        {
            // Gives each instance its own empty collection, since the property's metadata default
            // is null.
            TimeUnits = new TimeUnits();
        }

        #region HeaderInfoProperty

        public static readonly DependencyProperty HeaderInfoProperty =
            DependencyProperty.Register("HeaderInfo", typeof(TimeScaleHeaderDefinition), typeof(ScaleRendererBase), 
            new PropertyMetadata(null, HeaderInfoChanged));

        public TimeScaleHeaderDefinition HeaderInfo
        {
            get { return (TimeScaleHeaderDefinition)GetValue(HeaderInfoProperty); }
            set { SetValue(HeaderInfoProperty, value); }
        }

        #endregion

        #region BaseTimeUnitWidthProperty

        /// <summary>
        /// Pixels per one unit of the base scale type. AddTimeUnit multiplies converted unit counts
        /// by this value.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(ScaleRendererBase), 
            new PropertyMetadata(25d, TimeRangeChangedCallback));

        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        #endregion

        #region BaseTimeScaleTypeProperty

        public static readonly DependencyProperty BaseTimeScaleTypeProperty =
            DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(ScaleRendererBase), 
            new PropertyMetadata(TimeScaleType.Days, TimeRangeChangedCallback));

        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        #endregion

        #region ViewStartTimeProperty

        public static readonly DependencyProperty ViewStartTimeProperty =
            DependencyProperty.Register("ViewStartTime", typeof(DateTime), typeof(ScaleRendererBase), 
            new PropertyMetadata(DateTime.UtcNow, TimeRangeChangedCallback));

        public DateTime ViewStartTime
        {
            get { return (DateTime)GetValue(ViewStartTimeProperty); }
            set { SetValue(ViewStartTimeProperty, value); }
        }

        #endregion

        #region ViewEndTimeProperty

        public static readonly DependencyProperty ViewEndTimeProperty =
            DependencyProperty.Register("ViewEndTime", typeof(DateTime), typeof(ScaleRendererBase), 
            new PropertyMetadata(DateTime.UtcNow, TimeRangeChangedCallback));

        public DateTime ViewEndTime
        {
            get { return (DateTime)GetValue(ViewEndTimeProperty); }
            set { SetValue(ViewEndTimeProperty, value); }
        }

        #endregion

        /// <summary>
        /// The subclass hook runs before the rebuild is scheduled, so an override can adjust state
        /// that the rebuild then reads.
        /// </summary>
        private static void HeaderInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleRendererBase)d).OnHeaderInfoChanged();
            ((ScaleRendererBase)d).OnUpdatedScaleTimes();
        }

        protected virtual void OnHeaderInfoChanged()
        {
        }

        /// <summary>
        /// AddTimeUnit calls this for every unit to decide IsWorkingTime.
        /// </summary>
        abstract protected WorkTimeSchedule GetWorkTimeSchedule();

        private static void TimeRangeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleRendererBase)d).OnUpdatedScaleTimes();
        }

        #region TimeUnitsProperty

        public static readonly DependencyProperty TimeUnitsProperty =
            DependencyProperty.Register("TimeUnits", typeof(TimeUnits), typeof(ScaleRendererBase), new PropertyMetadata(null));

        public TimeUnits TimeUnits
        {
            get { return (TimeUnits)GetValue(TimeUnitsProperty); }
            set { SetValue(TimeUnitsProperty, value); }
        }

        #endregion

        /// <summary>
        /// Instead of rebuilding now, hands this control to DelayUpdateUtil with a null tag. The
        /// IUIUpdateable members below are the entry points that rebuild.
        /// </summary>
        protected virtual void OnUpdatedScaleTimes()
        {
            DelayUpdateUtil.TryDelayedUpdate(this, null);
        }

        void IUIUpdateable.PartialUpdate(object tag)
        {
            // Currently there is no case for partial update for this class
            ((IUIUpdateable)this).TotalUpdate();
        }

        /// <summary>
        /// Skips the rebuild without a GanttBase ancestor, because AddTimeUnit reads its minimum
        /// header width and its chart's view width.
        /// </summary>
        void IUIUpdateable.TotalUpdate()
        {
            if (GC != null)
            {
                UpdateTimeUnits();
            }
        }

        /// <summary>
        /// When false, AddTimeUnit leaves Text, TextFormat and ToolTipText null and skips the
        /// custom text handler.
        /// </summary>
        protected virtual bool RequireTimeUnitText
        {
            get { return true; }
        }

        /// <summary>
        /// Drops minutes and seconds and always marks the result Utc, whatever the source Kind. For
        /// example, 10:45:30 becomes 10:00:00.
        /// </summary>
        protected DateTime FloorToHour(DateTime src)
        {
            return new DateTime(src.Year, src.Month, src.Day, src.Hour, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Drops seconds only, so 10:45:30 becomes 10:45:00. The result is again forced to Utc.
        /// </summary>
        protected DateTime FloorToMinute(DateTime src)
        {
            return new DateTime(src.Year, src.Month, src.Day, src.Hour, src.Minute, 0, DateTimeKind.Utc);
        }

        public virtual void UpdateTimeUnits()
        {
            // Clearing before the range check means an empty or reversed range, or a missing
            // header, leaves an empty collection rather than stale units.
            if(this.TimeUnits != null)
                this.TimeUnits.Clear();

            if (ViewEndTime <= ViewStartTime || HeaderInfo == null)
            {
                return;
            }

            TimeSpan viewTimeSpan = TimeSpan.Zero;

            // Units are collected in a new collection that replaces TimeUnits at the end, so
            // bindings see one finished list.
            TimeUnits units = new TimeUnits();
            
            double cumWidth = 0;

            // Every case sets Visible and resets cumWidth and residue before adding units.
            // AddTimeUnit may have collapsed the control on an earlier rebuild, and each rebuild
            // starts its pixel accumulation from zero.
            switch (HeaderInfo.Type)
            {
                case TimeScaleType.Custom:
                    viewTimeSpan = ViewEndTime - ViewStartTime;
                    // A Custom header must carry a hint, because its EquivalentType decides the
                    // flooring and the width unit below.
                    if (HeaderInfo.CustomTimeScaleTypeHint == null)
                    {
                        throw new Exception("CustomTimeScaleTypeHint is not set in a TimeScaleHeaderDefinition of type TimeScaleType.Custom.");
                    }

                    TimeScaleType type = HeaderInfo.CustomTimeScaleTypeHint.EquivalentType;

                    Visibility = Visibility.Visible;

                    double residue = 0;
                    cumWidth = 0;
                    DateTime defaultScaleStartTime = ViewStartTime;
                    // The header's handler fills TimeIntervals with boundaries inside the view.
                    // With none, ViewEndTime is added so that one interval spans the whole view.
                    // ViewStartTime is then put in front as the first boundary.
                    ProvideCustomTimeIntervalsEventArgs e = new ProvideCustomTimeIntervalsEventArgs(defaultScaleStartTime, ViewEndTime);
                    HeaderInfo.OnProvideTimeUnits(e);

                    if (e.TimeIntervals.Count == 0)
                    {
                        e.TimeIntervals.Add(ViewEndTime);
                    }

                    // Add ViewStartTime at the beginning.
                    e.TimeIntervals.Insert(0, defaultScaleStartTime); 

                    // Each boundary runs to the next one, and the last runs to ViewEndTime.
                    // Example: start 08:00, handler gives 10:00, end 12:00, so the list is [08:00,
                    // 10:00] and the spans are 2h and 2h. In the empty case the list becomes
                    // [start, end], so the final entry yields a zero-length unit.
                    for (int i = 0; i < e.TimeIntervals.Count; i++)
                    {
                        DateTime time = e.TimeIntervals[i];
                        // For types ordered below Hours, both ends are floored to the minute. For
                        // longer types the boundaries are used as given.
                        DateTime from = (int)type < (int)TimeScaleType.Hours ? FloorToMinute(time) : time;
                        DateTime to = (i < (e.TimeIntervals.Count - 1)) ? e.TimeIntervals[i+1] : ViewEndTime;
                        TimeSpan span = ((int)type < (int)TimeScaleType.Hours ? FloorToMinute(to) : to) - from;

                        // Boundaries must ascend. A later entry earlier than its predecessor
                        // throws.
                        if (span < TimeSpan.Zero)
                        {
                            throw new Exception("Custom time interval entries are out of order.");
                        }

                        // Types beyond Hours are clamped to Hours, so widths are counted in hours.
                        // The clamp persists for later iterations and is also passed as the unit's
                        // scale type.
                        if (type > TimeScaleType.Hours)
                        {
                            // For larger units, use Hours type
                            type = TimeScaleType.Hours; 
                        }
                        
                        // A 2h 30m span at Hours gives 2.5. At Minutes it gives 150.
                        double unitWidth = ((int)type >= (int)TimeScaleType.Hours) ? span.TotalHours : span.TotalMinutes;
                        bool success = AddTimeUnit(from, unitWidth, type, units,
                            type, from.Day.ToString(), from.ToString("d") + " " + from.ToString("htt"), ref cumWidth, ref residue);

                        {
                            // AddTimeUnit has always added a unit by now, so Last() cannot fail.
                            // When the hint's EquivalentType is beyond Days, each custom unit is
                            // forced to working time, whatever the schedule said.
                            TimeUnit lastUnit = units.Last();
                            if (HeaderInfo.CustomTimeScaleTypeHint.EquivalentType > TimeScaleType.Days)
                            {
                                lastUnit.IsWorkingTime = true;
                            }
                        }

                        if (!success)
                        {
                            break;
                        }
                    }

                break;

                case TimeScaleType.Minutes:

                    viewTimeSpan = ViewEndTime - ViewStartTime;

                    Visibility = Visibility.Visible;

                    residue = 0;
                    cumWidth = 0;

                    // The unit count truncates the span to whole minutes, so a span of 90.5
                    // minutes yields 90 one-minute units.
                    for (int i = 0; i < (int)viewTimeSpan.TotalMinutes; i++)
                    {
                        DateTime time = ViewStartTime + TimeSpan.FromMinutes(i);

                        bool success = AddTimeUnit(time, 1, TimeScaleType.Minutes, units,
                            TimeScaleType.Minutes, time.ToString("mm"), time.ToString("d") + " " + time.ToString("htt"), ref cumWidth, ref residue);

                        if (!success)
                        {
                            break;
                        }
                    }

                    break;

                case TimeScaleType.Hours:

                    Visibility = Visibility.Visible;

                    residue = 0;
                    cumWidth = 0;
                    

                    // The loop includes ViewEndTime. A start off the hour gives a partial first
                    // unit; for example, 10:15 gives 1 − 15/60 = 0.75 hours.
                    for (DateTime d = ViewStartTime; d <= ViewEndTime; d += TimeSpan.FromHours(1))
                    {
                        double unitWidth = 1; // 1 hour

                        if (d.Minute > 0)
                        {
                            unitWidth = 1 - d.Minute / 60d;
                        }

                        bool success = AddTimeUnit(d, unitWidth, TimeScaleType.Hours, units, 
                            TimeScaleType.Hours, d.ToString("HH"), d.ToString("d") + " " + d.ToString("htt"), ref cumWidth, ref residue);
                      
                        if (!success)
                        {
                            break;
                        }

                        // Flooring also aligns the following steps to the hour. 10:15 becomes
                        // 10:00, and the loop step then gives 11:00.
                        d = new DateTime(d.Year, d.Month, d.Day, d.Hour, 0, 0, DateTimeKind.Utc); // To prevent Day Light Savings from messing up hours
                    }

                    break;

                case TimeScaleType.Days:

                    Visibility = Visibility.Visible;

                    residue = 0;
                    cumWidth = 0;


                    // Each step jumps to the next midnight. A start at 18:00 gives a first unit of
                    // 1 − 1080/1440 = 0.25 days, and all later units are whole days.
                    for (DateTime d = ViewStartTime; d <= ViewEndTime; d = d.Date + TimeSpan.FromDays(1))
                    {
                        double unitWidth = 1; // 1 day

                        if (d.Date < d)
                        {
                            unitWidth = 1 - (d - d.Date).TotalMinutes / 1440;
                        }

                        bool success = AddTimeUnit(d, unitWidth, TimeScaleType.Days, units,
                            TimeScaleType.Days, d.Day.ToString(), d.ToString("d"), ref cumWidth, ref residue);

                        if (!success)
                        {
                            break;
                        }
                    }

                    break;

                case TimeScaleType.Weeks:

                    viewTimeSpan = ViewEndTime - ViewStartTime;
                    double remainingDays = viewTimeSpan.TotalDays;
                    DateTime origin = ViewStartTime;

                    Visibility = Visibility.Visible;

                    residue = 0;
                    cumWidth = 0;

                    while (remainingDays > 0)
                    {
                        // The unit's time is moved back to the start of its week while its width
                        // stays the remaining days. If the helper returns 3, origin moves back 4
                        // days. The width is then capped by the days left in the view.
                        double width = TimeComputingUtils.GetRemainingDaysInWeek(origin);
                        origin = origin.AddDays(width - 7);
                        width = width > remainingDays ? remainingDays : width;

                        // Widths are passed in Days and converted to the base type inside
                        // AddTimeUnit, while the unit is tagged Weeks for labels and working-time
                        // checks.
                        bool success = AddTimeUnit(origin, width, TimeScaleType.Days, units,
                            TimeScaleType.Weeks, origin.ToString("MMMM dd, yyyy"), origin.ToString("d") + " - " + origin.AddDays(7).ToString("d"), ref cumWidth, ref residue);

                        if (!success)
                        {
                            break;
                        }

                        remainingDays -= width;
                        // Because origin was moved back to the week start, adding 7 lands on the
                        // next week's start.
                        origin = origin.AddDays(7);
                    }

                    break;

                case TimeScaleType.Months:

                    viewTimeSpan = ViewEndTime - ViewStartTime;
                    remainingDays = viewTimeSpan.TotalDays;
                    origin = ViewStartTime;

                    Visibility = Visibility.Visible;

                    residue = 0;
                    cumWidth = 0;

                    while (remainingDays > 0)
                    {
                        // Unlike weeks, origin is not moved back, so the first unit's label and
                        // Tag use ViewStartTime itself. Later units begin at the start of each
                        // month.
                        double width = TimeComputingUtils.GetRemainingDaysInMonth(origin);
                        width = width > remainingDays ? remainingDays : width;

                        bool success = AddTimeUnit(origin, width, TimeScaleType.Days, units,
                            TimeScaleType.Months, origin.ToString("Y"), origin.ToString("d") + " - " + origin.AddMonths(1).ToString("d"),ref cumWidth, ref residue);

                        if (!success)
                        {
                            break;
                        }

                        remainingDays -= width;
                        origin = TimeComputingUtils.GetStartOfNextMonth(origin);
                    }

                    break;

                case TimeScaleType.Years:

                    viewTimeSpan = ViewEndTime - ViewStartTime;
                    remainingDays = viewTimeSpan.TotalDays;
                    origin = ViewStartTime;

                    Visibility = Visibility.Visible;

                    residue = 0;
                    cumWidth = 0;

                    while (remainingDays > 0)
                    {
                        // Works like months: the first unit covers the rest of the start year,
                        // capped by the days left in the view, and later units start at each new
                        // year.
                        double width = TimeComputingUtils.GetRemainingDaysInYear(origin);
                        width = width > remainingDays ? remainingDays : width;

                        bool success = AddTimeUnit(origin, width, TimeScaleType.Days, units,
                            TimeScaleType.Years, origin.ToString("yyyy"), origin.ToString("d") + " - " + origin.AddYears(1).AddDays(-1).ToString("d"), ref cumWidth, ref residue);

                        if (!success)
                        {
                            break;
                        }

                        remainingDays -= width;
                        origin = TimeComputingUtils.GetStartOfNextYear(origin);
                    }

                    break;
            }

            TimeUnits = units;
        }

        // Returns true if the width doesn't make the units exceed the adjusted ViewStartTime boundary.
        private bool AddTimeUnit(DateTime forTime, double unitWidth, TimeScaleType unitType, TimeUnits timeUnits, 
            TimeScaleType scaleType, string defTextString, string defTTString, ref double cumWidth, ref double residue)
        {
            string text = null;
            string ttText = null;
            string textFormat = null;

            // Label text is resolved in this order: the header's custom handler, then TextFormat.
            // An empty TextFormat uses the default text. A format containing '|' is stored on the
            // unit with a single space as text. Any other format is applied to forTime.
            if (RequireTimeUnitText)
            {
                if (HeaderInfo.IsProvideCustomHeaderTextHandlerSet)
                {
                    ProvideCustomHeaderTextEventArgs e = new ProvideCustomHeaderTextEventArgs(forTime);

                    HeaderInfo.OnProvideCustomHeaderText(e);

                    text = e.Text;
                    ttText = e.TooltipText;
                }

                if (text == null)
                {
                    if (string.IsNullOrEmpty(HeaderInfo.TextFormat))
                    {
                        text = defTextString;
                    }
                    else if (HeaderInfo.TextFormat.Contains('|'))
                    {
                        textFormat = HeaderInfo.TextFormat;
                        text = " ";
                    }
                    else
                    {
                        // A format that makes ToString throw leaves text null instead of failing
                        // the rebuild.
                        try
                        {
                            text = forTime.ToString(HeaderInfo.TextFormat);
                        }
                        catch { }
                    }
                }

                // The tooltip falls back to the caller's default even when the handler supplied
                // label text.
                if (ttText == null)
                {
                    ttText = defTTString;
                }
            }

            // Floor the time unit width to floating point precision errors.
            timeUnits.Add(new TimeUnit()
            {
                Text = text,
                TextFormat = textFormat,
                ToolTipText = ttText,
                Type = scaleType,
                Width = FloorWidth(TimeComputingUtils.ConvertToUnitsOfBaseType(HeaderInfo.BaseTimeScaleType, unitType, 
                unitWidth) * BaseTimeUnitWidth, ref residue),
                IsWorkingTime = TimeComputingUtils.IsWorkingTime(forTime, scaleType, GetWorkTimeSchedule()),
                Tag = forTime
            });

            // Checked only once, when the second unit arrives. If both of the first two units are
            // narrower than the GanttBase minimum, the control collapses and building stops,
            // though the units added so far are still assigned to TimeUnits. A range producing a
            // single unit never reaches this check.
            if (timeUnits.Count == 2)
            {
                if (timeUnits[0].Width < GC.MinTimeUnitWidthForHeaderVisibility &&
                    timeUnits[1].Width < GC.MinTimeUnitWidthForHeaderVisibility)
                {
                    // Hide these units, because this panel is used as one of the secondary headers on top of 
                    // GanttChartHeader. This is to achieve full control over how two headers interact.

                    Visibility = Visibility.Collapsed;
                    return false;
                }
            }

            // Last time unit might exceed a unit width only if unit width is equal to ViewWidth.
            TimeUnit lastUnit = timeUnits.Last();

            // The cap applies after FloorWidth has already moved this unit's fraction into
            // residue.
            if (lastUnit.Width > GC.GanttChart.ViewWidth)
            {
                lastUnit.Width = GC.GanttChart.ViewWidth;
            }

            // Make sure that the added unit is entirely "visible" in the view. If not, crop the width.
            cumWidth += lastUnit.Width;

            // Once the running total reaches the view width, the last unit is trimmed by the
            // overflow and false stops the caller. Example: ViewWidth 500, total 480 before, new
            // width 50 gives 530, an overflow of 30 and a trimmed width of 20. If the trimmed
            // width would not be positive, the unit keeps its width.
            if (cumWidth >= GC.GanttChart.ViewWidth)
            {

                double exceedingWidth = cumWidth - GC.GanttChart.ViewWidth;
                double desiredWidth = lastUnit.Width - exceedingWidth;
                if (desiredWidth > 0)
                {
                    lastUnit.Width = desiredWidth;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the carried fraction, floors, and keeps the new fraction for the next call.
        /// Example: three widths of 12.4 give 12 (0.4 carried), then 12 (0.8 carried), then 13 (0.2
        /// carried). That sums to 37, against an exact 37.2, so unit edges never drift a whole
        /// pixel from their exact positions.
        /// </summary>
        protected double FloorWidth(double width, ref double residue)
        {
            width += residue;
            double flooredWidth = Math.Floor(width);
            residue = width - flooredWidth;
            return flooredWidth;
        }
    }

}

/*
 * Computes the first time visible in a Gantt chart's view, so that AnchorTime sits at the
 * horizontal centre unless the chart resizes to fit. GetStartTime subtracts half the view width,
 * measured in base time units, from the anchor and then rounds with RoundAnchorTime. Convert
 * ignores its input and returns this result, and the end-time converter builds on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class AnchorTimeToStartTimeConverter : IValueConverter
    {
        GanttChart chart;
        public AnchorTimeToStartTimeConverter(GanttChart chart)
        {
            this.chart = chart;
        }
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetStartTime(chart);
        }

        public static DateTime GetStartTime(GanttChart chart)
        {
            // With ResizeToFit the anchor itself is the left edge, so no centring or rounding is
            // applied.
            if (chart.ResizeToFit)
            {
                return chart.AnchorTime;
            }

            DateTime anchor = chart.AnchorTime;
            TimeScaleType baseScale = chart.BaseTimeScaleType;
            double numOfUnits = 0;
            // While a header is being dragged the unit count stays fractional. Otherwise it is
            // rounded up: for example, 500 pixels at 30 per unit gives 16.67, which becomes 17
            // units.
            if (TimeSpanHeaderMouseTracker.IsDraggingGlobal)
            {
                numOfUnits = (chart.ViewWidth/2) / chart.BaseTimeUnitWidth;
            }
            else
            {
                numOfUnits = Math.Ceiling((chart.ViewWidth / 2) / chart.BaseTimeUnitWidth);
            }
            DateTime startDate = anchor - TimeComputingUtils.ConvertTimeUnitsToTimeSpan(baseScale, numOfUnits);
            startDate = RoundAnchorTime(startDate, baseScale);
            return startDate;
        }

        /// <summary>
        /// Scales after Hours in the enum order are cut back to midnight, while minutes and hours
        /// keep the exact time.
        /// </summary>
        public static DateTime RoundAnchorTime(DateTime time, TimeScaleType baseTimeScaleType)
        {
            if (baseTimeScaleType > TimeScaleType.Hours)
            {
                time = time.Date;
            }
            return time;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Not Implemented");
        }
        #endregion
    }
}

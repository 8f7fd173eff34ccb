/*
 * Computes the last time visible in a Gantt chart's view. GetEndTime starts from the start time
 * given by AnchorTimeToStartTimeConverter and adds enough base time units to cover the whole view
 * width. It then rounds the result up by scale. Convert ignores its input and returns this time
 * for the chart passed to the constructor.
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
    public class AnchorTimeToEndTimeConverter : IValueConverter
    {
        GanttChart chart;
        public AnchorTimeToEndTimeConverter(GanttChart chart)
        {
            this.chart = chart;
        }
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetEndTime(chart);
        }

        public static DateTime GetEndTime(GanttChart chart)
        {
            DateTime anchor = AnchorTimeToStartTimeConverter.GetStartTime(chart);
            TimeScaleType baseScale = chart.BaseTimeScaleType;
            // Ceiling covers a partial unit at the right edge. For example, a 1000-pixel view at
            // 30 pixels per unit needs 34 units rather than 33.33.
            double numOfUnits = Math.Ceiling( chart.ViewWidth / chart.BaseTimeUnitWidth );
            DateTime endDate = anchor + TimeComputingUtils.ConvertTimeUnitsToTimeSpan(baseScale, numOfUnits);

            if (baseScale == TimeScaleType.Minutes)
            {
                endDate = TimeComputingUtils.CeilToNextMinute(endDate);
            }
            else if (baseScale == TimeScaleType.Hours)
            {
                endDate = TimeComputingUtils.CeilToNextHour(endDate);
            }
            else
            {
                endDate = TimeComputingUtils.CeilToNextDay(endDate);
            }
            return endDate;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

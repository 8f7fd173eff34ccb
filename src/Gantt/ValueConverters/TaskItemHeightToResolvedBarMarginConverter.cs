/*
 * Chooses the top and bottom margin for a task bar's content from the content's original height,
 * passed in as the value. When the bar minus MarginForBars on both sides is shorter than that
 * height, the bar's spare height is split evenly above and below. Otherwise MarginForBars is used
 * on both sides.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    internal class TaskItemHeightToResolvedBarMarginConverter : IValueConverter
    {
        private GanttTaskItemBar _bar;
        public TaskItemHeightToResolvedBarMarginConverter(GanttTaskItemBar bar)
        {
            _bar = bar;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double originalBarHeight = (double)value;
            double  currentBarHeight = _bar.Height - GanttTaskItemBar.MarginForBars * 2;

            if (currentBarHeight < originalBarHeight)
            {
                // For example, with a MarginForBars of 3, a 20-pixel bar and an 18-pixel original
                // height: 14 is less than 18, so the 2 spare pixels give 1 above and 1 below.
                double diffHeight = _bar.Height - originalBarHeight;
                return new Thickness(0, diffHeight/2,0, diffHeight/2);
            }
            return new Thickness(0, GanttTaskItemBar.MarginForBars, 0, GanttTaskItemBar.MarginForBars);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

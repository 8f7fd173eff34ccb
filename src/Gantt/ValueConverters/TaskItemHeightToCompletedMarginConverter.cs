using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Converts the drawn bar height (TaskItemHeight) to the margin of the progress rectangle
    /// inside the bar: a quarter of the height above and below, none at the sides. Example:
    /// height 20 gives 5 above and 5 below, so the progress is 10 high and centred in the bar.
    /// A height that is not positive gives no margin.
    /// </summary>
    public class TaskItemHeightToCompletedMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double height = (double)value;
            if (!(height > 0))
            {
                return new Thickness(0);
            }
            return new Thickness(0, height / 4, 0, height / 4);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

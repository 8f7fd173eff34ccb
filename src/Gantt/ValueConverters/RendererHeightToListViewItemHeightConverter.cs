using System;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Converts a task bar's Height to the height of the drawn bar, which is inset by
    /// MarginForBars at top and bottom. Example: Height 24 with MarginForBars 2 gives 20.
    /// </summary>
    public class RendererHeightToListViewItemHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double height = (double)value;
            return height - GanttTaskItemBar.MarginForBars * 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

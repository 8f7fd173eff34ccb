using System;
using System.Windows.Data;
using System.Globalization;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Converts the parent view's IndentLevel to the child's, one level deeper. Example: a parent
    /// at level 0 gives 1. A value that is not an int gives 0.
    /// </summary>
    public class ParentViewToIndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                return (int)value + 1;
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Converts a boolean value to visibility: true gives Visible and false gives Collapsed.
    /// Reverse swaps the two; so does any non-null ConverterParameter, as with BoolToBoldConverter.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Creates a converter that maps true to Visible.
        /// </summary>
        public BoolToVisibilityConverter()
        {
        }

        /// <summary>
        /// When true, true gives Collapsed and false gives Visible.
        /// </summary>
        public bool Reverse { get; set; }

        /// <summary>
        /// A value that is not a bool counts as false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool val = value is bool && (bool)value;
            bool isReverse = this.Reverse != (parameter != null);
            return (val != isReverse) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

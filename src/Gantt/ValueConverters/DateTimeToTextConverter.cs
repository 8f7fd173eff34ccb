/*
 * Provides WPF value converters for bindings. DateTimeToTextConverter formats a DateTime as text,
 * using the converter parameter as the format string or "g" when the parameter is empty.
 * BoolToIntConverter maps true to 1 and false to 0. StringToIntConverter parses text to an int and
 * back. The first two convert one way only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class DateTimeToTextConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing needs a DateTime; a null or any other value throws.
            DateTime dt = (DateTime)value;
            // A parameter that is not a string also counts as empty here, so "g" is used.
            if(string.IsNullOrEmpty(parameter as string ))
            {
                return ToText(dt);
            }

            return ToText(dt, (string)parameter);
        }

        public static string ToText(DateTime dt)
        {
            return ToText(dt, "g");
        }

        public static string ToText(DateTime dt, string format)
        {
            // DateTime.ToString(format) formats with the current thread's culture, and an invalid
            // format string throws FormatException.
            return dt.ToString(format);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting text back to a DateTime is not supported, so the binding is one-way.
            throw new System.NotSupportedException();
        }
    }

    public class BoolToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class StringToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // int.Parse uses the current culture; non-numeric or out-of-range text throws.
            return int.Parse((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((int)value).ToString();
        }
    }
}

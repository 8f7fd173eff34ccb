// Stand-in for Silverlight 5: the plain value conversion that bindings and the XAML loader apply,
// written from this project's callers.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;

namespace System.Windows
{
    internal static class ValueConversion
    {
        internal static object ToPropertyType(object value, Type type)
        {
            if (type == null || type == typeof(object) || value == DependencyProperty.UnsetValue)
            {
                return value;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            type = underlying ?? type;
            if (type == typeof(string))
            {
                return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            string text = value as string;
            if (text != null)
            {
                object parsed = FromString(text, type);
                return parsed ?? value;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                try
                {
                    return System.Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
                }
                catch (InvalidCastException)
                {
                }
            }
            if (value is Color && type.IsAssignableFrom(typeof(SolidColorBrush)))
            {
                return new SolidColorBrush((Color)value);
            }
            return value;
        }

        /// <summary>Converts a XAML attribute text to the given type; null when no rule applies.</summary>
        internal static object FromString(string text, Type type)
        {
            text = text.Trim();
            CultureInfo inv = CultureInfo.InvariantCulture;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(double))
            {
                return text == "Auto" ? double.NaN : text == "Infinity" ? double.PositiveInfinity : double.Parse(text, inv);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, inv);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, inv);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(Type))
            {
                return null;
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                return System.Convert.ChangeType(text, type, inv);
            }
            bool numeric = type == typeof(Thickness) || type == typeof(CornerRadius) || type == typeof(Point) || type == typeof(Size) || type == typeof(Rect) || type == typeof(PointCollection) || type == typeof(DoubleCollection);
            double[] n = numeric ? Numbers(text) : null;
            if (type == typeof(Thickness))
            {
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(CornerRadius))
            {
                return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Point))
            {
                return new Point(n[0], n[1]);
            }
            if (type == typeof(Size))
            {
                return new Size(n[0], n[1]);
            }
            if (type == typeof(Rect))
            {
                return new Rect(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
            {
                if (text == "Auto")
                {
                    return GridLength.Auto;
                }
                if (text.EndsWith("*"))
                {
                    string k = text.TrimEnd('*');
                    return new GridLength(k.Length == 0 ? 1 : double.Parse(k, inv), GridUnitType.Star);
                }
                return new GridLength(double.Parse(text, inv));
            }
            if (type == typeof(Color))
            {
                return ParseColor(text);
            }
            if (type.IsAssignableFrom(typeof(SolidColorBrush)))
            {
                return new SolidColorBrush(ParseColor(text));
            }
            if (type == typeof(PointCollection))
            {
                PointCollection points = new PointCollection();
                for (int i = 0; i + 1 < n.Length; i += 2)
                {
                    points.Add(new Point(n[i], n[i + 1]));
                }
                return points;
            }
            if (type == typeof(DoubleCollection))
            {
                DoubleCollection doubles = new DoubleCollection();
                foreach (double d in n)
                {
                    doubles.Add(d);
                }
                return doubles;
            }
            if (type == typeof(FontFamily))
            {
                return new FontFamily(text);
            }
            if (type == typeof(FontWeight))
            {
                return text == "Bold" ? FontWeights.Bold : FontWeights.Normal;
            }
            if (type == typeof(Controls.DataGridLength))
            {
                return text == "Auto" ? Controls.DataGridLength.Auto : new Controls.DataGridLength(double.Parse(text, inv));
            }
            if (type == typeof(Duration))
            {
                return new Duration(TimeSpan.Parse(text, inv));
            }
            TypeConverterAttribute tca = (TypeConverterAttribute)Attribute.GetCustomAttribute(type, typeof(TypeConverterAttribute));
            if (tca != null)
            {
                TypeConverter tc = (TypeConverter)Activator.CreateInstance(Type.GetType(tca.ConverterTypeName, true));
                return tc.ConvertFrom(null, CultureInfo.CurrentCulture, text);
            }
            return null;
        }

        static double[] Numbers(string text)
        {
            string[] parts = text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] result = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                result[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
            }
            return result;
        }

        internal static Color ParseColor(string text)
        {
            if (text.StartsWith("#"))
            {
                string hex = text.Substring(1);
                if (hex.Length == 6)
                {
                    hex = "FF" + hex;
                }
                uint argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            System.Reflection.PropertyInfo named = typeof(Colors).GetProperty(text, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            if (named == null)
            {
                throw new FormatException("Unknown colour: " + text);
            }
            return (Color)named.GetValue(null, null);
        }
    }
}

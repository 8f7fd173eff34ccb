using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Globalization;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Converts a highlight flag to an effect: true gives a drop shadow, false (or a value that is
    /// not a bool) gives null, so no effect is drawn.
    /// </summary>
    public class BoolToHighlightEffectConverter : IValueConverter
    {
        /// <summary>
        /// Each call returns a new effect, so no two elements share one instance.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value)
            {
                return new DropShadowEffect()
                {
                    Color = Colors.Black,
                    Direction = 320,
                    ShadowDepth = 2,
                    BlurRadius = 5,
                    Opacity = 0.75,
                };
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

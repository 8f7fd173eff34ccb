/*
 * Builds the zoom slider's tooltip by filling a localized format string with the current value and
 * the slider's minimum and maximum. Each number is written in fixed-point form, and only the
 * forward conversion is supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.Resources;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    class ZoomSliderTooltipText : IValueConverter
    {
        private Slider _slider;
        public ZoomSliderTooltipText(Slider slider)
        {
            _slider = slider;
        }
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double. The numbers are formatted with the current
            // culture, not the culture argument.
            double val = (double)value;
            string text = string.Format(LocalizedStrings.GetLocalizedString("ZoomSliderToolTipFormatString"),
                val.ToString("F"),
                _slider.Minimum.ToString("F"),
                _slider.Maximum.ToString("F"));
            return text;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
    
}

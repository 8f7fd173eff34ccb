/*
 * Small binding converters: a reversed bool-to-visibility converter, a bool-to-font-weight
 * converter and a TimeSpan-to-text converter. Each one supports only the forward direction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Converts boolean value to visibilty
    /// </summary>
    public class ReverseBoolToVisibilityConverter : BoolToVisibilityConverter
    {
        public ReverseBoolToVisibilityConverter():base()
        {
            // Setting Reverse in the constructor makes the inherited conversion use its reversed
            // mapping.
            this.Reverse = true;
        }
    }
    /// <summary>
    /// Converts boolean value to Bold
    /// To use the Reverse version, then pass true in the ConverterParameter
    /// </summary>
    public class BoolToBoldConverter  : IValueConverter
    {
        public BoolToBoldConverter ()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null parameter, even the text "false", selects the reversed mapping, because
            // only the parameter's presence is tested.
            bool isReverse = parameter != null;
            // The direct cast means a null or non-bool value throws instead of picking a weight.
            bool val = (bool)value;
            if (!isReverse)
            {
                return val ? FontWeights.Bold : FontWeights.Normal;
            }
            return val ? FontWeights.Normal : FontWeights.Bold;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Converts a TimeSpan to a text representation
    /// </summary>
    public class TimeSpanToTextConverter : IValueConverter
    {
        public bool ZeroAsEmpty { get; set; }
        public bool UseRoundToOptions{get;set;}
        public TimeSpanToTextConverter()
        {
            ZeroAsEmpty = false;
            UseRoundToOptions = true;
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan span = (TimeSpan)value;
            // A zero span becomes empty text only when ZeroAsEmpty is set. By default it is
            // formatted like any other span.
            if (span.Ticks == 0 && this.ZeroAsEmpty)
            {
                return string.Empty;
            }
            // UseRoundToOptions defaults to true, so formatting goes through
            // ToStringType.FromTimeSpan with RoundToOptions.None. Clearing the property falls back
            // to TimeSpan.ToString.
            if (UseRoundToOptions)
            {
                return ToStringType.FromTimeSpan(span, RoundToOptions.None);
            }
            else return span.ToString();
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

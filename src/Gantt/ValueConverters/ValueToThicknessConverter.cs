/*
 * Turns a number into a Thickness whose sides are picked by a bit mask in the converter parameter.
 * The bits are 8 for left, 4 for top, 2 for bottom and 1 for right, and sides not picked stay
 * zero.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class ValueToThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = (double)value;
            int sideFlags = 0;
            Thickness thick;
            thick = new Thickness();
            // The parameter must be a boxed int, and with no parameter every side stays zero. For
            // example, value 5 with mask 10 (8 plus 2) sets left and bottom to 5.
            if (parameter != null)
                sideFlags = (int)parameter;
            if ((sideFlags & 8) > 0)
                thick.Left = val;
            if ((sideFlags & 4) > 0)
                thick.Top = val;
            if ((sideFlags & 2) > 0)
                thick.Bottom = val;
            if ((sideFlags & 1) > 0)
                thick.Right = val;
            
            return thick;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Not implemented.");
        }
    }
}

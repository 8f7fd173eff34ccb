/*
 * Binding converter that ignores the bound value and returns the string named by the converter
 * parameter from LocalizedStrings, where an override set through OverrideLocalizedString wins over
 * the resource lookup. Converting back always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Resources;

namespace MelleRa.Windows.Controls.Gantt.Resources
{
    public class LocalizedStringProvider : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return LocalizedStrings.GetLocalizedString((string)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

/*
 * Shows an activity's resource assignments as text by passing them to
 * ConverterUtils.GetResourcesText with resource names; the binding is one-way, as ConvertBack
 * throws.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{    
    internal class ResourcesToTextConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ResourceAssignmentCollection assignments = value as ResourceAssignmentCollection; 
            // Names are joined with commas, with allocation appended when not 100, so A at 100 and
            // B at 50 give "A,B [50%]".
            return ConverterUtils.GetResourcesText(assignments, false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

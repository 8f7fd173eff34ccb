/*
 * Turns a bound IGanttModel into its GanttResources collection for one-way bindings; a null model
 * gives null, and ConvertBack throws.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;


namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    internal class ModelToResourcesListConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value that is not an IGanttModel makes this cast throw
                // InvalidCastException.
                return ((MelleRa.Windows.Controls.Gantt.Model.IGanttModel)value).GanttResources;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

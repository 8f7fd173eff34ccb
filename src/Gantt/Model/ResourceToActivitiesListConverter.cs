/*
 * Turns a bound IGanttResource into the list of activities assigned to it by asking the Model set
 * on the converter; the conversion is one-way, as ConvertBack throws.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ResourceToActivitiesListConverter : IValueConverter
    {
        public BaseGanttModel Model { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Model has to be assigned before any binding evaluates, or every conversion throws.
            if (Model == null)
            {
                throw new Exception(
                    "ResourceToActivitiesListConverter's Convert is called before setting it's Model property.");
            }

            var resource = value as IGanttResource;
            // A null value or one of another type throws here rather than producing an empty list.
            if (resource == null)
            {
                throw new Exception("value passed to ResourceToActivitiesListConverter's Convert method must be of type IGanttResource.");
            }
            return Model.GetResourceActivityList(resource);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

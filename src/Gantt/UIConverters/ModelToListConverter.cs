/*
 * Turns the GanttControl's model into the flat list of activity views bound by the control. Null
 * passes through as null, an IGanttModel is wrapped in a new GanttFlatActivitiesList tied to the
 * control, and any other value gives null. Conversion back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Converts the Model of the GanttControl to something else.
    /// </summary>
    class ModelToListConverter : IValueConverter
    {
        private GanttControl gc;

        public ModelToListConverter(GanttControl gc)
        {
            this.gc = gc;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return value;

            IGanttModel source = value as IGanttModel;
            if(source != null)
                return new GanttFlatActivitiesList(source, gc);
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

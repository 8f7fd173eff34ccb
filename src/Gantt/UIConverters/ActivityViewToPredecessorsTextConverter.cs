/*
 * Turns a bound GanttActivityView into the predecessor text shown for it. Convert maps null to an
 * empty string and otherwise passes the view to GetPredString. GetPredString asks the view model's
 * dependencies for the activity's predecessors and formats them with DataBoundGanttModel, using
 * the model's lag-unit setting. Conversion back throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    internal class ActivityViewToPredecessorsTextConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            GanttActivityView activityView = value as GanttActivityView;

            return GetPredString(activityView);
        }

        public static string GetPredString(GanttActivityView view)
        {
            var preds = view.Model.Dependencies.GetPredecessors(view.Activity);

            return DataBoundGanttModel.ConstructPredecessorString(preds, view.Model.LagStringUnitsInHours);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Not supported");
        }

        #endregion
    }
}

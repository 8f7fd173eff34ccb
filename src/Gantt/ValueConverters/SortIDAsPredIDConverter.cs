/*
 * Rewrites predecessor strings between two numberings: Convert replaces each activity ID with that
 * activity's SortOrder for display, and ConvertBack replaces SortOrders with IDs. Both parse with
 * DataBoundGanttModel.ProcessPredecessorString using GC's lag units, then rebuild every entry
 * through CreateDepStringFor. Entries whose activity cannot be found are dropped, as is any text
 * the parser does not recognize. GC must be set before either method runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Converts a string representation of dependencies to still a string but interpret 
    /// activity IDs as activity SortOrders instead.
    /// </summary>
    public class SortIDAsPredIDConverter : IValueConverter
    {
        /// <summary>
        /// The GanttControl whose Model and lag units are used for the conversion.
        /// </summary>
        public GanttControl GC { get; set; }

        #region IValueConverter Members

        /// <summary>
        /// Converts from the data-store representation of dependencies to the UI representation.
        /// </summary>
        /// <param name="value">The original string value.</param>
        /// <param name="targetType">(ignored)</param>
        /// <param name="parameter">(ignored)</param>
        /// <param name="culture">(ignored)</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (GC == null)
            {
                throw new Exception("SortIDAsPredIDConverter's GC property is not set. Remember to set this to a valid GanttControl instance before the Convert method get called.");
            }
            // Values that are not strings, including null, pass through unchanged.
            if (value == null || !(value is string)) { return value; }

            int[] depIDs;
            DependencyType[] depTypes;
            TimeSpan[] lags;
            string unrecognizedString;
            // The same hours-per-unit figure feeds the parser and CreateDepStringFor, so lag
            // numbers come back out in the units they went in.
            double lagUnits = GC.LagStringUnitsInHours;
            DataBoundGanttModel.ProcessPredecessorString((value as string), lagUnits, out depIDs, out depTypes, out lags, out unrecognizedString);
            string propTextStr = string.Empty;
            if (depIDs.Length > 0)
            {
                for (int i = 0; i < depIDs.Length; i++)
                {
                    int id = depIDs[i];
                    // IDs matching no activity are skipped.
                    IActivity dependentActivity = GC.Model[id];
                    if (dependentActivity == null) { continue; }
                    string propStr = CreateDepStringFor(dependentActivity.SortOrder, depTypes[i], lags[i], lagUnits);
                    propTextStr += propStr;
                    propTextStr += ",";
                }
            }
            // Each entry gets a trailing comma and the last is trimmed here, giving e.g.
            // "3,5SS+2"; no entries give an empty string.
            return propTextStr.TrimEnd(',');
        }

        /// <summary>
        /// Converts from the UI representation of dependencies to the data-store representation.
        /// </summary>
        /// <param name="value">The original string value.</param>
        /// <param name="targetType">(ignored)</param>
        /// <param name="parameter">(ignored)</param>
        /// <param name="culture">(ignored)</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is string)) { return value; }

            int[] depIDs;
            DependencyType[] depTypes;
            TimeSpan[] lags;
            string unrecognizedString;

            double lagUnits = GC.LagStringUnitsInHours;
            DataBoundGanttModel.ProcessPredecessorString((value as string), lagUnits, out depIDs, out depTypes, out lags, out unrecognizedString);
            string propTextStr = string.Empty;
            if (depIDs.Length > 0)
            {
                for (int i = 0; i < depIDs.Length; i++)
                {
                    int id = depIDs[i];
                    // The number in the string is a SortOrder here, so the activity tree is
                    // searched for it.
                    IActivity dependentActivity = GetActivityFromSortID(id);
                    if (dependentActivity != null)
                    {
                        string propStr = CreateDepStringFor(dependentActivity.ID, depTypes[i], lags[i], lagUnits);
                        propTextStr += propStr;
                        propTextStr += ",";
                    }
                }
            }
            return propTextStr.TrimEnd(',');
        }
        #endregion

        /// <summary>
        /// Builds one entry as the id plus a type suffix (FF, SF or SS; any other type adds none)
        /// plus a signed lag in string units; zero lag adds nothing.
        /// </summary>
        private string CreateDepStringFor(int id, DependencyType depType, TimeSpan lag, double lagStringUnitsInHours)
        {
            string propStr = id.ToString();
            switch (depType)
            {
                case DependencyType.FinishToFinish: propStr += "FF"; break;
                case DependencyType.StartToFinish: propStr += "SF"; break;
                case DependencyType.StartToStart: propStr += "SS"; break;
                default:
                    break;
            }
            if (lag > TimeSpan.Zero)
            {
                // Invariant culture keeps '.' as the decimal point; e.g. a 16-hour lag at 8 hours
                // per unit gives "+2".
                propStr += "+" + (lag.TotalHours / lagStringUnitsInHours).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (lag < TimeSpan.Zero)
            {
                // The quotient is negated so the number after the explicit '-' is positive, e.g.
                // -4 hours at 8 hours per unit gives "-0.5".
                propStr += "-" + ((-(lag.TotalHours / lagStringUnitsInHours))).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return propStr;
        }

        private IActivity GetActivityFromSortID(int sortID)
        {
            return RecursivelyFindSortID(GC.Model.Activities, sortID);
        }

        /// <summary>
        /// Depth-first, parent before children: the first activity with the SortOrder wins, only
        /// non-empty ChildActivities are entered, and null means no match.
        /// </summary>
        private IActivity RecursivelyFindSortID(IEnumerable<IActivity> list, int sortID)
        {
            foreach (var activity in list)
            {
                if (activity.SortOrder == sortID)
                {
                    return activity;
                }
                else if (activity.ChildActivities != null && activity.ChildActivities.Count > 0)
                {
                    var foundActivity = RecursivelyFindSortID(activity.ChildActivities, sortID);
                    if (foundActivity != null)
                    {
                        return foundActivity;
                    }
                }
            }
            return null;
        }
    }

}

/*
 * Supplies the dependency list and the model the Gantt views bind to.
 * ModelToDependenciesListConverter wraps a non-null model in a GanttFlatDependenciesList built
 * from the control's GanttFlatActivitiesList, so the activity list has to exist first.
 * ItemsSourceToModelConverter refreshes the control's data connection whenever its items source
 * changes and returns the resulting model. Both converters are one-way.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    class ModelToDependenciesListConverter : IValueConverter
    {
        private GanttControl chart;

        public ModelToDependenciesListConverter(GanttControl chart) 
        {
            this.chart = chart;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                GanttFlatActivitiesList flat = chart.ActivityViews;
                // A null activity list throws here, so this converter must not run before the
                // control's ActivityViews is set.
                if (flat == null)
                    throw new System.Exception("GanttControl.ActivityViews has to be a GanttFlatActivitiesList.");
                return new GanttFlatDependenciesList(value as IGanttModel, flat, chart);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    class ItemsSourceToModelConverter : IValueConverter
    {
        GanttControl _gc;
        public ItemsSourceToModelConverter(GanttControl gc)
        {
            _gc = gc;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The incoming items source is not read directly; OnItemsSourceUpdated runs before
            // Model is read so the returned model reflects the new source.
            _gc.DataConnection.OnItemsSourceUpdated();
            return _gc.DataConnection.Model;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

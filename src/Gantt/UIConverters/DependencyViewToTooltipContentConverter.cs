/*
 * Builds the tooltip content for a dependency line. When the IDependencyView's data source is an
 * IActivityDependency, Convert returns a three-row, two-column Grid of labeled StackPanels made by
 * ActivityViewToTooltipContentConverter.GetLabeledText. The first row holds link type and lag, the
 * second the source activity and the third the target activity, and the last two span both
 * columns. Any other data source falls back to its ToString text, and a value that is not a
 * dependency view gives an empty string. Conversion back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.View;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    public class DependencyViewToTooltipContentConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IDependencyView dv = value as IDependencyView;
            if (dv == null)
                return string.Empty;

            // A new Grid is built on every conversion, so each tooltip gets its own element tree.
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            IActivityDependency dep = dv.DataSource as IActivityDependency;

            #region Add first row

            if (dep != null)
            {
                StackPanel stackPanel = ActivityViewToTooltipContentConverter.GetLabeledText(
                    string.Format("{0}: ", LocalizedStrings.GetLocalizedString("TaskLinkString")),
                    60,
                    dep.Type.ToString()
                        );
                grid.Children.Add(stackPanel);

                StackPanel lagStackPanel = ActivityViewToTooltipContentConverter.GetLabeledText(
                    string.Format("{0}: ", LocalizedStrings.GetLocalizedString("LagString")),
                    30,
                    ToStringType.FromTimeSpan(dep.Lag, RoundToOptions.None)
                    );
                // The lag pair sits at the right of column 1 with a 5-pixel left margin, apart
                // from the link-type pair in column 0.
                lagStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                lagStackPanel.Margin = new System.Windows.Thickness(5, 0, 0, 0);
                grid.Children.Add(lagStackPanel);
                Grid.SetColumn(lagStackPanel, 1);
                #endregion

                #region Add second row
                // Placeholder {2} is the localized ID label, so an activity with ID 7 named
                // "Design" reads "(<ID label> 7) Design".
                string idDescriptionPair = (string.Format("({2} {0}) {1}", dep.FromActivity.ID, dep.FromActivity.ActivityName,
                    LocalizedStrings.GetLocalizedString("IDString")));
                StackPanel fromStackPanel = ActivityViewToTooltipContentConverter.GetLabeledText(
                    string.Format("{0}: ", LocalizedStrings.GetLocalizedString("FromString")),
                    50,
                    idDescriptionPair
                    );
                grid.Children.Add(fromStackPanel);
                Grid.SetRow(fromStackPanel, 1);
                Grid.SetColumnSpan(fromStackPanel, 2);
                #endregion

                #region Add third row
                string idDescriptionPair2 = (string.Format("({2} {0}) {1}", dep.ToActivity.ID, dep.ToActivity.ActivityName,
                    LocalizedStrings.GetLocalizedString("IDString")));
                StackPanel toStackPanel = ActivityViewToTooltipContentConverter.GetLabeledText(
                    string.Format("{0}: ", LocalizedStrings.GetLocalizedString("ToXString")),
                    50,
                    idDescriptionPair2
                    );
                grid.Children.Add(toStackPanel);
                Grid.SetRow(toStackPanel, 2);
                Grid.SetColumnSpan(toStackPanel, 2);
                #endregion

                return grid;
            }

            // Reached when the data source is not an IActivityDependency; the tooltip then shows
            // the source's own string form instead of a grid.
            return dv.DataSource.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

    }
}

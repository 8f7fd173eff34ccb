using System;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.View;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Converts an activity view to the content of its task tooltip.
    /// </summary>
    public class ActivityViewToTooltipContentConverter : IValueConverter
    {
        private const double LabelWidth = 70;

        #region IValueConverter Members

        /// <summary>
        /// Builds a vertical panel of labelled lines. The first line gives the kind (milestone,
        /// summary or task) with "(ID 7) Design"; then come Start and, except for a milestone,
        /// Finish, Duration and Progress %. A value that is not an activity view gives an empty
        /// string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IActivityView av = value as IActivityView;
            if (av == null || av.Activity == null)
                return string.Empty;

            IActivity activity = av.Activity;
            string kindKey = activity.IsMilestone ? "MilestoneString" : (av.IsParent ? "SummaryString" : "TaskString");

            StackPanel panel = new StackPanel();
            panel.Children.Add(GetLabeledText(
                string.Format("{0}: ", LocalizedStrings.GetLocalizedString(kindKey)),
                LabelWidth,
                string.Format("({2} {0}) {1}", activity.ID, activity.ActivityName, LocalizedStrings.GetLocalizedString("IDString"))));
            panel.Children.Add(GetLabeledText(
                string.Format("{0}: ", LocalizedStrings.GetLocalizedString("StartString")),
                LabelWidth,
                DateTimeToTextConverter.ToText(activity.StartTime)));

            if (!activity.IsMilestone)
            {
                panel.Children.Add(GetLabeledText(
                    string.Format("{0}: ", LocalizedStrings.GetLocalizedString("FinishString")),
                    LabelWidth,
                    DateTimeToTextConverter.ToText(activity.EndTime)));
                panel.Children.Add(GetLabeledText(
                    string.Format("{0}: ", LocalizedStrings.GetLocalizedString("DurationString")),
                    LabelWidth,
                    ToStringType.FromTimeSpan(activity.Duration, RoundToOptions.None)));
                panel.Children.Add(GetLabeledText(
                    string.Format("{0}: ", LocalizedStrings.GetLocalizedString("ProgressPercentString")),
                    LabelWidth,
                    string.Format("{0:0.##}", activity.ProgressPercent)));
            }

            return panel;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// A horizontal panel with the label, given labelWidth so that labels line up, followed
        /// by the text. The label is shown as given, so callers add the ": " themselves.
        /// </summary>
        public static StackPanel GetLabeledText(string label, double labelWidth, string text)
        {
            StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            stackPanel.Children.Add(new TextBlock() { Text = label, Width = labelWidth });
            stackPanel.Children.Add(new TextBlock() { Text = text });
            return stackPanel;
        }
    }
}

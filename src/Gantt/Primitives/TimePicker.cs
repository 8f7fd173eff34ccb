/*
 * Spins a time of day in half-hour steps and shows it in the current culture's short time format.
 * Only the time part is ever shown. Because IsCyclic is set, a step past either end of the
 * DateTime range wraps to the other end.
 */
using System;
using System.Globalization;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    [TemplatePart(Name = "TextName", Type = typeof(System.Windows.Controls.TextBox))]
    [TemplatePart(Name = "SpinnerName", Type = typeof(System.Windows.Controls.Spinner))]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [StyleTypedProperty(Property = "SpinnerStyle", StyleTargetType = typeof(System.Windows.Controls.Spinner))]
    public class TimePicker : RefreshableUpDownBase<DateTime>
    {

        private bool IsCyclic = true;

        public TimePicker()
        {
            // Ticks since today's midnight become a DateTime on the first day DateTime can hold,
            // with kind Utc. At 14:30 the value is 14:30 on that day.
            Value = new DateTime(DateTime.Now.Ticks - DateTime.Now.Date.Ticks, DateTimeKind.Utc);
            IsTabStop = false;
        }

        protected override void OnIncrement()
        {
            try
            {
                // 1800 seconds is 30 minutes, so 23:45 steps to 00:15 of the next day, and
                // FormatValue shows only 00:15.
                Value = Value.AddSeconds(1800);
            }
            catch (ArgumentOutOfRangeException)
            {
                Value = IsCyclic ? DateTime.MinValue : DateTime.MaxValue;
            }
        }

        protected override void OnDecrement()
        {
            try
            {
                Value = Value.AddSeconds(-1800);
            }
            catch (ArgumentOutOfRangeException)
            {
                Value = IsCyclic ? DateTime.MaxValue : DateTime.MinValue;
            }
        }

        protected override DateTime ParseValue(string text)
        {
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        protected override string FormatValue()
        {
            return Value.ToShortTimeString();
        }
    }
}

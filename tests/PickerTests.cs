using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class PickerTests
    {
        // An app's template for an up-down picker: the Toolkit's "Text" and "Spinner" parts.
        const string UpDownTemplate =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>"
            + "<StackPanel><TextBox x:Name='Text' /><ButtonSpinner x:Name='Spinner' /></StackPanel></ControlTemplate>";

        static T Show<T>(T picker) where T : FrameworkElement
        {
            Application.Current.RootVisual = picker;
            picker.Dispatcher.RunPending();
            return picker;
        }

        // The user presses a spinner button (the tests stand in for the mouse).
        static void Press(DependencyObject picker, int button)
        {
            List<RepeatButton> buttons = new List<RepeatButton>();
            picker.GetChildren<RepeatButton>(ref buttons, false, false);
            buttons[button].RaiseRouted("MouseLeftButtonDown", new MouseButtonEventArgs(buttons[button], new Point()));
            buttons[button].RaiseRouted("MouseLeftButtonUp", new MouseButtonEventArgs(buttons[button], new Point()));
        }

        static void Type(IRefreshable picker, string text)
        {
            ((DependencyObject)picker).GetChild<TextBox>().Text = text;
            picker.RefreshValue();
        }

        [Fact]
        public void AnEffortCellsSpinnerStepsTheDurationUpToItsMaximum()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity task = model.CreateNewActivity(null);
            task.Effort = new TimeSpan(7, 45, 0);
            GanttControl gantt = Show(new GanttControl { ItemsSource = model });
            gantt.SelectedActivity = task;
            GanttTable table = gantt.GanttTable;
            table.CurrentColumn = table.Columns[4];
            table.BeginEdit();
            gantt.Dispatcher.RunPending();
            DurationPicker picker = (DurationPicker)table.Columns[4].GetCellContent(table.SelectedItem);
            picker.MaxTimeSpanValue = TimeSpan.FromHours(8);

            Press(picker, 0);
            Assert.Equal("08:00:00", picker.GetChild<TextBox>().Text);
            table.CommitEdit();

            Assert.Equal(TimeSpan.FromHours(8), task.Effort);
        }

        [Fact]
        public void DurationPickerClampsTypedTextAndShowsDaysWithTheirTooltip()
        {
            DurationPicker picker = Show(new DurationPicker { Template = (ControlTemplate)XamlReader.Load(UpDownTemplate) });

            Type(picker, "-1:00");
            Assert.Equal(TimeSpan.Zero, picker.Value);

            picker.Value = new TimeSpan(1, 2, 30, 0);
            Assert.Equal("1.02:30:00", picker.GetChild<TextBox>().Text);
            Assert.Equal("1d 02h 30m 00s", picker.ToolTipText);
        }

        [Fact]
        public void DurationPickerStopsAtZeroAndKeepsItsValueForTextThatIsNoDuration()
        {
            DurationPicker picker = Show(new DurationPicker { Template = (ControlTemplate)XamlReader.Load(UpDownTemplate), Value = TimeSpan.FromMinutes(15) });

            Press(picker, 1);
            Assert.Equal(TimeSpan.Zero, picker.Value);

            TextBox text = picker.GetChild<TextBox>();
            text.Text = "ten hours";
            Assert.Equal(LocalizedStrings.GetLocalizedString("PleaseProvideCorrectFormatString"), picker.ToolTipText);
            picker.RefreshValue();
            Assert.Equal(TimeSpan.Zero, picker.Value);
            Assert.Equal("00:00:00", text.Text);
        }

        [Fact]
        public void PercentUpDownClampsTypedTextStopsAtItsBoundsAndShowsTheCeiling()
        {
            PercentUpDown picker = Show(new PercentUpDown { Template = (ControlTemplate)XamlReader.Load(UpDownTemplate) });
            TextBox text = picker.GetChild<TextBox>();

            Type(picker, "150");
            Assert.Equal(100.0, picker.Value);
            Press(picker, 0);
            Assert.Equal(100.0, picker.Value);

            // Typed text is read with the current culture, whose minus sign may not be '-'.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Type(picker, "-3");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Press(picker, 1);
            Assert.Equal(0.0, picker.Value);

            picker.Value = 42.1;
            Assert.Equal("43", text.Text);
            Press(picker, 0);
            Assert.Equal(43.1, picker.Value, 9);
        }

        [Fact]
        public void DateTimePickerTakesUpTheSpunTimeAndTheTypedDateWithoutSeconds()
        {
            DateTimePicker picker = Show(new DateTimePicker());

            picker.SelectedDateTime = new DateTime(2024, 1, 10, 9, 0, 0);
            Press(picker, 0);
            Assert.Equal(new DateTime(2024, 1, 10, 9, 30, 0), picker.SelectedDateTime);

            picker.DatePickerControl.GetChild<TextBox>().Text = new DateTime(2024, 1, 12).ToString("d", CultureInfo.CurrentCulture);
            picker.RefreshValue();
            Assert.Equal(new DateTime(2024, 1, 12, 9, 30, 0), picker.SelectedDateTime);

            picker.TimePickerControl.Value = new DateTime(1, 1, 1, 14, 30, 45);
            Assert.Equal(new DateTime(2024, 1, 12, 14, 30, 0), picker.SelectedDateTime);
        }

        [Fact]
        public void NumericUpDownSuffixedShowsAndReadsBackItsSuffixAndStopsAtItsMaximum()
        {
            NumericUpDownSuffixed picker = Show(new NumericUpDownSuffixed { Template = (ControlTemplate)XamlReader.Load(UpDownTemplate), Suffix = "days", Maximum = 10 });

            Type(picker, "5 Days");
            Assert.Equal(5.0, picker.Value);
            Assert.Equal("5 days", picker.GetChild<TextBox>().Text);

            Type(picker, "50 days");
            picker.Dispatcher.RunPending();
            Assert.Equal(10.0, picker.Value);
        }
    }
}

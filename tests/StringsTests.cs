using System;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class StringsTests
    {
        [Fact]
        public void UpdateLocalizedStringsTakesUpOverriddenStrings()
        {
            GanttControl gantt = new GanttControl { ItemsSource = new SimpleGanttModel() };
            System.Windows.Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();
            Assert.Equal("Today", gantt.SpecialLineInfos[0].ToolTipText);
            try
            {
                LocalizedStrings.OverrideLocalizedString("TodayString", "Heute");
                LocalizedStrings.OverrideLocalizedString("StartTimeString", "Beginn");
                LocalizedStrings.OverrideLocalizedString("TimeScaleLeftButtonTooltipString", "Zurück");
                gantt.UpdateLocalizedStrings();

                Assert.Equal("Heute", gantt.SpecialLineInfos[0].ToolTipText);
                Assert.Equal("Beginn", gantt.GanttTable.Columns[2].Header);
                Assert.Equal("Zurück", ToolTipService.GetToolTip(gantt.GanttChart.TimeScaleShiftLeftButton));
            }
            finally
            {
                LocalizedStrings.OverrideLocalizedString("TodayString", null);
                LocalizedStrings.OverrideLocalizedString("StartTimeString", null);
                LocalizedStrings.OverrideLocalizedString("TimeScaleLeftButtonTooltipString", null);
            }
        }

        [Fact]
        public void OverridesWinOverTheLibraryStringsUntilCleared()
        {
            TimeSpan span = new TimeSpan(1, 2, 5, 7);
            TextBlock label = new TextBlock { DataContext = span };
            label.SetBinding(TextBlock.TextProperty, new Binding { Converter = new LocalizedStringProvider(), ConverterParameter = "ShortDayString" });
            Assert.Equal("d", label.Text);
            try
            {
                LocalizedStrings.OverrideLocalizedString("ShortDayString", "T");
                LocalizedStrings.OverrideLocalizedString("ShortHourString", "Std");

                Assert.Equal("1T 02Std ", ToStringType.FromTimeSpan(span, RoundToOptions.Hour));
                Assert.Equal("1T ", ToStringType.FromTimeSpan(span, RoundToOptions.Day));
                Assert.Equal("1T 02Std 05m 07s", ToStringType.FromTimeSpan(span, RoundToOptions.None));
                label.DataContext = TimeSpan.Zero;
                Assert.Equal("T", label.Text);
            }
            finally
            {
                LocalizedStrings.OverrideLocalizedString("ShortDayString", null);
                LocalizedStrings.OverrideLocalizedString("ShortHourString", null);
            }
            Assert.Equal("1d 02h ", ToStringType.FromTimeSpan(span, RoundToOptions.Hour));
        }

        [Fact]
        public void EnglishCultureInjectorFormatsDatesInEnglishAndRestoresTheCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                DateTime time = new DateTime(2024, 1, 10, 9, 0, 0);
                using (new EnglishCultureInjector())
                {
                    Assert.Equal("1/10/2024", ToStringType.FromDateTime(time, RoundToOptions.Day));
                    Assert.StartsWith("1/10/2024 9:00:00", ToStringType.FromDateTime(time, RoundToOptions.Hour));
                }
                Assert.Equal("10.01.2024", ToStringType.FromDateTime(time, RoundToOptions.Day));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }
    }
}

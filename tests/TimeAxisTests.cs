using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class TimeAxisTests
    {
        static TimeScaleHeaderDefinition Header(TimeScaleType type)
        {
            return new TimeScaleHeaderDefinition { Type = type };
        }

        static DateTime At(int day, int hour, int minute, int second = 0)
        {
            return new DateTime(2024, 1, day, hour, minute, second);
        }

        // Job 16: snap edited times.

        [Fact]
        public void RoundsEditedTimesToQuarterHoursOnADayScale()
        {
            GanttControl gantt = new GanttControl();

            Assert.Equal(At(8, 10, 15), gantt.RoundUp(At(8, 10, 7)));
            Assert.Equal(DateTimeKind.Utc, gantt.RoundUp(At(8, 10, 7)).Kind);
            Assert.Equal(At(8, 10, 30), gantt.RoundDown(At(8, 10, 44)));
            Assert.Equal(new TimeSpan(1, 15, 0), gantt.RoundUp(new TimeSpan(1, 7, 0)));
        }

        [Fact]
        public void AutoRoundingFollowsTheInnermostHeaderAndAnExplicitOptionWins()
        {
            GanttControl gantt = new GanttControl();
            TimeScaleType[] types = { TimeScaleType.Minutes, TimeScaleType.Hours, TimeScaleType.Weeks, TimeScaleType.Months };
            RoundToOptions[] expected = { RoundToOptions.None, RoundToOptions.Minute, RoundToOptions.Day, RoundToOptions.FifteenMinutes };

            RoundToOptions[] actual = types.Select(t =>
            {
                gantt.TimeScaleHeaders = new TimeScaleHeaderDefinitions(Header(t));
                return gantt.GetActualRoundToOption();
            }).ToArray();

            Assert.Equal(expected, actual);
            gantt.RoundTimeEditsTo = RoundToOptions.Hour;
            Assert.Equal(At(8, 11, 0), gantt.RoundUp(At(8, 10, 0, 5)));
        }

        [Fact]
        public void HalfDayAndDayRoundToNoonOrMidnight()
        {
            GanttControl gantt = new GanttControl();
            gantt.RoundTimeEditsTo = RoundToOptions.HalfDay;

            Assert.Equal(At(8, 12, 0), gantt.RoundUp(At(8, 9, 10)));
            Assert.Equal(At(9, 0, 0), gantt.RoundUp(At(8, 14, 0)));
            Assert.Equal(At(8, 12, 0), gantt.RoundUp(At(8, 12, 0)));
            Assert.Equal(At(8, 12, 0), gantt.RoundDown(At(8, 14, 0)));

            gantt.RoundTimeEditsTo = RoundToOptions.Day;

            Assert.Equal(At(8, 0, 0), gantt.RoundUp(At(8, 12, 40)));
            Assert.Equal(At(9, 0, 0), gantt.RoundUp(At(8, 13, 10)));
            Assert.Equal(At(8, 0, 0), gantt.RoundDown(At(8, 13, 10)));
        }

        [Fact]
        public void MinuteBasedRoundingCarriesIntoTheNextHourAndDay()
        {
            GanttControl gantt = new GanttControl();

            Assert.Equal(At(9, 0, 0), gantt.RoundUp(At(8, 23, 50)));
            gantt.RoundTimeEditsTo = RoundToOptions.ThirtyMinutes;
            Assert.Equal(At(8, 11, 0), gantt.RoundUp(At(8, 10, 31)));
            Assert.Equal(At(8, 10, 30), gantt.RoundDown(At(8, 10, 59)));
            gantt.RoundTimeEditsTo = RoundToOptions.Minute;
            Assert.Equal(At(8, 10, 6), gantt.RoundUp(At(8, 10, 5, 1)));
        }

        // Job 17: zoom and time-scale headers.

        [Fact]
        public void ZoomsInTenPercentStepsDownToTheMinimum()
        {
            GanttControl gantt = new GanttControl();
            List<bool> zoomedIn = new List<bool>();
            gantt.Zoomed += (s, e) => zoomedIn.Add(e.ZoomedIn);

            Assert.Equal(TimeScaleType.Days, gantt.BaseTimeScaleType);
            Assert.Equal(new[] { TimeScaleType.Days, TimeScaleType.Weeks }, gantt.BottomTwoHeaders.Select(h => h.Type));
            gantt.ZoomBySteps(2);
            Assert.Equal(30.25, gantt.BaseTimeUnitWidth, 9);
            gantt.BaseTimeUnitWidth = 25;
            gantt.ZoomBySteps(-2);
            Assert.Equal(20.25, gantt.BaseTimeUnitWidth, 9);
            gantt.ZoomBySteps(-20);
            Assert.Equal(10, gantt.BaseTimeUnitWidth);
            Assert.Equal(new[] { false, true, true, true }, zoomedIn);
        }

        [Fact]
        public void HeadersTooNarrowToReadLeaveTheBottomTwo()
        {
            GanttControl gantt = new GanttControl();
            gantt.TimeScaleHeaders = new TimeScaleHeaderDefinitions(
                Header(TimeScaleType.Months), Header(TimeScaleType.Weeks), Header(TimeScaleType.Days));
            gantt.BaseTimeUnitWidthMinimum = 1;

            gantt.BaseTimeUnitWidth = 8;

            Assert.Equal(new[] { TimeScaleType.Weeks, TimeScaleType.Months }, gantt.BottomTwoHeaders.Select(h => h.Type));
        }

        [Fact]
        public void TheOuterHeaderMustStayReadableAndBeforeZoomingCanVeto()
        {
            GanttControl gantt = new GanttControl();
            gantt.BaseTimeUnitWidthMinimum = 1;

            gantt.ZoomBySteps(-50);
            Assert.Equal(10.0 / 7, gantt.BaseTimeUnitWidth, 9);

            gantt.BeforeZooming += (s, e) => e.Cancel = true;
            gantt.ZoomBySteps(5);
            Assert.Equal(10.0 / 7, gantt.BaseTimeUnitWidth, 9);
        }

        [Fact]
        public void ZoomUIByFactorScalesEverySizeAndNeedsAPositiveFactor()
        {
            GanttControl gantt = new GanttControl();

            gantt.ZoomUIByFactor(2);

            Assert.Equal(new double[] { 40, 50, 20, 200, 20 }, new[] { gantt.RowHeight, gantt.BaseTimeUnitWidth,
                gantt.BaseTimeUnitWidthMinimum, gantt.BaseTimeUnitWidthMaximum, gantt.MinTimeUnitWidthForHeaderVisibility });
            Assert.Throws<NotSupportedException>(() => gantt.ZoomUIByFactor(0));

            // Shrinking keeps the header width at its floor of 10.
            gantt = new GanttControl();
            gantt.ZoomUIByFactor(0.5);
            Assert.Equal(new double[] { 10, 13, 5, 50, 10 }, new[] { gantt.RowHeight, gantt.BaseTimeUnitWidth,
                gantt.BaseTimeUnitWidthMinimum, gantt.BaseTimeUnitWidthMaximum, gantt.MinTimeUnitWidthForHeaderVisibility });
        }

        [Fact]
        public void AWidthOutsideTheLimitsThrowsAfterItIsStored()
        {
            GanttControl gantt = new GanttControl();

            Assert.Throws<Exception>(() => gantt.BaseTimeUnitWidth = 5);
            Assert.Equal(5, gantt.BaseTimeUnitWidth);
            Assert.Throws<Exception>(() => gantt.BaseTimeUnitWidthMaximum = 9);
            Assert.Throws<Exception>(() => gantt.BaseTimeUnitWidthMinimum = 0);
        }

        // Job 18: custom header units and labels (the definitions; the header cells need the
        // chart's template).

        [Fact]
        public void ACustomHeaderTakesItsBaseScaleFromItsHint()
        {
            GanttControl gantt = new GanttControl();
            TimeScaleHeaderDefinition halfDays = new TimeScaleHeaderDefinition
            {
                Type = TimeScaleType.Custom,
                CustomTimeScaleTypeHint = new CustomTimeScaleTypeHint(12, TimeScaleType.Hours)
            };

            gantt.TimeScaleHeaders = new TimeScaleHeaderDefinitions(Header(TimeScaleType.Days), halfDays);

            Assert.Equal(TimeScaleType.Hours, gantt.BaseTimeScaleType);
            Assert.Equal(new[] { halfDays, gantt.TimeScaleHeaders[0] }, gantt.BottomTwoHeaders);
            Assert.Throws<Exception>(() => gantt.TimeScaleHeaders = new TimeScaleHeaderDefinitions(Header(TimeScaleType.Custom)));
        }

        [Fact]
        public void HeaderCellsStartWithThePartOfAUnitInViewAndCustomCellsSpanTheirIntervals()
        {
            GanttControl gantt = new GanttControl { ItemsSource = new SimpleGanttModel() };
            TimeScaleHeaderDefinition halfDays = new TimeScaleHeaderDefinition
            {
                Type = TimeScaleType.Custom,
                CustomTimeScaleTypeHint = new CustomTimeScaleTypeHint(12, TimeScaleType.Hours)
            };
            halfDays.ProvideCustomTimeIntervals += (s, e) =>
            {
                for (DateTime noon = e.ViewStartTime.Date.AddHours(12); noon < e.ViewEndTime; noon = noon.AddHours(12))
                {
                    if (noon > e.ViewStartTime)
                    {
                        e.TimeIntervals.Add(noon);
                    }
                }
            };
            gantt.TimeScaleHeaders = new TimeScaleHeaderDefinitions(halfDays, Header(TimeScaleType.Hours));
            System.Windows.Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();

            gantt.GanttChart.SetStartTime(At(8, 10, 45));
            gantt.Dispatcher.RunPending();

            List<TimeSpanHeader> rows = new List<TimeSpanHeader>();
            gantt.GanttChart.GetChildren<TimeSpanHeader>(ref rows, false, false);
            Assert.Equal(new double[] { 31, 300, 300 }, rows[0].TimeUnits.Take(3).Select(u => u.Width));
            Assert.Equal(new double[] { 6, 25 }, rows[1].TimeUnits.Take(2).Select(u => u.Width));
            Assert.Equal(new[] { "10", "11" }, rows[1].TimeUnits.Take(2).Select(u => u.Text));
        }

        [Fact]
        public void InsertInOrderPutsCoarserHeadersFirstAndNeedsAHintOnCustom()
        {
            TimeScaleHeaderDefinition twoDays = new TimeScaleHeaderDefinition
            {
                Type = TimeScaleType.Custom,
                CustomTimeScaleTypeHint = new CustomTimeScaleTypeHint(2, TimeScaleType.Days)
            };
            TimeScaleHeaderDefinitions headers = new TimeScaleHeaderDefinitions();
            TimeScaleHeaderDefinition days = Header(TimeScaleType.Days);
            TimeScaleHeaderDefinition sameDays = Header(TimeScaleType.Days);

            foreach (TimeScaleHeaderDefinition h in new[] { days, Header(TimeScaleType.Weeks), Header(TimeScaleType.Hours), twoDays, sameDays })
            {
                headers.InsertInOrder(h);
            }

            Assert.Equal(new[] { TimeScaleType.Weeks, TimeScaleType.Custom, TimeScaleType.Days, TimeScaleType.Days, TimeScaleType.Hours },
                headers.Select(h => h.Type));
            Assert.Same(sameDays, headers[2]);
            Assert.Throws<Exception>(() => headers.InsertInOrder(Header(TimeScaleType.Custom)));
        }

        [Fact]
        public void RemoveTypeRemovesTheFirstOfATypeButNeverCustom()
        {
            TimeScaleHeaderDefinition second = Header(TimeScaleType.Days);
            TimeScaleHeaderDefinitions headers = new TimeScaleHeaderDefinitions(Header(TimeScaleType.Days), second, Header(TimeScaleType.Hours));

            headers.RemoveType(TimeScaleType.Days);

            Assert.Equal(new[] { TimeScaleType.Days, TimeScaleType.Hours }, headers.Select(h => h.Type));
            Assert.Same(second, headers[0]);
            Assert.Throws<Exception>(() => headers.RemoveType(TimeScaleType.Custom));
        }

        [Fact]
        public void ACloneEqualsItsSourceUntilASettingOrHandlerDiffers()
        {
            TimeScaleHeaderDefinition def = new TimeScaleHeaderDefinition { Type = TimeScaleType.Days, TextFormat = "dd" };
            def.ProvideCustomHeaderText += (s, e) => e.Text = "x";
            TimeScaleHeaderDefinitions headers = new TimeScaleHeaderDefinitions(def, Header(TimeScaleType.Hours));

            TimeScaleHeaderDefinitions copy = headers.Clone();

            Assert.True(copy == headers);
            Assert.NotSame(def, copy[0]);
            Assert.True(copy[1] == Header(TimeScaleType.Hours));
            copy[0].TextFormat = "ddd";
            Assert.True(copy != headers);
            Assert.True(Header(TimeScaleType.Days) != new TimeScaleHeaderDefinition { Type = TimeScaleType.Days, TextFormat = "dd" }.Clone());
            Assert.False(TimeScaleHeaderDefinitions.IsContentEqual(headers, null));
        }

        [Fact]
        public void CustomHeaderCellsNeedAHintAndAscendingBoundaries()
        {
            TimeScaleHeaderDefinition custom = new TimeScaleHeaderDefinition { Type = TimeScaleType.Custom };
            custom.ProvideCustomTimeIntervals += (s, e) => e.TimeIntervals.Add(e.ViewStartTime.AddHours(-1));
            TimeSpanHeader header = new TimeSpanHeader();
            header.HeaderInfo = custom;
            header.ViewStartTime = At(8, 0, 0);
            header.ViewEndTime = At(8, 0, 0);

            header.UpdateTimeUnits();
            Assert.Empty(header.TimeUnits);

            header.ViewEndTime = At(9, 0, 0);
            Assert.Contains("CustomTimeScaleTypeHint", Assert.Throws<Exception>(() => header.UpdateTimeUnits()).Message);
            custom.CustomTimeScaleTypeHint = new CustomTimeScaleTypeHint(12, TimeScaleType.Hours);
            Assert.Contains("out of order", Assert.Throws<Exception>(() => header.UpdateTimeUnits()).Message);
        }

        // Job 19: navigate the time axis.

        [Fact]
        public void AnAnchorCentresTheViewAndMapsTimesToX()
        {
            GanttChart chart = new GanttChart();

            chart.AnchorTime = At(10, 0, 0);

            Assert.Equal(At(8, 8, 0), chart.ComputedStartTime);
            Assert.Equal(At(11, 16, 0), chart.ComputedEndTime);
            Assert.Equal(50, chart.ConvertTimeToX(At(8, 10, 0)));
            Assert.Equal(At(8, 12, 0), chart.ConvertXToTime(100));
            // The default anchor is today, so only the change from a set anchor is counted.
            int anchorChanges = 0;
            chart.AnchorTimeChanged += (s, e) => anchorChanges++;
            chart.SetStartTime(At(9, 8, 0));
            Assert.Equal(At(11, 0, 0), chart.AnchorTime);
            Assert.Equal(1, anchorChanges);
        }

        [Fact]
        public void TheEndIsCeiledToAWholeUnitAndADayViewStartsAtMidnight()
        {
            GanttChart chart = new GanttChart();

            chart.AnchorTime = At(10, 0, 30);
            Assert.Equal(At(11, 17, 0), chart.ComputedEndTime);

            chart.SetValue(GanttChart.BaseTimeScaleTypeProperty, TimeScaleType.Days);
            chart.AnchorTime = At(10, 12, 0);
            Assert.Equal(new DateTime(2023, 12, 1), chart.ComputedStartTime);
            Assert.Equal(new DateTime(2024, 2, 19), chart.ComputedEndTime);
        }

        [Fact]
        public void AFittedViewStartsAtTheAnchorAndScrollsByMovingIt()
        {
            GanttChart chart = new GanttChart();
            chart.AnchorTime = At(10, 0, 0);

            chart.ResizeToFit = true;
            Assert.Equal(At(10, 0, 0), chart.ComputedStartTime);

            chart.ScrollBy(50);
            Assert.Equal(At(10, 2, 0), chart.ComputedStartTime);
        }

        [Fact]
        public void AHeaderPanMovesTheFittedViewAndLaterScrollsMoveFromTheCurrentStart()
        {
            GanttControl gantt = new GanttControl { ItemsSource = new SimpleGanttModel() };
            gantt.TimeScaleHeaders = new TimeScaleHeaderDefinitions(Header(TimeScaleType.Days), Header(TimeScaleType.Hours));
            gantt.BaseTimeUnitWidth = 16;
            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();
            GanttChart chart = gantt.GanttChart;
            chart.ResizeToFit = true;
            TimeSpanHeaders headers = chart.GetChild<TimeSpanHeaders>();
            chart.SetStartTime(new DateTime(2024, 3, 26, 8, 0, 0));

            // Ctrl and the left button drag the headers 32 px left.
            Keyboard.Modifiers = ModifierKeys.Control;
            try
            {
                headers.RaiseRouted("MouseLeftButtonDown", new MouseButtonEventArgs(headers, new Point(100, 0)));
                headers.RaiseRouted("MouseMove", new MouseEventArgs(headers, new Point(68, 0)));
                Assert.Equal(new DateTime(2024, 3, 26, 10, 0, 0), chart.ComputedStartTime);
                headers.RaiseRouted("MouseLeftButtonUp", new MouseButtonEventArgs(headers, new Point(68, 0)));
            }
            finally
            {
                Keyboard.Modifiers = ModifierKeys.None;
            }

            chart.SetStartTime(new DateTime(2024, 3, 28, 8, 0, 0));
            chart.ScrollBy(32);
            Assert.Equal(new DateTime(2024, 3, 28, 10, 0, 0), chart.ComputedStartTime);
        }

        [Fact]
        public void TheViewWidthAndEndTimeAreCheckedAndBringingIntoViewNeedsTheChart()
        {
            GanttChart chart = new GanttChart();
            chart.AnchorTime = At(10, 0, 0);

            Assert.Throws<Exception>(() => chart.ViewWidth = 200);
            chart.TrySetEndTime(At(11, 16, 0));
            Assert.Throws<Exception>(() => chart.TrySetEndTime(At(8, 0, 0)));
            Assert.Throws<Exception>(() => chart.TrySetEndTime(At(12, 0, 0)));
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = new SimpleGanttModel();
            gantt.Model.CreateNewActivity(null);
            Assert.Throws<Exception>(() => gantt.BringTaskIntoView(gantt.ActivityViews[0]));
        }

        // Job 21: time-scale header settings.

        [Fact]
        public void BoundSettingsSetTheWidthLimitsAndHideTheHeadersThatDoNotFit()
        {
            TimeScaleHeaderDefinitions all = new TimeScaleHeaderDefinitions(
                Header(TimeScaleType.Weeks), Header(TimeScaleType.Days), Header(TimeScaleType.Hours));
            GanttChartTimeScaleHeaderSettings settings = new GanttChartTimeScaleHeaderSettings(all);
            GanttControl gantt = new GanttControl();

            settings.BoundGantt = gantt;

            Assert.Equal(40.0 / 168, gantt.BaseTimeUnitWidthMinimum, 9);
            Assert.Equal(35, gantt.BaseTimeUnitWidthMaximum);
            Assert.Equal(25, gantt.BaseTimeUnitWidth);
            Assert.Equal(new[] { TimeScaleType.Days, TimeScaleType.Hours }, gantt.TimeScaleHeaders.Select(h => h.Type));

            gantt.BaseTimeUnitWidth = 0.3;

            Assert.Equal(new[] { TimeScaleType.Weeks, TimeScaleType.Days, TimeScaleType.Hours }, gantt.TimeScaleHeaders.Select(h => h.Type));
        }

        [Fact]
        public void OnlyTheSelectedHeadersApplyAndTheDefaultWidthIsClamped()
        {
            TimeScaleHeaderDefinitions all = new TimeScaleHeaderDefinitions(
                Header(TimeScaleType.Weeks), Header(TimeScaleType.Days), Header(TimeScaleType.Hours));
            GanttChartTimeScaleHeaderSettings settings = new GanttChartTimeScaleHeaderSettings(all, new List<TimeScaleHeaderDefinition> { all[0], all[1] });
            settings.DefaultBottomHeaderWidth = 50;
            GanttControl gantt = new GanttControl();

            settings.BoundGantt = gantt;

            Assert.Equal(new[] { TimeScaleType.Weeks, TimeScaleType.Days }, gantt.TimeScaleHeaders.Select(h => h.Type));
            Assert.Equal(40.0 / 7, gantt.BaseTimeUnitWidthMinimum, 9);
            Assert.Equal(35, gantt.BaseTimeUnitWidth);
        }

        [Fact]
        public void UnbindingOrTurningAutoHidingOffLeavesTheHeadersAlone()
        {
            TimeScaleHeaderDefinitions all = new TimeScaleHeaderDefinitions(
                Header(TimeScaleType.Weeks), Header(TimeScaleType.Days), Header(TimeScaleType.Hours));
            GanttChartTimeScaleHeaderSettings settings = new GanttChartTimeScaleHeaderSettings(all);
            GanttControl gantt = new GanttControl();
            settings.BoundGantt = gantt;
            settings.BoundGantt = null;

            gantt.BaseTimeUnitWidth = 0.3;
            Assert.Equal(2, gantt.TimeScaleHeaders.Count);

            GanttControl other = new GanttControl();
            settings.AutoHidingTimeScaleHeaders = false;
            settings.BoundGantt = other;
            other.BaseTimeUnitWidth = 0.3;
            Assert.Equal(2, other.TimeScaleHeaders.Count);
        }

        [Fact]
        public void SettingsOutOfRangeOrWithoutASelectionAreRefusedOnBinding()
        {
            TimeScaleHeaderDefinitions all = new TimeScaleHeaderDefinitions(Header(TimeScaleType.Days), Header(TimeScaleType.Hours));
            Action<GanttChartTimeScaleHeaderSettings>[] faults =
            {
                s => s.MaximumTimeScaleHeadersCount = 1,
                s => s.BottomHeaderMaxWidth = 5,
                s => s.TopHeaderMinWidth = 201,
                s => s.DefaultBottomHeaderWidth = -2,
                s => s.HeadersList.ForEach(i => i.IsSelected = false),
            };

            foreach (Action<GanttChartTimeScaleHeaderSettings> fault in faults)
            {
                GanttChartTimeScaleHeaderSettings settings = new GanttChartTimeScaleHeaderSettings(all);
                fault(settings);
                Assert.Throws<Exception>(() => settings.BoundGantt = new GanttControl());
            }
        }

        [Fact]
        public void ACloneOfTheSettingsIsEqualUntilAValueOrTheSelectionDiffers()
        {
            TimeScaleHeaderDefinitions all = new TimeScaleHeaderDefinitions(Header(TimeScaleType.Days), Header(TimeScaleType.Hours));
            GanttChartTimeScaleHeaderSettings settings = new GanttChartTimeScaleHeaderSettings(all);

            GanttChartTimeScaleHeaderSettings copy = settings.Clone();

            Assert.True(copy == settings);
            copy.ResizeToFit = true;
            Assert.True(copy != settings);
            Assert.True(new GanttChartTimeScaleHeaderSettings(all, new List<TimeScaleHeaderDefinition> { all[0] }) != settings);
        }
    }
}

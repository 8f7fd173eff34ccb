using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class ChartInteractionTests
    {
        static readonly DateTime Monday = new DateTime(2024, 1, 8, 8, 0, 0);

        // A model of 8-hour tasks on Monday 08:00, shown by a live GanttControl.
        static GanttControl Show(SimpleGanttModel model, params string[] names)
        {
            foreach (string name in names)
            {
                IActivity task = model.CreateNewActivity(null);
                task.ActivityName = name;
                task.Effort = TimeSpan.FromHours(8);
                task.PreferredStartTime = task.StartTime = Monday;
            }
            GanttControl gantt = new GanttControl { ItemsSource = model };
            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();
            return gantt;
        }

        static List<T> Find<T>(DependencyObject root) where T : UIElement
        {
            List<T> found = new List<T>();
            root.GetChildren<T>(ref found, false, false);
            return found;
        }

        // The tests stand in for the mouse.
        static void Mouse(UIElement element, params string[] events)
        {
            foreach (string name in events)
            {
                element.RaiseRouted(name, new MouseButtonEventArgs(element, new Point()));
            }
        }

        static string[] Names(GanttControl gantt)
        {
            return gantt.ActivityViews.Cast<IActivityView>().Select(v => v.Activity.ActivityName + v.IndentLevel).ToArray();
        }

        [Fact]
        public void DroppingARowBelowAnotherReordersModelRowsAndSortOrder()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A", "B", "C");

            gantt.GanttTable.MoveRows(2, 1, 0);

            Assert.Equal(new[] { "A", "C", "B" }, model.Activities.Select(a => a.ActivityName));
            Assert.Equal(new[] { 1, 2, 3 }, model.Activities.Select(a => a.SortOrder));
            Assert.Equal(new[] { "A", "C", "B" }, gantt.GanttTable.RowsPresenter.Children.Cast<FrameworkElement>()
                .Select(r => ((IActivityView)r.DataContext).Activity.ActivityName));
        }

        [Fact]
        public void RowsDroppedOnAnExpandedParentBecomeItsFirstChildren()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = model.CreateNewActivity(null);
            a.ActivityName = "A";
            a.CreateNewChildActivity(null).ActivityName = "X";
            GanttControl gantt = Show(model, "B");

            gantt.GanttTable.MoveRows(2, 1, 0);

            Assert.Equal(new[] { "A0", "B1", "X1" }, Names(gantt));
            Assert.Equal(new[] { "B", "X" }, a.ChildActivities.Select(t => t.ActivityName));
        }

        [Fact]
        public void ARowDraggedWithAnExpandedParentMovesOnlyTheRowsShownUnderIt()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            model.CreateNewActivity(null).ActivityName = "A";
            IActivity b = model.CreateNewActivity(null);
            b.ActivityName = "B";
            IActivity c = b.CreateNewChildActivity(null);
            c.ActivityName = "C";
            c.CreateNewChildActivity(null).ActivityName = "D";
            c.IsExpanded = false;
            GanttControl gantt = Show(model, "E");

            gantt.GanttTable.MoveRows(1, 2, 3);

            Assert.Equal(new[] { "A0", "E0", "B0", "C1" }, Names(gantt));
            Assert.Equal(new[] { "A", "E", "B" }, model.Activities.Select(a => a.ActivityName));
        }

        // A live bar's template part, by its x:Name.
        static Thumb BarThumb(GanttControl gantt, string name)
        {
            return Find<Thumb>(Find<GanttTaskItemBar>(gantt.TaskItemsControlHost)[0]).Single(t => t.Name == name);
        }

        // The mouse drags the thumb: a press, six moves on to (x, y) and the release there.
        static void Drag(Thumb thumb, double x, double y)
        {
            thumb.RaiseRouted("MouseLeftButtonDown", new MouseButtonEventArgs(thumb, new Point()));
            for (int move = 1; move <= 6; move++)
            {
                thumb.RaiseRouted("MouseMove", new MouseEventArgs(thumb, new Point(x * move / 6, y * move / 6)));
            }
            thumb.RaiseRouted("MouseLeftButtonUp", new MouseButtonEventArgs(thumb, new Point(x, y)));
        }

        [Fact]
        public void DraggingABarFiftyPixelsRightMovesItsTaskTwoDays()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A");
            gantt.GanttChart.SetStartTime(Monday.Date);
            List<ActivityTimeChangedEventArgs> changes = new List<ActivityTimeChangedEventArgs>();
            gantt.ActivityTimeChanged += (s, e) => changes.Add(e);

            Drag(BarThumb(gantt, "DepConnectorThumb"), 50, 0);

            IActivity task = model.Activities[0];
            Assert.Equal(new DateTime(2024, 1, 10, 16, 0, 0), ShiftAndConnectionTracker.Global.ProposedEndTime);
            Assert.Equal(new DateTime(2024, 1, 10, 8, 0, 0), task.StartTime);
            Assert.Equal(new DateTime(2024, 1, 10, 8, 0, 0), task.PreferredStartTime);
            Assert.Equal(new DateTime(2024, 1, 10, 16, 0, 0), task.EndTime);
            ActivityTimeChangedEventArgs change = Assert.Single(changes);
            Assert.Equal(ActivityTimeChangeType.StartTimeChanged, change.Type);
            Assert.Equal(new DateTime(2024, 1, 10, 8, 0, 0), change.UserSpecifiedTime);
        }

        [Fact]
        public void DraggingTheResizeThumbEndsTheTaskAtTheWorkingTimeUnderItsNewEdgeUnlessEffortIsReadOnly()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A");
            gantt.GanttChart.SetStartTime(Monday.Date);
            List<ActivityTimeChangedEventArgs> changes = new List<ActivityTimeChangedEventArgs>();
            gantt.ActivityTimeChanged += (s, e) => changes.Add(e);
            Thumb thumb = BarThumb(gantt, "TaskResizeThumb");

            gantt.IsEffortReadOnly = true;
            Drag(thumb, 25, 0);
            Assert.Empty(changes);
            gantt.IsEffortReadOnly = false;
            // 25 px a day: 55 px is 2.2 days, 0.2 of Wednesday's 8 working hours after 08:00.
            Drag(thumb, 30, 0);

            IActivity task = model.Activities[0];
            Assert.Equal(new DateTime(2024, 1, 10, 9, 45, 0), task.EndTime);
            ActivityTimeChangedEventArgs change = Assert.Single(changes);
            Assert.Equal(ActivityTimeChangeType.DurationResized, change.Type);
            Assert.Equal(new DateTime(2024, 1, 10, 9, 45, 0), change.UserSpecifiedTime);

            // Shrinking a 6 h bar on Friday by 10 px leaves 0.35 of Friday's 8 working hours (10:48).
            task.PreferredStartTime = task.StartTime = new DateTime(2024, 1, 12, 8, 0, 0);
            task.Effort = TimeSpan.FromHours(6);
            gantt.Dispatcher.RunPending();
            Drag(BarThumb(gantt, "TaskResizeThumb"), -10, 0);
            Assert.Equal(new DateTime(2024, 1, 12, 11, 0, 0), task.EndTime);
        }

        [Fact]
        public void DraggingTheProgressThumbSetsTheRoundedPercentOfTheBarUpToAHundred()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A");
            gantt.GanttChart.SetStartTime(Monday.Date);
            Thumb thumb = BarThumb(gantt, "ProgressPercentResizeThumb");
            double width = Find<GanttTaskItemBar>(gantt.TaskItemsControlHost)[0].OriginalWidth;

            Drag(thumb, width * 1.5, 0);
            Assert.Equal(100, model.Activities[0].ProgressPercent);
            Drag(thumb, -width * 0.667, 0);
            Assert.Equal(33, model.Activities[0].ProgressPercent);
        }

        [Fact]
        public void ABarDragChangesNothingWhenCancelledTooShortOrOnReadOnlyStarts()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A");
            GanttTaskItemBar bar = Find<GanttTaskItemBar>(gantt.TaskItemsControlHost)[0];
            ShiftAndConnectionTracker drag = ShiftAndConnectionTracker.Global;

            drag.StartTracking(bar, 0, 5);
            drag.MouseMovedTo(50, 0);
            Assert.False(drag.IsShifting);
            for (int move = 0; move < 5; move++)
            {
                drag.MouseMovedTo(50, 0);
            }
            Assert.True(drag.IsShifting);
            drag.EndTracking(true);

            gantt.IsStartTimesReadOnly = true;
            drag.StartTracking(bar, 0, 5);
            for (int move = 0; move < 6; move++)
            {
                drag.MouseMovedTo(50, 0);
            }
            Assert.False(drag.IsTracking);
            drag.EndTracking(false);

            Assert.Equal(Monday, model.Activities[0].StartTime);
        }

        // Nothing hit-tests here, so the drop target that the mouse would find is named directly.
        static void DrawLink(GanttTaskItemBar from, GanttTaskItemBar to)
        {
            ShiftAndConnectionTracker drag = ShiftAndConnectionTracker.Global;
            drag.StartTracking(from, 0, 5);
            for (int move = 0; move < 6; move++)
            {
                drag.MouseMovedTo(0, 10);
            }
            if (drag.IsConnecting)
            {
                drag.CurrentDropTarget = to;
            }
            drag.EndTracking(false);
        }

        [Fact]
        public void DrawingALinkBetweenBarsAddsAFinishToStartDependency()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A", "B");
            int linesAdded = 0;
            gantt.DependencyLineAdded += (s, e) => linesAdded++;
            List<GanttTaskItemBar> bars = Find<GanttTaskItemBar>(gantt.TaskItemsControlHost);

            DrawLink(bars[0], bars[1]);

            IActivityDependency link = Assert.Single(model.Dependencies);
            Assert.Same(model.Activities[0], link.FromActivity);
            Assert.Same(model.Activities[1], link.ToActivity);
            Assert.Equal(DependencyType.FinishToStart, link.Type);
            Assert.Equal(TimeSpan.Zero, link.Lag);
            Assert.Equal(new DateTime(2024, 1, 9, 8, 0, 0), model.Activities[1].StartTime);
            Assert.NotEqual(0, linesAdded);
        }

        [Fact]
        public void NoLinkIsDrawnWhenTheValidatorRefusesTheDropOrLinesAreReadOnly()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A", "B");
            List<GanttTaskItemBar> bars = Find<GanttTaskItemBar>(gantt.TaskItemsControlHost);
            List<NewDependencyAddScenarioType> asked = new List<NewDependencyAddScenarioType>();
            model.NewDependencyValidator = (f, t, s) => { asked.Add(s); return s != NewDependencyAddScenarioType.UserDragDrop; };

            DrawLink(bars[0], bars[1]);
            Assert.Equal(new[] { NewDependencyAddScenarioType.UserDragDrop }, asked);

            model.NewDependencyValidator = null;
            gantt.IsDepLinesReadOnly = true;
            DrawLink(bars[0], bars[1]);

            Assert.Empty(model.Dependencies);
        }

        [Fact]
        public void TheDeleteItemOfALinesMenuRemovesItsDependency()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A", "B");
            model.CreateNewDependency(model.Activities[0], model.Activities[1]);
            gantt.Dispatcher.RunPending();
            ContextMenu menu = null;
            gantt.BeforeContextMenu += (s, e) => menu = e.ContextMenu;
            int linesRemoved = 0;
            gantt.DependencyLineRemoved += (s, e) => linesRemoved++;

            Mouse(Find<GanttDependencyLine>(gantt.GanttChart)[0], "MouseMove", "MouseRightButtonDown", "MouseRightButtonUp");
            Assert.True(menu.IsOpen);
            Mouse((MenuItem)menu.Items[0], "MouseLeftButtonUp");

            Assert.Empty(model.Dependencies);
            Assert.False(menu.IsOpen);
            Assert.NotEqual(0, linesRemoved);
        }

        [Fact]
        public void HoveringABarHighlightsItsWholeDependencyChain()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A", "B", "C");
            gantt.HighlightBehavior = GanttHighlightBehavior.HighlightFullDependencyStackOnMouseOver;
            model.CreateNewDependency(model.Activities[0], model.Activities[1]);
            model.CreateNewDependency(model.Activities[1], model.Activities[2]);
            gantt.Dispatcher.RunPending();
            GanttTaskItemBar b = Find<GanttTaskItemBar>(gantt.TaskItemsControlHost).Single(bar => ((IActivityView)bar.Content).Activity == model.Activities[1]);

            Mouse(b, "MouseEnter");
            Assert.Equal(new[] { true, false, true }, gantt.ActivityViews.Cast<IActivityView>().Select(v => v.IsRelatedItemHighlighted));
            Assert.All(gantt.DependencyViews.Cast<IDependencyView>(), d => Assert.True(d.IsRelatedItemHighlighted));
            Mouse(b, "MouseLeave");
            Assert.DoesNotContain(true, gantt.ActivityViews.Cast<IActivityView>().Select(v => v.IsRelatedItemHighlighted));
        }

        [Fact]
        public void TheHeadersHideTheZoomSliderPickADateFormatAndHighlightTheHoveredColumn()
        {
            GanttControl gantt = new GanttControl { ItemsSource = new SimpleGanttModel(), HighlightBehavior = GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover };
            gantt.TimeScaleHeaders = new TimeScaleHeaderDefinitions(new TimeScaleHeaderDefinition { Type = TimeScaleType.Days, TextFormat = "dddd dd MMMM|ddd dd" });
            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();
            gantt.GanttChart.TimeUnitHighlightFill = new SolidColorBrush(Colors.Red);

            TimeSpanHeaders headers = gantt.GanttChart.GetChild<TimeSpanHeaders>();
            Assert.Equal(Visibility.Collapsed, Find<Slider>(headers)[0].Visibility);
            List<SmartDateTimeTextBlockGrid> cells = Find<SmartDateTimeTextBlockGrid>(headers);
            Assert.NotEmpty(cells);
            Assert.All(cells, cell => Assert.Equal(((DateTime)((TimeUnit)cell.DataContext).Tag).ToString("dddd dd MMMM"), Find<TextBlock>(cell)[0].Text));
            TimeUnit unit = (TimeUnit)cells[1].DataContext;
            GanttTimeUnitBackground column = Find<GanttTimeUnitBackground>(gantt.GanttChart).Single(b => b.TimeUnit == unit);
            Mouse((UIElement)cells[1].Parent, "MouseEnter");
            Assert.True(unit.IsHighlighted);
            Assert.Same(gantt.GanttChart.TimeUnitHighlightFill, column.Background);
            Mouse((UIElement)cells[1].Parent, "MouseLeave");
            Assert.False(unit.IsHighlighted);
            Assert.NotSame(gantt.GanttChart.TimeUnitHighlightFill, column.Background);
        }

        [Fact]
        public void ADependencyLineIsDrawnWithTheGanttsDependencyLineStroke()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A", "B");
            model.CreateNewDependency(model.Activities[0], model.Activities[1]);
            gantt.Dispatcher.RunPending();
            Path line = Find<Path>(Find<GanttDependencyLine>(gantt.GanttChart)[0])[0];

            Assert.Equal(Color.FromArgb(0xFF, 0x3A, 0x6E, 0xA5), ((SolidColorBrush)line.Stroke).Color);
            gantt.DependencyLineBarStroke = new SolidColorBrush(Colors.Red);
            Assert.Equal(Colors.Red, ((SolidColorBrush)line.Stroke).Color);
        }

        [Fact]
        public void ASpecialLineIsDrawnAtItsDateWithItsBrush()
        {
            GanttControl gantt = Show(new SimpleGanttModel(WorkTimeSchedule.Schedule8X5), "A");
            gantt.GanttChart.SetStartTime(Monday.Date);

            gantt.SpecialLineInfos.Add(new SpecialLineInfo { LineDateTime = new DateTime(2024, 1, 12), LineBrush = new SolidColorBrush(Colors.Red) });

            Rectangle line = Find<Rectangle>(gantt.GanttChart.GetChild<SpecialLines>()).Last();
            Assert.Equal(100, gantt.GanttChart.ConvertTimeToX(new DateTime(2024, 1, 12)));
            Assert.Equal(100, line.Margin.Left);
            Assert.Equal(Colors.Red, ((SolidColorBrush)line.Fill).Color);
        }

        [Fact]
        public void CustomRangesRejectAnEndBeforeTheStartAndShadeTheirSpans()
        {
            GanttControl gantt = Show(new SimpleGanttModel(WorkTimeSchedule.Schedule8X5), "A");
            gantt.GanttChart.SetStartTime(Monday.Date);
            Assert.Throws<ArgumentException>(() => new CustomRangeInfo(Monday, Monday.AddHours(-1), null));
            CustomRangesInfos ranges = new CustomRangesInfos();
            ranges.ProvideRepeatingCustomRanges += (s, e) => e.CustomRanges.Add(new CustomRangeInfo(e.ViewStartTime, e.ViewStartTime.AddDays(1), null));

            gantt.CustomChartBackgroundRanges = ranges;
            ranges.DiscreetCustomRanges.Add(new CustomRangeInfo(new DateTime(2024, 1, 9), new DateTime(2024, 1, 10, 12, 0, 0), null));

            GanttCustomRangeBackground[] shades = Find<GanttCustomRangeBackground>(gantt.GanttChart).ToArray();
            Assert.Equal(new[] { 25.0, 0.0 }, shades.Select(Canvas.GetLeft));
            Assert.Equal(new[] { 37.5, 25.0 }, shades.Select(r => r.Width));

            // A range that starts before the view and ends after it shades all of it.
            ranges.DiscreetCustomRanges.Add(new CustomRangeInfo(Monday.Date.AddDays(-1), gantt.GanttChart.ComputedEndTime.AddDays(1), null));
            shades = Find<GanttCustomRangeBackground>(gantt.GanttChart).ToArray();
            Assert.Equal(new[] { 25.0, -25.0, 0.0 }, shades.Select(Canvas.GetLeft));
        }

        [Fact]
        public void SelectingAnActivitySelectsItsRowAndRaisesSelectionChanged()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            Assert.Null(new GanttControl { ItemsSource = model }.SelectedActivities);
            GanttControl gantt = Show(model, "A", "B");
            IActivity b = model.Activities[1];
            int changes = 0;
            gantt.SelectionChanged += (s, e) => changes++;

            gantt.SelectedActivity = b;

            Assert.Equal(new[] { b }, gantt.SelectedActivities);
            Assert.Same(gantt.ActivityViews[b], gantt.GanttTable.SelectedItem);
            Assert.True(((GanttActivityView)gantt.ActivityViews[b]).IsSelected);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void AClickOnABarSelectsItsTaskCtrlClicksToggleAndNoSelectedActivityClearsThemAll()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A", "B", "C");
            gantt.SelectionMode = DataGridSelectionMode.Extended;
            List<GanttTaskItemBar> bars = Find<GanttTaskItemBar>(gantt.TaskItemsControlHost);

            Mouse(bars[0], "MouseLeftButtonDown");
            Keyboard.Modifiers = ModifierKeys.Control;
            try
            {
                Mouse(bars[2], "MouseLeftButtonDown");
                Assert.Equal(new[] { "A", "C" }, gantt.SelectedActivities.Select(a => a.ActivityName));
                Mouse(bars[0], "MouseLeftButtonDown");
                Assert.Equal(new[] { "C" }, gantt.SelectedActivities.Select(a => a.ActivityName));
                Mouse(bars[1], "MouseLeftButtonDown");
            }
            finally
            {
                Keyboard.Modifiers = ModifierKeys.None;
            }

            gantt.SelectedActivity = null;
            Assert.Empty(gantt.SelectedActivities);
            Assert.DoesNotContain(gantt.ActivityViews.Cast<GanttActivityView>(), v => v.IsSelected);
        }

        // Edits the cell of the given column in the selected row with a new time, then ends the edit.
        static void EditTime(GanttControl gantt, int column, DateTime time, bool commit)
        {
            GanttTable table = gantt.GanttTable;
            table.CurrentColumn = table.Columns[column];
            Assert.True(table.BeginEdit());
            gantt.Dispatcher.RunPending();
            DateTimePicker picker = (DateTimePicker)table.Columns[column].GetCellContent(table.SelectedItem);
            IActivity activity = ((IActivityView)table.SelectedItem).Activity;
            Assert.Equal(column == 2 ? activity.StartTime : activity.EndTime, picker.SelectedDateTime);
            picker.SelectedDateTime = time;
            Assert.True(commit ? table.CommitEdit() : table.CancelEdit());
        }

        [Fact]
        public void CommittingAStartCellSetsThePreferredStartAndRaisesActivityTimeChanged()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A");
            gantt.SelectedActivity = model.Activities[0];
            List<ActivityTimeChangedEventArgs> changes = new List<ActivityTimeChangedEventArgs>();
            gantt.ActivityTimeChanged += (s, e) => changes.Add(e);

            EditTime(gantt, 2, new DateTime(2024, 1, 10, 9, 0, 0), true);

            Assert.Equal(new DateTime(2024, 1, 10, 9, 0, 0), model.Activities[0].PreferredStartTime);
            ActivityTimeChangedEventArgs change = Assert.Single(changes);
            Assert.Equal(ActivityTimeChangeType.StartTimeChanged, change.Type);
            Assert.Equal(new DateTime(2024, 1, 10, 9, 0, 0), change.UserSpecifiedTime);
        }

        [Fact]
        public void ACancelledEditChangesNothingAndAnEndEditIsReportedAsAResize()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A");
            gantt.SelectedActivity = model.Activities[0];
            List<ActivityTimeChangedEventArgs> changes = new List<ActivityTimeChangedEventArgs>();
            gantt.ActivityTimeChanged += (s, e) => changes.Add(e);

            EditTime(gantt, 2, new DateTime(2024, 1, 10, 9, 0, 0), false);
            Assert.Empty(changes);
            EditTime(gantt, 3, new DateTime(2024, 1, 11, 12, 0, 0), true);

            Assert.Equal(Monday, model.Activities[0].PreferredStartTime);
            ActivityTimeChangedEventArgs change = Assert.Single(changes);
            Assert.Equal(ActivityTimeChangeType.DurationResized, change.Type);
            Assert.Equal(new DateTime(2024, 1, 11, 12, 0, 0), change.UserSpecifiedTime);
        }

        // Whether the Start, End, Effort and Progress % cells of the selected row begin an edit.
        static bool[] Editable(GanttTable table)
        {
            return new[] { 2, 3, 4, 5 }.Select(column =>
            {
                table.CurrentColumn = table.Columns[column];
                bool began = table.BeginEdit();
                table.Dispatcher.RunPending();
                table.CancelEdit();
                return began;
            }).ToArray();
        }

        [Fact]
        public void EachReadOnlySwitchKeepsItsTableCellsFromEditing()
        {
            GanttControl gantt = Show(new SimpleGanttModel(WorkTimeSchedule.Schedule8X5), "A");
            gantt.SelectedActivity = gantt.Model.Activities[0];

            gantt.IsStartTimesReadOnly = true;
            Assert.Equal(new[] { false, true, true, true }, Editable(gantt.GanttTable));
            gantt.IsStartTimesReadOnly = false;
            gantt.IsEffortReadOnly = true;
            Assert.Equal(new[] { true, false, false, true }, Editable(gantt.GanttTable));
            gantt.IsEffortReadOnly = false;
            gantt.IsProgressPercentReadOnly = true;
            Assert.Equal(new[] { true, true, true, false }, Editable(gantt.GanttTable));
        }

        [Fact]
        public void TypingIDsInAPredecessorsCellLinksTheTasksAndShowsTheNormalisedText()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A", "B", "C");
            IActivity a = model.Activities[0], b = model.Activities[1], c = model.Activities[2];
            GanttTable table = gantt.GanttTable;
            gantt.SelectedActivity = c;
            table.CurrentColumn = table.Columns[7];

            Assert.True(table.BeginEdit());
            ((TextBox)table.Columns[7].GetCellContent(table.SelectedItem)).Text = a.ID + ", " + b.ID + "SS+2, " + c.ID + ", 999999";
            Assert.True(table.CommitEdit());

            Assert.Equal(new[] { a, b }, model.Dependencies.Select(d => d.FromActivity));
            Assert.All(model.Dependencies, d => Assert.Same(c, d.ToActivity));
            Assert.Equal(new DateTime(2024, 1, 9, 8, 0, 0), c.StartTime);
            Assert.Equal(a.ID + "," + b.ID + "SS+2", ((TextBlock)table.Columns[7].GetCellContent(table.SelectedItem)).Text);
        }

        [Fact]
        public void BeforeContextMenuAddsToTheBarMenuOrCancelsIt()
        {
            GanttControl gantt = Show(new SimpleGanttModel(WorkTimeSchedule.Schedule8X5), "A");
            GanttTaskItemBar bar = Find<GanttTaskItemBar>(gantt.TaskItemsControlHost)[0];
            MenuItem own = new MenuItem { Header = "Own" };
            BeforeContextMenuEventArgs shown = null;
            gantt.BeforeContextMenu += (s, e) =>
            {
                shown = e;
                if (e.ContextMenuType == ContextMenuType.GanttControlTaskBar && !e.ContextMenu.Items.Contains(own))
                {
                    e.ContextMenu.Items.Add(own);
                }
            };

            Mouse(bar, "MouseMove", "MouseRightButtonDown", "MouseRightButtonUp");
            Assert.True(shown.ContextMenu.IsOpen);
            Assert.Same(bar, shown.Context);
            Assert.Equal(new object[] { "Convert to Milestone", "Own" }, shown.ContextMenu.Items.Cast<MenuItem>().Select(i => i.Header));

            shown.ContextMenu.IsOpen = false;
            gantt.BeforeContextMenu += (s, e) => e.Cancel = true;
            Mouse(bar, "MouseMove", "MouseRightButtonDown", "MouseRightButtonUp");
            Assert.False(shown.ContextMenu.IsOpen);
        }

        [Fact]
        public void TheBarMenuNeedsAMoveBeforeThePressAndItsItemMakesAMilestone()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            GanttControl gantt = Show(model, "A");
            GanttTaskItemBar bar = Find<GanttTaskItemBar>(gantt.TaskItemsControlHost)[0];
            ContextMenu menu = null;
            gantt.BeforeContextMenu += (s, e) => menu = e.ContextMenu;

            Mouse(bar, "MouseRightButtonDown", "MouseRightButtonUp");
            Assert.Null(menu);
            Mouse(bar, "MouseMove", "MouseRightButtonDown", "MouseRightButtonUp");
            Mouse((MenuItem)menu.Items[0], "MouseLeftButtonUp");

            Assert.True(model.Activities[0].IsMilestone);
        }
    }
}

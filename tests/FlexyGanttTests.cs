using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class FlexyGanttTests
    {
        public class Job
        {
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
        }

        public class Team
        {
            public ObservableCollection<Job> Jobs { get; set; }
            public ObservableCollection<Team> Subs { get; set; }
        }

        public class Link
        {
            public Team FromRow { get; set; }
            public Team ToRow { get; set; }
            public Job From { get; set; }
            public Job To { get; set; }
            public DependencyType Type { get; set; }
        }

        private static readonly DateTime Monday = new DateTime(2024, 1, 8);

        private static Job At(double fromHour, double toHour)
        {
            return new Job { Start = Monday.AddHours(fromHour), End = Monday.AddHours(toHour) };
        }

        /// <summary>Binds rows to Team.Jobs and bars to Job.Start/End, as an app does, and shows the gantt.</summary>
        private static FlexyGantt Show(FlexyGantt gantt, params Team[] teams)
        {
            gantt.TaskListBinding = new Binding("Jobs");
            gantt.TaskStartTimeBinding = new Binding("Start") { Mode = BindingMode.TwoWay };
            gantt.TaskEndTimeBinding = new Binding("End") { Mode = BindingMode.TwoWay };
            gantt.ItemsSource = teams;
            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();
            return gantt;
        }

        private static List<T> Find<T>(DependencyObject root) where T : UIElement
        {
            List<T> found = new List<T>();
            root.GetChildren(ref found, false, false);
            return found;
        }

        [Fact]
        public void ShowsEachItemAsARowWithItsTaskBars()
        {
            Team alpha = new Team { Jobs = new ObservableCollection<Job> { At(8, 12), At(10, 14) } };

            FlexyGantt gantt = Show(new FlexyGantt(), alpha);

            IFlexyNodeData row = Assert.Single(gantt.FlatTreeItemsSource);
            Assert.Same(alpha, row.Data);
            List<TasksListControl> chartRows = Find<TasksListControl>(gantt);
            Assert.NotEmpty(chartRows);
            Assert.All(chartRows, r => Assert.Same(row, r.DataContext));
            Assert.All(chartRows, r => Assert.Equal(new[] { Monday.AddHours(8), Monday.AddHours(10) }, Find<TaskItemControl>(r).Select(b => b.StartTime)));
        }

        [Fact]
        public void FlattensTheTreeInDisplayOrderAndFollowsCollapsing()
        {
            Team beta = new Team { Jobs = new ObservableCollection<Job>() };
            Team alpha = new Team { Jobs = new ObservableCollection<Job>(), Subs = new ObservableCollection<Team> { beta } };
            FlexyGantt gantt = new FlexyGantt { ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("Subs") } };

            Show(gantt, alpha);

            Assert.Equal(new object[] { alpha, beta }, gantt.FlatTreeItemsSource.Select(n => n.Data));
            Assert.Equal(new[] { 0, 1 }, gantt.FlatTreeItemsSource.Select(n => n.Level));
            Assert.Equal(new[] { true, false }, gantt.FlatTreeItemsSource.Select(n => n.IsParentType));
            Assert.Equal(new[] { 0, 1 }, gantt.FlatTreeItemsSource.Select(n => n.DisplayIndex));
            gantt.FlexyTree.CollapseAll();
            Assert.Equal(new object[] { alpha }, gantt.FlatTreeItemsSource.Select(n => n.Data));
            gantt.FlexyTree.ExpandRealizedNodes();
            Assert.Equal(new object[] { alpha, beta }, gantt.FlatTreeItemsSource.Select(n => n.Data));
        }

        [Fact]
        public void ACustomListTemplateShowsTheItemsInAFlexyTable()
        {
            Team alpha = new Team { Jobs = new ObservableCollection<Job>() };
            Team beta = new Team { Jobs = new ObservableCollection<Job>() };
            FlexyGantt gantt = new FlexyGantt
            {
                CustomSourceListViewTemplate = (ControlTemplate)XamlReader.Load("<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' "
                    + "xmlns:flexy='clr-namespace:MelleRa.Windows.Controls.FlexyGantt;assembly=MelleRa.GanttControls'><flexy:FlexyTable /></ControlTemplate>")
            };
            int created = 0;
            gantt.FlexyTableCreated += (sender, e) => created++;

            Show(gantt, alpha, beta);

            Assert.Equal(1, created);
            Assert.Same(gantt.FlatTreeItemsSource, gantt.FlexyTable.ItemsSource);
            Assert.Equal(new object[] { alpha, beta }, gantt.FlatTreeItemsSource.Select(n => n.Data));
            Assert.Equal(0, gantt.FlexyTree.Opacity);

            // The rows follow a replaced and a moved item of an observable source.
            Team gamma = new Team { Jobs = new ObservableCollection<Job>() };
            ObservableCollection<Team> teams = new ObservableCollection<Team> { alpha, beta };
            gantt.ItemsSource = teams;
            teams[0] = gamma;
            teams.Move(0, 1);
            Assert.Equal(new object[] { beta, gamma }, gantt.FlatTreeItemsSource.Select(n => n.Data));
        }

        [Fact]
        public void ValidatesMovedTimesThroughTheTaskTimeChangingHook()
        {
            FlexyGantt gantt = new FlexyGantt();
            Job job = new Job();
            DateTime start, end;

            gantt.ConvertToValidTimes(job, new DateTime(2024, 1, 8, 9, 20, 0), TimeSpan.FromHours(2), out start, out end, TaskTimeChangingType.Move);
            Assert.Equal(new DateTime(2024, 1, 8, 9, 20, 0), start);
            Assert.Equal(new DateTime(2024, 1, 8, 11, 20, 0), end);

            TimesChangingEventArgs seen = null;
            gantt.TaskTimeChanging += (sender, e) =>
            {
                seen = e;
                e.StartTime = e.StartTime.Date.AddHours(e.StartTime.Hour);
            };
            gantt.ConvertToValidTimes(job, new DateTime(2024, 1, 8, 9, 20, 0), TimeSpan.FromHours(2), out start, out end, TaskTimeChangingType.Move);
            Assert.Equal(new DateTime(2024, 1, 8, 9, 0, 0), start);
            Assert.Equal(new DateTime(2024, 1, 8, 11, 20, 0), end);
            Assert.Same(job, seen.DataSource);
            Assert.Equal(TaskTimeChangingType.Move, seen.Type);
        }

        [Fact]
        public void DraggingABarSidewaysWritesItsDataAndRaisesTaskTimeChanged()
        {
            Job job = At(9, 11);
            FlexyGantt gantt = Show(new FlexyGantt(), new Team { Jobs = new ObservableCollection<Job> { job } });
            TimesChangeEventArgs changed = null;
            gantt.TaskTimeChanged += (sender, e) => changed = e;
            ShiftTracker tracker = ShiftTracker.Global;

            // Two days at the default 25 px a day.
            tracker.StartTracking(Find<TaskItemControl>(gantt)[0], 5, 5);
            tracker.MouseMovedTo(50, 0);
            tracker.EndTracking(false);

            Assert.Equal(Monday.AddDays(2).AddHours(9), job.Start);
            Assert.Equal(Monday.AddDays(2).AddHours(11), job.End);
            Assert.Same(job, changed.DataSource);
            Assert.Equal(Monday.AddDays(2).AddHours(9), changed.StartTime);
            Assert.Equal(TaskTimeChangingType.Move, changed.Type);

            gantt.IsStartTimesReadOnly = true;
            tracker.StartTracking(Find<TaskItemControl>(gantt)[0], 5, 5);
            tracker.MouseMovedTo(50, 0);
            tracker.EndTracking(false);
            Assert.Equal(Monday.AddDays(2).AddHours(9), job.Start);
        }

        [Fact]
        public void StacksOverlappingBarsOfARowIntoLanes()
        {
            Team alpha = new Team { Jobs = new ObservableCollection<Job> { At(8, 12), At(10, 14), At(12, 16) } };
            FlexyGantt gantt = new FlexyGantt { OverlappedTasksRenderingOptimization = OverlappedTasksRenderingOptimization.ShrinkHeight };

            Show(gantt, alpha);

            Assert.Equal(2, gantt.FlatTreeItemsSource[0].MaxOverlappingBlocksRowCount);
            TasksListControl row = Find<TasksListControl>(gantt)[0];
            double lane = (row.Height - 2 * TaskItemControl.MarginForBars) / 2;
            List<TaskItemControl> bars = Find<TaskItemControl>(row);
            Assert.Equal(alpha.Jobs, bars.Select(b => b.DataContext));
            Assert.Equal(new[] { 0.0, lane, 0.0 }, bars.Select(b => b.CanvasTop - TaskItemControl.MarginForBars));
            Assert.All(bars, b => Assert.Equal(lane, b.InternalHeight));
        }

        [Fact]
        public void DraggingABarVerticallyRaisesTheDragEventsAndMovesNoData()
        {
            Job job = At(8, 12);
            Team alpha = new Team { Jobs = new ObservableCollection<Job> { job } };
            FlexyGantt gantt = Show(new FlexyGantt(), alpha, new Team { Jobs = new ObservableCollection<Job>() });
            ShiftTracker tracker = ShiftTracker.Global;
            List<string> seen = new List<string>();
            bool cancelDrag = false;
            EventHandler<CancelEventArgs> begin = (sender, e) => { seen.Add("begin"); e.Cancel = cancelDrag; };
            EventHandler over = (sender, e) => seen.Add("over " + (tracker.CurrentDropRow == null));
            EventHandler<CancelEventArgs> drop = (sender, e) => seen.Add("drop " + e.Cancel + " " + (tracker.TrackingTaskItemControl.DataContext == job));
            tracker.IncludeVerticalMovingSupport = true;
            tracker.BeginVerticalDrag += begin;
            tracker.VerticalDragOver += over;
            tracker.VerticalDragDrop += drop;
            try
            {
                // The first five moves only let the gesture settle.
                tracker.StartTracking(Find<TaskItemControl>(gantt)[0], 5, 5);
                for (int i = 0; i < 6; i++)
                {
                    tracker.MouseMovedTo(0, 20);
                }
                tracker.EndTracking(false);
                Assert.Equal(new[] { "begin", "over True", "drop False True" }, seen);
                Assert.Equal(new[] { job }, alpha.Jobs);

                seen.Clear();
                cancelDrag = true;
                tracker.StartTracking(Find<TaskItemControl>(gantt)[0], 5, 5);
                for (int i = 0; i < 6; i++)
                {
                    tracker.MouseMovedTo(0, 20);
                }
                tracker.EndTracking(false);
                Assert.Equal(new[] { "begin" }, seen);
            }
            finally
            {
                tracker.IncludeVerticalMovingSupport = false;
                tracker.BeginVerticalDrag -= begin;
                tracker.VerticalDragOver -= over;
                tracker.VerticalDragDrop -= drop;
            }
        }

        [Fact]
        public void DrawsADependencyBetweenTheRowsOfItsTasks()
        {
            Job job1 = At(8, 12);
            Job job2 = At(13, 15);
            Team beta = new Team { Jobs = new ObservableCollection<Job> { job2 } };
            Team alpha = new Team { Jobs = new ObservableCollection<Job> { job1 }, Subs = new ObservableCollection<Team> { beta } };
            FlexyGantt gantt = new FlexyGantt
            {
                ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("Subs") },
                ParentTaskListBinding = new Binding("Jobs"),
                DependencyLineStartRowItemBinding = new Binding("FromRow"),
                DependencyLineEndRowItemBinding = new Binding("ToRow"),
                DependencyLineStartItemBinding = new Binding("From"),
                DependencyLineEndItemBinding = new Binding("To"),
                DependencyLineTypeBinding = new Binding("Type"),
                DependencyListSource = new[] { new Link { FromRow = alpha, ToRow = beta, From = job1, To = job2, Type = DependencyType.FinishToStart } }
            };

            Show(gantt, alpha);

            FGDependencyView view = (FGDependencyView)Assert.Single(gantt.DependencyViews);
            Assert.Equal(0, view.StartRowIndex);
            Assert.Equal(1, view.EndRowIndex);
            Assert.Equal(job1.End, view.StartTime);
            Assert.Equal(job2.Start, view.EndTime);
            Assert.Contains(Find<GanttDependencyLine>(gantt), l => l.DataContext == view);
            gantt.FlexyTree.CollapseAll();
            Assert.Equal(-1, view.EndRowIndex);
        }

        [Fact]
        public void HidesTheDependencyOfCollapsedRowsAndBringsItBackOnExpanding()
        {
            Job job1 = At(8, 12);
            Job job2 = At(13, 15);
            Team beta = new Team { Jobs = new ObservableCollection<Job> { job1 } };
            Team gamma = new Team { Jobs = new ObservableCollection<Job> { job2 } };
            Team alpha = new Team { Jobs = new ObservableCollection<Job>(), Subs = new ObservableCollection<Team> { beta, gamma } };
            ObservableCollection<Link> links = new ObservableCollection<Link> { new Link { FromRow = beta, ToRow = gamma, From = job1, To = job2, Type = DependencyType.FinishToStart } };
            FlexyGantt gantt = new FlexyGantt
            {
                ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("Subs") },
                DependencyLineStartRowItemBinding = new Binding("FromRow"),
                DependencyLineEndRowItemBinding = new Binding("ToRow"),
                DependencyLineStartItemBinding = new Binding("From"),
                DependencyLineEndItemBinding = new Binding("To"),
                DependencyLineTypeBinding = new Binding("Type"),
                DependencyListSource = links
            };
            Show(gantt, alpha);

            gantt.FlexyTree.CollapseAll();
            gantt.Dispatcher.RunPending();
            Assert.Empty(Find<GanttDependencyLine>(gantt));
            gantt.FlexyTree.ExpandRealizedNodes();
            gantt.Dispatcher.RunPending();

            Assert.Equal(new[] { 0, 1, 2 }, gantt.FlatTreeItemsSource.Select(n => n.DisplayIndex));
            FGDependencyView view = (FGDependencyView)Assert.Single(gantt.DependencyViews);
            Assert.Contains(Find<GanttDependencyLine>(gantt), l => l.DataContext == view);

            // A replaced link gets a view of its own; a link removed while its rows are hidden
            // does not come back with them.
            links[0] = new Link { FromRow = gamma, ToRow = beta, From = job2, To = job1, Type = DependencyType.StartToStart };
            Assert.Same(links[0], Assert.Single(gantt.DependencyViews).DataSource);
            gantt.FlexyTree.CollapseAll();
            links.RemoveAt(0);
            gantt.FlexyTree.ExpandRealizedNodes();
            gantt.Dispatcher.RunPending();
            Assert.Empty(gantt.DependencyViews);
            Assert.Empty(Find<GanttDependencyLine>(gantt));
        }

        [Fact]
        public void ShowsOnlyTasksInsideTheVisibleTimeRangeOverTheRowBackground()
        {
            Job before = new Job { Start = new DateTime(2024, 1, 2), End = new DateTime(2024, 1, 3) };
            Job across = new Job { Start = new DateTime(2024, 1, 7), End = new DateTime(2024, 1, 9) };
            Job unset = new Job { End = new DateTime(2024, 1, 9) };
            ControlTemplate shade = (ControlTemplate)XamlReader.Load("<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><TextBlock Text='Shade' /></ControlTemplate>");
            FlexyGantt gantt = Show(new FlexyGantt { UseTimeRangeFilteredTasksInRows = true, TasksListRowBackgroundTemplate = shade }, new Team { Jobs = new ObservableCollection<Job> { before, across, unset } });

            // 300 px at 75 px a day around Wednesday: Mon 01-08 to Fri 01-12.
            gantt.BaseTimeUnitWidth = 75;
            gantt.GanttChart.ViewWidth = 300;
            gantt.GanttChart.AnchorTime = new DateTime(2024, 1, 10);

            Assert.Equal(new DateTime(2024, 1, 8), gantt.GanttChart.ComputedStartTime);
            Assert.Equal(new DateTime(2024, 1, 12), gantt.GanttChart.ComputedEndTime);
            TasksListControl row = Find<TasksListControl>(gantt)[0];
            Assert.Equal(new[] { across }, row.Items);
            gantt.Dispatcher.RunPending();
            Assert.All(Find<TasksListControl>(gantt), r => Assert.Contains(Find<TextBlock>(r), t => t.Text == "Shade"));

            gantt.FilterTasksByTimeRange += (sender, e) => e.FilteredList = new[] { before };
            gantt.GanttChart.AnchorTime = new DateTime(2024, 1, 11);
            Assert.Equal(new[] { before }, row.Items);
            ((Team)gantt.FlatTreeItemsSource[0].Data).Jobs.Add(new Job { Start = new DateTime(2024, 1, 10), End = new DateTime(2024, 1, 11) });
            Assert.Equal(new[] { before }, row.Items);
        }
    }
}

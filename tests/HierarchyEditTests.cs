using System;
using System.Collections.Generic;
using System.Linq;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class HierarchyEditTests
    {
        static readonly DateTime Monday = new DateTime(2024, 1, 8, 8, 0, 0);

        [Fact]
        public void IndentsOutdentsAndRemovesRows()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = model.CreateNewActivity(null);
            IActivity b = model.CreateNewActivity(null);
            model.CreateNewDependency(a, b);
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = model;

            gantt.Indent(gantt.ActivityViews[1]);

            Assert.Equal(new[] { b }, a.ChildActivities);
            Assert.Equal(1, gantt.ActivityViews[1].IndentLevel);
            Assert.Empty(model.Dependencies);

            gantt.Outdent(gantt.ActivityViews[1]);

            Assert.Equal(new[] { a, b }, model.Activities);
            Assert.Equal(0, gantt.ActivityViews[1].IndentLevel);

            gantt.Indent(gantt.ActivityViews[1]);
            List<IActivity> removed = gantt.RemoveActivity(a.ID);

            Assert.Equal(new[] { a, b }, removed);
            Assert.Empty(gantt.ActivityViews);
            Assert.Empty(model.Activities);
        }

        [Fact]
        public void IndentNeedsAnEarlierRowAtTheSameLevelWhoseFinishDependsOnNoOther()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = model.CreateNewActivity(null);
            IActivity child = a.CreateNewChildActivity(null);
            IActivity x = model.CreateNewActivity(null);
            IActivity b = model.CreateNewActivity(null);
            model.CreateNewDependency(a, x, DependencyType.FinishToFinish, TimeSpan.Zero);
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = model;

            gantt.Indent(gantt.ActivityViews[0]);
            gantt.Indent(gantt.ActivityViews[1]);
            gantt.Indent(gantt.ActivityViews[3]);

            Assert.Equal(new[] { a, x, b }, model.Activities);
            Assert.Equal(new[] { child }, a.ChildActivities);

            gantt.Indent(gantt.ActivityViews[2]);

            Assert.Equal(new[] { child, x }, a.ChildActivities);
        }

        [Fact]
        public void OutdentStepsUpOneLevelAndAdoptsTheFollowingSiblings()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = model.CreateNewActivity(null);
            IActivity b = a.CreateNewChildActivity(null);
            IActivity c = b.CreateNewChildActivity(null);
            IActivity d = b.CreateNewChildActivity(null);
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = model;

            gantt.Outdent(gantt.ActivityViews[2]);

            Assert.Equal(new[] { b, c }, a.ChildActivities);
            Assert.Equal(new[] { d }, c.ChildActivities);
            Assert.Empty(b.ChildActivities);
            Assert.Equal(new[] { 0, 1, 1, 2 }, gantt.ActivityViews.Select(v => v.IndentLevel));
        }

        [Fact]
        public void RemovingRenumbersSortOrdersAndAnUnknownIdThrows()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = model.CreateNewActivity(null);
            IActivity b = model.CreateNewActivity(null);
            IActivity c = model.CreateNewActivity(null);
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = model;

            gantt.RemoveActivity(b.ID);

            Assert.Equal(new[] { 1, 2 }, new[] { a.SortOrder, c.SortOrder });
            Assert.Throws<Exception>(() => gantt.RemoveActivity(b.ID));
        }

        [Fact]
        public void CollapseAllAndExpandAllReachEveryLevel()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = model.CreateNewActivity(null);
            a.CreateNewChildActivity(null).CreateNewChildActivity(null);
            model.CreateNewActivity(null);
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = model;

            gantt.CollapseAll();
            Assert.Equal(2, gantt.ActivityViews.Count);

            gantt.ExpandAll();
            Assert.Equal(4, gantt.ActivityViews.Count);
        }

        public class Row
        {
            public int ID { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void AddNewItemPutsTheAppsObjectIntoTheBoundListAndARowIntoTheView()
        {
            List<Row> rows = new List<Row> { new Row { ID = 1, Name = "A" } };
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = rows;
            Row added = new Row { ID = 2, Name = "B" };

            IActivity activity = gantt.AddNewItem(added);

            Assert.Same(added, rows[1]);
            Assert.Equal("B", activity.ActivityName);
            Assert.Equal(new[] { "A", "B" }, gantt.ActivityViews.Select(v => v.Activity.ActivityName));
            gantt.ItemsSource = rows.Where(r => true);
            Assert.Throws<NotSupportedException>(() => gantt.AddNewItem(new Row { ID = 3 }));
        }

        [Fact]
        public void FilterKeepsTheTasksTheCallbackAcceptsAndTheirParents()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity p = model.CreateNewActivity(null);
            IActivity c1 = p.CreateNewChildActivity(null);
            IActivity c2 = p.CreateNewChildActivity(null);
            c1.ActivityName = "C1";
            c2.ActivityName = "C2";
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = model;
            gantt.FilterActivites = a => a.ActivityName == "C2";

            gantt.Filter();

            Assert.Equal(new[] { p, c2 }, gantt.ActivityViews.Select(v => v.Activity));
            gantt.ResetFilters();
            Assert.Equal(3, gantt.ActivityViews.Count);
        }

        [Fact]
        public void ABoundModelIsFilteredWhenBuiltAndAParentGoesWithAllItsChildren()
        {
            GanttControl gantt = new GanttControl();
            gantt.FilterActivites = a => a.ActivityName != "A";

            gantt.ItemsSource = new List<Row> { new Row { ID = 1, Name = "A" }, new Row { ID = 2, Name = "B" } };

            Assert.Equal(new[] { "B" }, gantt.ActivityViews.Select(v => v.Activity.ActivityName));
            gantt.FilterActivites = a => a.ActivityName == "B";
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            model.CreateNewActivity(null).CreateNewChildActivity(null).ActivityName = "A";
            gantt.ItemsSource = model;
            Assert.Equal(2, gantt.ActivityViews.Count);
            gantt.Filter();
            Assert.Empty(gantt.ActivityViews);
        }

        [Fact]
        public void ConvertsATaskToAMilestoneAndBackByOneUnitOfTheInnermostHeader()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity task = model.CreateNewActivity(null);
            task.Effort = TimeSpan.FromHours(8);
            task.PreferredStartTime = task.StartTime = Monday;
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = model;

            GanttActivityView.ConvertToMilestone(task);
            Assert.Equal(TimeSpan.Zero, task.Effort);
            Assert.True(task.IsMilestone);

            GanttActivityView.ConvertToNormalTask(task, gantt);
            Assert.Equal(TimeSpan.FromHours(8), task.Effort);
            Assert.Equal(new DateTime(2024, 1, 8, 16, 0, 0), task.EndTime);

            GanttActivityView.ConvertToMilestone(task);
            gantt.TimeScaleHeaders.Clear();
            GanttActivityView.ConvertToNormalTask(task, gantt);
            Assert.True(task.IsMilestone);
        }
    }
}

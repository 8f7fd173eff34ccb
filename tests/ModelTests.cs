using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using Xunit;
using static MelleRa.GanttControls.Tests.Tasks;

namespace MelleRa.GanttControls.Tests
{
    public class ModelTests
    {
        [Fact]
        public void BuildsAHierarchyNumbersItDepthFirstAndRemovesASubtree()
        {
            SimpleGanttModel model = new SimpleGanttModel();
            IActivity parent = model.CreateNewActivity(null);
            IActivity first = parent.CreateNewChildActivity(null);
            IActivity grandChild = first.CreateNewChildActivity(null);
            IActivity second = parent.CreateNewChildActivity(null);
            List<IActivity> removed = new List<IActivity>();
            model.ActivityRemoved += (s, e) => removed.Add(e.Activity);

            model.UpdateSortOrders();
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { parent, first, grandChild, second }.Select(a => a.SortOrder));
            Assert.Equal(4, model.ActivitiesCount);

            model.RemoveActivity(parent, first);
            Assert.Equal(2, model.ActivitiesCount);
            Assert.Null(model[first.ID]);
            Assert.Null(model[grandChild.ID]);
            Assert.Equal(new[] { first }, removed);
        }

        [Fact]
        public void RemovingASummaryDropsTheLinksOfItsChildrenAndTheSuccessorReturns()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity parent = model.CreateNewActivity(null);
            IActivity child = NewTask(model, parent, Jan(8, 8), 16);
            IActivity successor = NewTask(model, null, Jan(8, 8), 8);
            model.CreateNewDependency(child, successor);
            Assert.Equal(Jan(10, 8), successor.StartTime);

            model.RemoveActivity(null, parent);

            Assert.Empty(model.Dependencies);
            Assert.Equal(Jan(8, 8), successor.StartTime);
        }

        [Fact]
        public void ADuplicateIdOrAForeignActivityIsRefused()
        {
            SimpleGanttModel model = new SimpleGanttModel();
            IActivity existing = model.CreateNewActivity(null);
            SimpleActivity twin = new SimpleActivity(model);
            twin.ID = existing.ID;

            Exception error = Assert.Throws<Exception>(() => model.CreateNewActivity(twin));
            Assert.Contains("same as another activity", error.Message);
            Assert.Throws<NotSupportedException>(() => model.CreateNewActivity("not an activity"));
            Assert.Equal(1, model.ActivitiesCount);
        }

        [Fact]
        public void SummaryRollsUpTimesEffortAndProgress()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity parent = model.CreateNewActivity(null);
            IActivity c1 = NewTask(model, parent, Jan(8, 8), 8);
            IActivity c2 = NewTask(model, parent, Jan(10, 8), 8);

            c1.ProgressPercent = 100;

            Assert.Equal(Jan(8, 8), parent.StartTime);
            Assert.Equal(Jan(10, 16), parent.EndTime);
            Assert.Equal(TimeSpan.FromHours(24), parent.Effort);
            Assert.Equal(TimeSpan.FromHours(16), parent.CumulativeEffort);
            Assert.Equal(50, parent.ProgressPercent);
            c2.ShiftForwardTo(Jan(11, 10));
            Assert.Equal(Jan(12, 10), parent.EndTime);
            parent.IsExpanded = false;
            Assert.False(c1.IsVisible);

            parent.ChildActivities.Clear();
            Assert.Equal(0, parent.ProgressPercent);
            Assert.Null(model[c1.ID]);
            Assert.Equal(1, model.ActivitiesCount);

            // An activity of the application's own IActivity type rolls up too.
            IActivity own = DispatchProxy.Create<IActivity, OwnActivity>();
            own.StartTime = Jan(9, 8);
            own.EndTime = Jan(9, 16);
            ((OwnActivity)(object)own).Values["ChildActivities"] = new ActivitiesCollection(own, model);
            parent.ChildActivities.Add(own);
            Assert.Equal(new[] { Jan(9, 8), Jan(9, 16) }, new[] { parent.StartTime, parent.EndTime });
        }

        /// <summary>An IActivity that is no BaseActivity: it keeps what is set and gives defaults.</summary>
        public class OwnActivity : DispatchProxy
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name.StartsWith("set_"))
                    Values[method.Name.Substring(4)] = args[0];
                else if (method.Name.StartsWith("get_") && Values.ContainsKey(method.Name.Substring(4)))
                    return Values[method.Name.Substring(4)];
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        [Fact]
        public void DelayUpdatesDefersTheRollUpAndTheSwitchTurnsItOff()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity parent = model.CreateNewActivity(null);
            IActivity child = NewTask(model, parent, Jan(8, 8), 8);

            using (new DelayUpdates())
            {
                child.PreferredStartTime = child.StartTime = Jan(10, 8);
                Assert.Equal(Jan(8, 8), parent.StartTime);
            }
            Assert.Equal(Jan(10, 8), parent.StartTime);

            SimpleGanttModel manual = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            manual.AutoCalculateSummaryTaskTimes = false;
            IActivity summary = NewTask(manual, null, Jan(8, 8), 4);
            NewTask(manual, summary, Jan(10, 8), 8);
            Assert.Equal(Jan(8, 8), summary.StartTime);
            Assert.Equal(Jan(8, 12), summary.EndTime);
        }

        [Fact]
        public void CriticalPathFollowsTheLinkToTheLastTask()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = NewTask(model, null, Jan(8, 8), 16);
            IActivity b = NewTask(model, null, Jan(8, 8), 8);
            NewTask(model, null, Jan(8, 8), 8);
            model.CreateNewDependency(a, b);

            Assert.Equal(new[] { a, b }, model.GetCriticalActivities(TimeSpan.Zero));
        }

        [Fact]
        public void SlackKeepsAPredecessorOffTheCriticalPathUnlessTheBufferCoversIt()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity early = NewTask(model, null, Jan(8, 8), 8);
            IActivity last = NewTask(model, null, Jan(10, 8), 8);
            IActivity parent = model.CreateNewActivity(null);
            IActivity starter = NewTask(model, parent, Jan(8, 8), 4);
            IActivity idle = NewTask(model, parent, Jan(8, 8), 8);
            model.CreateNewDependency(early, last);
            model.CreateNewDependency(starter, last, DependencyType.StartToStart, TimeSpan.FromHours(16));

            List<IActivity> critical = model.GetCriticalActivities(TimeSpan.Zero);

            Assert.Equal(Jan(10, 8), last.StartTime);
            Assert.Equal(new[] { last, parent, starter }, critical);
            Assert.DoesNotContain(idle, critical);
            Assert.Contains(early, model.GetCriticalActivities(TimeSpan.FromHours(16)));
        }

        [Fact]
        public void HandlersOverrideTheStartAndTheEffort()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity task = NewTask(model, null, Jan(8, 8), 8);
            model.BeforeStartTimeChanging += (s, e) => e.NewStartTime = e.NewStartTime.Date.AddHours(8);
            model.BeforeEffortChanging += (s, e) => e.NewEffort = e.NewEffort > TimeSpan.FromHours(40) ? TimeSpan.FromHours(40) : e.NewEffort;

            task.PreferredStartTime = task.StartTime = Jan(9, 13);
            task.Effort = TimeSpan.FromHours(60);

            Assert.Equal(Jan(9, 8), task.StartTime);
            Assert.Equal(TimeSpan.FromHours(40), task.Effort);
        }

        [Fact]
        public void SwitchesRelaxTheDependencyRules()
        {
            SimpleGanttModel loose = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            loose.EnforceDependencyConstraints = false;
            loose.LagStringUnitsInHours = 8;
            IActivity a = NewTask(loose, null, Jan(8, 8), 16);
            IActivity b = NewTask(loose, null, Jan(8, 8), 8);
            loose.CreateNewDependency(a, b, DependencyType.FinishToStart, TimeSpan.FromHours(16));
            Assert.Equal(Jan(8, 8), b.StartTime);
            Assert.Equal(a.ID + "+2", b.PredecessorIndexString);

            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            model.CanShiftInProgressTasks = false;
            IActivity c = NewTask(model, null, Jan(8, 8), 16);
            IActivity started = NewTask(model, null, Jan(8, 8), 8);
            started.ProgressPercent = 10;
            model.CreateNewDependency(c, started);
            Assert.Equal(Jan(8, 8), started.StartTime);

            IActivity free = model.CreateNewActivity(null);
            model.NewDependencyValidator = (from, to, how) => how != NewDependencyAddScenarioType.UserDragDrop;
            Assert.False(model.CanAddNewDependency(c, free, NewDependencyAddScenarioType.UserDragDrop));
            Assert.True(model.CanAddNewDependency(c, free));
            model.ValidateDependencySetting = false;
            Assert.True(model.CanAddNewDependency(c, c, NewDependencyAddScenarioType.UserDragDrop));
        }
    }
}

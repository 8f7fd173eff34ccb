using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using Xunit;
using static MelleRa.GanttControls.Tests.Tasks;

namespace MelleRa.GanttControls.Tests
{
    public class ResourceTests
    {
        static IActivity NewTask(SimpleGanttModel model, IGanttResource resource, double units, DateTime start, double hours)
        {
            IActivity task = model.CreateNewActivity(null);
            task.Effort = TimeSpan.FromHours(hours);
            task.PreferredStartTime = task.StartTime = start;
            task.Assignments.Add(new ResourceAssignment(resource, units));
            return task;
        }

        static SimpleGanttResource AddResource(SimpleGanttModel model, string name)
        {
            SimpleGanttResource resource = new SimpleGanttResource { ResourceName = name };
            model.GanttResources.Add(resource);
            return resource;
        }

        [Fact]
        public void AllocationStretchesTheDuration()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            SimpleGanttResource ann = AddResource(model, "Ann");
            IActivity task = NewTask(model, AddResource(model, "Bob"), 50, Jan(8, 8), 8);

            Assert.Equal(Jan(9, 16), task.EndTime);
            Assert.Equal(TimeSpan.FromHours(16), task.Duration);
            task.Assignments.Add(new ResourceAssignment(ann));
            Assert.Equal(Jan(8, 16), task.EndTime);
            task.Duration = TimeSpan.FromHours(8);
            Assert.Equal(TimeSpan.FromHours(12), task.Effort);
            Assert.Equal(Jan(9, 12), task.EndTime);
        }

        [Fact]
        public void AResourceCalendarWinsTheSwitchTurnsStretchingOffAndRenamesAreRelayed()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            SimpleGanttResource carl = AddResource(model, "Carl");
            carl.Schedule = WorkTimeSchedule.Schedule24X5;
            IActivity task = NewTask(model, carl, 100, Jan(8, 8), 16);
            bool relayed = false;
            task.PropertyChanged += (s, e) => relayed |= e.PropertyName == "Assignments";

            Assert.Equal(Jan(9, 0), task.EndTime);
            carl.ResourceName = "Carla";
            Assert.True(relayed);

            SimpleGanttModel plain = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            plain.AdjustDurationOnAssignment = false;
            IActivity half = NewTask(plain, AddResource(plain, "Bob"), 50, Jan(8, 8), 8);
            Assert.Equal(Jan(8, 16), half.EndTime);
            Assert.Equal(TimeSpan.FromHours(8), half.Duration);
        }

        [Fact]
        public void LevellingMovesTheOverallocatedTask()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            SimpleGanttResource ann = AddResource(model, "Ann");
            IActivity x = NewTask(model, ann, 100, Jan(8, 8), 8);
            IActivity y = NewTask(model, ann, 100, Jan(8, 8), 8);
            Assert.Equal(new[] { y, x }, model.GetActivitiesWithConflictingAssignments());

            model.LevelResources(false, Jan(8, 8));

            Assert.Equal(Jan(8, 8), x.StartTime);
            Assert.Equal(Jan(9, 8), y.StartTime);
            Assert.Equal(Jan(9, 16), y.EndTime);
            Assert.Empty(model.GetActivitiesWithConflictingAssignments());
        }

        [Fact]
        public void LevellingLeavesSharedAllocationsAndStartedTasksUnlessAskedTo()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            SimpleGanttResource ann = AddResource(model, "Ann");
            SimpleGanttResource bob = AddResource(model, "Bob");
            NewTask(model, ann, 100, Jan(8, 8), 8);
            IActivity started = NewTask(model, ann, 100, Jan(8, 8), 8);
            started.ProgressPercent = 10;
            IActivity half1 = NewTask(model, bob, 50, Jan(8, 8), 4);
            IActivity half2 = NewTask(model, bob, 50, Jan(8, 8), 4);

            model.LevelResources(false, Jan(8, 8));
            Assert.Equal(Jan(8, 8), started.StartTime);
            Assert.Equal(Jan(8, 8), half1.StartTime);
            Assert.Equal(Jan(8, 8), half2.StartTime);

            model.LevelResources(true, Jan(8, 8));
            Assert.Equal(Jan(9, 8), started.StartTime);
        }

        [Fact]
        public void TracksWhoWorksOnWhatAndTheLoadPerDay()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            SimpleGanttResource ann = AddResource(model, "Ann");
            IActivity x = NewTask(model, ann, 100, Jan(8, 8), 8);
            IActivity y = NewTask(model, ann, 100, Jan(8, 8), 8);
            Assert.Equal(new[] { x, y }, model.GetResourceActivityList(ann));

            ObservableCollection<LoadInfo> loads = new ResourceLoadTracker(model, null).ResourceLoadLists[ann].LoadInfos;

            LoadInfo load = Assert.Single(loads);
            Assert.Equal(Jan(8, 0), load.TimePeriod.Start);
            Assert.Equal(Jan(9, 0), load.TimePeriod.End);
            Assert.Equal(200, load.LoadPerc);
            model.LevelResources(false, Jan(8, 8));
            load = Assert.Single(loads);
            Assert.Equal(Jan(10, 0), load.TimePeriod.End);
            Assert.Equal(100, load.LoadPerc);
        }

        [Fact]
        public void LoadSplitsAroundAnOverlapAndFollowsAMovedTask()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            SimpleGanttResource ann = AddResource(model, "Ann");
            NewTask(model, ann, 100, Jan(8, 8), 24);
            IActivity tuesday = NewTask(model, ann, 50, Jan(9, 8), 4);
            ObservableCollection<LoadInfo> loads = new ResourceLoadTracker(model, null).ResourceLoadLists[ann].LoadInfos;

            Assert.Equal(new[] { Jan(8, 0), Jan(9, 0), Jan(10, 0) }, loads.Select(l => l.TimePeriod.Start));
            Assert.Equal(new[] { Jan(9, 0), Jan(10, 0), Jan(11, 0) }, loads.Select(l => l.TimePeriod.End));
            Assert.Equal(new double[] { 100, 150, 100 }, loads.Select(l => l.LoadPerc));

            tuesday.PreferredStartTime = tuesday.StartTime = Jan(12, 8);
            Assert.Equal(new[] { Jan(8, 0), Jan(12, 0) }, loads.Select(l => l.TimePeriod.Start));
            Assert.Equal(new[] { Jan(11, 0), Jan(13, 0) }, loads.Select(l => l.TimePeriod.End));
            Assert.Equal(new double[] { 100, 50 }, loads.Select(l => l.LoadPerc));

            // A task that loses its assignment leaves the load, with no dispatcher too.
            tuesday.Assignments.Clear();
            LoadInfo load = Assert.Single(loads);
            Assert.Equal(Jan(11, 0), load.TimePeriod.End);
            Assert.DoesNotContain(tuesday, model.GetResourceActivityList(ann));

            // A load that overlaps the tail of one entry and runs on into the next is split at
            // both, and the pieces stay in order.
            SimpleGanttModel allDay = new SimpleGanttModel(WorkTimeSchedule.Schedule24X5);
            SimpleGanttResource bob = AddResource(allDay, "Bob");
            NewTask(allDay, bob, 100, Jan(8, 0), 8);
            NewTask(allDay, bob, 100, Jan(8, 12), 4);
            NewTask(allDay, bob, 100, Jan(8, 4), 10);
            loads = new ResourceLoadTracker(allDay, null, false).ResourceLoadLists[bob].LoadInfos;
            Assert.Equal(new[] { 0, 4, 8, 12, 14 }, loads.Select(l => l.TimePeriod.Start.Hour));
            Assert.Equal(new[] { 4, 8, 12, 14, 16 }, loads.Select(l => l.TimePeriod.End.Hour));
            Assert.Equal(new double[] { 100, 200, 100, 200, 100 }, loads.Select(l => l.LoadPerc));
        }

        [Fact]
        public void LoadPeriodsAreWidenedToWholeDaysOnlyWhenAskedTo()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            SimpleGanttResource ann = AddResource(model, "Ann");
            NewTask(model, ann, 100, Jan(10, 8), 4);

            LoadInfo exact = Assert.Single(new ResourceLoadTracker(model, null, false).ResourceLoadLists[ann].LoadInfos);
            LoadInfo widened = Assert.Single(new ResourceLoadTracker(model, null, true).ResourceLoadLists[ann].LoadInfos);

            Assert.Equal(new[] { Jan(10, 8), Jan(10, 12) }, new[] { exact.TimePeriod.Start, exact.TimePeriod.End });
            Assert.Equal(new[] { Jan(10, 0), Jan(10, 12) }, new[] { widened.TimePeriod.Start, widened.TimePeriod.End });
        }
    }
}

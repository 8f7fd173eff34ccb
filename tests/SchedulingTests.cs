using System;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class SchedulingTests
    {
        [Fact]
        public void SchedulesEffortOnWorkingTimeAndSnapsStarts()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity task = model.CreateNewActivity(null);
            task.Effort = TimeSpan.FromHours(16);

            task.PreferredStartTime = task.StartTime = new DateTime(2024, 1, 5, 9, 0, 0);
            Assert.Equal(new DateTime(2024, 1, 9, 9, 0, 0), task.EndTime);
            Assert.Equal(TimeSpan.FromHours(16), task.Duration);

            task.EndTime = new DateTime(2024, 1, 9, 16, 0, 0);
            Assert.Equal(TimeSpan.FromHours(23), task.Effort);

            task.PreferredStartTime = task.StartTime = new DateTime(2024, 1, 6, 10, 0, 0);
            Assert.Equal(new DateTime(2024, 1, 8, 8, 0, 0), task.StartTime);
        }

        [Fact]
        public void OnlyAMilestoneMaySitAtTheEndOfAWorkingDayAndAnEndBeforeTheStartIsIgnored()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity milestone = model.CreateNewActivity(null);
            IActivity task = model.CreateNewActivity(null);
            task.Effort = TimeSpan.FromHours(1);
            DateTime mondayEvening = new DateTime(2024, 1, 8, 16, 0, 0);

            milestone.PreferredStartTime = milestone.StartTime = mondayEvening;
            task.PreferredStartTime = task.StartTime = mondayEvening;

            Assert.Equal(mondayEvening, milestone.StartTime);
            Assert.Equal(new DateTime(2024, 1, 9, 8, 0, 0), task.StartTime);
            task.EndTime = mondayEvening;
            Assert.Equal(TimeSpan.FromHours(1), task.Effort);
        }
    }
}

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

            task.PreferredStartTime = task.StartTime = new DateTime(2024, 1, 6, 10, 0, 0);
            Assert.Equal(new DateTime(2024, 1, 8, 8, 0, 0), task.StartTime);
        }
    }
}

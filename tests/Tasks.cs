using System;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.GanttControls.Tests
{
    /// <summary>Short forms the model tests share.</summary>
    static class Tasks
    {
        public static IActivity NewTask(SimpleGanttModel model, IActivity parent, DateTime start, double hours)
        {
            IActivity task = parent == null ? model.CreateNewActivity(null) : parent.CreateNewChildActivity(null);
            task.Effort = TimeSpan.FromHours(hours);
            task.PreferredStartTime = task.StartTime = start;
            return task;
        }

        public static DateTime Jan(int day, int hour)
        {
            return new DateTime(2024, 1, day, hour, 0, 0);
        }
    }
}

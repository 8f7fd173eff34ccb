using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace GanttExample
{
    /// <summary>
    /// Does the host's part: builds a small project model, hands it to a GanttControl, shows the
    /// control and prints the rows of its ActivityViews with the times the library scheduled.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            DateTime monday = new DateTime(2024, 1, 8, 8, 0, 0);
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            SimpleGanttResource ann = new SimpleGanttResource { ResourceName = "Ann" };
            model.GanttResources.Add(ann);

            IActivity release = model.CreateNewActivity(null);
            release.ActivityName = "Release";
            IActivity design = AddTask(release, "Design", monday, 16);
            IActivity build = AddTask(release, "Build", monday, 8);
            IActivity docs = AddTask(release, "Docs", monday, 8);
            model.CreateNewDependency(design, build);
            docs.Assignments.Add(new ResourceAssignment(ann, 50));

            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = model;
            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();

            Console.WriteLine("{0,-14} {1,-21} {2,-21} {3,6}", "Task", "Start", "End", "Effort");
            foreach (IActivityView view in gantt.ActivityViews.Cast<IActivityView>())
            {
                IActivity a = view.Activity;
                Console.WriteLine("{0,-14} {1,-21} {2,-21} {3,5}h",
                    new string(' ', 2 * view.IndentLevel) + a.ActivityName,
                    a.StartTime.ToString("ddd yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    a.EndTime.ToString("ddd yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    a.Effort.TotalHours);
            }
            if (gantt.TopGridContainer.Children.OfType<LicenseWarning>().Any())
            {
                Console.WriteLine("The trial warning is shown: no licence key for this host.");
            }
        }

        static IActivity AddTask(IActivity parent, string name, DateTime start, double hours)
        {
            IActivity task = parent.CreateNewChildActivity(null);
            task.ActivityName = name;
            task.PreferredStartTime = task.StartTime = start;
            task.Effort = TimeSpan.FromHours(hours);
            return task;
        }
    }
}

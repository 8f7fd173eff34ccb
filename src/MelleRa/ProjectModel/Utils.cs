/*
 * Converts between the project XML's text encodings and model values: dependency codes 0 to 3,
 * link lags in tenths of a minute, durations written as PT…H…M…S, and h:m:s times of day.
 * ConvertResourceTextToAssignments turns a task's comma-separated resource text into assignments.
 * It resolves each entry by name, or failing that by numeric ID, through the project's resource
 * list.
 */
using System;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.ProjectModel
{
    class Utils
    {
        public static string ToString(DependencyType dp)
        {
            switch (dp)
            {
                case DependencyType.FinishToFinish:
                    // Any unlisted value falls back to "1", the same code ToDepType reads as
                    // finish-to-start, so the two round-trip.
                    return "0";
                case DependencyType.FinishToStart:
                    return "1";
                case DependencyType.StartToFinish:
                    return "2";
                case DependencyType.StartToStart:
                    return "3";
                default:
                    return "1";
            }
        }

        public static DependencyType ToDepType(string depString)
        {
            // Any text other than the four digit codes, including empty text, maps to
            // finish-to-start.
            switch (depString.ToLower())
            {
                case "0":
                    return DependencyType.FinishToFinish;
                case "1":
                    return DependencyType.FinishToStart;
                case "2":
                    return DependencyType.StartToFinish;
                case "3":
                    return DependencyType.StartToStart;
                default:
                    return DependencyType.FinishToStart;
            }
        }

        public static double TenthOfAMinuteToHours(string tenthOfAMinute)
        {
            double lag = 0;
            // TryParse leaves 0 when the text does not parse. The value is divided by 600, so
            // "4800" gives 8.
            double.TryParse(tenthOfAMinute, out lag);
            return lag / 600;
        }

        public static string ToLagString(TimeSpan ts)
        {
            // Minutes times ten reverses the division above: 90 minutes gives "900".
            return (ts.TotalMinutes * 10).ToString();
        }

        public static string ToString(TimeSpan ts)
        {
            // PT8H0M0S
            string duration = string.Empty;

            if (ts >= TimeSpan.Zero)
            {
                duration += "PT";
                // Hours are the total, not the day component, so 26.5 hours gives "PT26H30M0S". A
                // negative span returns empty text.
                int hours = (int)Math.Floor(ts.TotalHours);
                duration += hours.ToString() + "H";
                duration += ts.Minutes.ToString() + "M";
                duration += ts.Seconds.ToString() + "S";
            }
            return duration;
        }

        public static TimeSpan ToTimeOfDay(string timeOfDayString)
        {
            // Expects at least three colon-separated integer fields, such as "17:30:00".
            string[] tvsplit = timeOfDayString.Split(':');
            TimeSpan ts = TimeSpan.Zero;
            ts = new TimeSpan(int.Parse(tvsplit[0]),
                              int.Parse(tvsplit[1]), int.Parse(tvsplit[2]));
            return ts;
        }

        internal static AssignmentsList ConvertResourceTextToAssignments(ProjectTask task, Project project)
        {
            AssignmentsList list = new AssignmentsList();
            if (!string.IsNullOrEmpty(task.AssignedResources))
            {
                string[] taskResources = task.AssignedResources.Split(',');
                foreach (string resText in taskResources)
                {
                    // Every entry is trimmed before the lookup, so a space after a comma does not
                    // make the name lookup miss.
                    string resName = resText;
                    // An entry without a bracket gets full allocation, 100.
                    double units = 100;
                    if (resName.IndexOf('[') != -1)
                    {
                        units = ConverterUtils.ParseAllocUnitsString(resName.Substring(resText.IndexOf('[')));
                        resName = resText.Substring(0, resName.IndexOf('['));
                    }
                    resName = resName.Trim();
                    ProjectResource resource = project.ResourceList.GetResourceByName(resName);
                    int resUint = 0;
                    if (resource == null && int.TryParse(resName, out resUint))
                    {
                        resource = project.ResourceList.GetResourceByID(resUint);
                    }
                    if (resource != null)
                    {
                        // A resource named twice reuses the assignment from its first mention,
                        // adding the same object to the list again rather than creating a second
                        // one.
                        if (list.GetAssignmentByResourceID(resource.ID).Length == 0)
                        {
                            var assgn = project.CreateAssignment();
                            assgn.ResourceUID = resource.ID;
                            assgn.TaskUID = task.ID;
                            // The cast truncates fractional units, so 33.3 becomes 33.
                            assgn.AllocationUnits = (int)units;
                            list.Add(assgn);
                        }
                        else
                        {
                            list.Add(list.GetAssignmentByResourceID(resource.ID)[0]);
                        }
                    }
                }
            }
            return list;
        }
    }
}

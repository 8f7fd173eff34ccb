using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using MelleRa.ProjectModel;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class ProjectModelTests
    {
        private static readonly XNamespace Ns = Project.ProjectXMLNamespace;

        private const string Day = "<WeekDay><DayWorking>1</DayWorking><WorkingTimes>"
            + "<WorkingTime><FromTime>08:00:00</FromTime><ToTime>12:00:00</ToTime></WorkingTime>"
            + "<WorkingTime><FromTime>13:00:00</FromTime><ToTime>17:00:00</ToTime></WorkingTime></WorkingTimes></WeekDay>";

        private const string Off = "<WeekDay><DayWorking>0</DayWorking></WeekDay>";

        // Base calendar Mon-Fri 08-12/13-17 (WeekDays in order Sun..Sat); Demo is the top task.
        private const string Sample = "<Project xmlns='http://schemas.microsoft.com/project'><CalendarUID>1</CalendarUID>"
            + "<Calendars><Calendar><UID>1</UID><IsBaseCalendar>1</IsBaseCalendar><WeekDays>"
            + Off + Day + Day + Day + Day + Day + Off + "</WeekDays></Calendar></Calendars><Tasks>"
            + "<Task><UID>0</UID><Name>Demo</Name><OutlineLevel>0</OutlineLevel><Start>2024-01-08T08:00:00</Start><Finish>2024-01-10T17:00:00</Finish></Task>"
            + "<Task><UID>1</UID><Name>Design</Name><OutlineLevel>1</OutlineLevel><Start>2024-01-08T08:00:00</Start><Finish>2024-01-09T17:00:00</Finish>"
            + "<Work>PT16H0M0S</Work><Duration>PT16H0M0S</Duration><PercentComplete>25</PercentComplete></Task>"
            + "<Task><UID>2</UID><Name>Build</Name><OutlineLevel>1</OutlineLevel><Start>2024-01-10T10:00:00</Start><Finish>2024-01-10T17:00:00</Finish>"
            + "<Work>PT8H0M0S</Work><Duration>PT8H0M0S</Duration>"
            + "<PredecessorLink><PredecessorUID>1</PredecessorUID><Type>1</Type><LinkLag>1200</LinkLag></PredecessorLink></Task></Tasks>"
            + "<Resources><Resource><UID>1</UID><Name>Ann</Name></Resource><Resource><UID>2</UID><Name>Bob</Name></Resource></Resources>"
            + "<Assignments><Assignment><TaskUID>1</TaskUID><ResourceUID>1</ResourceUID><Units>0.5</Units><RemainingWork>PT12H0M0S</RemainingWork></Assignment>"
            + "</Assignments></Project>";

        private static Project Load(string xml)
        {
            return Project.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        private static XElement Save(Project project)
        {
            MemoryStream stream = new MemoryStream();
            project.SaveTo(stream);
            return XDocument.Parse(Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF')).Root;
        }

        [Fact]
        public void LoadsEditsAndSavesAProjectFile()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Project project = Load(Sample);
                ProjectTask design = project.Tasks[0];
                ProjectTask build = project.Tasks[1];
                Assert.Equal(0, design.IndentLevel);
                Assert.Equal("1+ 2", build.PredecessorIndices);
                Assert.Equal("Ann [50.00 %]", design.AssignedResources);

                design.Effort = TimeSpan.FromHours(40);
                build.AssignedResources = "Bob[50%]";
                build.PredecessorIndices = "1SS+4";
                ProjectTask added = project.CreateTask();
                project.Tasks.Add(added);

                Assert.Equal(new DateTime(2024, 1, 12, 17, 0, 0), design.EndDate);
                Assert.Equal(new DateTime(2024, 1, 12, 17, 0, 0), project.TopProjectTask.EndDate);
                XElement saved = Save(project);
                XElement[] assignments = saved.Descendants(Ns + "Assignment").ToArray();
                Assert.Equal("PT30H0M0S", (string)assignments[0].Element(Ns + "RemainingWork"));
                Assert.Equal(new[] { "ResourceUID", "TaskUID", "Units", "RemainingWork" }, assignments[1].Elements().Select(e => e.Name.LocalName));
                Assert.Equal(new[] { "2", "2", "0.5", "PT8H0M0S" }, assignments[1].Elements().Select(e => e.Value));
                XElement link = saved.Descendants(Ns + "Task").ElementAt(2).Element(Ns + "PredecessorLink");
                Assert.Equal("3", (string)link.Element(Ns + "Type"));
                Assert.Equal("2400", (string)link.Element(Ns + "LinkLag"));
                XElement created = saved.Descendants(Ns + "Task").Last();
                Assert.Equal("3", (string)created.Element(Ns + "UID"));
                Assert.Equal("PT24H0M0S", (string)created.Element(Ns + "Work"));
                Assert.All(new[] { "Start", "Finish", "ConstraintDate" }, n => Assert.EndsWith("Z", (string)created.Element(Ns + n)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AGanttControlShowsTheProjectAndARenamedResourceOnItsTask()
        {
            Project project = Load(Sample);
            GanttControl gantt = new GanttControl
            {
                NameBinding = new Binding("TaskName"),
                StartTimeBinding = new Binding("StartDate"),
                AssignedResourcesBinding = new Binding("AssignedResources"),
                ResourceItemsSource = project.ResourceList,
                ResourceNameBinding = new Binding("ResourceName"),
                WorkTimeSchedule = project.BaseCalendar.Schedule,
                ItemsSource = project.Tasks,
            };
            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();

            project.ResourceList[0].ResourceName = "Anna";

            ItemsControl resources = (ItemsControl)gantt.GanttTable.Columns[6].GetCellContent(gantt.ActivityViews[0]);
            Assert.Equal("Design", gantt.ActivityViews[0].Activity.ActivityName);
            Assert.Equal("Anna", resources.GetChild<ContentPresenter>().Content);
        }

        [Fact]
        public void LoadingDropsAssignmentsOfAnUnknownResourceOrTask()
        {
            Project project = Load(Sample.Replace("</Assignments>", "<Assignment><TaskUID>2</TaskUID><ResourceUID>9</ResourceUID></Assignment>"
                + "<Assignment><TaskUID>9</TaskUID><ResourceUID>1</ResourceUID></Assignment></Assignments>"));

            Assert.Equal(string.Empty, project.Tasks[1].AssignedResources);
        }

        [Fact]
        public void ReconcilesAssignmentsWithTheResourceText()
        {
            Project project = Load(Sample);
            ProjectTask design = project.Tasks[0];

            design.AssignedResources = "Bob,Ann[25%]";
            XElement[] assignments = Save(project).Descendants(Ns + "Assignment").ToArray();
            Assert.Equal(new[] { "1", "2" }, assignments.Select(a => (string)a.Element(Ns + "ResourceUID")));
            Assert.Equal(new[] { "0.25", "1" }, assignments.Select(a => (string)a.Element(Ns + "Units")));
            Assert.Equal(new[] { "PT6H0M0S", "PT6H0M0S" }, assignments.Select(a => (string)a.Element(Ns + "RemainingWork")));

            design.AssignedResources = "Bob";
            Assert.Equal(new[] { "2" }, Save(project).Descendants(Ns + "ResourceUID").Select(e => e.Value));

            // A space after the comma still names the resource, and 29 % reads back as 29 %.
            design.AssignedResources = "Ann[29%], Bob";
            Project reloaded = Load(Save(project).ToString());
            Assert.Equal(new[] { "2", "1" }, Save(reloaded).Descendants(Ns + "ResourceUID").Select(e => e.Value));
            Assert.StartsWith("Bob,Ann [29", reloaded.Tasks[0].AssignedResources);
        }

        [Fact]
        public void RewritesPredecessorLinksFromTheirText()
        {
            Project project = Load(Sample);
            project.Tasks[1].PredecessorIndices = "1FF-2,9SF";

            Project reloaded = Load(Save(project).ToString());
            Assert.Equal("1FF- 2,9SF", reloaded.Tasks[1].PredecessorIndices);

            reloaded.Tasks[1].PredecessorIndices = string.Empty;
            Assert.Empty(Save(reloaded).Descendants(Ns + "PredecessorLink"));
        }

        [Fact]
        public void InsertsANewResourceAtItsPositionInTheList()
        {
            Project project = Load(Sample);
            ProjectResource cid = project.CreateResource();
            cid.ID = 3;
            cid.ResourceName = "Cid";

            project.ResourceList.Insert(1, cid);

            Assert.Equal(new[] { "Ann", "Cid", "Bob" }, Save(project).Descendants(Ns + "Resource").Select(r => (string)r.Element(Ns + "Name")));

            // InitFrom replaces the resources with the model's, in the list and in the file.
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            model.GanttResources.Add(new SimpleGanttResource { ResourceID = "7", ResourceName = "Dee" });
            project.InitFrom(model);
            Assert.Equal(new[] { "Dee" }, Save(project).Descendants(Ns + "Resource").Select(r => (string)r.Element(Ns + "Name")));
            Assert.Null(project.ResourceList.GetResourceByName("Ann"));
        }
    }
}

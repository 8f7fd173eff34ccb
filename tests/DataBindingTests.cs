using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class DataBindingTests
    {
        public class Row : INotifyPropertyChanged
        {
            TimeSpan effort;
            public event PropertyChangedEventHandler PropertyChanged;
            public int ID { get; set; }
            public string Name { get; set; }
            public int SortOrder { get; set; }
            public int IndentLevel { get; set; }
            public DateTime StartTime { get; set; }
            public TimeSpan Effort
            {
                get { return effort; }
                set { effort = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Effort")); }
            }
            public string PredecessorIndices { get; set; }
            public double ProgressPercent { get; set; }
            public string Resources { get; set; }
        }

        public class Person
        {
            public string Name { get; set; }
        }

        static readonly DateTime Monday = new DateTime(2024, 1, 8, 8, 0, 0);

        static GanttControl Bind(IEnumerable<Row> rows)
        {
            GanttControl gantt = new GanttControl();
            gantt.ResourceItemsSource = new[] { new Person { Name = "Ann" }, new Person { Name = "Bob" } };
            gantt.ResourceNameBinding = new System.Windows.Data.Binding("Name");
            gantt.ItemsSource = rows;
            return gantt;
        }

        [Fact]
        public void BuildsTheHierarchyFromIndentsAndWritesTheScheduleBack()
        {
            List<Row> rows = new List<Row>
            {
                new Row { ID = 1, Name = "Phase", IndentLevel = 0, StartTime = Monday },
                new Row { ID = 2, Name = "Design", IndentLevel = 1, StartTime = Monday, Effort = TimeSpan.FromHours(16), Resources = "Ann" },
                new Row { ID = 3, Name = "Build", IndentLevel = 1, StartTime = Monday, Effort = TimeSpan.FromHours(8), PredecessorIndices = "2", Resources = "Bob[50%]" },
            };

            GanttControl gantt = Bind(rows);

            IActivity phase = gantt.Model.Activities.Single();
            Assert.Equal(new[] { "Design", "Build" }, phase.ChildActivities.Select(a => a.ActivityName));
            IActivity build = phase.ChildActivities[1];
            Assert.Equal(new DateTime(2024, 1, 10, 8, 0, 0), build.StartTime);
            Assert.Equal(new DateTime(2024, 1, 11, 16, 0, 0), build.EndTime);
            Assert.Equal(Monday, phase.StartTime);
            Assert.Equal(new DateTime(2024, 1, 11, 16, 0, 0), phase.EndTime);
            Assert.Equal(TimeSpan.FromHours(32), phase.Effort);
            Assert.Equal(new DateTime(2024, 1, 10, 8, 0, 0), rows[2].StartTime);
            Assert.Equal(TimeSpan.FromHours(32), rows[0].Effort);
            Assert.Equal("Bob [50%]", rows[2].Resources);
        }

        [Fact]
        public void IndentsBuildTheTreeThroughAStackOfParentsAndANegativeIndentThrows()
        {
            List<Row> rows = new List<Row>
            {
                new Row { ID = 1, Name = "X", IndentLevel = 2 },
                new Row { ID = 2, Name = "A", IndentLevel = 0 },
                new Row { ID = 3, Name = "B", IndentLevel = 1 },
                new Row { ID = 4, Name = "C", IndentLevel = 2 },
                new Row { ID = 5, Name = "D", IndentLevel = 1 },
            };

            GanttControl gantt = Bind(rows);

            Assert.Equal(new[] { "X", "A" }, gantt.Model.Activities.Select(a => a.ActivityName));
            IActivity a1 = gantt.Model.Activities[1];
            Assert.Equal(new[] { "B", "D" }, a1.ChildActivities.Select(a => a.ActivityName));
            Assert.Equal("C", a1.ChildActivities[0].ChildActivities.Single().ActivityName);
            Assert.Equal(0, rows[0].IndentLevel);
            rows[4].IndentLevel = -1;
            Assert.Throws<NotSupportedException>(() => Bind(rows));
        }

        [Fact]
        public void PredecessorsMayNameLaterRowsAndUnknownIDsAreSkipped()
        {
            List<Row> rows = new List<Row>
            {
                new Row { ID = 1, Name = "A", StartTime = Monday, Effort = TimeSpan.FromHours(8), PredecessorIndices = "2, 9" },
                new Row { ID = 2, Name = "B", StartTime = Monday, Effort = TimeSpan.FromHours(8) },
            };

            GanttControl gantt = Bind(rows);

            IActivityDependency dep = gantt.Model.Dependencies.Single();
            Assert.Equal("B", dep.FromActivity.ActivityName);
            Assert.Equal(new DateTime(2024, 1, 9, 8, 0, 0), gantt.Model.Activities[0].StartTime);
        }

        [Fact]
        public void AChangeOnTheRowReachesTheActivityAndItsSuccessors()
        {
            List<Row> rows = new List<Row>
            {
                new Row { ID = 1, Name = "A", StartTime = Monday, Effort = TimeSpan.FromHours(8) },
                new Row { ID = 2, Name = "B", StartTime = Monday, Effort = TimeSpan.FromHours(8), PredecessorIndices = "1" },
            };
            GanttControl gantt = Bind(rows);

            rows[0].Effort = TimeSpan.FromHours(16);

            Assert.Equal(new DateTime(2024, 1, 9, 16, 0, 0), gantt.Model.Activities[0].EndTime);
            Assert.Equal(new DateTime(2024, 1, 10, 8, 0, 0), rows[1].StartTime);
        }

        [Fact]
        public void LinksAndIndentsMadeThroughTheGanttAreWrittenBackToTheRows()
        {
            List<Row> rows = new List<Row>
            {
                new Row { ID = 1, Name = "A", StartTime = Monday, Effort = TimeSpan.FromHours(8) },
                new Row { ID = 2, Name = "B", StartTime = Monday, Effort = TimeSpan.FromHours(8) },
                new Row { ID = 3, Name = "C", StartTime = Monday, Effort = TimeSpan.FromHours(8) },
            };
            GanttControl gantt = Bind(rows);

            gantt.Model.CreateNewDependency(gantt.Model.Activities[0], gantt.Model.Activities[2]);
            gantt.Indent(gantt.ActivityViews[1]);

            Assert.Equal("1", rows[2].PredecessorIndices);
            Assert.Equal(new DateTime(2024, 1, 9, 8, 0, 0), rows[2].StartTime);
            Assert.Equal(new[] { 0, 1, 0 }, rows.Select(r => r.IndentLevel));
        }

        [Fact]
        public void ARowWithoutAStartStartsAtTheProjectStartOrEndsAtTheProjectEnd()
        {
            List<Row> rows = new List<Row> { new Row { ID = 1, Name = "A", Effort = TimeSpan.FromHours(16) } };
            GanttControl forward = new GanttControl();
            forward.ProjectStartDate = Monday;
            forward.ItemsSource = rows;
            GanttControl backward = new GanttControl();
            backward.ScheduleFrom = ScheduleFrom.ProjectEndDate;
            backward.ProjectEndDate = new DateTime(2024, 1, 12, 16, 0, 0);

            backward.ItemsSource = new List<Row> { new Row { ID = 1, Name = "A", Effort = TimeSpan.FromHours(16) } };

            Assert.Equal(Monday, forward.Model.Activities[0].StartTime);
            Assert.Equal(new DateTime(2024, 1, 11, 8, 0, 0), backward.Model.Activities[0].StartTime);
        }

        [Fact]
        public void ReplacingASourceRowRebuildsTheModelButAddingOneDoesNot()
        {
            ObservableCollection<Row> rows = new ObservableCollection<Row> { new Row { ID = 1, Name = "A", StartTime = Monday } };
            GanttControl gantt = Bind(rows);
            IGanttModel first = gantt.Model;

            rows.Add(new Row { ID = 2, Name = "B", StartTime = Monday });
            Assert.Same(first, gantt.Model);
            Assert.Single(first.Activities);

            rows[0] = new Row { ID = 1, Name = "C", StartTime = Monday };
            Assert.NotSame(first, gantt.Model);
            Assert.Equal(new[] { "C", "B" }, gantt.Model.Activities.Select(a => a.ActivityName));
        }
    }
}

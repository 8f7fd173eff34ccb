using System;
using System.Globalization;
using System.Linq;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;
using static MelleRa.GanttControls.Tests.Tasks;

namespace MelleRa.GanttControls.Tests
{
    public class DependencyTests
    {
        [Fact]
        public void SuccessorFollowsItsPredecessorAndReturnsWhenTheLinkGoes()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = NewTask(model, null, Jan(8, 8), 16);
            IActivity b = NewTask(model, null, Jan(8, 8), 8);

            IActivityDependency link = model.CreateNewDependency(a, b);
            // Moving a link inside the collection keeps it in force.
            model.CreateNewDependency(a, NewTask(model, null, Jan(8, 8), 8));
            model.Dependencies.Move(0, 1);

            Assert.Equal(Jan(10, 8), b.StartTime);
            Assert.Equal(Jan(10, 16), b.EndTime);
            Assert.Equal(a.ID.ToString(), b.PredecessorIndexString);
            b.StartTime = Jan(8, 8);
            Assert.Equal(Jan(10, 8), b.StartTime);
            a.PreferredStartTime = a.StartTime = Jan(9, 8);
            Assert.Equal(Jan(11, 8), b.StartTime);
            a.PreferredStartTime = a.StartTime = Jan(8, 8);
            Assert.Equal(Jan(10, 8), b.StartTime);
            model.Dependencies.Remove(link);
            Assert.Equal(Jan(8, 8), b.StartTime);
        }

        [Fact]
        public void EachTypeAndLagPlacesTheSuccessorAndNamesTheLink()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = NewTask(model, null, Jan(8, 8), 16);
            IActivity b = NewTask(model, null, Jan(8, 8), 8);
            IActivityDependency link = model.CreateNewDependency(a, b, DependencyType.FinishToStart, TimeSpan.FromHours(4));
            Assert.Equal(Jan(10, 12), b.StartTime);
            Assert.Equal(a.ID + "+4", b.PredecessorIndexString);

            link.Type = DependencyType.StartToStart;
            Assert.Equal(Jan(8, 12), b.StartTime);
            Assert.Equal(a.ID + "SS+4", b.PredecessorIndexString);

            link.Lag = TimeSpan.Zero;
            link.Type = DependencyType.FinishToFinish;
            Assert.Equal(Jan(9, 16), b.EndTime);
            Assert.Equal(a.ID + "FF", b.PredecessorIndexString);

            a.PreferredStartTime = a.StartTime = Jan(10, 8);
            link.Type = DependencyType.StartToFinish;
            Assert.Equal(Jan(9, 16), b.EndTime);

            link.Type = DependencyType.FinishToStart;
            link.Lag = TimeSpan.FromHours(-4);
            Assert.Equal(Jan(11, 12), b.StartTime);
            Assert.Equal(a.ID + "-4", b.PredecessorIndexString);
        }

        [Fact]
        public void CyclesSelfLinksDuplicatesAndParentChildLinksAreRefused()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity x = model.CreateNewActivity(null);
            IActivity y = model.CreateNewActivity(null);
            IActivity z = model.CreateNewActivity(null);
            IActivity parent = model.CreateNewActivity(null);
            IActivity child = parent.CreateNewChildActivity(null);
            model.CreateNewDependency(x, y);
            model.CreateNewDependency(y, z);

            Assert.False(model.CanAddNewDependency(y, x));
            Assert.False(model.CanAddNewDependency(z, x));
            Assert.False(model.CanAddNewDependency(x, x));
            Assert.False(model.CanAddNewDependency(x, y));
            Assert.False(model.CanAddNewDependency(parent, child));
            Assert.False(model.CanAddNewDependency(child, parent));
            Assert.True(model.CanAddNewDependency(x, child));
            Exception error = Assert.Throws<Exception>(() => model.CreateNewDependency(z, x));
            Assert.StartsWith("Cannot add a dependency", error.Message);
            Assert.Equal(2, model.Dependencies.Count);

            // A cycle made with validation off ends the later checks instead of recursing.
            model.ValidateDependencySetting = false;
            model.CreateNewDependency(z, x);
            model.ValidateDependencySetting = true;
            Assert.True(model.CanAddNewDependency(x, model.CreateNewActivity(null)));
        }

        [Fact]
        public void ALinkToASummaryHoldsBackItsChildren()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity first = NewTask(model, null, Jan(8, 8), 16);
            IActivity summary = model.CreateNewActivity(null);
            IActivity child = NewTask(model, summary, Jan(8, 8), 8);

            model.CreateNewDependency(first, summary);

            Assert.Equal(Jan(10, 8), child.StartTime);
            Assert.Equal(Jan(10, 8), summary.StartTime);
            child.StartTime = Jan(8, 8);
            Assert.Equal(Jan(10, 8), child.StartTime);
        }

        [Fact]
        public void ParsesPredecessorText()
        {
            // Lags are read the same in every culture, also where ',' is the decimal separator.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            int[] ids;
            DependencyType[] types;
            TimeSpan[] lags;
            string error;

            try
            {
                DataBoundGanttModel.ProcessPredecessorString("1, 2SS, 3FS+8.2, 4FF-5, x", 8, out ids, out types, out lags, out error);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(new[] { 1, 2, 3, 4 }, ids);
            Assert.Equal(new[] { DependencyType.FinishToStart, DependencyType.StartToStart, DependencyType.FinishToStart, DependencyType.FinishToFinish }, types);
            Assert.Equal(new[] { TimeSpan.Zero, TimeSpan.Zero, new TimeSpan(65, 36, 0), TimeSpan.FromHours(-40) }, lags);
            Assert.StartsWith("Unexpected string encountered: x", error);
        }

        [Fact]
        public void MalformedPredecessorTextGivesItsErrorText()
        {
            int[] ids;
            DependencyType[] types;
            TimeSpan[] lags;
            string error;

            DataBoundGanttModel.ProcessPredecessorString("xSS", 1, out ids, out types, out lags, out error);
            Assert.Equal("x is not a valid ID (number).", error);
            Assert.Empty(ids);
            DataBoundGanttModel.ProcessPredecessorString("5XX", 1, out ids, out types, out lags, out error);
            Assert.Equal("XX is not a valid Dependency Type", error);
            DataBoundGanttModel.ProcessPredecessorString("5+abc", 1, out ids, out types, out lags, out error);
            Assert.Equal("abc is not a valid lag string. Specify a valid number.", error);
            DataBoundGanttModel.ProcessPredecessorString("", 1, out ids, out types, out lags, out error);
            Assert.Equal(string.Empty, error);
            Assert.Empty(ids);
        }

        [Fact]
        public void ARepeatedIdKeepsItsFirstEntryAndTypesReadInAnyCase()
        {
            int[] ids;
            DependencyType[] types;
            TimeSpan[] lags;
            string error;

            DataBoundGanttModel.ProcessPredecessorString("1, 1SS, 2sf+3", 1, out ids, out types, out lags, out error);

            Assert.Equal(new[] { 1, 2 }, ids);
            Assert.Equal(new[] { DependencyType.FinishToStart, DependencyType.StartToFinish }, types);
            Assert.Equal(new[] { TimeSpan.Zero, TimeSpan.FromHours(3) }, lags);
            Assert.Equal(string.Empty, error);
        }

        [Fact]
        public void ThePredecessorsCellReplacesTheLinksAndNormalisesItsText()
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            IActivity a = NewTask(model, null, Jan(8, 8), 16);
            IActivity b = NewTask(model, null, Jan(8, 8), 8);
            GanttControl gantt = new GanttControl();
            gantt.ItemsSource = model;
            GanttActivityView[] views = gantt.ActivityViews.Cast<GanttActivityView>().ToArray();

            views[1].PredecessorIndexString = a.ID + "ss+1, 999999";

            Assert.Equal(a.ID + "SS+1", views[1].PredecessorIndexString);
            Assert.Equal(DependencyType.StartToStart, model.Dependencies.Single().Type);
            Assert.Equal(Jan(8, 9), b.StartTime);
            views[1].PredecessorIndexString = a.ID.ToString();
            Assert.Equal(Jan(10, 8), b.StartTime);
            views[0].PredecessorIndexString = b.ID.ToString();
            Assert.True(string.IsNullOrEmpty(views[0].PredecessorIndexString));
            Assert.Single(model.Dependencies);
        }
    }
}

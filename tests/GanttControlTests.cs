using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class GanttControlTests
    {
        [Fact]
        public void ShowsAModelAsIndentedRowsThatCollapse()
        {
            SimpleGanttModel model = new SimpleGanttModel();
            IActivity parent = model.CreateNewActivity(null);
            parent.CreateNewChildActivity(null);
            parent.CreateNewChildActivity(null);
            GanttControl gantt = new GanttControl();

            gantt.ItemsSource = model;
            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();

            IActivityView[] views = gantt.ActivityViews.Cast<IActivityView>().ToArray();
            Assert.Same(model, gantt.Model);
            Assert.True(views[0].IsParent);
            Assert.Equal(new[] { 0, 1, 1 }, views.Select(v => v.IndentLevel));
            Assert.Equal(8, gantt.GanttTable.Columns.Count);
            Assert.Equal(3, gantt.GanttTable.RowsPresenter.Children.Count);
            Assert.Same(gantt.ActivityViews, gantt.TaskItemsControlHost.GetValue(ItemsControl.ItemsSourceProperty));
            views[0].IsExpanded = false;
            Assert.Single(gantt.ActivityViews.Cast<IActivityView>());
        }
    }
}

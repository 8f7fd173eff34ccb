using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class ThemeTests
    {
        /// <summary>
        /// Each keyed control's default style has a template holding the parts that its
        /// OnApplyTemplate uses without a null check, given as name/type pairs.
        /// </summary>
        [Theory]
        [InlineData(typeof(GanttControl), "TopGridContainer", typeof(Grid))]
        [InlineData(typeof(FlexyGantt), "TopGridContainer", typeof(Grid), "GanttChart", typeof(GanttChart))]
        [InlineData(typeof(GanttChart), "TopGrid", typeof(Grid), "ResizeInfoPopup", typeof(Popup))]
        [InlineData(typeof(ExpanderCue), "Triangle", typeof(Polygon))]
        [InlineData(typeof(GanttTaskItemsControl))]
        [InlineData(typeof(GanttTaskItemBar))]
        [InlineData(typeof(GanttDependenciesControl))]
        [InlineData(typeof(GanttDependencyLine))]
        [InlineData(typeof(TimeSpanHeaders))]
        [InlineData(typeof(TimeSpanHeader))]
        [InlineData(typeof(GanttChartBackground))]
        [InlineData(typeof(GanttChartScaleBackground))]
        [InlineData(typeof(GanttChartCustomRangeBackground))]
        [InlineData(typeof(GanttTimeUnitBackground))]
        [InlineData(typeof(SpecialLines))]
        [InlineData(typeof(FlexyTree))]
        [InlineData(typeof(FlexyGanttChartRows))]
        [InlineData(typeof(TasksListControl))]
        [InlineData(typeof(TaskItemControl))]
        public void DefaultStyleTemplateHoldsTheRequiredParts(Type control, params object[] parts)
        {
            ResourceDictionary theme;
            using (Stream stream = typeof(GanttControl).Assembly.GetManifestResourceStream("Themes/generic.xaml"))
            {
                theme = (ResourceDictionary)XamlReader.Load(new StreamReader(stream).ReadToEnd());
            }
            Style style = (Style)theme[control];
            // GanttTaskItemBar keeps its template in CachedControlTemplate until it gets its view.
            ControlTemplate template = style.Setters.OfType<Setter>()
                .Select(s => s.Value).OfType<ControlTemplate>().Single(t => t.TargetType == control);
            ContentControl host = new ContentControl { Template = template };

            Assert.True(host.ApplyTemplate());
            FrameworkElement root = (FrameworkElement)VisualTreeHelper.GetChild(host, 0);
            for (int i = 0; i < parts.Length; i += 2)
            {
                Assert.IsAssignableFrom((Type)parts[i + 1], root.FindName((string)parts[i]));
            }
        }

        [Fact]
        public void ALiveGanttControlAppliesItsTemplatesToTableAndChart()
        {
            SimpleGanttModel model = new SimpleGanttModel();
            IActivity parent = model.CreateNewActivity(null);
            parent.CreateNewChildActivity(null);
            parent.CreateNewChildActivity(null);
            GanttControl gantt = new GanttControl { ItemsSource = model };

            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();

            Assert.Equal(8, gantt.GanttTable.Columns.Count);
            Assert.Equal(3, gantt.GanttTable.RowsPresenter.Children.Count);
            Assert.Same(gantt.ActivityViews, gantt.TaskItemsControlHost.GetValue(ItemsControl.ItemsSourceProperty));
            Assert.Equal(3, ((ItemsControl)gantt.TaskItemsControlHost).Items.Count);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class ThemeTests
    {
        /// <summary>
        /// Each keyed control's default style has a template holding the parts that its
        /// OnApplyTemplate uses without a null check, given as name/type pairs. The templates
        /// that the live gantt tests fail without (GanttControl, FlexyGantt, GanttChart, the
        /// task bar, the headers row and the special lines) are left to them.
        /// </summary>
        [Theory]
        [InlineData(typeof(ExpanderCue), "Triangle", typeof(Polygon))]
        [InlineData(typeof(GanttTaskItemsControl))]
        [InlineData(typeof(GanttDependenciesControl))]
        [InlineData(typeof(GanttDependencyLine))]
        [InlineData(typeof(TimeSpanHeader))]
        [InlineData(typeof(GanttChartBackground))]
        [InlineData(typeof(GanttChartScaleBackground))]
        [InlineData(typeof(GanttChartCustomRangeBackground))]
        [InlineData(typeof(GanttTimeUnitBackground))]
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
    }
}

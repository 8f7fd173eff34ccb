using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class XamlPageTests
    {
        [Fact]
        public void TheHeaderSettingsViewKeepsTheBoundWidthsAndListsTheHeadersAsCheckBoxesOfTheirSelection()
        {
            GanttChartTimeScaleHeaderSettings settings = new GanttChartTimeScaleHeaderSettings(new TimeScaleHeaderDefinitions(
                new TimeScaleHeaderDefinition { Type = TimeScaleType.Weeks }, new TimeScaleHeaderDefinition { Type = TimeScaleType.Days }))
            {
                BottomHeaderMaxWidth = 50,
                TopHeaderMinWidth = 60,
            };
            GanttTimeScaleHeaderSettingsUI view = new GanttTimeScaleHeaderSettingsUI { DataContext = settings };
            Application.Current.RootVisual = view;
            view.Dispatcher.RunPending();

            List<CheckBox> boxes = new List<CheckBox>();
            ((ListBox)view.FindName("chkList")).GetChildren<CheckBox>(ref boxes, false, false);
            Assert.Equal(new object[] { "Weeks", "Days" }, boxes.Select(b => b.Content));
            Assert.Equal(2, ((NumericUpDown)view.FindName("maxHeadersCount")).Value);
            Assert.Equal(new[] { 50.0, 60.0 }, new[] { settings.BottomHeaderMaxWidth, settings.TopHeaderMinWidth });
            ((IToggleProvider)new CheckBoxAutomationPeer(boxes[0])).Toggle();
            Assert.False(settings.HeadersList[0].IsSelected);
        }

        [Fact]
        public void ChartRowsBuildAVirtualizingPanelFromTheirXamlWhenVirtualizationIsOn()
        {
            GanttTaskItemsControl tasks = new GanttTaskItemsControl { UseChartVirtualization = true };
            tasks.ApplyTemplate();
            // A FlexyGanttChartRows applies its own template only inside its FlexyGantt, so its
            // panel template is built by a plain ItemsControl.
            ItemsControl rows = new ItemsControl { ItemsPanel = new FlexyGanttChartRows { UseChartVirtualization = true }.ItemsPanel };
            rows.ApplyTemplate();

            Assert.IsType<SmoothScrollVirtualizingStackPanel>(VisualTreeHelper.GetChild(tasks.GetChild<ItemsPresenter>(), 0));
            Assert.IsType<SmoothScrollVirtualizingStackPanel>(VisualTreeHelper.GetChild(rows.GetChild<ItemsPresenter>(), 0));
        }

        [Fact]
        public void CheckboxDropDownShowsTheSelectionAndAddsACheckedItem()
        {
            CheckboxDropDown dropDown = new CheckboxDropDown { ItemsSource = new[] { "Alpha", "Beta", "Gamma" }, SelectedItems = new[] { "Alpha", "Gamma" } };
            int changes = 0;
            dropDown.SelectionChanged += (s, e) => changes++;
            FilterComboBox combo = dropDown.GetChild<FilterComboBox>();
            combo.ApplyTemplate();
            ComboBoxItem beta = (ComboBoxItem)combo.ItemContainerGenerator.ContainerFromIndex(1);
            beta.ApplyTemplate();

            Assert.Equal("Alpha, Gamma", dropDown.SelectionText);
            Assert.Equal("Alpha, Gamma", combo.GetChild<TextBlock>().Text);
            ((IToggleProvider)new CheckBoxAutomationPeer(beta.GetChild<CheckBox>())).Toggle();
            Assert.Equal(new object[] { "Alpha", "Beta", "Gamma" }, dropDown.SelectedItems);
            Assert.Equal(1, changes);
            Assert.Equal("Beta", new CheckboxDropDown { SelectedItems = new[] { "Beta" }, ItemsSource = new[] { "Alpha", "Beta" } }.SelectionText);
        }
    }
}

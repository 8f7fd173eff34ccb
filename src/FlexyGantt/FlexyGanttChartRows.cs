using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.FlexyGantt
{
   /// <summary>
   /// <para>Chart rows allows you to display hierarchical tasks with are dynamic
   /// templates based on task category / type. Note that each row represents a 
   /// parent or category, and the inner ItemsControl represents the tasks under 
   /// this category.</para>
   /// <para>Overriding control templates and resetting the template
   /// of the inner items control will recreate the items with new parent/child relationship.
   /// 
   /// </para>
   /// </summary>
   public class FlexyGanttChartRows : GanttChartRows
   {
      public FlexyGanttChartRows()
         : base()
      {
         this.DefaultStyleKey = typeof(FlexyGanttChartRows);
      }

      protected override ContextMenu CreateTaskContextMenu()
      {
         return new ContextMenu();
      }

      protected virtual ContextMenu CreateRowContextMenu()
      {
         return new ContextMenu();
      }

      protected virtual void DestroyRowContextMenu()
      {

      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         Binding taskItemTemplateBinding = new Binding("TaskItemTemplate");
         taskItemTemplateBinding.Source = GC;
         this.SetBinding(FlexyGanttChartRows.TaskItemTemplateProperty, taskItemTemplateBinding);

         ParentTaskStartTimeBinding = GC.ParentTaskStartTimeBinding;
         ParentTaskEndTimeBinding = GC.ParentTaskEndTimeBinding;
         Binding parentTaskItemTemplateBinding = new Binding("ParentTaskItemTemplate");
         parentTaskItemTemplateBinding.Source = GC;
         this.SetBinding(FlexyGanttChartRows.ParentTaskItemTemplateProperty, parentTaskItemTemplateBinding);

         UpdateVirtualizationSettingChange();
      }

      void UpdateVirtualizationSettingChange()
      {
         // With toggling on, this control shows only when virtualization is off, and the reverse
         // when toggling is off, so it can be paired with a control that shows the other case.
         if (this.ToggleVisibilityForVirtualizationSetting)
         {
            this.Visibility = this.UseChartVirtualization ? Visibility.Collapsed : Visibility.Visible;
         }
         else
         {
            this.Visibility = this.UseChartVirtualization ? Visibility.Visible : Visibility.Collapsed;
         }

         string xamlText = string.Empty;

         if (!UseChartVirtualization)
         {
            xamlText =
               "<ItemsPanelTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" >\r\n" +
               "                    <StackPanel Orientation=\"Vertical\" VerticalAlignment=\"Top\" />\r\n" +
               "                </ItemsPanelTemplate>";
         }
         else
         {
            xamlText =
               "<ItemsPanelTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:primitives=\"clr-namespace:MelleRa.Windows.Controls.Gantt.Primitives;assembly=MelleRa.GanttControls\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" >\r\n" +
               "                    <primitives:SmoothScrollVirtualizingStackPanel Orientation=\"Vertical\" VerticalAlignment=\"Top\" />\r\n" +
               "                </ItemsPanelTemplate>";
         }
         // The panel is built from XAML at run time so it can switch between a plain and a
         // virtualizing stack panel whenever either setting changes.
         ItemsPanelTemplate itemPanelTemplate = (ItemsPanelTemplate)XamlReader.Load(xamlText);
         base.ItemsPanel = itemPanelTemplate;
      }

      public bool ToggleVisibilityForVirtualizationSetting
      {
         get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
         set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
      }

      public bool UseChartVirtualization
      {
         get { return (bool)GetValue(UseChartVirtualizationProperty); }
         set { SetValue(UseChartVirtualizationProperty, value); }
      }

      /// <summary>
      /// May run before a template is applied; the panel is then set again in OnApplyTemplate.
      /// </summary>
      static void VirtualizationSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var cr = d as FlexyGanttChartRows;
         cr.UpdateVirtualizationSettingChange();
      }

      public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty = DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting", typeof(bool), typeof(FlexyGanttChartRows), new PropertyMetadata(true, VirtualizationSettingChanged));
      public static readonly DependencyProperty UseChartVirtualizationProperty = DependencyProperty.Register("UseChartVirtualization", typeof(bool), typeof(FlexyGanttChartRows), new PropertyMetadata(false, VirtualizationSettingChanged));


      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonDown(e);
         Focus();
         // Marked handled after the control takes focus, so the click does not bubble further.
         e.Handled = true;
      }

      /// <summary>
      /// Just a proxy for the GC.TaskListBinding. Is here to support XAML binding
      /// </summary>
      public Binding TaskListBinding
      {
         get
         {
            return GC.TaskListBinding;
         }
      }

      public Binding ParentTaskListBinding
      {
         get
         {
            return GC.ParentTaskListBinding;
         }
      }

      public Binding TaskStartTimeBinding
      {
         get
         {
            return GC.TaskStartTimeBinding;
         }
      }

      public Binding TaskEndTimeBinding
      {
         get
         {
            return GC.TaskEndTimeBinding;
         }
      }

      public DataTemplate TaskItemTemplate
      {
         get { return (DataTemplate)GetValue(TaskItemTemplateProperty); }
         set { SetValue(TaskItemTemplateProperty, value); }
      }

      /// <summary>
      /// Just a proxy for the GC.ParentTaskStartTimeBinding. Is here to support XAML binding
      /// </summary>
      public Binding ParentTaskStartTimeBinding
      {
         get;
         set;
      }

      /// <summary>
      /// Just a proxy for the GC.ParentTaskEndTimeBinding. Is here to support XAML binding
      /// </summary>
      public Binding ParentTaskEndTimeBinding
      {
         get;
         set;
      }

      public DataTemplate ParentTaskItemTemplate
      {
         get { return (DataTemplate)GetValue(ParentTaskItemTemplateProperty); }
         set { SetValue(ParentTaskItemTemplateProperty, value); }
      }
      FlexyGantt _gc;
      public FlexyGantt GC
      {
         get
         {
            // Looked up once and cached; a null result is looked up again on the next access.
            if (_gc == null)
            {
               _gc = this.FindAncestor<FlexyGantt>();
            }
            return _gc;
         }
      }

      MelleRa.Windows.Controls.Gantt.GanttChart _gchart;
      protected internal MelleRa.Windows.Controls.Gantt.GanttChart GanttChart
      {
         get
         {
            if (_gchart == null)
            {
               _gchart = this.FindAncestor<MelleRa.Windows.Controls.Gantt.GanttChart>();
            }
            return _gchart;
         }
      }

      public static readonly DependencyProperty TaskItemTemplateProperty = DependencyProperty.Register("TaskItemTemplate", typeof(DataTemplate), typeof(FlexyGanttChartRows), new PropertyMetadata(null));
      public static readonly DependencyProperty ParentTaskItemTemplateProperty = DependencyProperty.Register("ParentTaskItemTemplate", typeof(DataTemplate), typeof(FlexyGanttChartRows), new PropertyMetadata(null));



      protected override System.Windows.DependencyObject GetContainerForItemOverride()
      {
         TasksListControl t = new TasksListControl(this);
         // Each row container is announced to the chart when created and again in
         // ClearContainerForItemOverride when released, so handlers see matching load and unload
         // calls.
         this.GanttChart.OnLoadingRow(new GanttChartRowEventArgs(t));
         return t;
      }

      protected override void ClearContainerForItemOverride(DependencyObject element, object item)
      {
         base.ClearContainerForItemOverride(element, item);
         var container = (TasksListControl)element;
         this.GanttChart.OnUnloadingRow(new GanttChartRowEventArgs(container));
         // Bindings are cleared after the unload notification, so handlers still see a bound row.
         container.ClearBindings();
      }

      protected override bool IsItemItsOwnContainerOverride(object item)
      {
         if (item is TasksListControl)
            return true;
         return false;
      }

      TaskItemControl _curCMTask;
      internal void ShowContextMenu(TaskItemControl task, System.Windows.Input.MouseButtonEventArgs e)
      {
         var args = new BeforeContextMenuEventArgs(TaskContextMenu, ContextMenuType.FlexyGanttTaskBar, task, e);
         GC.OnBeforeContextMenu(args);

         //Note that ContextMenu contains a special case when one of the sub
         //items is composite. Which makes is WAY more complicated to test for
         //HasItems condition so we have a nasty Extension method to help us out.
         //Otherwise this will break.
         if (!args.Cancel && TaskContextMenu.IsOpenable())
         {
            TaskContextMenu.RefreshSeparatorVisibility();
            _curCMTask = task;
            TaskContextMenu.RefreshContextMenuOffsets(this, e);
            TaskContextMenu.IsOpen = true;
         }
      }


      /// <summary>
      /// Gets or sets the row context menu. Is created in GanttChartRows_Loaded
      /// and set to null in GanttChartRows_Unloaded.
      /// </summary>
      internal ContextMenu RowContextMenu { get; set; }
      /// <summary>
      /// Remembers the row whose context menu was opened last.
      /// </summary>
      private TasksListControl _curCMTaskList;

      protected override void GanttChartRows_Unloaded(object sender, RoutedEventArgs e)
      {
         DestroyRowContextMenu();
         // RowContextMenu is null while the control is unloaded, so showing a row menu then would
         // throw.
         RowContextMenu = null;
         base.GanttChartRows_Unloaded(sender, e);
      }

      protected override void GanttChartRows_Loaded(object sender, RoutedEventArgs e)
      {
         RowContextMenu = CreateRowContextMenu();
         base.GanttChartRows_Loaded(sender, e);
      }

      internal void ShowContextMenu(TasksListControl taskList, System.Windows.Input.MouseButtonEventArgs e)
      {
         var args = new BeforeContextMenuEventArgs(RowContextMenu, ContextMenuType.FlexyGanttTaskRow, taskList, e);
         GC.OnBeforeContextMenu(args);

         //Note that ContextMenu contains a special case when one of the sub
         //items is composite. Which makes is WAY more complicated to test for
         //HasItems condition so we have a nasty Extension method to help us out.
         //Otherwise this will break.
         if (!args.Cancel && RowContextMenu.IsOpenable())
         {
            // The row's item is selected before the menu opens, so menu commands act on the row
            // that was clicked.
            GC.SelectItem(taskList.DataContext);
            RowContextMenu.RefreshSeparatorVisibility();
            _curCMTaskList = taskList;
            RowContextMenu.RefreshContextMenuOffsets(this, e);
            RowContextMenu.IsOpen = true;
         }
      }
   }
}

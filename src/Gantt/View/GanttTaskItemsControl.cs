/*
 * Hosts Gantt task rows as GanttTaskItemBar containers, picks its own visibility and items panel
 * from two virtualization flags, and finds the bar under a point.
 * UpdateVirtualizationSettingChange runs once from the constructor and again whenever either flag
 * changes, each time parsing a fresh ItemsPanelTemplate from XAML text. Container creation and
 * clearing report to the ancestor GanttChart, which is looked up lazily and cached in _gchart. The
 * brush and read-only dependency properties register no change callbacks, so this class does
 * nothing itself when they change. HitTest and HitTestForRow search the elements at a point and
 * return the first GanttTaskItemBar that matches.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Media.Effects;
using MelleRa.Windows.Controls.Gantt.Primitives;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttTaskItemsControl : GanttItemsControlBase
    {
       
        /// <summary>
        /// Cache for the GanttChart property; stays null until an ancestor lookup succeeds, and
        /// once set it is kept for the life of this control.
        /// </summary>
        GanttChart _gchart;
        public GanttTaskItemsControl()
        {
            // Points the control at the default style registered for this exact type, so it uses
            // its own template.
            this.DefaultStyleKey = typeof(GanttTaskItemsControl);           
            // Applies the default flag values at construction: toggle true and virtualization
            // false give Visibility.Collapsed and a plain StackPanel panel.
            UpdateVirtualizationSettingChange();
        }
        /// <summary>
        /// Visibility follows a truth table: toggle true shows the control only when virtualization
        /// is on; toggle false shows it only when virtualization is off. For example, toggle false
        /// with virtualization off gives Visible.
        /// </summary>
        void UpdateVirtualizationSettingChange()
        {
            if (this.ToggleVisibilityForVirtualizationSetting)
                this.Visibility = UseChartVirtualization ? Visibility.Visible : Visibility.Collapsed;
            else
                this.Visibility = UseChartVirtualization ? Visibility.Collapsed : Visibility.Visible;

            // The panel is built by parsing XAML text instead of constructing it in code, so each
            // call yields a new template object.
            string strItemsPanelTemplate = string.Empty;
            // Non-virtualized layout uses a top-aligned vertical StackPanel, which creates a
            // container for every item.
            if (!UseChartVirtualization)
                strItemsPanelTemplate = @"<ItemsPanelTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" >
                    <StackPanel Orientation=""Vertical"" VerticalAlignment=""Top"" />
                </ItemsPanelTemplate>";
            else
                strItemsPanelTemplate = @"<ItemsPanelTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:primitives=""clr-namespace:MelleRa.Windows.Controls.Gantt.Primitives;assembly=MelleRa.GanttControls"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" >
                    <primitives:SmoothScrollVirtualizingStackPanel Orientation=""Vertical"" VerticalAlignment=""Top"" />
                </ItemsPanelTemplate>";

            // The virtualizing branch maps its prefix to the MelleRa.GanttControls assembly, so
            // that assembly name must resolve when this parses. The as cast yields null if the
            // parsed root is not an ItemsPanelTemplate.
            ItemsPanelTemplate itemsPanelTemplate = System.Windows.Markup.XamlReader.Load(strItemsPanelTemplate) as ItemsPanelTemplate;
            // Assigning a new template replaces the panel that hosts the generated bars, so
            // switching modes rebuilds the row containers.
            this.ItemsPanel = itemsPanelTemplate;    
        }

        /// <summary>
        /// Property definition: <see cref="ToggleVisibilityForVirtualizationSetting"/>
        /// </summary>
        public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty = DependencyProperty.Register(
            "ToggleVisibilityForVirtualizationSetting", typeof(bool), typeof(GanttTaskItemsControl),
            new PropertyMetadata(true, VirtualizationSettingChanged));

        /// <summary>
        /// Default true; changing it reruns UpdateVirtualizationSettingChange through
        /// VirtualizationSettingChanged.
        /// </summary>
        public bool ToggleVisibilityForVirtualizationSetting
        {
            get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
            set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
        }

        /// <summary>
        /// Property definition: <see cref="UseChartVirtualization"/>
        /// </summary>
        public static readonly DependencyProperty UseChartVirtualizationProperty = DependencyProperty.Register(
            "UseChartVirtualization", typeof(bool), typeof(GanttTaskItemsControl),
            new PropertyMetadata(false, VirtualizationSettingChanged));

        /// <summary>
        /// Default false; selects between the StackPanel and the SmoothScrollVirtualizingStackPanel
        /// items panel and also feeds the visibility rule.
        /// </summary>
        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }


        /// <summary>
        /// Shared callback for both virtualization flags; either change recomputes visibility and
        /// the panel together. Both properties are registered with this type as owner, so d is a
        /// GanttTaskItemsControl here.
        /// </summary>
        private static void VirtualizationSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttTaskItemsControl ctl = d as GanttTaskItemsControl;
            ctl.UpdateVirtualizationSettingChange();

        }

        /// <summary>
        /// Property definition: <see cref="TaskItemBarStroke"/>
        /// </summary>
        public static readonly DependencyProperty TaskItemBarStrokeProperty = DependencyProperty.Register(
            "TaskItemBarStroke", typeof(Brush), typeof(GanttTaskItemsControl),
            new PropertyMetadata(null));


        /// <summary>
        /// Default null and no change callback; the other brush properties below follow the same
        /// pattern.
        /// </summary>
        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }


        public static readonly DependencyProperty SummaryItemBarStrokeProperty = DependencyProperty.Register(
                   "SummaryItemBarStroke", typeof(Brush), typeof(GanttTaskItemsControl),
                   new PropertyMetadata(null));


        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        /// <summary>
        /// Property definition: <see cref="TaskItemBarFill"/>
        /// </summary>
        public static readonly DependencyProperty TaskItemBarFillProperty = DependencyProperty.Register(
            "TaskItemBarFill", typeof(Brush), typeof(GanttTaskItemsControl),
            new PropertyMetadata(null));


        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        /// <summary>
        /// Property definition: <see cref="TaskItemProgressFill"/>
        /// </summary>
        public static readonly DependencyProperty TaskItemProgressFillProperty = DependencyProperty.Register(
            "TaskItemProgressFill", typeof(Brush), typeof(GanttTaskItemsControl),
            new PropertyMetadata(null));


        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }


        public static readonly DependencyProperty SummaryItemBarFillProperty = DependencyProperty.Register(
                                 "SummaryItemBarFill", typeof(Brush), typeof(GanttTaskItemsControl),
                                 new PropertyMetadata(null));


        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }

        /// <summary>
        /// Property definition: <see cref="IsDepLinesReadOnly"/>
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty = DependencyProperty.Register(
            "IsDepLinesReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// Get or sets a bool value indicating whether <see cref="TaskDependencyCollection"/> are read-only
        /// </summary>
        public bool IsDepLinesReadOnly
        {
            get
            {
                return (bool)GetValue(IsDepLinesReadOnlyProperty);
            }
            set
            {
                SetValue(IsDepLinesReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// Property definition: <see cref="IsEffortReadOnly"/>
        /// </summary>
        public static readonly DependencyProperty IsEffortReadOnlyProperty = DependencyProperty.Register(
            "IsEffortReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// Get or sets a bool value indicating whether <see cref="T:GTaskInfo.Effort()"/>values is read-only
        /// </summary>
        public bool IsEffortReadOnly
        {
            get
            {
                return (bool)GetValue(IsEffortReadOnlyProperty);
            }
            set
            {
                SetValue(IsEffortReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// Property definition: <see cref="IsProgressPercentReadOnly"/>
        /// </summary>
        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty = DependencyProperty.Register(
            "IsProgressPercentReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// Get or sets a bool value indicating whether <see cref="T:GTaskInfo.ProgressPercent()"/>values is read-only
        /// </summary>
        public bool IsProgressPercentReadOnly
        {
            get
            {
                return (bool)GetValue(IsProgressPercentReadOnlyProperty);
            }
            set
            {
                SetValue(IsProgressPercentReadOnlyProperty, value);
            }
        }


        /// <summary>
        /// Property definition: <see cref="IsStartTimesReadOnly"/>
        /// </summary>
        public static readonly DependencyProperty IsStartTimesReadOnlyProperty = DependencyProperty.Register(
            "IsStartTimesReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// Get or sets a bool value indicating whether <see cref="T:GTaskInfo.ActStarts()"/> and <see cref="T:GTaskInfo.PlanedStarts()"/> values are read-only
        /// </summary>
        public bool IsStartTimesReadOnly
        {
            get
            {
                return (bool)GetValue(IsStartTimesReadOnlyProperty);
            }
            set
            {
                SetValue(IsStartTimesReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// Property definition: <see cref="IsReadOnly"/>
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// Get or sets a bool value indicating whether task info is read-only
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Like the other read-only flags, it defaults to false and has no change callback.
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                SetValue(IsReadOnlyProperty, value);

            }
        }


        /// <summary>
        /// Resolves the enclosing GanttChart on first use via FindAncestor and caches it; container
        /// creation and clearing depend on it being found.
        /// </summary>
        protected internal GanttChart GanttChart
        {
            get
            {
                // A failed lookup is not cached, so the search is retried on the next access.
                if (_gchart == null)
                    _gchart = this.FindAncestor<GanttChart>();
                return _gchart;
            }
        }

        /// <summary>
        /// Every generated row is a new GanttTaskItemBar bound to this control. The chart's
        /// OnLoadingRow fires before the container is returned, so handlers see the bar before it
        /// is prepared with its item. The control must sit under a GanttChart when containers are
        /// generated, since GanttChart is dereferenced without a null check.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            GanttTaskItemBar bar = new GanttTaskItemBar(this);           
            GanttChart.OnLoadingRow(new GanttChartRowEventArgs(bar));
            return bar;
        }

        /// <summary>
        /// Runs the base cleanup first, then drops the bar's bindings, then raises OnUnloadingRow,
        /// so handlers get a bar already detached from its data.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            // The direct cast holds because containers come only from GetContainerForItemOverride
            // or are items that are already GanttTaskItemBar instances.
            GanttTaskItemBar bar = (GanttTaskItemBar)element;
            bar.ClearBindings();
            GanttChart.OnUnloadingRow(new GanttChartRowEventArgs(bar));
        }

        /// <summary>
        /// Items that are already bars are used as their own containers; any other item gets a new
        /// bar.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is GanttTaskItemBar)
                return true;

            return false;
        }     

        /// <summary>
        /// Takes a point in root-visual coordinates and returns the first matching bar among the
        /// elements at that point within this control, or null when none match. With
        /// includeWholeRow true, a GanttTaskItemBar element itself counts, so a point anywhere on
        /// the row can match, not only on the drawn bar.
        /// </summary>
        public GanttTaskItemBar HitTest(Point ptInRootVisualCoOrds, bool includeWholeRow)
        {

            // Lists the UI elements under the point, limited to this control's subtree; the loop
            // below relies on the order of this sequence because the first match wins.
            IEnumerable<UIElement> lstElements = VisualTreeHelper.FindElementsInHostCoordinates(ptInRootVisualCoOrds, this);

            GanttTaskItemBar itemBar = null;
            GanttTaskItemBar itemBarForRow;
            foreach (UIElement uiElem in lstElements)
            {
                // Reset per element so a stale match from an earlier element can never be
                // returned.
                itemBarForRow = null;
                // Shapes named BarRectangle or BarPolygon are the drawn bar parts; their owning
                // GanttTaskItemBar is found by walking up from the shape.
                if (includeWholeRow && (uiElem is GanttTaskItemBar))
                    itemBarForRow = uiElem as GanttTaskItemBar;
                else if ((uiElem is Rectangle && ((Rectangle)uiElem).Name == "BarRectangle")
                    || (uiElem is Polygon && ((Polygon)uiElem).Name == "BarPolygon"))
                    itemBarForRow = uiElem.FindAncestor<GanttTaskItemBar>();

                // Stops at the first element that resolves to a bar; later elements under the
                // point are ignored.
                if (itemBarForRow != null)
                {
                    itemBar = itemBarForRow;
                    break;
                }
            }

            return itemBar;
        }


        /// <summary>
        /// Behaves like HitTest with includeWholeRow false: only the named bar shapes match, so a
        /// point on empty row space returns null.
        /// </summary>
        public GanttTaskItemBar HitTestForRow(Point ptInRootVisualCoOrds)
        {

            IEnumerable<UIElement> lstElements = VisualTreeHelper.FindElementsInHostCoordinates(ptInRootVisualCoOrds, this);

            GanttTaskItemBar itemBar = null;
            GanttTaskItemBar itemBarForRow;
            foreach (UIElement uiElem in lstElements)
            {
                itemBarForRow = null;
                // A Rectangle or Polygon with any other name is skipped even if it lies inside a
                // bar.
                if ((uiElem is Rectangle && ((Rectangle)uiElem).Name == "BarRectangle")
                    || (uiElem is Polygon && ((Polygon)uiElem).Name == "BarPolygon"))
                    itemBarForRow = uiElem.FindAncestor<GanttTaskItemBar>();

                if (itemBarForRow != null)
                {
                    itemBar = itemBarForRow;
                    break;
                }
            }

            return itemBar;
        }

    }
}

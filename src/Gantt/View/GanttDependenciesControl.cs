/*
 * An items control that turns each bound dependency into a GanttDependencyLine container and
 * offers a delete menu for those lines. Every container it creates or clears is reported to the
 * GanttBase ancestor found by walking up the tree. The context menu is built on Loaded and torn
 * down on Unloaded. ShowDependenciesContextMenu lets the host cancel or adjust the menu and
 * remembers the clicked line. The Delete item then passes that line's data source to
 * OnRemoveDependencyLine, an empty hook for subclasses. The control's own visibility follows two
 * boolean properties rather than being set directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Model;
using System.Windows.Controls.Primitives;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttDependenciesControl : GanttItemsControlBase
    {
        #region DependencyProperty
        public static readonly DependencyProperty DependencyLineBarStrokeProperty =
            DependencyProperty.Register("DependencyLineBarStroke", typeof(Brush), typeof(GanttDependenciesControl), null);

        /// <summary>
        /// Both properties share one callback, so changing either recomputes Visibility; with both
        /// at their default false the control starts collapsed.
        /// </summary>
        public static readonly DependencyProperty UseChartVirtualizationProperty =
            DependencyProperty.Register("UseChartVirtualization", typeof(bool), typeof(GanttDependenciesControl), new PropertyMetadata(false, VirtualizationSettingChanged));

        public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty =
            DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting", typeof(bool), typeof(GanttDependenciesControl), new PropertyMetadata(false, VirtualizationSettingChanged));
        #endregion

        #region Ctor
        public GanttDependenciesControl()
        {
            // The base GanttChartRows constructor has already subscribed its own Loaded and
            // Unloaded handlers, so both the task menu and this dependency menu are built on load.
            this.DefaultStyleKey = typeof(GanttDependenciesControl);
            Loaded += new RoutedEventHandler(GanttDependenciesControl_Loaded);
            Unloaded += new RoutedEventHandler(GanttDependenciesControl_Unloaded);
        }

        void GanttDependenciesControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DestroyDepLineContextMenu();
        }

        void GanttDependenciesControl_Loaded(object sender, RoutedEventArgs e)
        {
            DepLineContextMenu = CreateDepLineContextMenu();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the stroke of dependency lines.  This is a dependency property.
        /// </summary>
        public Brush DependencyLineBarStroke
        {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value which enables or disables the chart and time bar virtualization.
        /// </summary>
        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        static void VirtualizationSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gdc = d as GanttDependenciesControl;
            gdc.UpdateVisibility();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateVisibility();
        }

        /// <summary>
        /// With the toggle off the control is shown only while virtualization is on; with it on,
        /// only while virtualization is off. This lets two instances with opposite toggles swap
        /// places when the setting changes.
        /// </summary>
        void UpdateVisibility()
        {
            if (this.ToggleVisibilityForVirtualizationSetting)
                this.Visibility = this.UseChartVirtualization ? Visibility.Collapsed : Visibility.Visible;
            else
                this.Visibility = this.UseChartVirtualization ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Gets or sets a value which makes the <see cref="GanttDependenciesControl"/> visible or collapsed when <see cref="UseChartVirtualization"/> is true or false.
        /// </summary>
        public bool ToggleVisibilityForVirtualizationSetting
        {
            get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
            set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
        }
        #endregion

        #region Helper Properties

        private GanttBase _gc;
        protected GanttBase GC
        {
            get
            {
                // A null result is not cached, so a lookup made before the control is in the tree
                // is retried on the next access.
                if (_gc == null)
                {
                    _gc = this.FindAncestor<GanttBase>();
                }
                return _gc;
            }
        }

        private MenuItem delItem;
        protected MenuItem DeleteItem
        {
            get
            {
                return delItem;
            }
        }
        #endregion

        #region Context menu

        internal ContextMenu DepLineContextMenu
        {
            get;
            set;
        }

        GanttDependencyLine _curCMLine;

        ContextMenu CreateDepLineContextMenu()
        {
            System.Windows.Controls.ContextMenu cm = new System.Windows.Controls.ContextMenu();

            delItem = new MenuItem()
            {
                Header = "Delete"
            };

            cm.Items.Add(delItem);

            delItem.Click += new RoutedEventHandler(delItem_Click);

            return cm;
        }

        private void DestroyDepLineContextMenu()
        {
            // Clearing both lets the next Loaded build a fresh menu and leaves no Click handler
            // attached to the old item.
            DepLineContextMenu = null;
            if (delItem != null)
            {
                delItem.Click -= new RoutedEventHandler(delItem_Click);
                delItem = null;
            }
        }

        void delItem_Click(object sender, RoutedEventArgs e)
        {
            // _curCMLine is set only when the menu actually opened; resetting it after the click
            // keeps a later click from acting on a stale line.
            if (_curCMLine != null)
            {
                var depView = _curCMLine.DataContext as IDependencyView;
                OnRemoveDependencyLine(depView.DataSource);
            }
            _curCMLine = null;
        }

        protected virtual void OnRemoveDependencyLine(object depLineSource)
        {
        }
        #endregion

        #region Container handling

        /// <summary>
        /// Each generated line gets this control as its owner and is announced to the host before
        /// being returned to the generator.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var line = new GanttDependencyLine(this);
            GC.OnDependencyLineAdded(new DependencyLineEventArgs(line));
            return line;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            // Removal is announced before bindings are cleared, so handlers still see the line as
            // it was bound.
            this.GC.OnDependencyLineRemoved(new DependencyLineEventArgs(element as GanttDependencyLine));
            (element as GanttDependencyLine).ClearBindings();
        }

        /// <summary>
        /// Items that are already lines are shown as they are, so WPF skips
        /// GetContainerForItemOverride for them and no added notification is raised.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is GanttDependencyLine)
                return true;
            else
                return false;
        }
        #endregion

        #region Helper
        protected internal virtual void ShowDependenciesContextMenu(GanttDependencyLine line, MouseButtonEventArgs e)
        {
            // The host's OnBeforeContextMenu sees the menu, its type and the clicked line first
            // and may cancel; the line is recorded only if the menu is then opened.
            BeforeContextMenuEventArgs args = new BeforeContextMenuEventArgs(DepLineContextMenu, ContextMenuType.DependencyLineContextMenu, line, e);
            GC.OnBeforeContextMenu(args);

            if (!args.Cancel && DepLineContextMenu.IsOpenable())
            {
                DepLineContextMenu.RefreshSeparatorVisibility();
                _curCMLine = line;
                DepLineContextMenu.RefreshContextMenuOffsets(this, e);
                DepLineContextMenu.IsOpen = true;
            }
        }
        #endregion
    }
}

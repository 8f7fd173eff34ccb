/*
 * This TreeViewItem container creates its children one level deeper. It keeps the owning
 * FlexyTree's two parallel flat lists, the containers in FlatTreeViewItemsList and their
 * FlexyNodeData wrappers in FlatItemsSource, in the tree's top-to-bottom order. A child enters
 * both lists when its container is prepared under an expanded parent, or when PrepareChildren
 * walks an expanded subtree. A first child goes right after its parent; a later child goes before
 * the next container in tree order already in the list, or at the end if there is none. Clearing a
 * container hands its hierarchy to FlexyTree.ClearHierarchyFromList. The header row height follows
 * the tree's RowHeight minus the item's vertical margin.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Represents an item in FlexyTree and FlexyTable hierarchical data. 
    /// <br></br>It also holds information about the hierarchy level.
    /// <br></br>This class is derived from TreeViewItem, but TreeViewItem is 
    /// <br></br>not very efficient. It creates controls for all items, even if they are 
    /// <br></br>not visible. For this purpose FlexyTreeViewItem controls is only created 
    /// <br></br>for root items (objects in the DataSource of FlexyTree). For child nodes and FlexyTable 
    /// <br></br>items, FlexyTreeViewItem is not created, but a class derived from IFlexyNodeData containing 
    /// <br></br>the same information.
    /// </summary>
    public class FlexyTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// The owning tree, shared by every container in the hierarchy and used for the flat lists
        /// and root-level sibling lookups.
        /// </summary>
        private FlexyTree _parent;
        /// <summary>
        /// The parent node's container. It is null for root items, which is where the upward walks
        /// in IsVisible and GetNextItem stop.
        /// </summary>
        private FlexyTreeViewItem _parentItem;

        public FlexyTreeViewItem(FlexyTree parent, FlexyTreeViewItem parentItem, int level)
        {
            Level = level;
            _parent = parent;
            _parentItem = parentItem;
            IsInit = false;
        }

        internal FlexyTree FlexyTree { get { return _parent; } }

        private Grid TopGrid { get; set; }

        public int Level { get; set; }

        internal bool IsInit { get; private set; }

        /// <summary>
        /// HeaderHeight is bound in OnApplyTemplate, and its change callback copies the value into
        /// the first row of the template's top grid.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(double), typeof(FlexyTreeViewItem), new PropertyMetadata(0.0,
                new PropertyChangedCallback(HeaderHeightChanged)));

        private FrameworkElement HeaderElement { get; set; }

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(FlexyTreeViewItem), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectionFillOpacityProperty =
            DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(FlexyTreeViewItem), new PropertyMetadata(1.0));


        public static readonly DependencyProperty SelectionFillProperty =
            DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(FlexyTreeViewItem), new PropertyMetadata(null));

        public override void OnApplyTemplate()
        {
            // The callback may have fired before the template existed, so the current height is
            // applied as soon as the grid is found.
            TopGrid = this.GetChild<Grid>(true);
            if (TopGrid != null)
            {
                OnHeaderHeightChanged();
            }
            HeaderElement = GetTemplateChild("Header") as FrameworkElement;
            if (HeaderElement != null)
            {
                // Size changes of the Selection rectangle drive the header background's height and
                // the vertical centring of the header content.
                var selection = GetTemplateChild("Selection") as Rectangle;
                if (selection != null)
                {
                    selection.SizeChanged += selection_SizeChanged;
                }
            }
            // Example: RowHeight 30 with a top margin of 2 and a bottom margin of 3 gives a
            // HeaderHeight of 25.
            var binding = new Binding("RowHeight");
            binding.Source = _parent;
            binding.Converter = new RowHeightToItemHeightConverter();
            binding.ConverterParameter = this;
            SetBinding(FlexyTreeViewItem.HeaderHeightProperty, binding);
            base.OnApplyTemplate();
            // IsExpanded is set before IsInit becomes true, so FlexyTreeViewItemsList skips
            // PrepareChildren for this automatic expansion. The children are instead added to the
            // flat lists as their containers are prepared.
            if (_parent.AutoExpandNodes)
                this.IsExpanded = true;
            IsInit = true;
        }

        void selection_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Rectangle selection = sender as Rectangle;
            Rectangle background = HeaderElement.GetChild<Rectangle>(false);
            if (background != null)
            {
                background.Height = selection.ActualHeight;
            }
            var presenter = HeaderElement.GetChild<ContentPresenter>(false);
            if (presenter != null)
            {
                presenter.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            }

        }

        public double HeaderHeight
        {
            get
            {
                return (double)GetValue(FlexyTreeViewItem.HeaderHeightProperty);
            }
            private set
            {
                SetValue(FlexyTreeViewItem.HeaderHeightProperty, value);
            }
        }

        private static void HeaderHeightChanged(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            FlexyTreeViewItem item = depObject as FlexyTreeViewItem;
            item.OnHeaderHeightChanged();
        }

        private void OnHeaderHeightChanged()
        {
            if (TopGrid != null)
            {
                // This expects the template's top grid to define at least one row.
                TopGrid.RowDefinitions[0].Height = new GridLength(HeaderHeight);
            }
        }

        /// <summary>
        /// A node is visible only if every ancestor up to the root is expanded. A root is always
        /// visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (_parentItem == null)
                    return true;
                else
                    return _parentItem.IsExpanded && _parentItem.IsVisible;
            }
        }

        public FlexyTreeViewItem ParentItem
        {
            get
            {
                return _parentItem;
            }
        }

        private ObservableCollection<FlexyTreeViewItem> FlatTreeViewItemsList
        {
            get
            {
                return _parent.FlatTreeViewItemsList;
            }
        }

        private FlatItemsSourceList FlatItemsSource
        {
            get
            {
                return _parent.FlatItemsSource;
            }
        }

        /// <summary>
        /// Each generated child knows the tree, its parent container and a level one deeper, for
        /// example 0, then 1, then 2.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FlexyTreeViewItem(_parent, this, this.Level + 1);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var tvi = element as FlexyTreeViewItem;
            // Only children of an expanded parent enter the flat lists here. Children of a
            // collapsed parent are added later by PrepareChildren when the parent expands.
            if (tvi.ParentItem.IsExpanded)
                PrepareNewFlexyTreeViewItem(tvi);
            base.PrepareContainerForItemOverride(element, item);
        }

        internal void PrepareChildren()
        {
            // Recursion is depth first: each child is inserted, then its own expanded children, so
            // a subtree lands in pre-order. On a collapsed node nothing happens.
            if (this.IsExpanded)
            {
                List<FlexyTreeViewItem> children = new List<FlexyTreeViewItem>();
                this.GetChildren<FlexyTreeViewItem>(ref children, false, true);
                foreach (var item in children)
                {
                    PrepareNewFlexyTreeViewItem(item);
                    item.PrepareChildren();
                }
            } 
        }

        internal void PrepareNewFlexyTreeViewItem(FlexyTreeViewItem tvi)
        {
            // This is the child's position among its parent's generated items.
            int itemIndex = this.ItemContainerGenerator.IndexFromContainer(tvi);
            int index;
            // Example: if the parent sits at flat index 5, its first child is inserted at 6 in
            // both lists.
            if (itemIndex == 0)//first child, insert after this tvi
            {
                index = FlatTreeViewItemsList.IndexOf(this);
                FlatTreeViewItemsList.Insert(index + 1, tvi);
                FlatItemsSource.Insert(index + 1, new FlexyNodeData(tvi));
                return;
            }

            // For a later sibling, this walks forward in tree order until it finds a container
            // already in the flat list, then inserts the child just before it. That keeps the
            // child after its earlier siblings and their visible descendants.
            FlexyTreeViewItem relativeTvi = tvi;
            int tempIndex = -1;
            do
            {
                tempIndex = -1;
                relativeTvi = relativeTvi.ParentItem == null ? _parent.GetNextItem(relativeTvi) : relativeTvi.ParentItem.GetNextItem(relativeTvi);
                if (relativeTvi == null)
                    break;
                tempIndex = FlatTreeViewItemsList.IndexOf(relativeTvi);
            } while (relativeTvi != null && tempIndex == -1);


            // Both lists are changed at the same index so that entries stay paired position for
            // position.
            if (relativeTvi != null)
            {
                FlatTreeViewItemsList.Insert(tempIndex, tvi);
                FlatItemsSource.Insert(tempIndex, new FlexyNodeData(tvi));
            }
            else //No next item, means this child is last node in tree
            {
                FlatTreeViewItemsList.Add(tvi);
                FlatItemsSource.Add(new FlexyNodeData(tvi));
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var tvi = element as FlexyTreeViewItem;
            _parent.ClearHierarchyFromList(tvi, true);
            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Returns the next sibling container. If there is none, because the child is last or its
        /// next container is not generated, it asks this node's parent for the node after this one.
        /// The walk ends at FlexyTree.GetNextItem for a root. For example, asking from the last
        /// child of root A's last child yields whatever the tree returns after A.
        /// </summary>
        public FlexyTreeViewItem GetNextItem(FlexyTreeViewItem child)
        {
            int index = this.ItemContainerGenerator.IndexFromContainer(child);
            FlexyTreeViewItem c = null;
            if (index != -1)
            {
                c = this.ItemContainerGenerator.ContainerFromIndex(index + 1) as FlexyTreeViewItem;
            }
            if (c != null)
                return c;
            if (_parentItem != null)
            {
                return _parentItem.GetNextItem(this);
            }
            return _parent.GetNextItem(this);
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            // The tree is notified after base handling, so the Expanded or Collapsed routed event
            // has already been raised.
            _parent.NotifyChildrenOfExpansionStateChange(this);
        }

        protected override void OnCollapsed(RoutedEventArgs e)
        {
            base.OnCollapsed(e);
            _parent.NotifyChildrenOfExpansionStateChange(this);
        }

        class RowHeightToItemHeightConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The row height minus the top and bottom margins becomes the header height. The
                // parameter must be the FlexyTreeViewItem itself.
                double rowHeight = (double)value;
                Thickness margin = ((FlexyTreeViewItem)parameter).Margin;
                return rowHeight - margin.Bottom - margin.Top;
            }

            public object ConvertBack(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}

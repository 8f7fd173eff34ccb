/*
 * The tree half of the flexible Gantt view. It keeps a flat, display-ordered mirror of its
 * realized items. Each generated container is a FlexyTreeViewItem. When a container is prepared,
 * it goes into FlatTreeViewItemsList and, wrapped in FlexyNodeData, into FlatItemsSource at the
 * same position. Clearing a container removes it and its realized descendants from both lists.
 * Items arrive through ItemsSourceTemp, which is either passed straight to ItemsSource or fed into
 * FlatItemsSource through a FlatListDataConnection. After loading, the vertical scrollbar is found
 * and handed to the enclosing FlexyGantt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Controls.Primitives;
using System.Collections;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyTree : TreeView
    {
        /// <summary>
        /// Staging property for the items. Its value takes effect only after the template is
        /// applied; a value set earlier is picked up by OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceTempProperty =
            DependencyProperty.Register("ItemsSourceTemp", typeof(IEnumerable), typeof(FlexyTree),
            new PropertyMetadata(null, new PropertyChangedCallback(ItemsSourceTempChanged)));

        public static readonly DependencyProperty TitleContentProperty =
            DependencyProperty.Register("TitleContent", typeof(object), typeof(FlexyTree),
            new PropertyMetadata("Title"));

        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(double), typeof(FlexyTree),
            new PropertyMetadata(0.0, new PropertyChangedCallback(HeaderHeightChanged)));

        public static readonly DependencyProperty FlatItemsSourceProperty =
            DependencyProperty.Register("FlatItemsSource", typeof(FlatItemsSourceList), typeof(FlexyTree),
            new PropertyMetadata(null));


        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register("RowHeight", typeof(double), typeof(FlexyTree),
            new PropertyMetadata(0.0));
        /// <summary>
        /// Cached enclosing FlexyGantt, looked up on first use. While no ancestor is found it stays
        /// null, and the search runs again on the next access.
        /// </summary>
        private FlexyGantt _fg;
        /// <summary>
        /// Set by OnApplyTemplate. OnItemsSourceTempChanged does nothing until it is true.
        /// </summary>
        private bool _templateApplied;

        private FlexyTreeViewItemsList _flatTreeViewItemsList;

        /// <summary>
        /// Connection that feeds ItemsSourceTemp into FlatItemsSource in custom-template mode. It
        /// is disposed whenever the mode or the source changes.
        /// </summary>
        private FlatListDataConnection _flatlistConnection;

        public FlexyTree()
        {
            this.DefaultStyleKey = typeof(FlexyTree);
            _flatTreeViewItemsList = new FlexyTreeViewItemsList(this);
            this.FlatItemsSource = new FlatItemsSourceList(this);
            this.Loaded += FlexyTree_Loaded;
            this.AutoExpandNodes = true;
        }

       
        internal FlexyGantt FlexyGantt
        {
            get
            {
                if (_fg == null)
                {
                    _fg = this.FindAncestor<FlexyGantt>();
                }
                return _fg;
            }
        }
       

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _templateApplied = true;
            OnItemsSourceTempChanged();
        }

        public ScrollBar VerticalScrollBar { get; private set; }

        /// <summary>
        /// Looks for a vertical ScrollBar among the children of the Grid that holds the
        /// ScrollContentPresenter, then gives it to FlexyGantt to set up bindings. Nothing happens
        /// if there is no FlexyGantt ancestor, no presenter or no vertical scrollbar.
        /// </summary>
        void FlexyTree_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.FlexyGantt != null)
            {
                ScrollBar ss = null;
                ScrollContentPresenter scp = this.GetChild<ScrollContentPresenter>();
                if (scp != null)
                {
                    Grid g = scp.Parent as Grid;
                    foreach (UIElement child in g.Children)
                    {
                        if (child is ScrollBar && (child as ScrollBar).Orientation == Orientation.Vertical)
                        {
                            ss = child as ScrollBar;
                            break;
                        }
                    }

                }
                if (ss != null)
                {
                    VerticalScrollBar = ss;
                    this.FlexyGantt.SetupScrollBarBindings(VerticalScrollBar);
                }
            }

        }



        internal FlexyTreeViewItemsList FlatTreeViewItemsList
        {
            get { return _flatTreeViewItemsList; }
        }


        public IEnumerable ItemsSourceTemp
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceTempProperty);
            }
            set
            {
                SetValue(ItemsSourceTempProperty, value);
            }
        }

        private static void ItemsSourceTempChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            FlexyTree t = source as FlexyTree;
            t.OnItemsSourceTempChanged();
        }

        private void OnItemsSourceTempChanged()
        {
            if (!_templateApplied)
            {
                return;
            }

            // Plain tree mode applies when the item template is hierarchical or no custom source
            // list view template is set. In that mode any flat-list connection is disposed and
            // ItemsSourceTemp becomes ItemsSource directly. In the other mode ItemsSource is left
            // untouched, and a new connection replaces the old one.
            if ((this.ItemTemplate != null
                && this.ItemTemplate is HierarchicalDataTemplate)
                ||
                (this.FlexyGantt.CustomSourceListViewTemplate == null))
            {
                if (_flatlistConnection != null)
                {
                    _flatlistConnection.Dispose();
                    _flatlistConnection = null;
                }
               

                this.ItemsSource = ItemsSourceTemp;
                return;
            }

            if (_flatlistConnection != null)
            {
                _flatlistConnection.Dispose();
            }
            _flatlistConnection = new FlatListDataConnection(this.ItemsSourceTemp, this.FlatItemsSource);
        }

        public object TitleContent
        {
            get { return GetValue(TitleContentProperty); }
            set { SetValue(TitleContentProperty, value); }
        }


        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            private set { SetValue(HeaderHeightProperty, value); }
        }

        /// <summary>
        /// Flat list of node data in display order. It is filled as containers are prepared, and it
        /// is also passed to FlatListDataConnection in custom-template mode.
        /// </summary>
        public FlatItemsSourceList FlatItemsSource
        {
            get { return (FlatItemsSourceList)GetValue(FlatItemsSourceProperty); }
            set { SetValue(FlatItemsSourceProperty, value); }
        }

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            private set { SetValue(RowHeightProperty, value); }
        }

        

        private static void HeaderHeightChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            
        }

        /// <summary>
        /// Every container this tree generates is a FlexyTreeViewItem, so the casts to that type in
        /// this class hold for the tree's own containers.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FlexyTreeViewItem(this, null, 0);
        }

        /// <summary>
        /// Places the container in both flat lists at the same position. A container at index 0
        /// goes first. Otherwise it goes just before the container at the next generator index,
        /// taking that container's flat position, or it is appended if that next container does not
        /// exist. Example: A and C are realized at flat positions 0 and 1. B is prepared at index
        /// 1, with C at index 2, so B is inserted at position 1 and C moves to 2.
        /// LoadingTreeViewItem is raised after base preparation.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            FlexyTreeViewItem tvi = element as FlexyTreeViewItem;
            int i = this.ItemContainerGenerator.IndexFromContainer(element);
            if (i == 0)
            {
                this.FlatTreeViewItemsList.Insert(0, tvi);
                this.FlatItemsSource.Insert(0, new FlexyNodeData(tvi));
            }
            else
            {
                FlexyTreeViewItem preceding = GetNextItem(tvi);
                if (preceding != null)
                {
                    int p = this.FlatTreeViewItemsList.IndexOf(preceding);
                    this.FlatTreeViewItemsList.Insert(p, tvi);
                    this.FlatItemsSource.Insert(p, new FlexyNodeData(tvi));
                }
                else
                {
                    this.FlatTreeViewItemsList.Add(tvi);
                    this.FlatItemsSource.Add(new FlexyNodeData(tvi));
                }
            }
            base.PrepareContainerForItemOverride(element, item);
            OnLoadingTreeViewItem(tvi);
        }

        protected void OnLoadingTreeViewItem(FlexyTreeViewItem item)
        {
            if (LoadingTreeViewItem != null)
            {
                LoadingTreeViewItem(this, new FlexyTreeViewItemEventArgs(item));
            }
        }

        /// <summary>
        /// Raised for each container after it has been prepared and placed in the flat lists.
        /// </summary>
        public event EventHandler<FlexyTreeViewItemEventArgs> LoadingTreeViewItem;

        /// <summary>
        /// Dropping a container removes it and all of its realized descendants from both flat
        /// lists.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            FlexyTreeViewItem tvi = element as FlexyTreeViewItem;
            this.ClearHierarchyFromList(tvi, true);
            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Removes realized descendants depth-first. includeTop decides whether tvi itself is also
        /// removed. The node data is removed by tvi's DataContext, not by position. Children
        /// without a generated container are skipped.
        /// </summary>
        internal void ClearHierarchyFromList(FlexyTreeViewItem tvi, bool includeTop)
        {
            if (includeTop)
            {
                this.FlatTreeViewItemsList.Remove(tvi);
                this.FlatItemsSource.RemoveSource(tvi.DataContext);
            }
            for (int i = 0; i < tvi.Items.Count; i++)
            {
                FlexyTreeViewItem child = tvi.ItemContainerGenerator.ContainerFromIndex(i) as FlexyTreeViewItem;
                if (child != null)
                {
                    ClearHierarchyFromList(child, true);
                }
            }
        }



        /// <summary>
        /// Looks up the child's index in this tree's own generator and returns the container one
        /// position after it. Returns null if that index has no generated container.
        /// </summary>
        public FlexyTreeViewItem GetNextItem(FlexyTreeViewItem child)
        {
            int i = this.ItemContainerGenerator.IndexFromContainer(child);
            return this.ItemContainerGenerator.ContainerFromIndex(i + 1) as FlexyTreeViewItem;
        }

        /// <summary>
        /// Raises NodeExpansionStateChanged for tvi through the overridable
        /// OnNodeExpansionStateChanged.
        /// </summary>
        internal void NotifyChildrenOfExpansionStateChange(FlexyTreeViewItem tvi)
        {
            this.OnNodeExpansionStateChanged(new NodeExpansionStateChangedEventArgs(tvi));
        }

        protected virtual void OnNodeExpansionStateChanged(NodeExpansionStateChangedEventArgs args)
        {
            if (NodeExpansionStateChanged != null)
            {
                NodeExpansionStateChanged(this, args);
            }
        }

        public event NodeExpansionStateChangedEventHandler NodeExpansionStateChanged;

        /// <summary>
        /// Only items currently in the flat list, that is realized ones, are collapsed.
        /// </summary>
        public void CollapseAll()
        {
            for (int i = 0; i < this.FlatTreeViewItemsList.Count; i++)
            {
                this.FlatTreeViewItemsList[i].IsExpanded = false;
            }
        }

        /// <summary>
        /// Set to true by the constructor. Nothing in this class reads it.
        /// </summary>
        public bool AutoExpandNodes { get; set; }

        /// <summary>
        /// Count is read again on every pass. Items that join the flat list during the loop are
        /// therefore visited too, provided they land after the current index.
        /// </summary>
        public void ExpandRealizedNodes()
        {
            for (int i = 0; i < this.FlatTreeViewItemsList.Count; i++)
            {
                this.FlatTreeViewItemsList[i].IsExpanded = true;
            }
        }
    }



}

/*
 * An observable list of FlexyTreeViewItem containers for one FlexyTree. It subscribes to the
 * Expanded and Collapsed events of each added container and unsubscribes from removed ones. A
 * collapse asks the tree to clear that node's hierarchy from its flat lists. An expansion prepares
 * the node's children, but only after the node has applied its template.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyTreeViewItemsList : ObservableCollection<FlexyTreeViewItem>
    {
        FlexyTree _parent;

        public FlexyTreeViewItemsList(FlexyTree parent)
        {
            _parent = parent;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var tvix = item as FlexyTreeViewItem;
                    tvix.Expanded += new RoutedEventHandler(item_Expanded);
                    tvix.Collapsed += new RoutedEventHandler(item_Collapsed);
                }
            }

            // Removed containers are unsubscribed so they no longer drive the tree's flat lists.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var tvix = item as FlexyTreeViewItem;
                    tvix.Expanded -= item_Expanded;
                    tvix.Collapsed -= item_Collapsed;
                }
            }
        }

        void item_Collapsed(object sender, RoutedEventArgs e)
        {
            
            _parent.ClearHierarchyFromList(sender as FlexyTreeViewItem, false);
            
        }

        void item_Expanded(object sender, RoutedEventArgs e)
        {
            FlexyTreeViewItem tvi = sender as FlexyTreeViewItem;
            // Before its template is applied a container has IsInit false, and its children are
            // prepared through PrepareContainerForItemOverride instead.
            if(tvi.IsInit)
                tvi.PrepareChildren();
        }
    }
}

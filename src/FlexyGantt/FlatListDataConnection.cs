/*
 * Mirrors a flat source collection into a FlatItemsSourceList, wrapping each source object in a
 * FlexyNodeData built around a detached FlexyTreeViewItem whose DataContext is that object. The
 * constructor stores the destination, sets the source and fills the list in full. If the source
 * implements INotifyCollectionChanged, its Add, Remove, Replace and Move changes are then applied
 * to the destination by index, and Reset rebuilds it. Dispose drops the subscription and empties
 * the destination list.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    internal class FlatListDataConnection : IDisposable
    {
        FlatItemsSourceList _destList;
        IEnumerable _dataSource;

        public FlatListDataConnection(IEnumerable flatListsource, FlatItemsSourceList destList)
        {
            _destList = destList;
            // _destList is assigned first because UpdateList clears and refills it.
            DataSource = flatListsource;
            UpdateList();
        }

        private IEnumerable DataSource
        {
            get { return _dataSource; }
            set
            {
                // Assigning the same source again does nothing, so the handler is never subscribed
                // twice.
                if (_dataSource != value)
                {
                    if (_dataSource != null)
                    {
                        // This must run before _dataSource is overwritten, because
                        // UnwireDataSourceEvents reads the old source through the DataSource
                        // getter.
                        UnwireDataSourceEvents();
                    }

                    _dataSource = value;

                    if (_dataSource != null)
                    {
                        WireDataSourceEvents();
                    }
                }
            }
        }
        private void UnwireDataSourceEvents()
        {
            var notify = DataSource as INotifyCollectionChanged;

            if (notify != null)
            {
                notify.CollectionChanged -= NotifyingDataSource_CollectionChanged;
            }
        }
        private void WireDataSourceEvents()
        {
            var notify = DataSource as INotifyCollectionChanged;

            if (notify != null)
            {
                notify.CollectionChanged += NotifyingDataSource_CollectionChanged;
            }
        }
        private void NotifyingDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnItemsAdded(e);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    OnItemsRemoved(e);
                    break;

                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // Replace and Move are mirrored by removing the old items and inserting the
                    // new ones at their new index.
                    OnItemsRemoved(e);
                    OnItemsAdded(e);
                    break;

                // A Reset carries no item lists, so the whole destination is rebuilt from the
                // current source.
                case NotifyCollectionChangedAction.Reset:
                    UpdateList();
                    break;
            }
        }

        private void UpdateList()
        {
            _destList.Clear();

            if (DataSource == null)
                return;

            // Indices run 0, 1, 2 and so on after the Clear, so each insert lands at the end and
            // the source order is kept.
            int index = 0;

            foreach (object item in DataSource)
            {
                OnAddItem(item, index);
                index++;
            }
        }

        private void OnItemsAdded(NotifyCollectionChangedEventArgs e)
        {
            // Added items are inserted at consecutive positions. For example, three items with
            // NewStartingIndex 4 go to positions 4, 5 and 6.
            int index = e.NewStartingIndex;
            foreach (object item in e.NewItems)
            {
                OnAddItem(item, index);
                index++;
            }
        }

        private void OnAddItem(object item, int index)
        {
            // The container has no tree, no parent item and level -1. It only carries the source
            // object as DataContext, which FlexyNodeData takes as its Data.
            FlexyTreeViewItem tvis = new FlexyTreeViewItem(null, null, -1);
            tvis.DataContext = item;
            IFlexyNodeData fd = new FlexyNodeData(tvis);
            _destList.Insert(index, fd);
        }

        private void OnItemsRemoved(NotifyCollectionChangedEventArgs e)
        {
            // The index is not advanced. Each removal shifts later items down, so removing the
            // same position repeatedly takes out a contiguous run. For example, OldStartingIndex 2
            // with two old items removes position 2 twice, dropping the items originally at 2 and
            // 3.
            int index = e.OldStartingIndex;
            foreach (object item in e.OldItems)
            {
                OnRemoveItem(item, index);
            }
        }

        private void OnRemoveItem(object item, int index)
        {
            _destList.RemoveAt(index);
        }

        public void Dispose()
        {
            // Setting the source to null unsubscribes from the old source's change events.
            DataSource = null;
            _destList.Clear();
        }
    }
}

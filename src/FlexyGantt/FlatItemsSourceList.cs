using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Represents a flat list (no hierarchical structure) of IFlexyNodeData items.
    /// </summary>
    public class FlatItemsSourceList : LookUpList<object, IFlexyNodeData>, IHierarchicalList, IUIUpdateable
    {
        /// <summary>
        /// Flat list of node wrappers, keyed by their Data object for lookup. It must stay
        /// index-aligned with FlexyTree.FlatTreeViewItemsList.
        /// </summary>
        private FlexyTree _parentFT;
        private FlexyGantt _fgantt;

        internal FlatItemsSourceList(FlexyTree flexyTree)
        {
            _parentFT = flexyTree;
        }

        private FlexyTable FlexyTable
        {
            get
            {
                return this.FlexyGantt.FlexyTable;
            }
        }

        private FlexyGantt FlexyGantt
        {
            get
            {
                if(_fgantt == null)
                {
                    // Looked up lazily, because the tree may not be in the visual tree when the
                    // list is built. The result is cached after the first successful lookup.
                    _fgantt = _parentFT.FindAncestor<FlexyGantt>();
                }
                return _fgantt;
            }
        }

        protected override object GetKeyFromValue(IFlexyNodeData value)
        {
            return value.Data;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Removed wrappers are disposed here. This unhooks their data PropertyChanged handlers
            // and resets DisplayIndex to -1.
            if (e.OldItems != null)
            {
                foreach(var slot in e.OldItems)
                {
                    var itemSource = slot as IFlexyNodeData;
                    itemSource.Dispose();
                }
            }

            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Removes the IFlexyNodeData wrapper object of the corresponding data source object
        /// </summary>
        /// <param name="dataSource"></param>
        public void RemoveSource(object dataSource)
        {
            IFlexyNodeData removeItem = GetItemFromDataSource(dataSource);
            if (removeItem != null)
                this.Remove(removeItem);
        }
        
        /// <summary>
        /// Gets the corresponding IFlexyNodeData wrapper object given the data source object
        /// </summary>
        /// <param name="dataSource"></param>
        /// <returns></returns>
        public IFlexyNodeData GetItemFromDataSource(object dataSource)
        {
            return this[dataSource];//Indexer is like a dictionary which maps from source to data source wrapper
        }

        /// <summary>
        /// Schedules a delayed refresh of the display index of the items in this list.
        /// </summary>
        internal void RefreshDisplayIndexOfChildren()
        {
            // Multiple calls are coalesced. The tag must match the string checked in
            // PartialUpdate.
            DelayUpdateUtil.TryDelayedUpdate(this, "RefreshDisplayIndexOfChildren");
        }

        private void RefreshDisplayIndexOfChildrenPrivate()
        {
            int index = -1;
            // With chart virtualization the table assigns display indexes. Otherwise each item's
            // display index equals its position in this list.
            if (FlexyGantt.UseChartVirtualization)
            {
                if (FlexyTable != null)
                {
                    FlexyTable.ClearDisplayIndexOfChildren(false);
                    FlexyTable.RefreshDisplayIndexOfChildrenPrivate();
                }
            }
            else
            {
                for (int i = 0; i < Count; i++)//loop through the items and set the display index of each one
                {
                    index++;
                    ((IHasDisplayIndexInfo)this.Items[i]).DisplayIndex = index;
                }
            }
        }

        #region IUIUpdateable Members

        void IUIUpdateable.PartialUpdate(object tag)
        {
            if (tag.ToString().Equals("RefreshDisplayIndexOfChildren"))
            {
                RefreshDisplayIndexOfChildrenPrivate();
            }
        }

        void IUIUpdateable.TotalUpdate()
        {
            
        }

        #endregion

        #region IHierarchicalList Members

        int IHierarchicalList.VisibleIndexOf(object view)
        {
            var fd = view as IFlexyNodeData;
            return ((IHasDisplayIndexInfo)fd).DisplayIndex;
        }

        object IHierarchicalList.this[int i]
        {
            get
            {
                return this.Items[i];
            }
        }

        #endregion

        public override IFlexyNodeData this[object key]
        {
            get
            {
                // An int key is treated as a position, not as a data object. This means boxed int
                // data items cannot be looked up by value.
                if (key is int)
                {
                    return this.Items[(int)key];
                }
                else
                {
                    return base[key];
                }
            }
        }

    }
}

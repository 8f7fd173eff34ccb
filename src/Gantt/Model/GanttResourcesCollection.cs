using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Contains a collection of resources used by GanttControl. 
    /// It allows for indexing an IGanttResource instance by its ID using an array-like syntax.
    /// </summary>
    public class GanttResourcesCollection : ObservableCollection<IGanttResource>
    {
        /// <summary>
        /// Secondary index by ResourceID; the last resource added with a given ID wins, and
        /// removing either of two duplicates drops the key for both.
        /// </summary>
        private Dictionary<string, IGanttResource> _resByID;

        public GanttResourcesCollection()
        { 
            _resByID = new Dictionary<string, IGanttResource>();
        }
        
        /// <summary>
        /// Reset notifications carry no OldItems, so disposal and index clearing must happen here
        /// instead of in OnCollectionChanged.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var resource in this)
            {
                resource.Dispose();
            }

            base.ClearItems();
            _resByID.Clear();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move && e.Action != NotifyCollectionChangedAction.Replace)
            {
                foreach (IGanttResource res in e.OldItems)
                {
                    // Items already removed from the list are disposed here, so a removed resource
                    // should not be reused.
                    _resByID.Remove(res.ResourceID);
                    res.Dispose();
                }
            }
            if (e.NewItems != null)
            {
                foreach (IGanttResource res in e.NewItems)
                {
                    _resByID[res.ResourceID] = res;
                }
            }
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Remove the old item's key and dispose it before replacing it, then index the new item.
        /// OnCollectionChanged leaves the old item of a Replace to this method.
        /// </summary>
        protected override void SetItem(int index, IGanttResource item)
        {
            _resByID.Remove(this[index].ResourceID);
            this[index].Dispose();
            base.SetItem(index, item);
            _resByID[this[index].ResourceID] = this[index];
        }

        #region public member implementation
        /// <summary>
        /// Gets the IGanttResource instance with a given ID. If there is no IGanttResource instance 
        /// found for the given ID, it will return null.
        /// </summary>
        /// <param name="id">The ID of the IGanttResource to return.</param>
        /// <returns></returns>
        public IGanttResource this[string id]
        {
            get
            {
                // A null id throws from the dictionary rather than returning null.
                if (_resByID.ContainsKey(id))
                {
                    return _resByID[id];
                }
                return null;
            }
        } 
        #endregion
    }

}

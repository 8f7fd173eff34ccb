/*
 * Wraps a list of items as checkable entries for a list box and reads the chosen ones back. The
 * constructor creates one CheckedListItemSource per item, in the same order. SelectedItems then
 * gathers the bound objects of the entries that are still selected.
 */
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class CheckedListBoxSourceList<T> : List<CheckedListItemSource>
    {
        private IList<T> _hdrs;

        public CheckedListBoxSourceList(IList<T> items, IList<T> selItems)
        {
            _hdrs = items;
            foreach (T h in this._hdrs)
                this.Add(new CheckedListItemSource
                {
                    BoundObject = h,
                    IsSelected = (selItems == null) || (selItems.IndexOf(h) != -1)
                });
        }

        public List<T> SelectedItems
        {
            get
            {
                List<T> selHeaders = new List<T>();
                foreach (CheckedListItemSource itemSource in this)
                {
                    if (itemSource.IsSelected)
                    {
                        // The cast back to T holds for entries made by the constructor, because
                        // each one stores a T as BoundObject.
                        selHeaders.Add((T)itemSource.BoundObject);
                    }
                }
                return selHeaders;
            }
        }
    }
}

/*
 * Wraps a LookUpList in a read-only observable collection that also offers keyed access. Keyed
 * reads check ContainsKey first, so a missing key yields default(T2), null for reference types,
 * rather than failing.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt;


namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class ReadOnlyLookUpList<T1, T2> : ReadOnlyObservableCollection<T2>
    {
        LookUpList<T1, T2> list = null;
        public ReadOnlyLookUpList(LookUpList<T1, T2> list)
            : base(list)
        {
            this.list = list;
        }

        /// <summary>
        /// Returns the same list instance given to the constructor, not a copy, so changes to it
        /// show through this view.
        /// </summary>
        internal LookUpList<T1, T2> GetLookUpList()
        {
            return this.list;
        }
        /// <summary>
        /// Being virtual, subclasses can replace the missing-key fallback.
        /// </summary>
        public virtual T2 this[T1 key]
        {
            get
            {
                if (list.ContainsKey(key))
                {
                    return list[key];
                }
                else
                {
                    return default(T2);
                }
            }
        }

        public bool ContainsKey(T1 key)
        {
            if (list.ContainsKey(key))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

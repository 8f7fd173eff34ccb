using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// Observable collection that also keeps a key-to-item dictionary in step, for quick lookup by
    /// key.
    /// </summary>
    public abstract class LookUpList<T1, T2> : ObservableCollection<T2>
    {
        /// <summary>
        /// Holds the dictionary with all of the key/T2 value pairs.
        /// </summary>
        private Dictionary<T1, T2> dict;

        #region Abstract Methods

        /// <summary>
        /// Abstract method used for deriving class to specify what the unique key for the given object is.
        /// </summary>
        /// <param name="value">Object value to get the key for.</param>
        /// <returns>Associated key</returns>
        protected abstract T1 GetKeyFromValue(T2 value);

        #endregion

        /// <summary>
        /// Initializes a new instance of the LookUp class.
        /// </summary>
        public LookUpList()
        {
            dict = new Dictionary<T1, T2>();
        }

        #region Protected Properties

        /// <summary>
        /// Get the inner dictionary for usage by deriving class
        /// </summary>
        protected Dictionary<T1, T2> Dictionary
        {
            get
            {
                return dict;
            }
        }
        #endregion

        #region Public Method Overrides

        /// <summary>
        /// Performs check on given notification of a collection change, validates the values and finally updates
        /// the internal dictionary of this object.
        /// </summary>
        /// <param name="e">CollectionNotificationChanged event e.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Remove old items from dictionary
            if (e.OldItems != null)
            {
                // Old items go first, so a Replace or Move that keeps the key is not taken for a
                // duplicate.
                foreach (T2 oldItem in e.OldItems)
                {
                    dict.Remove(GetKeyFromValue(oldItem));
                }
            }
            // Add new items to dictionary
            if (e.NewItems != null)
            {
                T1 key;

                foreach (T2 newItem in e.NewItems)
                {
                    key = GetKeyFromValue(newItem);
                    // Keys must be unique. A duplicate throws before the base notification, so
                    // observers are not told of the change.
                    if (dict.ContainsKey(key))
                    {
                        // duplicate ID
                        // remark:this exception is OK, because this code is refered by UI
                        //        when user entered invalid data, we need such exception.
                        throw new Exception("Found duplicate key for newly added object in LookUpList.");
                    }

                    // Add value to dictionary
                    dict.Add(key, newItem);
                }
            }
            // Clear all
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Clear raises Reset without OldItems, so the dictionary has to be emptied on its
                // own.
                dict.Clear();
            }
            base.OnCollectionChanged(e);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns whether this object contains an object value with the given key.
        /// </summary>
        /// <param name="key">Key of object to search for.</param>
        /// <returns>Whether or not the object exists in LookUp.</returns>
        public bool ContainsKey(T1 key)
        {
            if (dict.ContainsKey(key))
            {
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Returns the value with the given key. If no value exists then it returns null.
        /// </summary>
        /// <param name="key">Key of value we want to retrieve.</param>
        /// <returns></returns>
        public virtual T2 this[T1 key]
        {
            // A missing key gives default(T2), so null for reference types, rather than throwing.
            get
            {
                if (dict.ContainsKey(key))
                {
                    return dict[key];
                }
                return default(T2);
            }
        }
    }
}

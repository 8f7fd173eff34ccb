// Stand-in for Silverlight 5: the base of the framework's element and value collections, written from
// this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows
{
    public class PresentationFrameworkCollection<T> : DependencyObject, IList<T>, IList, INotifyCollectionChanged
    {
        readonly List<T> items = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get { return this.items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        public T this[int index]
        {
            get { return this.items[index]; }
            set
            {
                T old = this.items[index];
                this.OnRemoving(old);
                this.items[index] = value;
                this.OnAdded(value);
                this.Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        public void Add(T item)
        {
            this.Insert(this.items.Count, item);
        }

        int IList.Add(object value)
        {
            this.Add((T)value);
            return this.items.Count - 1;
        }

        public void Insert(int index, T item)
        {
            this.OnAdding(item);
            this.items.Insert(index, item);
            this.OnAdded(item);
            this.Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        void IList.Insert(int index, object value)
        {
            this.Insert(index, (T)value);
        }

        public bool Remove(T item)
        {
            int index = this.items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            this.RemoveAt(index);
            return true;
        }

        void IList.Remove(object value)
        {
            if (value is T)
            {
                this.Remove((T)value);
            }
        }

        public void RemoveAt(int index)
        {
            T item = this.items[index];
            this.OnRemoving(item);
            this.items.RemoveAt(index);
            this.Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            foreach (T item in this.items.ToArray())
            {
                this.OnRemoving(item);
            }
            this.items.Clear();
            this.Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Replaces every item and raises one Reset.</summary>
        internal void ResetTo(IList<T> newItems)
        {
            foreach (T item in this.items.ToArray())
            {
                this.OnRemoving(item);
            }
            this.items.Clear();
            foreach (T item in newItems)
            {
                this.OnAdding(item);
                this.items.Add(item);
                this.OnAdded(item);
            }
            this.Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item)
        {
            return this.items.Contains(item);
        }

        bool IList.Contains(object value)
        {
            return value is T && this.Contains((T)value);
        }

        public int IndexOf(T item)
        {
            return this.items.IndexOf(item);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? this.IndexOf((T)value) : -1;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)this.items).CopyTo(array, index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        internal virtual void OnAdding(T item)
        {
        }

        internal virtual void OnAdded(T item)
        {
        }

        internal virtual void OnRemoving(T item)
        {
        }

        void Raise(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler handler = this.CollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}

/*
 * Keeps a flat, depth-first list of activity views for the Gantt rows. The list is built from the
 * model's activity tree, skips filtered-out activities, and shows children only under expanded
 * parents. OnCollectionChanged keeps a dictionary from activity to view in step with the rows and
 * hooks each view's ExpandedChanged, so expanding or collapsing inserts or removes the descendant
 * rows. New model activities are slotted in after their parent's visible subtree. Once
 * construction is done, display indexes are refreshed through the gantt control after each change,
 * and Move reorders rows and pushes the new order back to the model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttFlatActivitiesList : ObservableCollection<IActivityView>, IHierarchicalList, IUIUpdateable
    {
        /// <summary>
        /// Entries are added and dropped only in SubscribeToActivityView and
        /// UnsubscribeToActivityView, driven by OnCollectionChanged and ClearItems, so it tracks
        /// the activities that currently have a row.
        /// </summary>
        private Dictionary<IActivity, IActivityView> _dictActivityVsView = new Dictionary<IActivity, IActivityView>();
        private IGanttModel model;
        private GanttControl gantt;
        /// <summary>
        /// Stays false while the constructor builds the list, so OnCollectionChanged skips the
        /// per-row display index refresh; the constructor makes a single refresh at the end
        /// instead.
        /// </summary>
        private bool _init = false;
        private bool _ignoreRemove = false;

        public GanttFlatActivitiesList(IGanttModel model, GanttControl ganttControl)
        {
            this.model = model;
            gantt = ganttControl;
            CreateFromModel();
            ListenToModelChanges();
            gantt.RefreshDisplayIndex();
            _init = true;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
        }

        /// <summary>
        /// Moves a number of items from start to dest.
        /// </summary>
        /// <param name="start">Start of the sequence</param>
        /// <param name="count">Number of items</param>
        /// <param name="dest">Destination location</param>
        public int Move(int start, int count, int dest)
        {
            int minStart, maxDest, i;
            using (new DelayUpdates())
            {
                try
                {
                    _ignoreRemove = true;
                    if (dest > start)
                    {
                        //Moving down
                        minStart = start;
                        for (i = 0; i < count; i++)
                        {
                            // Each pass takes the row now at start, because removing the previous
                            // one slid the next into place, and inserts it at dest - 1, which is
                            // where dest pointed before the removal. Example: start 2, count 2,
                            // dest 6 moves rows 2 and 3 to positions 4 and 5, and 4 (dest - count)
                            // is returned.
                            var item = this[start];
                            // base.RemoveAt is called because this class's own RemoveAt throws.
                            base.RemoveAt(start);
                            InsertItem(dest - 1, item);

                        }
                        maxDest = dest - count;
                    }
                    else
                    {
                        //Moving up
                        minStart = dest;
                        for (i = 0; i < count; i++)
                        {
                            // When moving up, each inserted row lands before start, so the next
                            // original row is now at start + i. Example: start 5, count 2, dest 1
                            // puts rows 5 and 6 at 1 and 2, and 1 is returned.
                            var item = this[start + i];
                            base.RemoveAt(start + i);
                            InsertItem(dest + i, item);
                        }
                        maxDest = dest;
                    }
                    // The sort order is renewed from the lowest position whose row changed.
                    gantt.Model.UpdateSortOrderFrom(this[minStart].Activity);
                }
                finally
                {
                    _ignoreRemove = false;
                }
            }

            // The returned value is the new position of the first moved row.
            return maxDest;
        }

        #region Setup from Activity Model
        void ListenToModelChanges()
        {
            model.NewActivityAdded += model_NewActivityAdded;
        }

        void model_NewActivityAdded(object sender, NewActivityAddedEventArgs args)
        {
            IActivity newActivity = args.NewActivity;
            int level = 0;

            if (newActivity.ChildActivities.Count > 0)
            {
                throw new NotSupportedException("Encountered a newly added activity which already has children. This is not supported.");
            }

            IActivityView parentView = null;
            if (args.Parent != null)
            {
                // A parent with no row is filtered out or hidden under a collapsed ancestor, so the
                // new child needs no row either.
                if (!Contains(args.Parent))
                {
                    return;
                }
                parentView = this[args.Parent];
                if (parentView == null)
                {
                    throw new NotSupportedException("Encountered a new activity whose parent activity is not already in the view.");
                }
                // Children of a collapsed parent get their rows when the parent is expanded.
                if (parentView.Activity.IsExpanded == false)
                {
                    return;
                }
                level = parentView.IndentLevel + 1;
            }
            // A top-level activity is appended at the end of the list.
            if (parentView == null)
            {
                AddActivities(newActivity, parentView, model, level);
            }
            else
            {
                // The new row goes after the parent's existing visible subtree, keeping the
                // depth-first order.
                int index = IndexOf(parentView) + 1;
                // Example: parent at 3 with indent 0, rows 4 and 5 indented 1 and 2, and row 6
                // indented 0. The scan stops at 6, and the new row goes there.
                while (index < Count && this[index].IndentLevel > parentView.IndentLevel)
                {
                    index++;
                }
                Insert(index, new GanttActivityView(newActivity, parentView, model, gantt));
            }
        }

        private void CreateFromModel()
        {
            // Clear goes through ClearItems, which drops the old dictionary entries and handlers.
            Clear();
            foreach (IActivity activity in model.Activities)
            {
                // Only top-level activities are read here; AddActivities reaches their children.
                if (activity.IsFilteredOut == false)
                {
                    AddActivities(activity, null, model, 0);
                }
            }
        }

        private void AddActivities(IActivity activity, IActivityView parentView, IGanttModel model, int level)
        {
            var thisView = new GanttActivityView(activity, parentView, model, gantt);

            // Add appends, so a parent's row comes before the rows of its visible descendants,
            // which gives depth-first order.
            Add(thisView);

            if (thisView.IsParent)
            {
                // A collapsed parent's children stay out of the list until ExpandedChanged adds
                // them.
                if (activity.IsExpanded)
                {
                    foreach (var childActivity in activity.ChildActivities)
                    {
                        if (childActivity.IsFilteredOut == false)
                        {
                            AddActivities(childActivity, thisView, model, level + 1);
                        }
                    }
                }
            }
        }
        #endregion
        #region Expand/Collapse ShowHide
        void ClearHierarchyFromList(IActivityView parentView)
        {
            int i = IndexOf(parentView);
            ClearHierarchyFromListRecursive(parentView, i);
            // The activity is marked collapsed only after its rows are removed, because the
            // recursive step returns early for a collapsed activity and would leave the rows in
            // place.
            parentView.Activity.IsExpanded = false;
        }

        void ClearHierarchyFromListRecursive(IActivityView parentView, int index)
        {
            if (parentView.Activity.IsExpanded == false)
                return;
            var listCount = this.Count;
            index = index + 1;
            // index stays fixed: each removal slides the next row into it, and listCount is reread
            // after every pass. Each child's own descendants, which follow it directly, are
            // removed first by the recursive call, and then the child itself. The loop ends at the
            // first row with a different parent view or at the end of the list.
            for (; index < listCount; listCount = this.Count)
            {
                var viewAtIndex = this[index];
                if (viewAtIndex.ParentView != parentView)
                    break;
                ClearHierarchyFromListRecursive(viewAtIndex, index);
                RemoveAndDispose(index);
            }
        }

        /// <summary>
        /// Note that this only removes it from this view model, but still retains the hierarchy
        /// in the business data model
        /// </summary>
        /// <param name="index"></param>
        internal void RemoveAndDispose(int index)
        {
            IActivityView view = this[index];

            // base.RemoveAt raises CollectionChanged, and that handler drops the dictionary entry
            // and the ExpandedChanged handler before the view is disposed.
            base.RemoveAt(index);
            view.Dispose();
        }

        /// <summary>
        /// These hide the inherited members only for calls made through this class's type;
        /// RemoveAndDispose and Move call the base versions directly.
        /// </summary>
        public new void RemoveAt(int index)
        {
            throw new Exception("Not supported. Use RemoveAndDispose method instead.");
        }

        public new void Remove(IActivityView item)
        {
            throw new Exception("Not supported. Use RemoveAndDispose method instead.");
        }

        internal void RemoveAndDispose(IActivityView view)
        {
            // A view that is not in the list gives index -1, for which the indexer throws.
            RemoveAndDispose(IndexOf(view));
        }

        void AddHierarchyToList(IActivityView parentView)
        {
            // This is set before inserting, because the recursive step returns at once for an
            // activity that is not expanded.
            parentView.Activity.IsExpanded = true;
            int index = -1;
            AddHierarchyToList(parentView, ref index);
        }

        /// <summary>
        /// index holds the position of the last inserted row, and -1 means start from the parent's
        /// own position. Each visible child goes one past it, followed by its expanded descendants,
        /// so the next sibling lands after them. Example: a parent at 2 with expanded child c1,
        /// which holds g, then child c2 gives c1 at 3, g at 4 and c2 at 5.
        /// </summary>
        void AddHierarchyToList(IActivityView parentView, ref int index)
        {
            if (index == -1)
                index = IndexOf(parentView);

            if (parentView.Activity.IsExpanded == false)
                return;

            foreach (var childActivity in parentView.Activity.ChildActivities)
            {
                if (childActivity.IsFilteredOut == false)
                {
                    GanttActivityView thisView = new GanttActivityView(childActivity, parentView, model, gantt);
                    //If parent is expanded, we add its children as well.
                    index = index + 1;
                    Insert(index, thisView);
                    AddHierarchyToList(thisView, ref index);
                }
            }

        }

        #endregion
        #region Lookups

        public IActivityView this[IActivity activity]
        {
            get
            {
                // Throws KeyNotFoundException for an activity with no row; call Contains first
                // when that can happen.
                return _dictActivityVsView[activity];
            }
        }

        public bool Contains(IActivity activity)
        {
            return _dictActivityVsView.ContainsKey(activity);
        }

        protected override void ClearItems()
        {
            // base.ClearItems raises a Reset that carries no OldItems, so the views are
            // unsubscribed here beforehand.
            foreach (var v in this)
            {
                UnsubscribeToActivityView(v);
            }
            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            // Old items are handled before new ones, so a Replace drops the old view's entry
            // before the new view is recorded.
            if (e.OldItems != null)
            {
                foreach (IActivityView item in e.OldItems)
                {
                    UnsubscribeToActivityView(item);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IActivityView item in e.NewItems)
                {
                    SubscribeToActivityView(item);
                }
            }
            if (_init)
            {
                gantt.RefreshDisplayIndex();
            }
        }


        private void SubscribeToActivityView(IActivityView view)
        {
            // The indexer assignment overwrites, so if an activity gets a second view, the later
            // view is the one found.
            _dictActivityVsView[view.Activity] = view;
            view.ExpandedChanged += view_ExpandedChanged;
        }

        private void UnsubscribeToActivityView(IActivityView view)
        {
            _dictActivityVsView.Remove(view.Activity);
            view.ExpandedChanged -= view_ExpandedChanged;
        }

        void view_ExpandedChanged(object sender, EventArgs e)
        {
            var parentView = sender as IActivityView;

            if (parentView.IsExpanded == false)
            {
                ClearHierarchyFromList(parentView);
            }
            else
            {
                AddHierarchyToList(parentView);
            }
            // Display indexes and the row visibility event follow once the rows have been inserted
            // or removed.
            gantt.RefreshDisplayIndex();
            OnRowVisiblityChanged();
        }
        #endregion

        protected virtual void OnRowVisiblityChanged()
        {
            EventHandler handler = RowVisiblityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void RefreshDisplayIndexOfChildren()
        {
            // The request goes through DelayUpdateUtil with a tag; PartialUpdate matches that tag
            // and runs RefreshDisplayIndexOfChildrenPrivate.
            DelayUpdateUtil.TryDelayedUpdate(this, "RefreshDisplayIndexOfChildren");
        }

        private void RefreshDisplayIndexOfChildrenPrivate()
        {
            int counter = -1;
            // With chart virtualization, the gantt table renumbers the rows. Otherwise each row's
            // display index is its list position, so the row at position 4 gets 4.
            if (gantt.UseChartVirtualization)
            {
                if (gantt.GanttTable != null)
                {
                    gantt.GanttTable.ClearDisplayIndexOfChildren(false);
                    gantt.GanttTable.RefreshDisplayIndexOfChildrenPrivate();
                }
            }
            else
            {
                for (int i = 0; i < Count; i++)
                {
                    counter = counter + 1;
                    ((IHasDisplayIndexInfo)this[i]).DisplayIndex = counter;
                }
            }

        }

        public event EventHandler RowVisiblityChanged;

        public int VisibleIndexOf(IActivityView view)
        {
            // Returns the stored display index, which is current only as of the last refresh, not
            // the live list position.
            return ((IHasDisplayIndexInfo)view).DisplayIndex;
        }

        #region IHierarchicalList implementation
        int IHierarchicalList.VisibleIndexOf(object view)
        {
            return VisibleIndexOf(view as IActivityView);
        }

        object IHierarchicalList.this[int i]
        {
            get
            {
                return this[i];
            }
        }
        #endregion

        #region IUIUpdateable Members

        void IUIUpdateable.PartialUpdate(object tag)
        {
            // Any other tag is ignored, and a null tag throws on ToString.
            if (tag.ToString().Equals("RefreshDisplayIndexOfChildren"))
            {
                RefreshDisplayIndexOfChildrenPrivate();
            }
        }

        void IUIUpdateable.TotalUpdate()
        {

        }

        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Since multiple GanttControls can share the same model, and a model may have predecessors listed from
    /// multiple sources (ID comparisons and LHS-RHS activity comparisons), there's a need to eliminate 
    /// cyclic dependencies. OrderedDependencyList compute the Activities' orders based on their dependencies.
    /// For each dependency pair of LHS-RHS activities, LHS is placed right before the RHS element, unless 
    /// that LHS element already exist in an earlier place, which means that it also some other elements
    /// pointing to it as a successor. OrderedDependencyList also do shifting of an activity and its successors
    /// if the RHS (successor) activity has to be moved up a couple of steps.
    /// </summary>
    internal class OrderedDependencyList : IEnumerable
    {
        /// <summary>
        /// Doubly linked node; Index is its position from the head and is kept contiguous along
        /// Next.
        /// </summary>
        public class DepTreeItem
        {
            private int _index = -1;

            public DepTreeItem(IActivity activity)
            {
                this.Activity = activity;
            }

            public DepTreeItem Previous { get; set; }
            public DepTreeItem Next { get; set; }
            public IActivity Activity { get; set; }
            public int Index
            {
                get { return _index; }
                set
                {
                    // Setting Index cascades down the Next chain, renumbering every later node;
                    // stopping on an unchanged value ends the cascade early, which assumes later
                    // nodes already follow on from it.
                    if (_index != value)
                    {
                        _index = value;
                        if (Next != null)
                        {
                            Next.Index = _index + 1;
                        }
                    }
                }
            }
        }

        private class MyEnumerator : IEnumerator
        {
            private OrderedDependencyList _list;
            private DepTreeItem current;

            public MyEnumerator(OrderedDependencyList list)
            {
                _list = list;
            }

            #region IEnumerator Members

            public object Current
            {
                get
                {
                    return current.Activity;
                }
            }

            public bool MoveNext()
            {
                // A null current means before the start, so the first MoveNext yields the head.
                if (current == null) { current = _list.first; }
                else { current = current.Next; }
                return !(current == null);
            }

            public void Reset()
            {
                current = null;
            }

            #endregion

        }

        private DepTreeItem first;
        private DepTreeItem last;
        private DependenciesCollection _deps;
        
        /// <summary>
        /// Maps each activity to its single node, so an activity appears at most once in the list.
        /// </summary>
        private Dictionary<IActivity, DepTreeItem> _dict = new Dictionary<IActivity, DepTreeItem>();

        /// <summary>
        /// Dependencies whose predecessors are currently being reprocessed further up the call stack.
        /// </summary>
        private HashSet<IActivityDependency> _active = new HashSet<IActivityDependency>();

        public OrderedDependencyList(DependenciesCollection deps)
        {
            _deps = deps;
            // Each dependency's ToActivity must end up after its FromActivity; order of processing
            // affects the final sequence.
            foreach (Dependency dep in deps)
            {
                ProcessDependency(dep);
            }
        }

        private void ProcessDependency(IActivityDependency dep)
        {
            DepTreeItem frmdep = null;
            // Activities are dictionary keys, so lookups use IActivity equality, usually reference
            // equality.
            if (_dict.ContainsKey(dep.FromActivity))
            {
                frmdep = _dict[dep.FromActivity];
            }
            DepTreeItem todep = null;
            if (_dict.ContainsKey(dep.ToActivity))
            {
                todep = _dict[dep.ToActivity];
            }

            //Case 1: FROM is new
            if (frmdep == null)
            {
                //first entry -> must both be new
                if (todep == null)
                {
                    // Neither end seen yet: both go to the tail in from-to order.
                    DepTreeItem item1 = new DepTreeItem(dep.FromActivity);
                    _dict[dep.FromActivity] = item1;
                    Append(item1);
                    DepTreeItem toitem1 = new DepTreeItem(dep.ToActivity);
                    _dict[dep.ToActivity] = toitem1;
                    Append(toitem1);
                }
                else
                {
                    DepTreeItem item = new DepTreeItem(dep.FromActivity);
                    _dict[dep.FromActivity] = item;
                    // Only the successor is known, so the predecessor is placed directly in front
                    // of it.
                    InsertBefore(item,todep);
                }
            }
            else
            {
                //Case 2: FROM exist , TO is new
                if (todep == null)
                {
                    DepTreeItem toitem = new DepTreeItem(dep.ToActivity);
                    _dict[dep.ToActivity] = toitem;
                    // Only the predecessor is known, so the successor is placed directly after it.
                    InsertAfter(toitem, frmdep);
                }
                else //both exist
                {
                    // Already in order means nothing to do; otherwise the predecessor is moved in
                    // front of the successor.
                    if (todep.Index < frmdep.Index)
                    {
                        InsertBefore(frmdep, todep);
                        // Moving frmdep may put it ahead of its own predecessors, so each of those
                        // is reprocessed; dependencies already being reprocessed further up are skipped.
                        _active.Add(dep);
                        var predDeps = _deps.GetPredecessors(frmdep.Activity);
                        foreach (var predDep in predDeps)
                        {
                            if (predDep != dep && !_active.Contains(predDep))
                            {
                                ProcessDependency(predDep);
                            }
                        }
                        _active.Remove(dep);
                    }
                }
            }
        }

        /// <summary>
        /// Unlinks item from its current place, then relinks it directly ahead of insertItem.
        /// </summary>
        public void InsertBefore(DepTreeItem item, DepTreeItem insertItem)
        {
            if (item.Previous != null)
            {
                item.Previous.Next = item.Next;
            }
            if (item.Next != null)
            {
                item.Next.Previous = item.Previous;
            }
            // The old tail pointer is fixed before Previous is overwritten below.
            if (item == last)
            {
                last = item.Previous;
            } 
            
            item.Next = insertItem;
            item.Previous = insertItem.Previous;
            if (insertItem.Previous != null)
            {
                insertItem.Previous.Next = item;
            }
            insertItem.Previous = item;

            // Renumbering from the new neighbour cascades through insertItem and everything after
            // it.
            if (item.Previous != null)
            {
                item.Index = item.Previous.Index + 1;
                
            }
            else
            {
                // With no predecessor the moved item becomes the head and numbering restarts at 0.
                first = item;
                item.Index = 0;
            }
        }

        /// <summary>
        /// Assumes item is not linked anywhere yet; only newly created nodes are passed in.
        /// </summary>
        public void InsertAfter(DepTreeItem item, DepTreeItem insertItem)
        {
            item.Next = insertItem.Next;
            item.Previous = insertItem;
            if (insertItem.Next != null)
            {
                insertItem.Next.Previous = item;
            }
            insertItem.Next = item;

            // Inserting after the tail makes item the new tail.
            if (item.Next == null)
            {
                last = item;
            }

            // Cascades new indices to the nodes shifted after item.
            item.Index = item.Previous.Index + 1;
        }


        public void Append(DepTreeItem item)
        {
            if (first == null)
            {
                first = last = item;
                item.Index = 0;
            }
            else
            {
                last.Next = item;
                item.Previous = last;
                // Only the new node is numbered; earlier nodes keep their indices.
                item.Index = last.Index + 1;
                last = item;
                
            }
        }


        #region IEnumerable Members

        /// <summary>
        /// Returns activities in dependency order, not DepTreeItem nodes.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new MyEnumerator(this);
        }

        #endregion
    }
}

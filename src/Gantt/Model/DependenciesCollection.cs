using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    using MelleRa.Windows.Controls.Gantt.Utils;

    /// <summary>
    /// Represents a collection of dependencies
    /// </summary>
    public partial class DependenciesCollection : ObservableCollection<IActivityDependency>
    {

        public DependenciesCollection()
        {
            // Index from each activity to every dependency that touches it, as source or target,
            // so lookups do not scan the whole collection.
            _depByActivities = new Dictionary<IActivity, List<IActivityDependency>>();
        }

        /// <summary>
        /// Clear raises Reset with no OldItems, so the dependencies are disposed here and the index
        /// is emptied by hand.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (IActivityDependency dependancy in this)
            {
                dependancy.Dispose();
            }

            base.ClearItems();

            _depByActivities.Clear();
        }

        /// <summary>
        /// Determines whether an activity is finish dependent on another one.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <returns>
        /// 	<c>true</c> if [is activity finish dependent on another] [the specified activity]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsActivityFinishDependentOnAnother(IActivity activity)
        {
            
            if (_depByActivities.ContainsKey(activity))
            {
                
                // The index list holds both incoming and outgoing links, hence the ToActivity
                // filter.
                List<IActivityDependency> deps = _depByActivities[activity];

                foreach (IActivityDependency dep in deps)
                {
                    if (dep.ToActivity == activity)
                    {
                        if (dep.Type == DependencyType.FinishToFinish || dep.Type == DependencyType.StartToFinish)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether a dependency exists between two activities
        /// </summary>
        /// <param name="task1">The task1.</param>
        /// <param name="task2">The task2.</param>
        /// <param name="onlyDirect">if set to <c>true</c> tells whether it has to be direct</param>
        /// <returns>The dependency or null</returns>
        public bool DoesDependencyExist(IActivity task1, IActivity task2, bool onlyDirect)
        {
            // Checks both directions, so the order of task1 and task2 does not matter.
            if (DoesConstraintExist(task1, task2, onlyDirect)
                || DoesConstraintExist(task2, task1, onlyDirect))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether a dependency exists between two activities
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="onlyDirect">if set to <c>true</c> tells whether it has to be direct</param>
        /// <returns>The dependency or null</returns>
        public bool DoesConstraintExist(IActivity from, IActivity to, bool onlyDirect)
        {
            // Walks predecessors recursively when onlyDirect is false; a visited set stops the walk
            // at activities already seen, so a cycle of dependencies ends.
            HashSet<IActivity> visited = new HashSet<IActivity>();
            visited.Add(to);
            IList<IActivityDependency> predecessors = GetPredecessors(to);

            foreach (IActivityDependency dep in predecessors)
            {
                if (dep.FromActivity == from)
                {
                    return true;
                }

                if (onlyDirect == false && DoesConstraintExist(from, dep.FromActivity, visited))
                {
                    return true;
                }
            }

            return false;
        }

        private bool DoesConstraintExist(IActivity from, IActivity to, HashSet<IActivity> visited)
        {
            if (!visited.Add(to))
            {
                return false;
            }

            foreach (IActivityDependency dep in GetPredecessors(to))
            {
                if (dep.FromActivity == from || DoesConstraintExist(from, dep.FromActivity, visited))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears dependencies from the given activity.
        /// </summary>
        /// <param name="to"></param>
        public void ClearDependencies(IActivity to)
        {
            // Works on a copy from GetPredecessors, so removing items inside the loop does not
            // change the list being enumerated.
            IList<IActivityDependency> deps = GetPredecessors(to);
            foreach (IActivityDependency dep in deps)
            {
                Remove(dep);
            }
        }

        /// <summary>
        /// Gets the predecessors of an activity.
        /// </summary>
        /// <param name="to">To.</param>
        /// <returns>A list of dependencies</returns>
        public IList<IActivityDependency> GetPredecessors(IActivity to)
        {

            // The indexer returns null for an activity with no dependencies; this method gives an
            // empty list instead.
            IList<IActivityDependency> all = this[to];
            IList<IActivityDependency> dependencies = new List<IActivityDependency>();

            if (all != null)
            {
                foreach (IActivityDependency dep in all)
                {
                    if (dep.ToActivity == to)
                    {
                        dependencies.Add(dep);
                    }
                }
            }

            return dependencies;
        }

        /// <summary>
        /// Gets the successors of an activity
        /// </summary>
        /// <param name="from">The from.</param>
        /// <returns>A list of dependencies</returns>
        public IList<IActivityDependency> GetSuccessors(IActivity from)
        {

            IList<IActivityDependency> all = this[from];
            IList<IActivityDependency> dependencies = new List<IActivityDependency>();

            if (all != null)
            {
                foreach (IActivityDependency dep in all)
                {
                    if (dep.FromActivity == from)
                    {
                        dependencies.Add(dep);
                    }
                }
            }

            return dependencies;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {

            // Dependencies are removed from the index and disposed before listeners are notified.
            // New ones are indexed first, so handlers can already look them up.
            if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move && e.Action != NotifyCollectionChangedAction.Replace)
            {
                foreach (IActivityDependency todep in e.OldItems)
                {
                    UnsubscribeToChildEvents(todep);
                    ClearDependencyCacheInfo(todep);
                    todep.Dispose();
                }
            }
            if (e.NewItems != null && e.Action != NotifyCollectionChangedAction.Move && e.Action != NotifyCollectionChangedAction.Replace)
            {
                foreach (IActivityDependency todep in e.NewItems)
                {
                    CacheDependencyInfo(todep);
                    SubscribeToChildEvents(todep);
                }
            }

            // The flag marks that base notification is running, and the finally clears it even if
            // a handler throws.
            try
            {
                this._inCollectionChanged = true;
                base.OnCollectionChanged(e);
            }
            finally
            {
                this._inCollectionChanged = false;
            }
        }

        private void SubscribeToChildEvents(IActivityDependency dependency)
        {
            
        }

        private void UnsubscribeToChildEvents(IActivityDependency dependency)
        {

        }


        /// <summary>
        /// ObservableCollection raises Replace through OnCollectionChanged with old and new items;
        /// that handler skips Replace, as this method indexes and disposes these items. The new
        /// item is indexed before base.SetItem notifies, so handlers can already look it up.
        /// </summary>
        protected override void SetItem(int index, IActivityDependency item)
        {
            UnsubscribeToChildEvents(this[index]);
            ClearDependencyCacheInfo(this[index]);
            this[index].Dispose();
            CacheDependencyInfo(item);
            SubscribeToChildEvents(item);
            base.SetItem(index, item);
        }

        #region Dependency Cache management

        /// <summary>
        /// Indexes the dependency under both ends. A self-link, where from equals to, is added
        /// twice to the same list.
        /// </summary>
        private void CacheDependencyInfo(IActivityDependency dependency)
        {
            IActivity from = dependency.FromActivity;
            IActivity to = dependency.ToActivity;

            if (_depByActivities.ContainsKey(from) == false)
            {
                _depByActivities[from] = new List<IActivityDependency>();
            }

            List<IActivityDependency> deps = _depByActivities[from];
            deps.Add(dependency);

            if (_depByActivities.ContainsKey(to) == false)
            {
                _depByActivities[to] = new List<IActivityDependency>();
            }

            deps = _depByActivities[to];
            deps.Add(dependency);
        }

        /// <summary>
        /// Assumes both ends are indexed; a missing key throws KeyNotFoundException. Empty lists
        /// are removed, so the indexer returns null for activities without links.
        /// </summary>
        private void ClearDependencyCacheInfo(IActivityDependency dependency)
        {
            IActivity from = dependency.FromActivity;
            IActivity to = dependency.ToActivity;

            _depByActivities[from].Remove(dependency);
            if (_depByActivities[from].Count == 0)
            {
                _depByActivities.Remove(from);
            }
            _depByActivities[to].Remove(dependency);
            if (_depByActivities[to].Count == 0)
            {
                _depByActivities.Remove(to);
            }
        }
        #endregion

        #region Publi properties

        /// <summary>
        /// Gets the dependencies of a given activity.
        /// </summary>
        public IList<IActivityDependency> this[IActivity activity]
        {
            get
            {
                if (_depByActivities.ContainsKey(activity))
                {
                    // Returns a read-only wrapper, so callers cannot change the index directly.
                    return _depByActivities[activity].AsReadOnly();
                }
                return null;
            }
        }
        #endregion
    }

    public partial class DependenciesCollection
    {
        private Dictionary<IActivity, List<IActivityDependency>> _depByActivities;
        internal bool _inCollectionChanged = false;
    }
}

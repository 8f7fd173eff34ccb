using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Tracks the current assignments of resources to the activities. This is used to support 
    /// external binding of resources to a GanttControl model, internally.
    /// </summary>
    public class ResourceAssignmentTracker
    {
        /// <summary>
        /// Keyed by resource reference; each list is created lazily and kept even once empty, so
        /// bound UI keeps the same instance.
        /// </summary>
        private IGanttModel Model { get; set; }
        private Dictionary<IGanttResource, ObservableCollection<IActivity>> activitiesByResources
                    = new Dictionary<IGanttResource, ObservableCollection<IActivity>>();

        /// <summary>
        /// Creates an instance of ResourceAssignmentTracker based on an IGanttModel
        /// </summary>
        /// <param name="model"></param>
        public ResourceAssignmentTracker(IGanttModel model)
        {
            this.Model = model;

            // Subscribed for the tracker's lifetime and never removed, so the model keeps this
            // tracker alive.
            model.NewActivityAdded += new NewActivityAddedEventHandler(model_NewActivityAdded);
            model.ActivityRemoved += new ActivityEventHandler(model_ActivityRemoved);

            // Seeds the table from activities already in the model before any events arrive.
            foreach (IActivity activity in model.AllActivities)
            {
                OnActivityAdded(activity);
            }
        }

        void model_ActivityRemoved(object sender, ActivityEventArgs args)
        {
            // Child activities leave with their parent, so their entries are cleared too.
            ProcessActivityRemovedRecursively(args.Activity);
        }
        
        void model_NewActivityAdded(object sender, NewActivityAddedEventArgs args)
        {
            OnActivityAdded(args.NewActivity);
                        
        }

        /// <summary>
        /// Gets the list of activities that have a particular IGanttResource assigned to.
        /// </summary>
        /// <param name="resource">The IGanttResource to get activities for.</param>
        /// <returns></returns>
        public ObservableCollection<IActivity> GetResourceActivityList(IGanttResource resource)
        {
            // Creates an empty list on first request so a binding can receive later additions.
            if (!activitiesByResources.ContainsKey(resource))
            {
                activitiesByResources[resource] = new ObservableCollection<IActivity>();
            }
            return activitiesByResources[resource];
        }

        #region Private
        /// <summary>
        /// Removing before adding keeps one handler per activity when it is added again.
        /// </summary>
        private void OnActivityAdded(IActivity activity)
        {
            //only "Assignments" changes are handled in activity_PropertyChanged
            activity.PropertyChanged -= new PropertyChangedEventHandler(activity_PropertyChanged);
            activity.PropertyChanged += new PropertyChangedEventHandler(activity_PropertyChanged);

            foreach (ResourceAssignment res in activity.Assignments)
            {
                // A resource listed twice in Assignments adds the activity twice.
                GetResourceActivityList(res.Resource).Add(activity);
            }
        }

        void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Assignments")
            {
                //when a new Assignments values takes on, it needs to be updated in the activities by resources table
                OnActivityRemoved(sender as IActivity);
                OnActivityAdded(sender as IActivity);
            }
        }

        private void ProcessActivityRemovedRecursively(IActivity activity)
        {
            OnActivityRemoved(activity);
            foreach (var at in activity.ChildActivities)
            {
                ProcessActivityRemovedRecursively(at);
            }
        }

        private void OnActivityRemoved(IActivity activity)
        {
            // Only resources in Model.GanttResources are scanned; lists for resources outside it
            // keep stale activities.
            foreach (IGanttResource resource in this.Model.GanttResources)
            {
                if (GetResourceActivityList(resource).Contains(activity))
                {
                    GetResourceActivityList(resource).Remove(activity);
                }
            }
        }
        #endregion
    }
}

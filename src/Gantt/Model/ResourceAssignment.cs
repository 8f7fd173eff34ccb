using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{   
    /// <summary>
    /// Encapsulates an activity to IGanttResource assignment.
    /// </summary>
    public class ResourceAssignment
    {
        /// <summary>
        /// The IGanttResource to this resource assignment.
        /// </summary>
        public IGanttResource Resource { get; private set; }

        /// <summary>
        /// The %age of the total duration or the WorkTime duration that this IGanttResource agrees to be assigned to an Activity.
        /// AllocationUnits is capped at 100000.
        /// </summary>
        public double AllocationUnits { get; private set; }

        /// <summary>
        /// Creates a new ResourceAssignment object with 100% AllocationUnits.
        /// </summary>
        /// <param name="resource"></param>
        public ResourceAssignment(IGanttResource resource)
            : this (resource, 100)
        {
        }


        /// <summary>
        /// Creates a new ResourceAssignment object.
        /// </summary>
        /// <param name="resource">The IGanttResource for this ResourceAssignment.</param>
        /// <param name="allocUnits">The amount of work the IGnatnResource should perform on an activity. AllocUnits is measured in percentage where 100% indicates the full-time effort.</param>
        public ResourceAssignment(IGanttResource resource, double allocUnits)
        {
            // Resource is not checked for null; ResourceAssignmentCollection later subscribes to
            // its PropertyChanged and would throw on a null one.
            this.Resource = resource;
            // Only the upper bound is enforced: 250000 becomes 100000, while zero or negative
            // values pass through unchanged.
            this.AllocationUnits = allocUnits < 100000 ? allocUnits : 100000;
        }
    }

    /// <summary>
    /// Contains a list of Resources that are assigned to an Activity.
    /// </summary>
    public class ResourceAssignmentCollection : ObservableCollection<ResourceAssignment>
    {
        /// <summary>
        /// The parent Activity to which this ResourceAssignmentCollection is associated with.
        /// </summary>
        public IActivity ParentActivity { get; private set; }

        /// <summary>
        /// PRIVATE USE ONLY.
        /// Creates a new ResourceAssignmentCollection.
        /// </summary>
        /// <param name="containingActivity">The parent IActivity to which this ResourceAssignmentCollection is associated with</param>
        public ResourceAssignmentCollection(IActivity containingActivity)
        {
            // Null is accepted here; ConverterUtils builds scratch collections with a null parent.
            this.ParentActivity = containingActivity;
        }

        /// <summary>
        /// Returns whether or not the collection contains a ResourceAssignment for a given IGanttResource instance.
        /// </summary>
        /// <param name="resource">The IGanttResource instance to check.</param>
        /// <returns></returns>
        public bool ContainsResource(IGanttResource resource)
        {
            // Matches by reference, not by ResourceID, so two resource objects that share an ID
            // count as different.
            if (GetAssignmentForResource(resource)!=null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the ResourceAssignment for a given IGanttResource instance.
        /// </summary>
        /// <param name="resource">The IGanttResource instance for which to get the ResourceAssignment.</param>
        /// <returns></returns>
        public ResourceAssignment GetAssignmentForResource(IGanttResource resource)
        {
            // Linear scan; the first match wins if the same resource was added twice.
            foreach (ResourceAssignment assignment in this)
            {
                if (assignment.Resource == resource)
                {
                    return assignment;
                }
            }

            return null;
        }


        /// <summary>
        /// Hooks run before base so a resource edit is relayed as soon as listeners learn of the
        /// new item.
        /// </summary>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ResourceAssignment assign in e.NewItems)
                {
                    // Every added assignment's resource is subscribed; a null Resource throws
                    // here.
                    assign.Resource.PropertyChanged += new PropertyChangedEventHandler(Resource_PropertyChanged);
                }
            }

            if (e.OldItems != null)
            {
                foreach (ResourceAssignment assign in e.OldItems)
                {
                    // Removing a new delegate works because delegate equality compares target and
                    // method, which match the one added.
                    assign.Resource.PropertyChanged -= new PropertyChangedEventHandler(Resource_PropertyChanged);
                }
            }

            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Any property change on any assigned resource is reported as one "ResourceInfo" change of
        /// this collection.
        /// </summary>
        void Resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("ResourceInfo"));
        }
    }
}

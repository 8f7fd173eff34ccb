using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Instance of this class can be used as a disconnected (or alternatively data bound)
    /// resource in an activity's Assignments collection. You can use your own custom resource class that is either inherited
    /// from BaseGanttResource or DataBoundGanttResource, but this is a light-weight class that you can use for
    /// simpler resource purposes.
    /// </summary>
    public class SimpleGanttResource : BaseGanttResource
    {
        string _name, _id;

        /// <summary>
        /// Implements BaseGanttResource.ResourceName property
        /// </summary>
        public override string ResourceName
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("ResourceName");
                }
            }
        }

        /// <summary>
        /// Implements BaseGanttResource.ResourceID property
        /// </summary>
        public override string ResourceID
        {
            // Null or empty ID falls back to the name. Changing the name then changes the reported
            // ID, yet only ResourceName is notified.
            get { if (String.IsNullOrEmpty(_id)) return _name; return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("ResourceID");
                }
            }
        }

        /// <summary>
        /// Implements BaseGanttResource.Schedule property
        /// </summary>
        public override WorkTimeSchedule Schedule
        {
            // Plain auto property; unlike name and ID, changes raise no PropertyChanged.
            get;
            set;
        }

        /// <summary>
        /// Returns ResourceName
        /// </summary>
        public override string ToString()
        {
            return this.ResourceName;
        }
    }
}

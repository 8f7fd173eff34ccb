using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// This class wraps any external resource object such as Linq entity or custom POCO class and
    /// allows activity resource's name, ID and schedule properties to be bound to the corresponding properties in the wrapped object.
    /// </summary>
    public class DataBoundGanttResource : BaseGanttResource
    {
        ValueBinder<string> _resNamebinder;
        ValueBinder<string> _resIDbinder;
        ValueBinder<WorkTimeSchedule> _resScheduleBinder;
        object _boundObj;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="boundObject">resource object to be wrapped</param>
        /// <param name="resourceNameBinding">Binding to name of the resource</param>
        /// <param name="resourceIDBinding">Binding to id of the resource</param>
        /// <param name="resourceScheduleBinding">Binding to schedule of the resource</param>
        public DataBoundGanttResource(object boundObject, Binding resourceNameBinding, Binding resourceIDBinding, Binding resourceScheduleBinding)
        {
            _boundObj = boundObject;
            // Each binding is optional. A null binding leaves its binder null, and the getters
            // below fall back.
            if (resourceIDBinding != null)
                _resIDbinder = new ValueBinder<string>(boundObject, resourceIDBinding);
            if (resourceNameBinding != null)
            {
                _resNamebinder = new ValueBinder<string>(boundObject, resourceNameBinding);
                _resNamebinder.ValueChanged += new EventHandler(_resNamebinder_ValueChanged);
            }
            if (resourceScheduleBinding != null)
            {
                _resScheduleBinder = new ValueBinder<WorkTimeSchedule>(boundObject, resourceScheduleBinding);
                _resScheduleBinder.ValueChanged += new EventHandler(_resScheduleBinder_ValueChanged);
            }
        }

        /// <summary>
        /// handler to schedule object bound to self changed event
        /// </summary>
        void _resScheduleBinder_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Schedule");
        }

        /// <summary>
        /// Handler to name object bound to self changed event
        /// </summary>
        void _resNamebinder_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("ResourceName");
        }

        /// <summary>
        /// Returns name of the bound resource
        /// </summary>
        public override string ToString()
        {
            return this.ResourceName;
        }

        /// <summary>
        /// Gets/sets the name of the bound resource
        /// </summary>
        public override string ResourceName
        {
            get
            {
                // Fallback order is name binding, then ID binding, then the bound object's
                // ToString. With neither binding, the bound object must be non-null.
                if (_resNamebinder != null)
                    return _resNamebinder.Value;
                if (_resIDbinder != null)
                    return _resIDbinder.Value;
                return _boundObj.ToString();
            }
            set
            {
                // Compares through the getter. Without a name binding the assignment does nothing,
                // even when the getter falls back.
                if (this.ResourceName != value)
                {
                    if (_resNamebinder != null)
                        _resNamebinder.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets the ID of the bound resource; changing it is not supported
        /// </summary>
        public override string ResourceID
        {
            get
            {
                // Without an ID binding the ID is the resource name, which may itself be a
                // fallback value.
                if (_resIDbinder != null)
                    return _resIDbinder.Value;
                return this.ResourceName;
            }
            set
            {
                // The setter always throws; the bound ID is read-only through this class.
                throw new Exception("Chaging the bound resource's ID via DataBoundGanttResource.ResourceID property is not supported.");
            }
        }

        /// <summary>
        /// Gets the time schedule of the bound resource; changing it is not supported
        /// </summary>
        public override WorkTimeSchedule Schedule
        {
            get
            {
                if (_resScheduleBinder != null)
                    return _resScheduleBinder.Value;
                // Null when no schedule binding was given.
                return null;
            }
            set
            {
                throw new Exception("Chaging the bound resource's schedule via DataBoundGanttResource.Schedule property is not supported.");
            }
        }
    }
}

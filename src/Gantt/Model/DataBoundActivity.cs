using System;
using System.Collections.Generic;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// This class wraps any external object such as Linq entity or custom POCO class and
    /// allows activity properties to be bound to the corresponding properties in the wrapped object.
    /// This class can be derived to customize the property binding and to add binding for custom
    /// properties added by the user; you also need to derive DataBoundActivitiesCollection and
    /// set DataBoundActivity.ChildActivities's type to your custom activity list type.
    /// </summary>
    public class DataBoundActivity : BaseActivity
    {
        object _boundObject;
        ValueBinder<int> _idBinder;
        ValueBinder<int> _indentBinder;
        ValueBinder<int> _sortOrderBinder;
        ValueBinder<string> _nameBinder;
        ValueBinder<string> _descBinder;
        ValueBinder<string> _predIndexBinder;
        ValueBinder<string> _assignedResourcesBinder;
        /// <summary>
        /// Starts at -1 so the first assignment of any real level, including 0, counts as a change,
        /// raises IndentLevel and sets the child collection's level.
        /// </summary>
        int _indentLevel = -1;
        ValueBinder<System.DateTime> _startTimeBinder;
        ValueBinder<System.DateTime> _prefStartTimeBinder;
        ValueBinder<System.TimeSpan> _effortBinder;
        ValueBinder<double> _progressPercentBinder;

        /// <summary>
        /// Constructor of DataBoundActivity class
        /// </summary>
        /// <param name="model">GanttModel instance that owns this activity</param>
        /// <param name="boundObject">Object that has to be wrapped and bound</param>
        /// <param name="idBinding">Binding to the ID property of the wrapped object</param>
        /// <param name="sortOrderBinding">Binding to the SortOrder property of the wrapped object</param>
        /// <param name="nameBinding">Binding to the ActivityName property of the wrapped object</param>
        /// <param name="indentLevelBinding">Binding to the IndentLevel property of the wrapped object</param>
        /// <param name="startTimeBinding">Binding to the StartTime property of the wrapped object</param>
        /// <param name="prefStartTimeBinding">Binding to the PreferredStartTime property of the wrapped object</param>
        /// <param name="effortBinding">Binding to the Effort property of the wrapped object</param>
        /// <param name="predecessorIndexBinding">Binding to the Predecessor String property of the wrapped object</param>
        /// <param name="progressPercentBinding">Binding to the ProgressPercent property of the wrapped object</param>
        /// <param name="descriptionBinding">Binding to the Description property of the wrapped object</param>
        /// <param name="assignedResourcesBinding">Binding to the Assignments property of the wrapped object</param>
        public DataBoundActivity(IGanttModel model, object boundObject,
            Binding idBinding,
            Binding sortOrderBinding,
            Binding nameBinding,
            Binding indentLevelBinding,
            Binding startTimeBinding,
            Binding prefStartTimeBinding,
            Binding effortBinding,
            Binding predecessorIndexBinding,
            Binding progressPercentBinding,
            Binding descriptionBinding,
            Binding assignedResourcesBinding)
            : base(model)
        {
            _boundObject = boundObject;
            IgnoreBDUpdates = false;
            IgnoreSelfUpdates = false;
            _idBinder = new ValueBinder<int>(_boundObject, idBinding);
            _nameBinder = new ValueBinder<string>(_boundObject, nameBinding);
            _sortOrderBinder = new ValueBinder<int>(_boundObject, sortOrderBinding);
            _indentBinder = new ValueBinder<int>(_boundObject, indentLevelBinding);
            _startTimeBinder = new ValueBinder<System.DateTime>(_boundObject, startTimeBinding);
            _prefStartTimeBinder = new ValueBinder<System.DateTime>(_boundObject, prefStartTimeBinding);
            _effortBinder = new ValueBinder<System.TimeSpan>(_boundObject, effortBinding);
            _predIndexBinder = new ValueBinder<string>(_boundObject, predecessorIndexBinding);
            _progressPercentBinder = new ValueBinder<double>(_boundObject, progressPercentBinding);
            _descBinder = new ValueBinder<string>(_boundObject, descriptionBinding);
            _assignedResourcesBinder = new ValueBinder<string>(_boundObject, assignedResourcesBinding);

            // Every binder shares one handler, which tells them apart by comparing the sender with
            // each binder field.
            _idBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _nameBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _sortOrderBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _indentBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _startTimeBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _prefStartTimeBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _effortBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _predIndexBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _progressPercentBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _descBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _assignedResourcesBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);

            ((DataBoundActivitiesCollection)this.ChildActivities).ConvertResourceListFromResourceString
                += new ConvertResourceListFromResourceStringHandler(ChildActivity_ConvertResourceListFromResourceString);
        }

        /// <summary>
        /// disposes unmanaged managed resources (binder objects) owned by this object
        /// </summary>
        public override void Dispose()
        {
            // Every binder was created unconditionally in the constructor, so none of these fields
            // is null here.
            base.Dispose();
            _idBinder.Dispose();
            _nameBinder.Dispose();
            _sortOrderBinder.Dispose();
            _indentBinder.Dispose();
            _startTimeBinder.Dispose();
            _prefStartTimeBinder.Dispose();
            _effortBinder.Dispose();
            _predIndexBinder.Dispose();
            _progressPercentBinder.Dispose();
            _descBinder.Dispose();
            
            _assignedResourcesBinder.Dispose();
        }

        /// <summary>
        /// Gets the default start time, used to set StartTime and PreferredStartTime when activity start 
        /// time is not specified.
        /// </summary>
        /// <returns></returns>
        protected override System.DateTime GetDefaultStartTime()
        {
            // From the project start, the default is the project start date. Otherwise the start
            // is worked back from the project end by this activity's Effort through the model's
            // work time schedule.
            if (((DataBoundGanttModel)this.Model).ScheduleFrom == ScheduleFrom.ProjectStartDate)
                return ((DataBoundGanttModel)this.Model).ProjectStartDate;
            else
            {
                return this.Model.WorkTimeSchedule.GetStart(((DataBoundGanttModel)this.Model).ProjectEndDate, this.Effort);
            }
        }

        /// <summary>
        /// Gets the bound object/data source
        /// </summary>
        public object DataSource
        {
            get { return _boundObject; }
        }

        void ChildActivity_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
        {
            // Notify upwards about raw resource list string to assigned resources list conversions
            OnConvertResourceListFromResourceString(args);
        }

        /// <summary>
        /// Transfers the bound ID value to self
        /// </summary>
        internal void TransferIDFromBoundToSelf()
        {
            // Only the ID is transferred here; the remaining values are transferred by
            // TransferDataFromBoundToSelf.
            if (_idBinder.IsBound)
                BoundData_ValueChanged(_idBinder, EventArgs.Empty);
        }

        /// <summary>
        /// Transfers all bound property values to self.
        /// This is called when a child activity is added to this activity,
        /// so as to get its self property values in sync with data.
        /// </summary>
        public virtual void TransferDataFromBoundToSelf()
        {
            // ID is not part of this transfer; it goes through TransferIDFromBoundToSelf.
            if (_sortOrderBinder.IsBound)
                BoundData_ValueChanged(_sortOrderBinder, EventArgs.Empty);
            if (_nameBinder.IsBound)
                BoundData_ValueChanged(_nameBinder, EventArgs.Empty);
            if (_descBinder.IsBound)
                BoundData_ValueChanged(_descBinder, EventArgs.Empty);
            // Effort is transferred before the start times. A DateTime.MinValue start falls back
            // to GetDefaultStartTime, which, when not scheduling from the project start, depends
            // on Effort.
            if (_effortBinder.IsBound)
                BoundData_ValueChanged(_effortBinder, EventArgs.Empty);
            if (_startTimeBinder.IsBound)
                BoundData_ValueChanged(_startTimeBinder, EventArgs.Empty);
            // Preferred start follows start. When both are bound, the bound preferred value is the
            // one kept, since start only copies itself into PreferredStartTime when the preferred
            // binding is unbound.
            if (_prefStartTimeBinder.IsBound)
                BoundData_ValueChanged(_prefStartTimeBinder, EventArgs.Empty);
            if (_indentBinder.IsBound)
                BoundData_ValueChanged(_indentBinder, EventArgs.Empty);
            if (_progressPercentBinder.IsBound)
                BoundData_ValueChanged(_progressPercentBinder, EventArgs.Empty);
            if (_predIndexBinder.IsBound)
                BoundData_ValueChanged(_predIndexBinder, EventArgs.Empty);
            if (_assignedResourcesBinder.IsBound)
                BoundData_ValueChanged(_assignedResourcesBinder, EventArgs.Empty);
        }

        protected override ActivitiesCollection CreateChildActivitiesCollection()
        {
            return new DataBoundActivitiesCollection(this, this.Model);
        }

        /// <summary>
        /// Flag that causes bound object updates to be ignored
        /// </summary>
        protected bool IgnoreBDUpdates
        {
            get;
            set;
        }

        void BoundData_ValueChanged(object sender, EventArgs e)
        {
            // Set while this activity writes its own values to the bound object, so the binder's
            // resulting ValueChanged does not echo back as a self update.
            if (IgnoreBDUpdates)
                return;
            try
            {
                // Makes OnPropertyChanged skip writing back to the bound object while values flow
                // from it. The finally block clears the flag even if a setter throws.
                this.IgnoreSelfUpdates = true;

                // Determine the bound property on the bound object and update the corresponding custom property on itself.
                if (sender == _idBinder)
                    this.ID = _idBinder.Value;
                else if (sender == _sortOrderBinder)
                    this.SortOrder = _sortOrderBinder.Value;
                else if (sender == _nameBinder)
                    this.ActivityName = _nameBinder.Value;
                else if (sender == _startTimeBinder)
                {
                    // DateTime.MinValue means "no start given". The default start is used, and
                    // PreferredStartTime is then not synced from it.
                    if (_startTimeBinder.Value == DateTime.MinValue)
                        this.StartTime = GetDefaultStartTime();
                    else
                    {
                        this.StartTime = _startTimeBinder.Value;
                        // If bound with only start time (and not pref start time). 
                        // sync the pref start time with start time
                        if (!_prefStartTimeBinder.IsBound)
                            this.PreferredStartTime = this.StartTime;
                    }
                }
                else if (sender == _prefStartTimeBinder)
                {
                    if (_prefStartTimeBinder.Value == DateTime.MinValue)
                        this.PreferredStartTime = GetDefaultStartTime();
                    else
                        this.PreferredStartTime = _prefStartTimeBinder.Value;
                }
                else if (sender == _indentBinder)
                    this.IndentLevel = _indentBinder.Value;
                else if (sender == _progressPercentBinder)
                    this.ProgressPercent = _progressPercentBinder.Value;
                else if (sender == _effortBinder)
                    this.Effort = _effortBinder.Value;
                else if (sender == _descBinder)
                    this.Description = _descBinder.Value;
                else if (sender == _predIndexBinder)
                    this.PredecessorIndexString = _predIndexBinder.Value;
                else if (sender == _assignedResourcesBinder)
                    UpdateResourcesCollection(_assignedResourcesBinder.Value);
            }
            finally
            {
                this.IgnoreSelfUpdates = false;
            }
        }

        internal protected int IndentLevel
        {
            get { return _indentLevel; }
            set
            {
                // Children are always one level deeper, e.g. level 2 gives the child collection
                // level 3.
                if (_indentLevel != value)
                {
                    _indentLevel = value;
                    OnPropertyChanged("IndentLevel");
                    ((DataBoundActivitiesCollection)this.ChildActivities).IndentLevel = value + 1;
                }
            }
        }

        ConvertResourceListFromResourceStringHandler _convertToStringHandler;
        void UpdateResourcesString()
        {
            // No assignments writes an empty string without raising the conversion event.
            if (this.Assignments.Count == 0)
            {
                _assignedResourcesBinder.Value = String.Empty;
                return;
            }
            // ConvertBack true asks the handler to turn Assignments into ResourceText. With no
            // handler attached, ResourceText stays String.Empty and that is what gets written.
            ConvertResourceListFromResourceStringEventArgs args = new ConvertResourceListFromResourceStringEventArgs(String.Empty, true);
            foreach (ResourceAssignment asgn in this.Assignments)
            {
                args.Assignments.Add(asgn);
            }
            OnConvertResourceListFromResourceString(args);
            _assignedResourcesBinder.Value = args.ResourceText;
        }

        void UpdateResourcesCollection(string resources)
        {
            // A null or empty string clears all assignments without raising the conversion event.
            if (String.IsNullOrEmpty(resources))
            {
                this.Assignments.Clear();
                return;
            }
            // ConvertBack false asks the handler to fill args.Assignments from the text.
            ConvertResourceListFromResourceStringEventArgs args = new ConvertResourceListFromResourceStringEventArgs(resources, false);
            OnConvertResourceListFromResourceString(args);
            // The clear happens only after conversion, so a throwing handler leaves the current
            // assignments untouched. With no handler attached, the list ends up empty.
            this.Assignments.Clear();
            foreach (ResourceAssignment asgn in args.Assignments)
            {
                this.Assignments.Add(asgn);
            }
        }

        /// <summary>
        /// The one delegate serves both directions; handlers read ConvertBack to know which way to
        /// convert. With no handler attached, args are left as built.
        /// </summary>
        internal void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args)
        {
            if (_convertToStringHandler != null)
                _convertToStringHandler(this, args);
        }

        internal event ConvertResourceListFromResourceStringHandler ConvertResourceListFromResourceString
        {
            add { _convertToStringHandler += value; }
            remove { _convertToStringHandler -= value; }
        }

        public bool IgnoreSelfUpdates
        {
            get;
            protected set;
        }


        /// <summary>
        /// Values are written to the bound object only for changes made on this activity, and only
        /// for the names listed below. The base notification is raised in every case.
        /// </summary>
        protected override void OnPropertyChanged(string name, object oldValue)
        {
            if (!this.IgnoreSelfUpdates)
            {
                try
                {
                    // Keeps the binder's change event, raised by these writes, from being applied
                    // back to this activity.
                    IgnoreBDUpdates = true;
                    // Update the bound object
                    switch (name)
                    {
                        case "ActivityName":
                            _nameBinder.Value = this.ActivityName;
                            break;
                        case "IndentLevel":
                            _indentBinder.Value = this.IndentLevel;
                            break;
                        case "StartTime":
                            _startTimeBinder.Value = this.StartTime;
                            break;
                        case "PreferredStartTime":
                            _prefStartTimeBinder.Value = this.PreferredStartTime;
                            break;
                        case "Effort":
                            _effortBinder.Value = this.Effort;
                            break;
                        case "ProgressPercent":
                            _progressPercentBinder.Value = this.ProgressPercent;
                            break;
                        case "Description":
                            _descBinder.Value = this.Description;
                            break;
                        case "ID":
                            _idBinder.Value = this.ID;
                            break;
                        case "SortOrder":
                            _sortOrderBinder.Value = this.SortOrder;
                            break;
                        case "PredecessorIndexString":
                            _predIndexBinder.Value = this.PredecessorIndexString;
                            break;
                        case "Assignments":
                            UpdateResourcesString();
                            break;
                    }
                }
                finally
                {
                    IgnoreBDUpdates = false;
                }
            }
            base.OnPropertyChanged(name, oldValue);
        }

        /// <summary>
        /// The child reuses this activity's original bindings, so every activity reads the same
        /// property paths from its own bound object.
        /// </summary>
        public override IActivity CreateNewChildActivity(object boundObject)
        {
            DataBoundActivity da = new DataBoundActivity(this.Model, boundObject,
                _idBinder.OriginalBinding,
                _sortOrderBinder.OriginalBinding,
                _nameBinder.OriginalBinding,
                _indentBinder.OriginalBinding,
                _startTimeBinder.OriginalBinding,
                _prefStartTimeBinder.OriginalBinding,
                _effortBinder.OriginalBinding,
                _predIndexBinder.OriginalBinding,
                _progressPercentBinder.OriginalBinding,
                _descBinder.OriginalBinding,
                _assignedResourcesBinder.OriginalBinding);
            // The child's ID is set before it joins the collection. The remaining values are
            // transferred only after it has been added.
            da.TransferIDFromBoundToSelf();
            this.ChildActivities.Add(da);
            da.TransferDataFromBoundToSelf();
            return da;
        }
    }    

    /// <summary>
    /// This class extends EventArgs and is used to convert raw resource list data
    /// from bound data string to IList<ResourceAssignment> and vice versa.
    /// </summary>
    class ConvertResourceListFromResourceStringEventArgs : EventArgs
    {
        public string ResourceText
        {
            get;
            set;
        }

        public IList<ResourceAssignment> Assignments
        {
            get;
            private set;
        }

        public bool ConvertBack
        {
            get;
            set;
        }

        /// <summary>
        /// ConvertBack false converts ResourceText into Assignments; true converts the other way.
        /// Assignments always starts as an empty list, never null.
        /// </summary>
        public ConvertResourceListFromResourceStringEventArgs(string resourceText, bool convertback)
        {
            this.Assignments = new List<ResourceAssignment>();
            this.ResourceText = resourceText;
            this.ConvertBack = convertback;
        }
    }
}

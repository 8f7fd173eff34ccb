/*
 * Wraps elements of a project XML document as tasks, resources, assignments and calendars, and
 * keeps them in observable lists whose lookup dictionaries are updated from collection-change
 * events. A ProjectTask reads and writes its fields through its XML-backed base; setting StartDate
 * or Effort recomputes EndDate from the owning project's base calendar. ProjectTaskList subscribes
 * to each added task. It marks the TopProjectTask dirty when dates or effort change, and it moves
 * a task when that task raises SortOrderChanged. TopProjectTask recomputes its own start and end
 * from all tasks lazily, on the next date read after being marked dirty. The calendar classes
 * build their week days and working times from the XML in their constructors.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using MelleRa.Windows.Controls.Gantt;

#endregion

namespace MelleRa.ProjectModel
{
    #region ProjectTask
    /// <summary>
    /// Task bound to one element of the project XML. The owning Project supplies the base calendar
    /// used to compute end dates and the task list used to resolve predecessor IDs.
    /// </summary>
    public class ProjectTask : XElementTask
    {
        public ProjectTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc, Project project)
            : base(element, names, ns, doc)
        {
            _project = project;
            // Every new task starts with IsInit false and Type FixedUnits, whatever the XML holds,
            // until code outside the constructor changes them.
            IsInit = false;
            Type = ProjectTaskType.FixedUnits;
        }

        private Project _project;
        public Project Project
        {
            get { return _project; }
        }
        /// <summary>
        /// While false, ProjectTaskList skips two steps: updating assignment work when Effort
        /// changes, and validating assignment entries when AssignedResources changes.
        /// </summary>
        internal bool IsInit { get; set; }




        #region Properties

        public override DateTime StartDate
        {
            get
            {
                return base.StartDate;
            }
            set
            {
                // The comparison keeps an unchanged value from triggering a schedule lookup. A
                // real change is followed by UpdateFinish, so EndDate moves with the new start.
                if (value != base.StartDate)
                {
                    base.StartDate = value;
                    UpdateFinish();
                }
            }
        }

        public override TimeSpan Effort
        {
            get
            {
                return base.Effort;
            }
            set
            {
                if (value != base.Effort)
                {
                    base.Effort = value;
                    // Same rule as StartDate: only a changed effort recomputes the end.
                    UpdateFinish();
                }
            }
        }

        public void UpdateFinish()
        {
            // EndDate comes from the base calendar's schedule, given StartDate and Effort rather
            // than Duration. Project and its BaseCalendar must already be set, or this dereference
            // throws.
            EndDate = Project.BaseCalendar.Schedule.GetEnd(StartDate,
                                                           Effort);
        }

        public override int SortOrder
        {
            get
            {
                // The getter always returns 0, so any nonzero value is seen as a change, and 0 is
                // passed on as well. The new order is passed on to the owning list, which moves
                // the task if needed, and it is never stored on the task.
                return 0;
            }
            set
            {
                if (SortOrder != value || value == 0)
                {
                    OnSortOrderChanged(value);
                }
            }
        }

        public override string AssignedResources
        {
            get
            {
                return _assignedResources;
            }
            set
            {
                if (AssignedResources != value)
                {
                    // When GetEffortInSource reports zero, Effort is first seeded from Duration,
                    // before the new resource text is stored. Going through the Effort setter also
                    // recomputes EndDate whenever Duration differs from the current effort.
                    if (GetEffortInSource() == TimeSpan.Zero)
                    {
                        Effort = Duration;
                    }
                    // The resource text is kept only in this field and is not written to the XML
                    // element; the change reaches listeners through PropertyChanged.
                    _assignedResources = value;
                    OnPropertyChanged("AssignedResources");
                }
            }
        }
        string _assignedResources = string.Empty;

        public override System.DateTime PreferredStartTime
        {
            get
            {
                // The setter writes ConstraintType 4 alongside the value, and only under 4 is the
                // stored value returned. Any other value, including the fallback 0 when the
                // element is absent, yields today's date instead.
                int constraintTypeNum = GetIntDescendantValue("ConstraintType", 0);
                if (constraintTypeNum == 4)
                {
                    return base.PreferredStartTime;
                }
                // DateTime.Today is local midnight. Its ticks are kept and only the kind is
                // relabelled as Utc, with no time-zone conversion.
                return (new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc));
            }
            set
            {
                base.PreferredStartTime = value;
                SetIntDescendantValue("ConstraintType", 4);
            }
        }

        public override int IndentLevel
        {
            get
            {
                // The public level is one less than the stored one, so a stored 1 reads as 0 and
                // setting 0 stores 1. The getter and setter round-trip.
                return base.IndentLevel - 1;
            }
            set
            {
                base.IndentLevel = value + 1;
            }
        }

        public TimeSpan RemainingWork
        {
            get
            {
                // Work left is Effort minus the completed share. For example, Effort 10 h at
                // ProgressPercent 30 means 3 h are done and 7 h remain. The done share is computed
                // in ticks, and the long cast truncates it to a whole tick.
                return this.Effort - TimeSpan.FromTicks((long)(this.Effort.Ticks * (this.ProgressPercent / 100d)));
            }
        }

        #endregion

        #region Sort Order Changed Event
        public event SortOrderChangedEventHandler SortOrderChanged;

        /// <summary>
        /// Raised only when a handler is attached. ProjectTaskList attaches one when the task is
        /// added.
        /// </summary>
        private void OnSortOrderChanged(int newOrder)
        {
            if (SortOrderChanged != null)
            {
                SortOrderChanged(this, new SortOrderChangedEventArgs(newOrder));
            }
        }
        #endregion

        public override string PredecessorIndices
        {
            get
            {
                // The text is built from the XML on the first read and then cached. After that,
                // only the setter replaces it.
                if (predIndices == null)
                {
                    predIndices = PreparePredIndicesString();
                }
                return predIndices;
            }
            set
            {
                // The cache is updated before the XML is rewritten, so reads return the new text
                // instead of rebuilding it from the links.
                if (predIndices != value)
                {
                    predIndices = value;
                    UpdatePredIndicesString(value);
                }
            }
        }
        private string predIndices;

        /// <summary>
        /// Builds one entry per predecessor element and joins the entries with commas. Each entry
        /// is the predecessor UID, then a two-letter suffix for any type except finish-to-start,
        /// then a signed lag in hours. For example, UID 5 with Type 3 and LinkLag 4800 gives "5SS+
        /// 8".
        /// </summary>
        private string PreparePredIndicesString()
        {
            var links = from l in XElement.Elements(Namespace + SubElemNames.PredecessorIndicesField)
                       select l;
            string predIndices = string.Empty;
            foreach (XElement link in links)
            {
                predIndices += (string)link.Elements(Namespace + "PredecessorUID").First();
                DependencyType depType = DependencyType.FinishToStart;
                var predTypes = link.Elements(Namespace + "Type");
                // Only the first Type child is read. With none, the dependency stays
                // finish-to-start, which adds no suffix.
                foreach (XElement type in predTypes)
                {
                    depType = Utils.ToDepType((string)type);
                    break;
                }
                switch (depType)
                {
                    case DependencyType.FinishToFinish:
                        predIndices += "FF";
                        break;
                    case DependencyType.StartToFinish:
                        predIndices += "SF";
                        break;
                    case DependencyType.StartToStart:
                        predIndices += "SS";
                        break;
                }
                double lag = 0;
                var linkLags = link.Elements(Namespace + "LinkLag");
                // Only the first LinkLag child counts. Its value is divided by 600, so 4800
                // becomes 8.
                foreach (XElement linkLag in linkLags)
                {
                    lag = Utils.TenthOfAMinuteToHours((string)linkLag);
                    break;
                }
                // A zero lag writes nothing. A negative lag is written as "- " plus its magnitude,
                // so -2 gives "- 2". The invariant culture keeps a fractional lag such as 1.5
                // written with a dot.
                if (lag > 0)
                {
                    predIndices += string.Format(CultureInfo.InvariantCulture, "+ {0}", lag);
                }
                else if (lag < 0)
                {
                    predIndices += string.Format(CultureInfo.InvariantCulture, "- {0}", -lag);
                }
                predIndices += ",";
            }
            // Every entry ends in a comma, and Trim removes the last one. With no links the result
            // is an empty string.
            return predIndices.Trim(',');
        }

        /// <summary>
        /// Replaces every PredecessorLink child with links parsed from the text. The old links are
        /// removed first, so a null or empty string leaves the task with none.
        /// </summary>
        private void UpdatePredIndicesString(string predString)
        {
            var links = from l in XElement.Elements(Namespace + "PredecessorLink")
                        select l;
            // The sequence is copied to a list before removing, because removing elements while
            // enumerating the live Elements sequence can skip some of them.
            foreach (XElement link in links.ToList())
            {
                link.Remove();
            }
            if (string.IsNullOrEmpty(predString))
            {
                return;
            }
            int[] taskIDs;
            DependencyType[] deps;
            TimeSpan[] leads;
            string names;
            // Fills parallel arrays with one slot per entry: IDs, dependency types and leads. The
            // names output is not used afterwards.
            MelleRa.Windows.Controls.Gantt.Model.DataBoundGanttModel.ProcessPredecessorString(predString,
                                          1, out taskIDs,
                                          out deps, out leads,
                                          out names);
            for (int i = 0; i < taskIDs.Length; i++)
            {
                int id = taskIDs[i];
                // When the task list holds the parsed ID, the link stores that task's ID;
                // otherwise the parsed ID is written unchanged.
                if (_project.Tasks.ContainsTask(id))
                {
                    id = _project.Tasks.GetTaskByID(taskIDs[i]).ID;
                }
                // Type is written as its numeric code and the lag in tenths of a minute, which
                // reverses what PreparePredIndicesString reads. For example, a 2-hour lead is
                // written as "1200".
                XElement link = new XElement(Namespace + "PredecessorLink",
                                                    new XElement(Namespace + "PredecessorUID", id),
                                                    new XElement(Namespace + "Type", Utils.ToString(deps[i])),
                                                    new XElement(Namespace + "LinkLag", Utils.ToLagString(leads[i]))
                                                    );
                XElement.Add(link);
            }
        }

        public override string ToString()
        {
            return string.Format("TaskName: {0}, ID: {1}, Start: {2}, End: {3}",
                                 TaskName, ID, StartDate, EndDate);
        }
    }
    #endregion

    #region ProjectResource
    /// <summary>
    /// Resource backed by an element whose UID and Name children hold ID and ResourceName.
    /// </summary>
    public class ProjectResource : XElementWrapper
    {
        public ProjectResource(XElement element,
                               XNamespace ns,
                               XDocument doc)
            : base(element, ns, doc)
        {
        }

        public int ID
        {
            get
            {
                // Passes -1 as the fallback used when no UID child exists.
                return GetIntDescendantValue("UID", -1);
            }
            set
            {
                // The setter also writes when the UID element is missing. This way, assigning the
                // fallback value -1 still creates the child and raises PropertyChanged.
                if (ID != value ||
                    XElement.Element(Namespace + "UID") == null)
                {
                    XElement.SetElementValue(Namespace + "UID", value);
                    OnPropertyChanged("ID");
                }
            }
        }
        public string ResourceName
        {
            get
            {
                return GetDescendantValue("Name");
            }
            set
            {
                // Same missing-element rule as ID, so setting a value equal to the current one
                // still creates a missing Name child.
                if (ResourceName != value ||
                    XElement.Element(Namespace + "Name") == null)
                {
                    XElement.SetElementValue(Namespace + "Name", value);
                    OnPropertyChanged("ResourceName");
                }
            }
        }

        public override string ToString()
        {
            return string.Format("Name: {0}, ID: {1}", ResourceName, ID);
        }
    }

    /// <summary>
    /// Lookups by ID and by name are kept in sync from collection events. Only Add, Remove and
    /// Reset are handled, so Replace or a later change to ID or name leaves the lookups stale. A
    /// duplicate ID or name overwrites the earlier entry.
    /// </summary>
    public class ResourceList : ObservableCollection<ProjectResource>
    {
        /// <summary>
        /// Returns null for an unknown ID instead of throwing, unlike ProjectTaskList.GetTaskByID.
        /// </summary>
        public ProjectResource GetResourceByID(int id)
        {
            if (resourcesByID.ContainsKey(id))
            {
                return resourcesByID[id];
            }
            return null;
        }

        /// <summary>
        /// The match is exact and case-sensitive under the default string comparer. A null name
        /// throws from the dictionary.
        /// </summary>
        public ProjectResource GetResourceByName(string name)
        {
            if (resourcesByName.ContainsKey(name))
            {
                return resourcesByName[name];
            }
            return null;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectResource item in e.NewItems)
                {
                    // The keys are read at the moment of adding, so a resource must already carry
                    // its final ID and name when it enters the list.
                    resourcesByID[item.ID] = item;
                    resourcesByName[item.ResourceName] = item;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectResource item in e.OldItems)
                {
                    resourcesByID.Remove(item.ID);
                    resourcesByName.Remove(item.ResourceName);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                resourcesByID.Clear();
                resourcesByName.Clear();
            }
            // The base call raises CollectionChanged only after the lookups are updated, so
            // handlers see lookups that match the collection.
            base.OnCollectionChanged(e);
        }

        private Dictionary<int, ProjectResource> resourcesByID = new Dictionary<int, ProjectResource>();
        private Dictionary<string, ProjectResource> resourcesByName = new Dictionary<string, ProjectResource>();
    }
    #endregion

    #region ProjectAssignment

    /// <summary>
    /// Links a task UID to a resource UID with an allocation percentage, all stored in one
    /// assignment element. Project is kept to resolve the resource name when the assignment is
    /// formatted as text.
    /// </summary>
    public class ProjectAssignment : XElementWrapper
    {
        public ProjectAssignment(Project project,
                                 XElement element,
                                 XNamespace ns,
                                 XDocument doc)
            : base(element, ns, doc)
        {
            Project = project;
        }

        public Project Project { get; private set; }

        public int TaskUID
        {
            get
            {
                // Passes -1 as the fallback used when no TaskUID child exists.
                return GetIntDescendantValue("TaskUID", -1);
            }
            set
            {
                if (TaskUID != value ||
                    XElement.Element(Namespace + "TaskUID") == null)
                {
                    XElement.SetElementValue(Namespace + "TaskUID", value);
                    OnPropertyChanged("TaskUID");
                }
            }
        }

        public int ResourceUID
        {
            get
            {
                return GetIntDescendantValue("ResourceUID", -1);
            }
            set
            {
                // Same missing-element rule as TaskUID: the value is written if it differs or if
                // the child is absent.
                if (ResourceUID != value ||
                    XElement.Element(Namespace + "ResourceUID") == null)
                {
                    XElement.SetElementValue(Namespace + "ResourceUID", value);
                    OnPropertyChanged("ResourceUID");
                }
            }
        }

        public int AllocationUnits
        {
            get
            {
                // Units is stored as a fraction, with 1 as the fallback when absent, and exposed
                // as a whole percentage rounded down: 0.5 gives 50, and 0.755 gives 75. The cast
                // to decimal keeps a value such as 0.29 at 29 instead of flooring
                // 28.999999999999996 to 28.
                return (int) Math.Floor((decimal)GetDoubleDescendantValue("Units", 1)*100);
            }
            set
            {
                // The percentage goes back to a fraction, so 50 is stored as 0.5.
                double newValue = value/100d;
                if (AllocationUnits != value ||
                    XElement.Element(Namespace + "Units") == null)
                {
                    XElement.SetElementValue(Namespace + "Units", newValue);
                    OnPropertyChanged("AllocationUnits");
                }
            }
        }

        public TimeSpan RemainingWork
        {
            get
            {
                return GetTimeSpanDescendantValue("RemainingWork");
            }
            set
            {
                if (RemainingWork != value ||
                    XElement.Element(Namespace + "RemainingWork") == null)
                {
                    // Stored as duration text from Utils.ToString, so 8 hours becomes "PT8H0M0S"
                    // and a negative span becomes an empty string.
                    string duration = Utils.ToString(value);
                    XElement.SetElementValue(Namespace + "RemainingWork", duration);
                    OnPropertyChanged("RemainingWork");
                }
            }
        }

        /// <summary>
        /// Formats as the resource name, a space and the bracketed percentage from
        /// AllocationUnitText. TrimEnd drops the space when the units are 100 and no bracket
        /// follows. The resource UID must resolve in Project.ResourceList.
        /// </summary>
        public static implicit operator string(ProjectAssignment assgn)
        {
            string assgnText = string.Empty;
            assgnText += string.Format("{0} {1}",
                                       assgn.Project.ResourceList.GetResourceByID(assgn.ResourceUID).ResourceName,
                                       AllocationUnitText(assgn));
            assgnText = assgnText.TrimEnd();
            return assgnText;
        }

        /// <summary>
        /// Adds a comma only when the left text is non-empty, so folding assignments onto an empty
        /// string gives something like "Designer,Tester [50.00%]". There is no leading comma and no
        /// space after the comma.
        /// </summary>
        public static string operator +(string source, ProjectAssignment assgn)
        {
            string newStr = source;
            if (!string.IsNullOrEmpty(newStr))
            {
                newStr += ",";
            }
            newStr += (string)assgn;
            return newStr;
        }

        private static string AllocationUnitText(ProjectAssignment assgn)
        {
            if (assgn.AllocationUnits == 100)
            {
                return string.Empty;
            }
            // The P format follows the current culture and multiplies by 100 again, so 50 units
            // become 0.5, shown as 50.00% under en-US.
            return string.Format("[{0}]", (((double)assgn.AllocationUnits / 100)).ToString("P"));
        }

        public override string ToString()
        {
            return string.Format("TaskID: {0}, ResourceUID: {1}", TaskUID, ResourceUID);
        }
    }
    /// <summary>
    /// Keeps per-task and per-resource lists of assignments, filled from collection events using
    /// the UIDs each item holds when it is added.
    /// </summary>
    public class AssignmentsList : ObservableCollection<ProjectAssignment>
    {
        public ProjectAssignment[] GetAssignmentByTaskID(int id)
        {
            if (!assignmentsByTaskID.ContainsKey(id))
            {
                // An unknown ID yields an empty array, not null. ToArray returns a new array, so
                // callers cannot change the index through it.
                return new ProjectAssignment[0];
            }
            return assignmentsByTaskID[id].ToArray();
        }

        public ProjectAssignment[] GetAssignmentByResourceID(int id)
        {
            if (!assignmentsByResID.ContainsKey(id))
            {
                return new ProjectAssignment[0];
            }
            return assignmentsByResID[id].ToArray();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectAssignment item in e.NewItems)
                {
                    // Each UID's list is created on first use. The same object added twice appears
                    // twice in both lists.
                    if (!assignmentsByTaskID.ContainsKey(item.TaskUID))
                    {
                        assignmentsByTaskID[item.TaskUID] = new List<ProjectAssignment>();
                    }
                    if (!assignmentsByResID.ContainsKey(item.ResourceUID))
                    {
                        assignmentsByResID[item.ResourceUID] = new List<ProjectAssignment>();
                    }
                    assignmentsByTaskID[item.TaskUID].Add(item);
                    assignmentsByResID[item.ResourceUID].Add(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectAssignment item in e.OldItems)
                {
                    // Each List.Remove takes out one occurrence. A UID whose list empties this way
                    // keeps its empty list in the dictionary.
                    assignmentsByTaskID[item.TaskUID].Remove(item);
                    assignmentsByResID[item.ResourceUID].Remove(item);
                }
            }
            base.OnCollectionChanged(e);
        }

        private Dictionary<int, List<ProjectAssignment>> assignmentsByTaskID = new Dictionary<int, List<ProjectAssignment>>();
        private Dictionary<int, List<ProjectAssignment>> assignmentsByResID = new Dictionary<int, List<ProjectAssignment>>();
    }
    #endregion

    #region ProjectTaskList
    /// <summary>
    /// Carries the target index that ProjectTaskList moves the task to.
    /// </summary>
    public class SortOrderChangedEventArgs : EventArgs
    {
        public SortOrderChangedEventArgs(int newOrder)
        {
            NewSortOrder = newOrder;
        }

        public int NewSortOrder { get; private set; }
    }

    /// <summary>
    /// Observable task list that indexes tasks by ID and reacts to their events. The internal
    /// constructor ties it to one Project, which it uses for dirty marking and for assignment
    /// updates.
    /// </summary>
    public class ProjectTaskList : ObservableCollection<ProjectTask>
    {
        Project _project;

        internal ProjectTaskList(Project project)
            : base()
        {
            _project = project;
        }

        private Dictionary<int, ProjectTask> tasksByID = new Dictionary<int, ProjectTask>();

        public ProjectTask GetTaskByID(int id)
        {
            // Throws KeyNotFoundException for an unknown ID. Check with ContainsTask first, as
            // UpdatePredIndicesString does.
            return tasksByID[id];
        }

        public bool ContainsTask(int id)
        {
            return tasksByID.ContainsKey(id);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectTask item in e.NewItems)
                {
                    // Handlers are attached for each added task and detached when it is removed.
                    // Every add also marks the top task dirty, so its span is recomputed on the
                    // next read.
                    item.SortOrderChanged += new SortOrderChangedEventHandler(item_SortOrderChanged);
                    item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                    tasksByID[item.ID] = item;
                    _project.TopProjectTask.IsDirty = true;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectTask item in e.OldItems)
                {
                    // Unsubscribing with a newly created delegate works because delegates compare
                    // equal when target and method match.
                    item.SortOrderChanged -= new SortOrderChangedEventHandler(item_SortOrderChanged);
                    item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                    tasksByID.Remove(item.ID);
                }
            }
            base.OnCollectionChanged(e);
        }

        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to dates or effort can alter the project span, so only those mark the
            // top task dirty.
            if (e.PropertyName == "StartDate" ||
                e.PropertyName == "EndDate" ||
                e.PropertyName == "Effort")
            {
                _project.TopProjectTask.IsDirty = true;
            }
            if (e.PropertyName == "Effort")
            {
                ProjectTask task = sender as ProjectTask;
                // Assignment work is updated from Effort only after the task's IsInit is set.
                if (task.IsInit)
                {
                    _project.UpdateAssignmentWorks(task);
                }
            }
            if (e.PropertyName == "AssignedResources")
            {
                ProjectTask task = sender as ProjectTask;
                if (task.IsInit)
                {
                    // Assignment entries are checked against the new resource text only for
                    // initialised tasks.
                    _project.ValidateAssignmentEntries(task);
                }
            }
        }


        void item_SortOrderChanged(object sender, SortOrderChangedEventArgs args)
        {
            // Moves the sender to the requested index: it is removed first, then appended if the
            // index is at or past the shortened count, or inserted at that index otherwise. For
            // example, with 5 tasks, moving index 1 to 7 leaves 4 tasks, so the task is appended
            // at index 4. Both steps raise collection events, which detach and reattach its
            // handlers and mark the top task dirty.
            int index = this.IndexOf(sender as ProjectTask);
            if (index != args.NewSortOrder)
            {
                this.RemoveAt(index);
                if (this.Count <= args.NewSortOrder)
                {
                    this.Add(sender as ProjectTask);
                }
                else
                {
                    this.Insert(args.NewSortOrder, sender as ProjectTask);
                }
            }
        }
    }
    #endregion

    #region TopProjectTask

    /// <summary>
    /// Summary task whose start and end widen to cover every task in the project. Reads of either
    /// date recompute them first while IsDirty is set.
    /// </summary>
    public class TopProjectTask : ProjectTask
    {
        public TopProjectTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc, Project project)
            : base(element, names, ns, doc, project)
        {

        }

        public bool IsDirty { get; set; }

        /// <summary>
        /// Set while ValidateDates runs, so a nested call returns at once instead of recursing.
        /// </summary>
        bool _validating = false;

        public override DateTime StartDate
        {
            get
            {
                // Validation runs before the value is returned, so a read after any task change
                // sees the updated span.
                if (IsDirty)
                {
                    ValidateDates();
                }
                return base.StartDate;
            }
            set
            {
                base.StartDate = value;
            }
        }

        public override DateTime EndDate
        {
            get
            {
                if (IsDirty)
                {
                    ValidateDates();
                }
                return base.EndDate;
            }
            set
            {
                base.EndDate = value;
            }
        }

        /// <summary>
        /// Widens only: the start becomes the earliest of the stored start and every task start,
        /// and the end the latest. For example, a stored span of day 1 to day 10 with tasks
        /// spanning day 3 to day 12 becomes day 1 to day 12.
        /// </summary>
        public void ValidateDates()
        {
            if (_validating)
            {
                return;
            }
            try
            {
                _validating = true;
                if (IsDirty)
                {
                    // The base accessors skip this class's dirty check, so reading and writing its
                    // own dates here does not trigger validation again.
                    DateTime start = base.StartDate;
                    DateTime end = base.EndDate;

                    foreach (ProjectTask task in Project.Tasks)
                    {
                        if (task.StartDate < start)
                        {
                            start = task.StartDate;
                        }
                        if (task.EndDate > end)
                        {
                            end = task.EndDate;
                        }
                    }
                    base.StartDate = start;
                    base.EndDate = end;
                    // IsDirty is cleared only after both dates are written. The finally block
                    // resets the re-entry guard even if a task getter throws.
                    IsDirty = false;
                }
            }
            finally
            {
                _validating = false;
            }
        }
    }
    #endregion

    #region Calendars
    /// <summary>
    /// Indexes calendars by ID on Add and Remove. GetCalendarById returns null for an unknown ID.
    /// </summary>
    public class ProjectCalendarCollection : ObservableCollection<ProjectCalendar>
    {
        private Dictionary<int, ProjectCalendar> _dictCalendarsById = new Dictionary<int, ProjectCalendar>();
        public ProjectCalendar GetCalendarById(int id)
        {
            if (!_dictCalendarsById.ContainsKey(id))
            {
                return null;
            }
            return _dictCalendarsById[id];
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectCalendar item in e.NewItems)
                {
                    _dictCalendarsById[item.ID] = item;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectCalendar item in e.OldItems)
                {
                    _dictCalendarsById.Remove(item.ID);
                }
            }

            base.OnCollectionChanged(e);
        }
    }

    /// <summary>
    /// Calendar built from a calendar element. Week days are read only when the element counts as a
    /// base calendar, and the ID and display name are fixed at construction.
    /// </summary>
    public class ProjectCalendar : MelleRa.Windows.Controls.Gantt.Calendar
    {
        internal ProjectCalendar(XElement calendar)
        {
            _calendarElem = calendar;
            if (IsBaseCalendar)
            {
                // If it's a base calendar, it will have WeekDays
                var weekDaysElem = _calendarElem.Element(Project.ProjectXMLNamespace + "WeekDays");
                var weekDayElems = weekDaysElem.Descendants(Project.ProjectXMLNamespace + "WeekDay");
                List<MelleRa.Windows.Controls.Gantt.WeekDay> weekDays = new List<MelleRa.Windows.Controls.Gantt.WeekDay>();
                foreach (var wdelem in weekDayElems)
                {
                    ProjectWeekDay projectWeekDay = new ProjectWeekDay(wdelem);
                    weekDays.Add(projectWeekDay);
                }
                this.WeekDays = new ReadOnlyCollection<MelleRa.Windows.Controls.Gantt.WeekDay>(weekDays);
            }
            var idElem = _calendarElem.Element(Project.ProjectXMLNamespace + "UID");
            if (idElem == null)
            {
                // A missing UID gives -1, which then shows in the name as "Calendar ID: -1".
                this.ID = -1;
            }
            else
            {
                this.ID = (int)idElem;
            }
            this.Name = "Calendar ID: " + ID;
        }

        XElement _calendarElem;

        #region Properties

        public bool IsBaseCalendar
        {
            get
            {
                var isBaseElem = _calendarElem.Element(Project.ProjectXMLNamespace + "IsBaseCalendar");
                // A missing IsBaseCalendar element counts as true. A bare calendar element is then
                // treated as a base calendar, and the constructor expects it to contain WeekDays.
                if (isBaseElem == null) return true;
                else return (bool)isBaseElem;
            }
        }

        public int BaseCalendarID
        {
            get
            {
                var baseCalIDElem = _calendarElem.Element(Project.ProjectXMLNamespace + "BaseCalendarUID");
                // Gives -1 when no BaseCalendarUID child is present.
                if (baseCalIDElem == null) return -1;
                else return (int)baseCalIDElem;
            }
        }

        #endregion
    }


    /// <summary>
    /// Week day built from a WeekDay element, with the working flag and time ranges read once in
    /// the constructor.
    /// </summary>
    public class ProjectWeekDay : MelleRa.Windows.Controls.Gantt.WeekDay
    {
        internal ProjectWeekDay(XElement weekDay)
        {
            _weekDay = weekDay;
            XElement dayWorkingElem = null;
            dayWorkingElem = _weekDay.Element(Project.ProjectXMLNamespace + "DayWorking");
            // A missing DayWorking element means the day counts as a working day.
            if (dayWorkingElem == null)
            {
                this.IsWorkingDay = true;
            }
            else
            {
                this.IsWorkingDay = (bool)dayWorkingElem;
            }

            dayWorkingElem = _weekDay.Element(Project.ProjectXMLNamespace + "WorkingTimes");
            if (dayWorkingElem != null)
            {
                // Descendants finds WorkingTime elements at any depth below WorkingTimes, not only
                // direct children.
                var workingTimesElem = dayWorkingElem.Descendants(Project.ProjectXMLNamespace + "WorkingTime");
                foreach (var wtime in workingTimesElem)
                {
                    ProjectWorkDayWorkingTime workDayWorkingTime = new ProjectWorkDayWorkingTime(wtime);
                    // A range whose From and To are both zero is taken as the whole day, 00:00 to
                    // 24:00. Any other range is added as read.
                    if (workDayWorkingTime.From == TimeSpan.Zero && workDayWorkingTime.From == workDayWorkingTime.To)
                    {
                        this.WorkingTimes.Add(new MelleRa.Windows.Controls.Gantt.WorkDayWorkingTime(new TimeSpan(00, 00, 00), new TimeSpan(24, 00, 00)));
                    }
                    else
                    {
                        this.WorkingTimes.Add(workDayWorkingTime);
                    }
                }
            }
        }

        XElement _weekDay;
    }

    public class ProjectWorkDayWorkingTime : MelleRa.Windows.Controls.Gantt.WorkDayWorkingTime
    {
        /// <summary>
        /// Both times are parsed as colon-separated hours, minutes and seconds, so "08:00:00" gives
        /// 8 hours.
        /// </summary>
        internal ProjectWorkDayWorkingTime(XElement workTime)
        {
            var tvElem = workTime.Element(Project.ProjectXMLNamespace + "FromTime");
            this.From = Utils.ToTimeOfDay((string)tvElem);
            tvElem = workTime.Element(Project.ProjectXMLNamespace + "ToTime");
            this.To = Utils.ToTimeOfDay((string)tvElem);
        }
    }
    #endregion

    /// <summary>
    /// Set of child element names handed to the task base. ProjectTask also takes
    /// PredecessorIndicesField from it as the name of the predecessor link elements it reads.
    /// </summary>
    public class XElementSubElementNames
    {
        public string IDField { get; set; }
        public string TaskNameField { get; set; }
        public string IndentLevelField { get; set; }
        public string StartDateField { get; set; }
        public string PredecessorIndicesField { get; set; }
        public string EndDateField { get; set; }
        public string EffortField { get; set; }
        public string DurationField { get; set; }
        public string PreferredStartTimeField { get; set; }
        public string ProgressPercentField { get; set; }
        public string AssignedResourcesField { get; set; }
        public string DescriptionField { get; set; }
        public string SortOrderField { get; set; }
        public string TypeField { get; set; }
    }
}

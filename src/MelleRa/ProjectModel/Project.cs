/*
 * Loads a project XML document into live object lists and keeps the XML in step with them. The
 * constructor wraps the first Task element as the top project task and the remaining Task elements
 * as ProjectTask objects. It then reads resources, then the assignments that point at a loaded
 * task and a loaded resource, then the calendars. Only after loading does it subscribe to the
 * three lists' CollectionChanged events, so later adds and removes insert or delete the matching
 * elements in the document that SaveTo writes out. The Create methods build detached wrappers over
 * new elements, which reach the document only when added to a list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.ProjectModel
{
    public class Project
    {
        /// <summary>
        /// Maps task properties to the child element names that every task built here reads and
        /// writes; the same map is passed to the top task and to ConstructTask.
        /// </summary>
        private XElementSubElementNames names = new XElementSubElementNames()
        {
            IDField = "UID",
            TaskNameField = "Name",
            IndentLevelField = "OutlineLevel",
            StartDateField = "Start",
            EndDateField = "Finish",
            EffortField = "Work",
            DurationField = "Duration",
            PredecessorIndicesField = "PredecessorLink",
            PreferredStartTimeField = "ConstraintDate",
            ProgressPercentField = "PercentComplete",
            TypeField = "Type"
        };


        public static XNamespace ProjectXMLNamespace = (XNamespace)"http://schemas.microsoft.com/project";
        private ProjectTaskList _list;
        private AssignmentsList _assgnList;
        private ResourceList _resList;
        private XDocument doc;
        private XElement tasksElem;
        private XElement assgnsElem;
        private XElement projectElem;
        private XElement _resourcesElem;
        private string taskElemName = "Task";
        private string resElemName = "Resource";
        private string assgnElemName = "Assignment";
        /// <summary>
        /// Highest task UID seen while loading, not counting the top task; GetNextUsableID
        /// increments it, so with loaded UIDs 1, 2 and 5 the next new task gets 6.
        /// </summary>
        private int usedtaskid;
        private TopProjectTask topProjectTask;
        private ProjectCalendarCollection _calendarCollection = new ProjectCalendarCollection();

        protected XElementSubElementNames Names
        {
            get
            {
                return names;
            }
        }

        /// <summary>
        /// Created on first use and appended to the project element when the file has no Resources
        /// element, so resource adds and InitFrom's reset always have a parent.
        /// </summary>
        private XElement ResourcesElem
        {
            get
            {
                if (_resourcesElem == null)
                {
                    _resourcesElem = new XElement(ProjectXMLNamespace + "Resources");
                    projectElem.Add(_resourcesElem);
                }

                return _resourcesElem;
            }
        }

        public TopProjectTask TopProjectTask
        {
            get { return topProjectTask; }
        }

        public XDocument Document { get{ return doc ;} }

        /// <summary>
        /// Expects a Project root with a Tasks child; the Resources child may be missing here
        /// because ResourcesElem creates it later when needed.
        /// </summary>
        protected Project(XDocument doc)
        {
            this.doc = doc;
            projectElem = doc.Element(ProjectXMLNamespace + "Project");
            tasksElem = projectElem.Element(ProjectXMLNamespace + "Tasks");
            assgnsElem = projectElem.Element(ProjectXMLNamespace + "Assignments");
            _resourcesElem = projectElem.Element(ProjectXMLNamespace + "Resources");
            // Descendants yields Task elements in document order, and the loop relies on that
            // order to meet the top task first.
            IEnumerable<XElement> ps = tasksElem.Descendants(ProjectXMLNamespace + "Task");
            _list = new ProjectTaskList(this);
            _assgnList = new AssignmentsList();
            _resList = new ResourceList();

            ProjectTaskList pList = _list;

            int i = 0;
            //foreach of the XElement child of the node
            foreach (XElement elem in ps)
            {
                if (i == 0) //Top Project Task is the first Task element in MS Project file
                {
                    topProjectTask = new TopProjectTask(elem, names, ProjectXMLNamespace, doc, this);
                    i++;
                    continue;
                }
                ProjectTask pTask = ConstructTask(elem, names, ProjectXMLNamespace, doc);
                pList.Add(pTask);

                if (pTask.ID > usedtaskid)
                    usedtaskid = pTask.ID;
            }

            ProjectResource res;
            //Resources
            foreach (XElement xRes in doc.Descendants(ProjectXMLNamespace + resElemName))
            {
                res = new ProjectResource(xRes, ProjectXMLNamespace, this.doc);
                _resList.Add(res);
            }
            //Assignments
            ProjectAssignment assgn;
            // An assignment is kept only when its task UID is not -1 and names a loaded task, and
            // its resource UID is non-negative and names a loaded resource. Skipped assignments
            // stay in the XML but are neither in the assignment list nor on any task.
            foreach (XElement xAssgn in doc.Descendants(ProjectXMLNamespace + assgnElemName))
            {
                assgn = new ProjectAssignment(this, xAssgn, ProjectXMLNamespace, this.doc);
                int taskUID = assgn.TaskUID;
                if (taskUID == -1)
                    continue;
                ProjectTask t = Tasks.ContainsTask(taskUID) ? Tasks.GetTaskByID(taskUID) : null;
                if (t == null)
                    continue;
                int resUID = assgn.ResourceUID;
                if (resUID < 0)
                    continue;
                ProjectResource r = ResourceList.GetResourceByID(resUID);
                if (r == null)
                    continue;
                // Attaches the assignment to its task through AssignedResources += before listing
                // it; no handler is wired yet, so this add leaves the XML alone.
                t.AssignedResources += assgn;
                _assgnList.Add(assgn);
            }

            foreach (ProjectTask task in Tasks)
                task.IsInit = true;
            // Handlers are wired only after loading, so the adds above, which mirror elements
            // already in the document, do not insert those elements a second time.
            Tasks.CollectionChanged += new NotifyCollectionChangedEventHandler(Tasks_CollectionChanged);
            _assgnList.CollectionChanged += new NotifyCollectionChangedEventHandler(_assgnList_CollectionChanged);
            ResourceList.CollectionChanged += new NotifyCollectionChangedEventHandler(ResourceList_CollectionChanged);

            // Each Calendar element becomes a ProjectCalendar; BaseCalendar later looks one up by
            // the project's CalendarUID.
            XElement calendarsElem = projectElem.Element(ProjectXMLNamespace + "Calendars");
            IEnumerable<XElement> calendars = calendarsElem.Descendants(ProjectXMLNamespace + "Calendar");
            foreach (var c in calendars)
            {
                _calendarCollection.Add(new ProjectCalendar(c));
            }
        }

        int BaseCalendarID
        {
            get
            {
                return (int)projectElem.Element(ProjectXMLNamespace + "CalendarUID");
            }
        }

        public ProjectCalendar BaseCalendar
        {
            get
            {
                return _calendarCollection.GetCalendarById(BaseCalendarID);
            }
        }

        /// <summary>
        /// Mirrors assignment list changes into the Assignments element; actions other than Add and
        /// Remove, such as Reset or Replace, leave the XML unchanged.
        /// </summary>
        void _assgnList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectAssignment pA in e.NewItems)
                {
                    int index = _assgnList.IndexOf(pA);
                    // When the item is last it is appended; otherwise it goes before the element
                    // that currently sits at index. The list already holds the new item but
                    // the XML does not yet, so the element after it in the XML is at that
                    // position.
                    if (index == _assgnList.Count - 1 || _assgnList.Count == 0)
                        assgnsElem.Add(pA.XElement);
                    else
                    {
                        var decendants = assgnsElem.Descendants(ProjectXMLNamespace + "Assignment");
                        XElement child = decendants.ElementAt(index);
                        child.AddBeforeSelf(pA.XElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectAssignment pA in e.OldItems)
                    pA.XElement.Remove();
            }
        }

        /// <summary>
        /// Mirrors task list changes like the assignment handler, with one difference: the XML
        /// holds the top task as its first Task element while the list does not, so an XML position
        /// is the list position plus one.
        /// </summary>
        void Tasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectTask pA in e.NewItems)
                {
                    int index = Tasks.IndexOf(pA);
                    if (index == Tasks.Count - 1 || Tasks.Count == 0)
                        tasksElem.Add(pA.XElement);
                    else
                    {
                        var decendants = tasksElem.Descendants(ProjectXMLNamespace + "Task");
                        // Example: inserting at list index 2 moves the old index-2 task to 3; that
                        // task is the fourth Task element, ElementAt(3), and the new element goes
                        // just before it.
                        XElement child = decendants.ElementAt(index + 1);
                        child.AddBeforeSelf(pA.XElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectTask pA in e.OldItems)
                    pA.XElement.Remove();
            }
        }

        /// <summary>
        /// Mirrors resource list changes; Reset, which Clear raises in InitFrom, removes every
        /// Resource child of the Resources element.
        /// </summary>
        void ResourceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectResource pA in e.NewItems)
                {
                    int index = ResourceList.IndexOf(pA);
                    if (index == ResourceList.Count - 1 || ResourceList.Count == 0)
                        ResourcesElem.Add(pA.XElement);
                    else
                    {
                        var decendants = ResourcesElem.Descendants(ProjectXMLNamespace + "Resource");
                        XElement child = decendants.ElementAt(index);
                        child.AddBeforeSelf(pA.XElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectResource pA in e.OldItems)
                    pA.XElement.Remove();
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
                ResourcesElem.Elements(ProjectXMLNamespace + resElemName).Remove();
        }

        /// <summary>
        /// Pre-increment, so the returned UID is one above the highest used so far.
        /// </summary>
        private int GetNextUsableID()
        {
            return ++usedtaskid;
        }


        public ProjectTaskList Tasks
        {
            get { return _list; }
        }

        public ResourceList ResourceList
        {
            get { return _resList; }
        }

        /// <summary>
        /// Replaces all resources with those of the Gantt model. Clear first empties the XML
        /// resources through the Reset handler, and each new resource is then appended in model
        /// order.
        /// </summary>
        public void InitFrom(IGanttModel ganttModel)
        {
            ResourceList.Clear();
            foreach (IGanttResource ganttRes in ganttModel.GanttResources)
            {
                ProjectResource pR = CreateResource();
                pR.ID = GetResourceID(ganttRes.ResourceID);
                pR.ResourceName = ganttRes.ResourceName;
                ResourceList.Add(pR);
            }
        }

        /// <summary>
        /// Numeric IDs are used as they are; otherwise the resource gets the list count plus one,
        /// so with two resources already added a non-numeric ID becomes 3.
        /// </summary>
        private int GetResourceID(string idString)
        {
            int ret;
            if (int.TryParse(idString, out ret))
                return ret;
            return ResourceList.Count + 1;
        }

        /// <summary>
        /// Builds a task over a new, detached Task element, with start dates taken from the top
        /// task, one day of effort (which also sets Duration), a fresh UID and a creation stamp.
        /// The caller must add it to Tasks for its element to enter the document.
        /// </summary>
        public ProjectTask CreateTask()
        {
            if (tasksElem == null)
                throw new Exception("Project instance is not initialized with a proper XDocument.");
            XElement taskElem = new XElement(ProjectXMLNamespace + taskElemName);
            ProjectTask pTask = ConstructTask(taskElem, names, ProjectXMLNamespace, doc);
            pTask.TaskName = "New Task";
            pTask.StartDate = TopProjectTask.StartDate;
            pTask.Effort = TimeSpan.FromDays(1);
            pTask.ID = GetNextUsableID();
            pTask.PreferredStartTime = TopProjectTask.StartDate;
            pTask.SetDateDescendantValue("CreateDate", new DateTime(DateTime.Now.Ticks, DateTimeKind.Utc));
            pTask.SetDescendantValue("IsNull", "0");

            pTask.IsInit = true;
            return pTask;
        }

        /// <summary>
        /// Overridable so a subclass can return its own ProjectTask type; both the loader and
        /// CreateTask go through it. The base version uses the instance map and the static
        /// namespace rather than its parameters.
        /// </summary>
        protected virtual ProjectTask ConstructTask(XElement taskElem, XElementSubElementNames names, XNamespace projectXMLNamespace, XDocument doc)
        {
            return new ProjectTask(taskElem, this.names, ProjectXMLNamespace, doc, this);
        }

        /// <summary>
        /// Like CreateTask, returns a detached resource; adding it to ResourceList inserts its
        /// element.
        /// </summary>
        public ProjectResource CreateResource()
        {
            if (tasksElem == null)
                throw new Exception("Project instance is not initialized with a proper XDocument.");
            XElement resEl = new XElement(ProjectXMLNamespace + resElemName);
            ProjectResource res = new ProjectResource(resEl, ProjectXMLNamespace, doc);
            return res;
        }

        public ProjectAssignment CreateAssignment()
        {
            if (tasksElem == null)
                throw new Exception("Project instance is not initialized with a proper XDocument.");
            XElement resEl = new XElement(ProjectXMLNamespace + assgnElemName);
            ProjectAssignment pa = new ProjectAssignment(this, resEl, ProjectXMLNamespace, doc);
            return pa;
        }

        /// <summary>
        /// The top task's dates are validated before the document is written, so the saved file
        /// holds whatever that validation sets.
        /// </summary>
        public void SaveTo(Stream stream)
        {
            TopProjectTask.ValidateDates();
            doc.Save(stream);
        }

        /// <summary>
        /// XDocument.Load throws on input that is not well-formed XML; the constructor then needs a
        /// Project root with Tasks and Calendars children.
        /// </summary>
        public static Project FromStream(Stream stream)
        {
            XDocument doc = XDocument.Load(stream);
            if (doc == null)
                throw new Exception("The stream passed into FromStream does not contain an Xml Document.");

            Project project = new Project(doc);
            return project;
        }

        /// <summary>
        /// Reconciles the task's assignments with those parsed from its resource text. An existing
        /// assignment whose resource is no longer named is removed, one still named takes the new
        /// allocation units, and parsed ones with no existing match are added. The list handler
        /// carries these changes into the XML, and the task's work is then redistributed.
        /// </summary>
        internal void ValidateAssignmentEntries(ProjectTask pt)
        {
            ProjectAssignment[] existings = _assgnList.GetAssignmentByTaskID(pt.ID);
            AssignmentsList newLati = Utils.ConvertResourceTextToAssignments(pt, this);

            foreach (ProjectAssignment item in existings)
            {
                ProjectAssignment[] matches = newLati.GetAssignmentByResourceID(item.ResourceUID);
                if (matches.Length == 0)
                {
                    _assgnList.Remove(item);
                }
                else
                {
                    // Only the first match for a resource is used; removing it from the parsed
                    // list keeps it from being added again below.
                    ProjectAssignment newOne = matches[0];
                    item.AllocationUnits = newOne.AllocationUnits;
                    newLati.Remove(newOne);
                }
            }

            foreach (ProjectAssignment item in newLati)
            {
                _assgnList.Add(item);
            }

            UpdateAssignmentWorks(pt);
        }

        /// <summary>
        /// Spreads the task's remaining work over its assignments in proportion to their current
        /// remaining work, or evenly when any of them has none. Nothing changes when the totals
        /// already match, including a task with no assignments and zero work.
        /// </summary>
        internal void UpdateAssignmentWorks(ProjectTask pt)
        {
            TimeSpan ptWork = pt.RemainingWork;
            ProjectAssignment[] asgns = _assgnList.GetAssignmentByTaskID(pt.ID);
            TimeSpan asgnWork = TimeSpan.Zero;
            foreach (ProjectAssignment item in asgns)
            {
                // A single zero share switches to an even split, since proportions cannot be taken
                // from it.
                if (item.RemainingWork == TimeSpan.Zero)
                {
                    asgnWork = TimeSpan.Zero;
                    break;
                }
                asgnWork += item.RemainingWork;
            }

            if (asgnWork == ptWork)
                return;

            int i = 0;
            TimeSpan sum = TimeSpan.Zero;
            foreach (ProjectAssignment item in asgns)
            {
                i++;
                double percent = 1d / asgns.Length;
                if (asgnWork > TimeSpan.Zero)
                    percent = (double)item.RemainingWork.Ticks / (double)asgnWork.Ticks;

                // The last assignment takes what is left, so the shares add up exactly despite
                // tick truncation. Example: for a 10h task, shares of 2h and 3h become 4h and 6h;
                // with three assignments, one of them at zero, the first two get 3h20m each and
                // the last gets 10h minus their sum.
                if (i == asgns.Length)
                    item.RemainingWork = ptWork - sum;
                else
                    item.RemainingWork = TimeSpan.FromTicks((long)(ptWork.Ticks * percent));
                sum += item.RemainingWork;
            }
        }
    }
}

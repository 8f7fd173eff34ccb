/*
 * Builds a Gantt model from a bound collection of arbitrary objects, using WPF Binding objects to
 * read each item's ID, name, indent, times, effort, predecessors, progress, description and
 * resource assignments. The constructor first wraps the resource list, then walks the items in
 * order and nests each under a parent chosen from its indent level. Only after every activity
 * exists does it resolve predecessor strings into dependencies and, if asked, enforce their order.
 * Predecessor text such as "3FS+2" is parsed and rebuilt by a pair of static helpers that share
 * the lag unit factor. DataBoundActivitiesCollection keeps two-way ID maps of its children and
 * relays their resource-text conversion requests up to the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Keeps the bound source collection and all bindings after construction, so CreateNewActivity
    /// can wrap later items exactly as the constructor wrapped the first ones.
    /// </summary>
    public class DataBoundGanttModel : BaseGanttModel
    {
        /// <summary>
        /// Source of the activities; new items can be appended to it only when it implements IList.
        /// </summary>
        private IEnumerable _boundColl;
        /// <summary>
        /// Source objects for resources; when null, no resources are created.
        /// </summary>
        private IEnumerable _resList;

        #region Bindings

        protected Binding IDBinding { get; private set; }
        protected Binding NameBinding { get; private set; }
        protected Binding SortOrderBinding { get; private set; }
        protected Binding IndentLevelBinding { get; private set; }

        protected Binding StartTimeBinding { get; private set; }
        protected Binding PrefStartTimeBinding { get; private set; }
        protected Binding EffortBinding { get; private set; }
        protected Binding PredecessorBinding { get; private set; }
        protected Binding ProgressPercentBinding { get; private set; }
        protected Binding DescBinding { get; private set; }

        protected Binding ResourceNameBinding { get; private set; }
        protected Binding ResourceScheduleBinding { get; private set; }

        protected Binding ResourceIDBinding { get; private set; }
        protected Binding AssignedResourcesBinding { get; private set; }

        #endregion

        /// <summary>
        /// Null when the bound collection is not an IList, which makes CreateNewActivity with
        /// addToBoundList true throw NotSupportedException.
        /// </summary>
        private IList BoundCollAsList
        {
            get { return _boundColl as IList; }
        }

        /// <summary>
        /// The cast holds because CreateActivitiesCollection is overridden to return a
        /// DataBoundActivitiesCollection.
        /// </summary>
        public DataBoundActivitiesCollection DataBoundActivities
        {
            get { return (DataBoundActivitiesCollection)Activities; }
        }

        /// <summary>
        /// Represents the start date of the model if going forward, and end date if going backward.
        /// This date doesn't represent the Activity Start Date but rather the date of the beginning of the WorkWeek of the Project.
        /// </summary>
        public DateTime ProjectStartDate { get; set; }

        /// <summary>
        /// Represents the end date of the model if going forward, and start date if going backward.
        /// </summary>
        public DateTime ProjectEndDate { get; set; }

        /// <summary>
        /// Either from the ProjectStartDate to the ProjectEndDate.
        /// </summary>
        public ScheduleFrom ScheduleFrom { get; set; }

        /// <summary>
        /// IsBuildingModel is static, so one flag is shared by every model instance; it starts
        /// false.
        /// </summary>
        static DataBoundGanttModel()
        {
            IsBuildingModel = false;
        }

        /// <summary>
        /// Settings and bindings are stored before any item is read, because
        /// CreateNewDataBoundActivity reads the binding properties and the second pass reads
        /// EnforceDependencyConstraints and LagStringUnitsInHours.
        /// </summary>
        public DataBoundGanttModel(IEnumerable boundColl,
                            DateTime projectStartDate, DateTime projectEndDate, ScheduleFrom scheduleFrom,
                            bool validateDepSettings, bool enforceDependencies,
                            bool autoCalcParentTimes, bool adjustDurationForResources,
                            double lagStringUnitsInHours,
                            Binding idBinding, Binding sortOrderBinding, Binding nameBinding, Binding indentLevelBinding,
                            Binding startTimeBinding, Binding prefStartTimeBinding, Binding effortBinding,
                            Binding predecessorTaskIndexBinding, Binding progressPercentBinding,
                            Binding descriptionBinding,
                            IEnumerable resourcesList, Binding resourceNameBinding,
                            Binding resourceIDBinding, Binding resourceScheduleBinding, Binding assignedResourcesBinding,
                            CustomProgressCalculationCallback CustomProgressCalculation,
                            WorkTimeSchedule schedule)
            : base(schedule)
        {
            ScheduleFrom = scheduleFrom;
            ProjectStartDate = projectStartDate;
            ProjectEndDate = projectEndDate;
            this.ValidateDependencySetting = validateDepSettings;
            this.EnforceDependencyConstraints = enforceDependencies;
            this.AutoCalculateSummaryTaskTimes = autoCalcParentTimes;

            this._boundColl = boundColl;
            this._resList = resourcesList;

            this.AdjustDurationOnAssignment = adjustDurationForResources;
            this.LagStringUnitsInHours = lagStringUnitsInHours;
            this.CustomProgressCalculation = CustomProgressCalculation;

            // Ancestors of parentActivity, nearest on top; together with indentLevel it tracks the
            // nesting depth while items are read in order.
            Stack<DataBoundActivity> nextParentStack = new Stack<DataBoundActivity>();

            DataBoundActivity parentActivity = null;
            int indentLevel = 0;

            this.IDBinding = idBinding;
            this.NameBinding = nameBinding;
            this.SortOrderBinding = sortOrderBinding;
            this.IndentLevelBinding = indentLevelBinding;

            this.StartTimeBinding = startTimeBinding;
            this.PrefStartTimeBinding = prefStartTimeBinding;
            this.EffortBinding = effortBinding;
            this.PredecessorBinding = predecessorTaskIndexBinding;
            this.ProgressPercentBinding = progressPercentBinding;
            this.DescBinding = descriptionBinding;

            //Binding Resources
            this.ResourceNameBinding = resourceNameBinding;
            this.ResourceIDBinding = resourceIDBinding;
            this.ResourceScheduleBinding = resourceScheduleBinding;
            this.AssignedResourcesBinding = assignedResourcesBinding;

            // Subscribed before any activity is added, so resource text read while the activities
            // are built can be turned into assignments against GanttResources.
            this.DataBoundActivities.ConvertResourceListFromResourceString += new ConvertResourceListFromResourceStringHandler(DataBoundGanttModel_ConvertResourceListFromResourceString);

            // Predecessor IDs may refer to items later in the list, so activities with predecessor
            // text are queued here and resolved only after all activities exist.
            IList<DataBoundActivity> activitiesWithPreds = new List<DataBoundActivity>();

            using (DelayUpdates du = new DelayUpdates())
            {
                try
                {
                    // Raised inside try so the finally resets the shared flag even if an item
                    // throws, for example on a negative indent.
                    IsBuildingModel = true;

                    //Bind the Resources to the GanttResource Model. 
                    if (_resList != null)
                    {
                        // Resources are added before any activity so that resource names in
                        // activity data can be matched against GanttResources by the conversion
                        // handler.
                        foreach (object boundResObj in _resList)
                        {
                            //Wrap the bound object into a GanttResource object.
                            this.GanttResources.Add(new DataBoundGanttResource(boundResObj, resourceNameBinding, resourceIDBinding,
                                                                            resourceScheduleBinding));
                        }
                    }

                    //Let the Activities and their dependencies be built
                    foreach (object boundObj in _boundColl)
                    {
                        using (ValueBinder<int> indentBinder = new ValueBinder<int>(boundObj, indentLevelBinding))
                        {
                            //For the first item indentLevelString must be 0 or blank : to be processed as top level tasks for sure
                            int indentLevel_From_Data = indentBinder.Value;
                            if (indentLevel_From_Data < 0) throw new NotSupportedException("Specified Indent is < 0 and not supported.");

                            DataBoundActivity newActivity = CreateNewDataBoundActivity(boundObj);

                            //Set the newActivity ID before adding to parent
                            newActivity.TransferIDFromBoundToSelf();

                            // An indent of 0, or any indent on the first item, starts a new
                            // top-level task and resets the nesting state; a first item with
                            // indent 2 still becomes a root.
                            if (indentLevel_From_Data == 0 || parentActivity == null)
                            {
                                this.Activities.Add(newActivity);
                                // top level
                                // new parent node
                                parentActivity = newActivity;

                                indentLevel = 0;
                                nextParentStack.Clear();
                            }
                            else if (indentLevel_From_Data > indentLevel)
                            {
                                // A deeper indent nests exactly one level below the previous item,
                                // whatever the jump: indents 0 then 3 make the second item a child
                                // of the first at internal level 1.
                                parentActivity.ChildActivities.Add(newActivity);

                                nextParentStack.Push(parentActivity);
                                parentActivity = newActivity;
                                indentLevel++;
                            }
                            else
                            {
                                // A same or shallower indent pops the difference and attaches to
                                // the ancestor then on top. Trace: A(0), B(1), C(2) leave the
                                // stack as [A, B] with indentLevel 2; D(1) gives popCount 1, pops
                                // B, attaches D to A and sets indentLevel to 1. An equal indent
                                // pops nothing and attaches to the same ancestor.
                                int popCount = indentLevel - indentLevel_From_Data;
                                for (int popIndex = 1; popIndex <= popCount; popIndex++) nextParentStack.Pop();
                                DataBoundActivity dadParent = nextParentStack.Peek();

                                dadParent.ChildActivities.Add(newActivity);
                                // The new item becomes the candidate parent without being pushed;
                                // it is pushed only when a deeper item follows it.
                                parentActivity = newActivity;
                                indentLevel -= popCount;
                            }

                            newActivity.TransferDataFromBoundToSelf();

                            // Only activities that carry predecessor text are queued for the
                            // dependency pass.
                            if (!string.IsNullOrEmpty(newActivity.PredecessorIndexString))
                            {
                                activitiesWithPreds.Add(newActivity);
                            }
                        }
                    }
                }
                finally
                {
                    IsBuildingModel = false;
                }
            }

            // Second pass in its own scope, with the flag raised again, so every predecessor ID is
            // looked up against the fully built activity tree.
            using (DelayUpdates du = new DelayUpdates())
            {
                try
                {
                    IsBuildingModel = true;

                    //Build the dependencies.
                    foreach (DataBoundActivity activity in activitiesWithPreds)
                    {
                        ProcessPredecessorsAndAddDependencies(activity);
                    }

                    if (EnforceDependencyConstraints)
                    {
                        // Activities are visited in the order OrderedDependencyList yields them,
                        // and each one has EnsureActivityOrder applied to its incoming
                        // dependencies.
                        OrderedDependencyList orderedDependencies = new OrderedDependencyList(this.Dependencies);
                        //Ensure Dependency Orders.
                        foreach (IActivity activity in orderedDependencies)
                        {
                            ApplyDependencyConstraints(activity);
                        }
                    }
                }
                finally
                {
                    IsBuildingModel = false;
                }
            }



        }


        /// <summary>
        /// Calls EnsureActivityOrder on every dependency that leads into the activity; dependencies
        /// leading out of it are not touched here.
        /// </summary>
        public void ApplyDependencyConstraints(IActivity activity)
        {
            IList<IActivityDependency> deps = Dependencies.GetPredecessors(activity);

            foreach (IActivityDependency dep in deps)
            {
                dep.EnsureActivityOrder();
            }
        }


        //A global flag to signal the model is building. Helpful in avoiding error messages from ValueConverters like SortOrderToBrushConverter and
        //similar, which otherwise generate errors when passing in -1 as values.
        public static bool IsBuildingModel
        {
            get;
            set;
        }

        /// <summary>
        /// Virtual so a subclass can supply a DataBoundActivity subtype; the constructor and
        /// CreateNewActivity both create activities through this method, always with the model's
        /// stored bindings.
        /// </summary>
        protected virtual DataBoundActivity CreateNewDataBoundActivity(object boundObj)
        {
            return new DataBoundActivity(this,
                                        boundObj, 
                                        IDBinding, SortOrderBinding, NameBinding, 
                                        IndentLevelBinding, StartTimeBinding, 
                                        PrefStartTimeBinding, EffortBinding, PredecessorBinding, ProgressPercentBinding,
                                        DescBinding, AssignedResourcesBinding);
        }

        /// <summary>
        /// Handles conversion requests relayed from the activities collection. In the forward
        /// direction the assignment list is cleared and refilled from the resource text, matched
        /// against GanttResources. With ConvertBack set, the text is rebuilt from the current
        /// assignments.
        /// </summary>
        private void DataBoundGanttModel_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
        {
            if (!args.ConvertBack)
            {
                args.Assignments.Clear();
                ConverterUtils.ConvertResourceTextToAssignments(args.ResourceText, GanttResources, args.Assignments);
            }
            else
            {
                args.ResourceText = ConverterUtils.GetResourcesText(args.Assignments,  true);
            }
        }

        /// <summary>
        /// Turns the activity's predecessor text into dependencies. Parse errors are ignored here:
        /// entries that parsed are still used, IDs with no matching activity are skipped, and
        /// CanAddNewDependency can refuse each one.
        /// </summary>
        private void ProcessPredecessorsAndAddDependencies(DataBoundActivity newActivity)
        {
            if (!string.IsNullOrEmpty(newActivity.PredecessorIndexString))
            {
                int[] preds;
                DependencyType[] depTypes;
                TimeSpan[] lags;
                string ignore;

                ProcessPredecessorString(newActivity.PredecessorIndexString, LagStringUnitsInHours, 
                                                out preds, out depTypes, out lags, out ignore );

                for (int index = 0; index < preds.Length; index++)
                {
                    
                    IActivity predAct = this[preds[index]];

                    if (predAct != null && CanAddNewDependency(predAct, newActivity))
                    {
                        CreateNewDependencyInternal(predAct, newActivity, depTypes[index], lags[index], true);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the predecessor string, taking into account the LagStringUnitsInHours, and verifies that
        /// every activity ID referred to in it exists in the model.
        /// </summary>
        public bool ValidatePredecessorString(string predIndexString, IActivity editedActivity, out string errorMessage)
        {
            // An empty or null predecessor string counts as valid, returning true with an empty
            // message; any parse error returns false with the accumulated message.
            errorMessage = string.Empty;

            if (!string.IsNullOrEmpty(predIndexString))
            {
                int[] preds;
                DependencyType[] depTypes;
                TimeSpan[] lags;
                ProcessPredecessorString(predIndexString, LagStringUnitsInHours, out preds, out depTypes, out lags, out errorMessage);

                if (!string.IsNullOrEmpty(errorMessage)) return false;

                // Only the first unknown ID is reported, because the method returns as soon as it
                // finds one.
                for (int index = 0; index < preds.Length; index++)
                {
                    IActivity predAct = this[preds[index]];
                    
                    if (predAct == null)
                    {
                        errorMessage = preds[index] + " is not a valid Activity ID";
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the lagStringUnitsInHours parameter.
        /// Example of a good string:
        /// 1, 2SS, 3FS+8.2, 4FF-5
        /// </summary>
        public static void ProcessPredecessorString(string predString, double lagStringUnitsInHours, 
                        out int[] predIDs, out DependencyType[] depTypes, out TimeSpan[] lags, out string errorMessage )
        {
            // Each comma-separated entry is an ID, an optional two-letter type suffix and an
            // optional signed lag. With lagStringUnitsInHours 8, "3FS+8.2" yields ID 3,
            // FinishToStart and a lag of 65.6 hours, and "4FF-5" yields ID 4, FinishToFinish and
            // -40 hours. Errors are appended to errorMessage and parsing continues with the next
            // entry.
            errorMessage = string.Empty;
            IList<int> tmpPredIDs = new List<int>();
            IList<DependencyType> tmpDepTypes = new List<DependencyType>();
            IList<TimeSpan> tmpLags = new List<TimeSpan>();

            if (!string.IsNullOrEmpty(predString))
            {
                

                string[] preds = predString.Split(',');
                foreach (string pred in preds)
                {
                    string singlePred = pred.Trim();
                    // Empty entries, such as the one after a trailing comma in "1,2,", are skipped
                    // without an error.
                    if (singlePred.Length == 0) continue;

                    string[] predSplit = null;
                    bool implicitPlus = true;

                    // A '-' anywhere makes minus the lag separator and marks the lag negative;
                    // otherwise '+' is the separator. With neither sign, the whole entry is the ID
                    // part.
                    if (singlePred.Contains('-'))
                    {
                        predSplit = singlePred.Split('-');
                        implicitPlus = false;
                    }
                    else predSplit = singlePred.Split('+');

                    int depID = -1;
                    DependencyType depType = DependencyType.FinishToStart;
                    TimeSpan lag = TimeSpan.Zero;

                    //Eg. 5
                    string predID = predSplit[0].Trim();
                    // A plain number such as "5" means FinishToStart with no suffix. Otherwise the
                    // last two characters are taken as the type, so "10SS" gives ID 10 and "SS".
                    if (!int.TryParse(predID, out depID))
                    {
                        // A single non-numeric character cannot hold a two-letter suffix, so the
                        // entry is reported and dropped.
                        if (predID.Length < 2)
                        {
                            errorMessage += string.Format("Unexpected string encountered: {0}. (Valid examples: 10, 10SS, 5FS, etc.)", predID);
                            continue;
                        }

                        depID = -1;
                        //Check for FS, SS, etc
                        string depTypeString = predID.Substring(predID.Length - 2, 2);
                        predID = predID.Substring(0, predID.Length - 2);

                        // If the part before the suffix is not a number, depID is -1 and the entry
                        // is dropped below.
                        if (!int.TryParse(predID, out depID))
                        {
                            depID = -1;
                            errorMessage += predID + " is not a valid ID (number).";

                            
                        }

                        //See if it converts to a valid dep type
                        if (depID != -1 && !TryParse(depTypeString, out depType))
                        {
                            // An unknown suffix is reported, but the entry is still kept with the
                            // FinishToStart value TryParse returns; "3XX" yields ID 3 as
                            // FinishToStart plus an error.
                            errorMessage += depTypeString + " is not a valid Dependency Type";
                        }
                    }

                    // Entries without a usable ID are dropped here.
                    if (depID != -1)
                    {

                        if (predSplit.Length > 1)
                        {
                            //Eg. 5FS+3
                            double lagInUnits = 0;
                            // Lag text is parsed with the invariant culture, so the decimal
                            // separator is always '.'. On failure lagInUnits is 0, and a zero lag
                            // is kept alongside the error.
                            if (!double.TryParse(predSplit[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lagInUnits))
                            {
                                errorMessage += predSplit[1].Trim() + " is not a valid lag string. Specify a valid number.";
                            }

                            //Convert lag to TimeSpan
                            lag = TimeSpan.FromHours(lagInUnits * lagStringUnitsInHours);
                            // The lag number counts units of lagStringUnitsInHours hours and is
                            // negated for '-': "2-1.5" with units of 8 gives ID 2, FinishToStart
                            // and -12 hours.
                            if (!implicitPlus) lag = -lag;
                        }

                        // Only the first entry for an ID is kept, so "3SS, 3FF+1" keeps 3 as
                        // StartToStart with zero lag.
                        if (tmpPredIDs.IndexOf(depID) == -1)                 
                        { 
                            
                            //No duplicates
                            tmpPredIDs.Add(depID);
                            tmpDepTypes.Add(depType);
                            tmpLags.Add(lag);
                        }
                    }


                }
            }

            // The three arrays are parallel and of equal length; index i in each describes the
            // same predecessor.
            predIDs = new int[tmpPredIDs.Count];
            tmpPredIDs.CopyTo(predIDs, 0);

            depTypes = new DependencyType[tmpDepTypes.Count];
            tmpDepTypes.CopyTo(depTypes, 0);

            lags = new TimeSpan[tmpLags.Count];
            tmpLags.CopyTo(lags,0);

        }

        /// <summary>
        /// Inverse of ProcessPredecessorString. Each dependency becomes its source activity's ID, a
        /// suffix for every type except FinishToStart, and a signed lag in lagStringUnitsInHours
        /// units, joined by commas. From ID 3, StartToStart, with a 16-hour lag and units of 8, the
        /// result is "3SS+2", which parses back to the same ID, type and lag.
        /// </summary>
        internal static string ConstructPredecessorString(IList<IActivityDependency> dependencies, double lagStringUnitsInHours)
        {
            string output = string.Empty;

            if (dependencies != null)
            {
                foreach (IActivityDependency dep in dependencies)
                {
                    IActivity from = dep.FromActivity;

                    string depString = from.ID.ToString();

                    switch (dep.Type)
                    {
                        case DependencyType.FinishToFinish: depString += "FF"; break;
                        case DependencyType.StartToFinish: depString += "SF"; break;
                        case DependencyType.StartToStart: depString += "SS"; break;
                    }

                    if (dep.Lag > TimeSpan.Zero)
                    {
                        depString += "+" + (dep.Lag.TotalHours/lagStringUnitsInHours).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (dep.Lag < TimeSpan.Zero)
                    {
                        // The negated quotient is positive, so the text reads like "4FF-5" and
                        // parses back to a negative lag; the invariant culture matches the parser.
                        depString += "-" + (-(dep.Lag.TotalHours/lagStringUnitsInHours)).ToString(CultureInfo.InvariantCulture);
                    }

                    output += depString;
                    output += ",";
                }
            }
            
            // Drops the comma after the last entry; a null or empty list gives an empty string.
            return output.TrimEnd(',');
        }

        /// <summary>
        /// Matches the two-letter suffix without regard to case; unknown text returns false with
        /// FinishToStart as the out value.
        /// </summary>
        private static bool TryParse(string depType, out DependencyType matchingType)
        {
            depType = depType.ToLower();

            switch (depType)
            {
                case "ss":
                    {
                        matchingType = DependencyType.StartToStart;
                        return true;
                    }

                case "sf":
                    {
                        matchingType = DependencyType.StartToFinish;
                        return true;
                    }

                case "fs":
                    {
                        matchingType = DependencyType.FinishToStart;
                        return true;
                    }

                case "ff":
                    {
                        matchingType = DependencyType.FinishToFinish;
                        return true;
                    }

            }

            matchingType = DependencyType.FinishToStart;
            return false;
        }

        /// <summary>
        /// Supplies the model's top-level collection, which has no parent activity.
        /// </summary>
        protected override ActivitiesCollection CreateActivitiesCollection()
        {
            return new DataBoundActivitiesCollection(null, this);
        }

        /// <summary>
        /// Reads an int at the given property path through StringToIntConverter.
        /// </summary>
        private int GetIndent(object boundObject, string path)
        {
            return boundObject.GetValue<int>(path, new StringToIntConverter());
        }

        public override IActivity CreateNewActivity(object boundObject)
        {
            return CreateNewActivity(boundObject, true);
        }

        /// <summary>
        /// Order matters here. The item is appended to the bound list first, which requires an
        /// IList source. The ID is set before the activity is added, so the collection indexes it
        /// under that ID. The sort order from GetNewSortOrder replaces the value copied from the
        /// bound data, and dependencies are built last, once the activity is in the model. New
        /// activities are always added at top level.
        /// </summary>
        public override IActivity CreateNewActivity(object boundObject, bool addToBoundList)
        {
            if (addToBoundList)
            {
                if (BoundCollAsList != null)
                {
                    IList boundList = BoundCollAsList;
                    boundList.Add(boundObject);
                }
                else throw new NotSupportedException("The bound ItemsSource should be of type IList to be able to add the new item into it.");
            }
            int newSortOrder = GetNewSortOrder();

            DataBoundActivity dataBoundActivity = CreateNewDataBoundActivity(boundObject);

            dataBoundActivity.TransferIDFromBoundToSelf();
            Activities.Add(dataBoundActivity);
            dataBoundActivity.TransferDataFromBoundToSelf();     

            dataBoundActivity.SortOrder = newSortOrder;

            OnNewActivityAdded(new NewActivityAddedEventArgs(dataBoundActivity, null, -1));

           

            ProcessPredecessorsAndAddDependencies(dataBoundActivity);

            return dataBoundActivity;
        }

        /// <summary>
        /// The base creates the dependency first; the resulting object is then handed to the target
        /// activity's OnAddedPredecessorDependency.
        /// </summary>
        public override IActivityDependency CreateNewDependency(IActivity from, IActivity to, DependencyType type, TimeSpan lag)
        {
            IActivityDependency dep = base.CreateNewDependency(from, to, type, lag);
            to.OnAddedPredecessorDependency(dep);
            //Update the Predecessor String on the to activity.
     
            return dep;
        }

    }

    /// <summary>
    /// Activity collection that also indexes its children by ID in both directions and relays their
    /// resource-text conversion requests through its own event.
    /// </summary>
    public class DataBoundActivitiesCollection : ActivitiesCollection
    {
        public DataBoundActivitiesCollection(IActivity parent, IGanttModel model) : base(parent, model)
        {
        }

        /// <summary>
        /// _activityByID and _idByActivity are kept as inverses: each recorded child appears in
        /// both, under the ID it had when last recorded.
        /// </summary>
        private Dictionary<int, IActivity> _activityByID = new Dictionary<int, IActivity>();

        private Dictionary<IActivity, int> _idByActivity = new Dictionary<IActivity, int>();

        protected override void OnChildPropertyChanged(IActivity child, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnChildPropertyChanged(child, e);

            // On an ID change the old entries are removed and the new ID is recorded. Another
            // child that already held the new ID is replaced in _activityByID by this one.
            if (e.PropertyName == "ID")
            {
                if (_idByActivity.ContainsKey(child))
                {
                    //Remove Old Value
                    int oldID = _idByActivity[child];
                    _activityByID.Remove(oldID);
                    _idByActivity.Remove(child);
                }

                //Set New Value
                _activityByID[child.ID] = child;
                _idByActivity[child] = child.ID;
            }
        }

        /// <summary>
        /// Children are handled as DataBoundActivity. Each child takes this collection's
        /// IndentLevel, and its ID is recorded in both maps, replacing any earlier entry with the
        /// same ID.
        /// </summary>
        protected override void SubscribeToChildEvents(IActivity activity)
        {
            DataBoundActivity dataBoundActivity = activity as DataBoundActivity;
            dataBoundActivity.ConvertResourceListFromResourceString += new ConvertResourceListFromResourceStringHandler(dbActivity_ConvertResourceListFromResourceString);
            dataBoundActivity.IndentLevel = IndentLevel;
            base.SubscribeToChildEvents(activity);
            _activityByID[activity.ID] = activity;
            _idByActivity[activity] = activity.ID;
        }

        void dbActivity_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
        {
            OnConvertResourceListFromResourceString(args);
        }

        protected override void UnsubscribeToChildEvents(IActivity activity)
        {
            DataBoundActivity dataBoundActivity = activity as DataBoundActivity;
            dataBoundActivity.ConvertResourceListFromResourceString -= new ConvertResourceListFromResourceStringHandler(dbActivity_ConvertResourceListFromResourceString);
            base.UnsubscribeToChildEvents(activity);
            int oldID;
            IActivity mapped;
            // The ID entry is removed only if it still points to this activity, so a different
            // activity that later took the same ID stays findable.
            if (_idByActivity.TryGetValue(activity, out oldID))
            {
                _idByActivity.Remove(activity);
                if (_activityByID.TryGetValue(oldID, out mapped) && mapped == activity) _activityByID.Remove(oldID);
            }
        }

        /// <summary>
        /// Re-raises a child's request with this collection as the sender; with no subscriber, the
        /// args are left unchanged.
        /// </summary>
        internal void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args)
        {
            if (ConvertResourceListFromResourceString != null)
            {
                ConvertResourceListFromResourceString(this, args);
            }
        }

        internal event ConvertResourceListFromResourceStringHandler ConvertResourceListFromResourceString;

        private int _indentLevel;
        /// <summary>
        /// Represents the indent of the parent activity. All child activities get this as their indent automatically
        /// </summary>
        protected internal int IndentLevel
        {
            get {return _indentLevel;}
            // A new value raises a property change and is assigned to every child in this
            // collection; setting the same value does nothing.
            set
            {
                if (_indentLevel != value)
                {
                    _indentLevel = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IndentLevel"));

                    // Sync the indent levels of this activity's child collection
                    foreach (var childActivity in this)
                    {
                        DataBoundActivity t = (DataBoundActivity)childActivity;
                        t.IndentLevel = value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no child is recorded under the ID.
        /// </summary>
        public IActivity GetActivityById(int id)
        {
            if (_activityByID.ContainsKey(id)) return _activityByID[id];
            else return null;
        }

        /// <summary>
        /// Returns -1 for an activity that is not recorded in this collection.
        /// </summary>
        public int GetIdByActivity(IActivity child)
        {
            if (_idByActivity.ContainsKey(child)) return _idByActivity[child];
            else return -1;
        }


    }

}

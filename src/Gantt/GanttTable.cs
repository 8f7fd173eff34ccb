/*
 * Extends the Gantt task grid with a row-header context menu, read-only switches for editable
 * cells, localized column headers and drag-and-drop row moves. Menu clicks either raise AddTasks,
 * DeleteTasks and ShowTaskInfo for the host, or call Indent and Outdent on the GanttControl
 * ancestor found up the visual tree. A committed start or end time edit is captured in
 * OnCellEditEnding into a shared field and reported to that control in OnCellEditEnded, so the two
 * overrides depend on running in that order. Row moves go through GanttControl.MoveRows first,
 * then reorder the flat activity list bound as ItemsSource. When SyncRowBackgrounds is on, each
 * row's background and selection fill are bound onto its activity view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttTable : GanttTableBase, IGanttTable, IGanttTableBase
    {
        #region Variables and Properties

        private GanttControl _gcontrol;
        /// <summary>
        /// The ancestor lookup is cached on the first non-null result; while the table has no
        /// GanttControl ancestor this returns null and searches again on the next access.
        /// </summary>
        protected GanttControl GanttControl
        {
            get
            {
                if (_gcontrol == null)
                {
                    _gcontrol = this.FindAncestor<GanttControl>();
                }
                return _gcontrol;
            }
        }

        #region Row header menu item variables
        /// <summary>
        /// Kept as fields so DestroyRowContextMenu can unhook the Click handlers and
        /// OnBeforeRowHeaderCMOpen can hide items of the menu built last.
        /// </summary>
        private MenuItem newTaskItem;
        private MenuItem delTaskItem;
        private Separator separator1;
        private MenuItem taskInfoItem;
        private Separator separator2;
        private MenuItem indentItem;
        private MenuItem outdentItem;
        #endregion


        public GanttResourcesCollection GanttResources
        {
            get { return (GanttResourcesCollection)GetValue(GanttResourcesProperty); }
            set { SetValue(GanttResourcesProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether dependency lines are read-only
        /// </summary>
        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the effort is read-only
        /// </summary>
        public bool IsEffortReadOnly
        {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the progress percent is read-only
        /// </summary>
        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the start times are read-only
        /// </summary>
        public bool IsStartTimesReadOnly
        {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }

        #endregion


        public GanttTable()
        {
            this.EnableDropAsChild = false;
        }


        /// <summary>
        /// Updates localized strings according to current the UICulture
        /// </summary>
        public override void UpdateLocalizedStrings()
        {
            // Headers are plain values set from LocalizedStrings, so they must be reassigned on a
            // culture change; this needs the column fields that OnApplyTemplate fills.
            UpdateColHeadersText();

            base.UpdateLocalizedStrings();
        }



        #region Row Header Context Menu Methods

        /// <summary>
        /// Creates the row header's context menu
        /// </summary>
        /// <returns></returns>
        protected override ContextMenu CreateRowContextMenu()
        {
            // Builds the items in a fixed order: new, delete, separator, info, separator, indent,
            // outdent; which of them show is decided each time the menu opens.
            ContextMenu templateContextMenu = new ContextMenu();

            //New Task
            newTaskItem = new MenuItem() { Header = LocalizedStrings.GetLocalizedString("NewTaskString") };
            templateContextMenu.Items.Add(newTaskItem);
            newTaskItem.Click += newTaskItem_Click;

            //Delete Task
            delTaskItem = new MenuItem() { Header = LocalizedStrings.GetLocalizedString("DeleteTaskString") };
            templateContextMenu.Items.Add(delTaskItem);
            delTaskItem.Click += delTaskItem_Click;

            separator1 = new Separator();
            templateContextMenu.Items.Add(separator1);

            taskInfoItem = new MenuItem() { Header = LocalizedStrings.GetLocalizedString("TaskInformationString") };
            templateContextMenu.Items.Add(taskInfoItem);
            taskInfoItem.Click += taskInfoItem_Click;

            separator2 = new Separator();
            templateContextMenu.Items.Add(separator2);

            //Indent
            indentItem = new MenuItem() { Header = LocalizedStrings.GetLocalizedString("IndentString") };
            templateContextMenu.Items.Add(indentItem);
            indentItem.Click += indentItem_Click;

            //Outdent
            outdentItem = new MenuItem() { Header = LocalizedStrings.GetLocalizedString("OutdentString") };
            templateContextMenu.Items.Add(outdentItem);
            outdentItem.Click += outdentItem_Click;

            return templateContextMenu;
        }

        /// <summary>
        /// Destroys the row header's context menu
        /// </summary>
        protected override void DestroyRowContextMenu()
        {
            // Each item is checked for null because this can run before CreateRowContextMenu has
            // built the menu; only the handlers are removed, the items stay in their fields.
            if (newTaskItem != null)
                newTaskItem.Click -= newTaskItem_Click;
            if (delTaskItem != null)
                delTaskItem.Click -= delTaskItem_Click;
            if (taskInfoItem != null)
                taskInfoItem.Click -= taskInfoItem_Click;
            if (indentItem != null)
                indentItem.Click -= indentItem_Click;
            if (outdentItem != null)
                outdentItem.Click -= outdentItem_Click;
        }

        void indentItem_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first so the loop does not enumerate SelectedItems while
            // Indent changes the rows.
            List<IActivityView> selectedItems = new List<IActivityView>();
            foreach (IActivityView t in this.SelectedItems)
                selectedItems.Add(t);
            //Indent all selected tasks
            foreach (IActivityView actView in selectedItems)
                this.GanttControl.Indent(actView);
        }

        void outdentItem_Click(object sender, RoutedEventArgs e)
        {
            // Same snapshot as for indenting, so Outdent can change rows while the loop runs over
            // a fixed list.
            List<IActivityView> selectedItems = new List<IActivityView>();
            foreach (IActivityView t in this.SelectedItems)
                selectedItems.Add(t);
            //Outdent all selected tasks
            foreach (IActivityView actView in selectedItems)
                this.GanttControl.Outdent(actView);
        }

        /// <summary>
        /// Occurs when [add task] is clicked.
        /// </summary>
        public event EventHandler AddTasks;

        void newTaskItem_Click(object sender, RoutedEventArgs e)
        {
            // The item only raises the event; the host decides what to add, and the item is hidden
            // when nobody subscribes.
            if (AddTasks != null)
                AddTasks(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [delete task] is clicked.
        /// </summary>
        public event EventHandler DeleteTasks;

        void delTaskItem_Click(object sender, RoutedEventArgs e)
        {
            // Deleting is left entirely to DeleteTasks subscribers; with none, the item is hidden
            // when the menu opens.
            if (DeleteTasks != null)
                DeleteTasks(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [task information] is clicked.
        /// </summary>
        public event EventHandler ShowTaskInfo;

        void taskInfoItem_Click(object sender, RoutedEventArgs e)
        {
            // Raises ShowTaskInfo with empty arguments; the handler finds the task from the
            // table's own selection if it needs one.
            if (ShowTaskInfo != null)
                ShowTaskInfo(this, EventArgs.Empty);
        }

        /// <summary>
        /// When overriden in a derived class, indicates that the context menu will open, allowing modifications of its items
        /// </summary>
        protected override void OnBeforeRowHeaderCMOpen()
        {
            // Host-driven items are collapsed when their event has no subscribers, and the first
            // separator only when both items above it are gone.
            if (AddTasks == null)
                newTaskItem.Visibility = Visibility.Collapsed;
            if (DeleteTasks == null)
                delTaskItem.Visibility = Visibility.Collapsed;
            if (AddTasks == null && DeleteTasks == null)
                separator1.Visibility = Visibility.Collapsed;

            // Indent and outdent show only when neither IsStartTimesReadOnly nor the grid's
            // IsReadOnly is set, and are shown again once both are cleared.
            indentItem.Visibility = IsStartTimesReadOnly || IsReadOnly ? Visibility.Collapsed : Visibility.Visible;
            outdentItem.Visibility = IsStartTimesReadOnly || IsReadOnly ? Visibility.Collapsed : Visibility.Visible;

            // Without a ShowTaskInfo subscriber both the info item and the separator below it are
            // hidden.
            if (ShowTaskInfo == null)
            {
                taskInfoItem.Visibility = Visibility.Collapsed;
                separator2.Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Looks the control up directly instead of through the cached property; without a
            // GanttControl ancestor the notification is skipped.
            GanttControl ganttControl = this.FindAncestor<GanttControl>();
            if (ganttControl != null)
                ganttControl.NotifyGanttTableLoad(this);

        }
        #endregion


        #region Editable time cells
        private string _startTimeColumn = string.Empty;
        /// <summary>
        /// A null or empty custom text falls back to the localized string on every read, so a
        /// culture change is picked up by the next header update.
        /// </summary>
        public string StartTimeColumnHeaderText
        {
            get
            {
                if (string.IsNullOrEmpty(this._startTimeColumn))
                    return LocalizedStrings.GetLocalizedString("StartTimeString");
                else
                    return this._startTimeColumn;
            }
            set
            {
                // Setting the text does not touch the header; it takes effect at the next
                // UpdateColHeadersText, and the edit handlers compare headers with this getter, so
                // both must agree.
                this._startTimeColumn = value;
            }
        }
        private string _endTimeColumn = string.Empty;
        public string EndTimeColumnHeaderText
        {
            get
            {
                // Same fallback as the start column: empty or null text reads as the localized end
                // time string.
                if (string.IsNullOrEmpty(this._endTimeColumn))
                    return LocalizedStrings.GetLocalizedString("EndTimeString");
                else
                    return this._endTimeColumn;
            }
            set
            {
                this._endTimeColumn = value;
            }
        }


        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            // The cells follow the same switches as the chart's bars: the start follows
            // IsStartTimesReadOnly, the end and effort IsEffortReadOnly, the progress
            // IsProgressPercentReadOnly. A refused edit is not passed on to BeginningEdit.
            if ((e.Column == this.startCol && IsStartTimesReadOnly) || ((e.Column == this.endCol || e.Column == this.effortCol) && IsEffortReadOnly)
                || (e.Column == this.progCol && IsProgressPercentReadOnly))
            {
                e.Cancel = true;
                return;
            }

            base.OnBeginningEdit(e);
        }

        /// <summary>
        /// Carries the picked time from OnCellEditEnding to OnCellEditEnded; DateTime.MinValue
        /// means no time was captured for the current edit.
        /// </summary>
        private DateTime editedTime = DateTime.MinValue;
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);

            // Reset on every edit end so a time left from an earlier edit is not reported for this
            // one.
            editedTime = DateTime.MinValue;

            if (e.EditAction == DataGridEditAction.Commit)
            {
                // Time columns are recognised by header text, which UpdateColHeadersText set from
                // the same getters.
                if (e.Column.Header.ToString() == StartTimeColumnHeaderText || e.Column.Header.ToString() == EndTimeColumnHeaderText)
                {
                    IActivity activity = ((IActivityView)e.Row.DataContext).Activity;
                    // A DateTimePicker gives its date and time; a DatePicker without a date falls
                    // back to today's midnight ticks marked with Kind Utc.
                    if (e.EditingElement is DateTimePicker)
                        editedTime = ((DateTimePicker)e.EditingElement).SelectedDateTime;
                    else if (e.EditingElement is DatePicker)
                        editedTime = ((DatePicker)e.EditingElement).SelectedDate.HasValue ? ((DatePicker)e.EditingElement).SelectedDate.Value : new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
                }

                // Only the start time is written onto the activity here; an end time is only
                // passed on to the GanttControl in OnCellEditEnded.
                if (e.Column.Header.ToString() == StartTimeColumnHeaderText && editedTime != DateTime.MinValue)
                {
                    IActivity activity = ((IActivityView)e.Row.DataContext).Activity;
                    activity.PreferredStartTime = editedTime;
                }
            }
        }

        protected override void OnCellEditEnded(DataGridCellEditEndedEventArgs e)
        {
            base.OnCellEditEnded(e);

            // Reports after the base has finished the edit: a start edit as StartTimeChanged, an
            // end edit as DurationResized, each with the picked time.
            if (e.EditAction == DataGridEditAction.Commit && editedTime != DateTime.MinValue)
            {
                if (e.Column.Header.ToString() == StartTimeColumnHeaderText)
                    this.GanttControl.RaiseActivityTimeChanged((e.Row.DataContext as IActivityView).Activity, ActivityTimeChangeType.StartTimeChanged, editedTime);
                else if (e.Column.Header.ToString() == EndTimeColumnHeaderText)
                    this.GanttControl.RaiseActivityTimeChanged((e.Row.DataContext as IActivityView).Activity, ActivityTimeChangeType.DurationResized, editedTime);
            }
        }
        #endregion


        #region Column Headers

        /// <summary>
        /// Filled by position in OnApplyTemplate and used by header updates and OnBeginningEdit to
        /// tell the columns apart.
        /// </summary>
        DataGridColumn idCol, nameCol, startCol, endCol, effortCol, progCol, resCol, predCol;
        public override void OnApplyTemplate()
        {
            // Assumes at least eight columns in the order ID, name, start, end, effort, progress,
            // resources, predecessors; fewer make the indexer throw ArgumentOutOfRangeException.
            this.idCol = this.Columns[0];
            this.nameCol = this.Columns[1];
            this.startCol = this.Columns[2];
            this.endCol = this.Columns[3];
            this.effortCol = this.Columns[4];
            this.progCol = this.Columns[5];
            this.resCol = this.Columns[6];
            this.predCol = this.Columns[7];

            this.UpdateColHeadersText();

            // The GanttControl is told only after the column fields and headers are set.
            GanttControl ganttControl = this.FindAncestor<GanttControl>();
            if (ganttControl != null)
                ganttControl.NotifyGanttTableTemplateApplied(this);

            base.OnApplyTemplate();
        }

        private void UpdateColHeadersText()
        {
            this.idCol.Header = LocalizedStrings.GetLocalizedString("IDString");
            this.nameCol.Header = LocalizedStrings.GetLocalizedString("NameString");
            this.startCol.Header = StartTimeColumnHeaderText;
            this.endCol.Header = EndTimeColumnHeaderText;
            this.effortCol.Header = LocalizedStrings.GetLocalizedString("EffortString");
            // The progress header gets a percent sign appended, e.g. a localized word Progress
            // becomes "Progress %".
            this.progCol.Header = String.Format("{0} %", LocalizedStrings.GetLocalizedString("ProgressString"));
            this.resCol.Header = LocalizedStrings.GetLocalizedString("ResourcesString");
            this.predCol.Header = LocalizedStrings.GetLocalizedString("PredecessorsString");
        }

        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            DataGridRow dgr = e.Row;

            // Binds to the row's data item, so rows whose IsParent is true show bold through the
            // converter.
            Binding b = new Binding("IsParent");
            b.Converter = new BoolToBoldConverter();
            dgr.SetBinding(DataGridRow.FontWeightProperty, b);

            // A row that already contains its frozen grid is bound at once; one that does not yet
            // waits for Loaded, when its visuals exist.
            if (this.GanttBase.SyncRowBackgrounds)
            {
                if (dgr.GetChild<DataGridFrozenGrid>(false) == null)
                {
                    dgr.Loaded += row_Loaded;
                }
                else
                {
                    SetupBackgroundBindings(dgr);
                }
            }

            base.OnLoadingRow(e);
        }

        protected override void OnUnloadingRow(DataGridRowEventArgs e)
        {
            DataGridRow dgr = e.Row;

            // Clearing the three values removes the bindings made in SetupBackgroundBindings, so
            // the activity view stops following this row once it is unloaded; the Loaded handler
            // is removed whether or not it was added.
            GanttActivityView gav = dgr.DataContext as GanttActivityView;
            gav.ClearValue(GanttActivityView.BackgroundProperty);
            gav.ClearValue(GanttActivityView.SelectionFillProperty);
            gav.ClearValue(GanttActivityView.SelectionFillOpacityProperty);
            dgr.Loaded -= row_Loaded;

            base.OnUnloadingRow(e);
        }

        
        private void row_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridRow dgr = sender as DataGridRow;
            SetupBackgroundBindings(dgr);
        }

        private void SetupBackgroundBindings(DataGridRow row)
        {
            // Collapsed rows are left without background bindings.
            if (row.Visibility == Visibility.Collapsed)
                return;

            GanttActivityView activityView = row.DataContext as GanttActivityView;
            // Background comes from the row's frozen grid, selection fill and opacity from a
            // Rectangle found inside that grid.
            DataGridFrozenGrid dfg = row.GetChild<DataGridFrozenGrid>(false);
            Rectangle backRect = dfg.GetChild<Rectangle>(false);

            // Each binding reads from the row's visuals and writes onto the activity view's own
            // properties, so the view follows the row's current colours.
            Binding b = new Binding("Background");
            b.Source = dfg;
            activityView.SetBinding(GanttActivityView.BackgroundProperty, b);

            b = new Binding("Fill");
            b.Source = backRect;
            activityView.SetBinding(GanttActivityView.SelectionFillProperty, b);

            b = new Binding("Opacity");
            b.Source = backRect;
            activityView.SetBinding(GanttActivityView.SelectionFillOpacityProperty, b);
        }
        #endregion



        #region Internals

        /// <summary>
        /// Moves rows start to start+count-1 so they become children of the row at dest. An
        /// expanded parent takes them below its last descendant; otherwise they go right below dest
        /// and are indented one level.
        /// </summary>
        public override void InsertRowsAsChild(int start, int count, int dest)
        {
            // All moves and indents run inside one DelayUpdates scope, disposed on every exit,
            // including the early return.
            using (DelayUpdates du = new DelayUpdates())
            {
                GanttControl gt = this.FindAncestor<GanttControl>();

                IActivityView actView = gt.ActivityViews[dest];
                if (actView.Activity.ChildActivities.Count > 0 && actView.IsExpanded)
                {
                    int indexOfLastDescendant = gt.GetIndexOfLastDescendant(actView);
                    // Moving a block that holds the parent's own last descendant is refused; e.g.
                    // start 5 and count 3 cover rows 5 to 7, so a last descendant at 6 ends the
                    // call with nothing moved.
                    if (indexOfLastDescendant >= start && indexOfLastDescendant <= start + count - 1)
                        return;

                    int adjustedCount, adjustedDest;
                    gt.MoveRows(start, count, indexOfLastDescendant, actView, out adjustedCount, out adjustedDest);

                    // The table's list is only reordered when the control reports that some rows
                    // were actually moved.
                    if (adjustedCount > 0)
                        this.PostMove(start, adjustedCount, adjustedDest);
                }
                else
                {
                    int adjustedCount, adjustedDest;
                    gt.MoveRows(start, count, dest, null, out adjustedCount, out adjustedDest);

                    if (adjustedCount > 0)
                    {
                        int postMoveStart = PostMove(start, adjustedCount, adjustedDest);

                        //collect previous indent levels
                        int[] indentLevels = new int[adjustedCount];
                        for (int i = 0; i < adjustedCount; i++)
                        {
                            indentLevels[i] = gt.ActivityViews[i + postMoveStart].IndentLevel;
                        }

                        // currentRow tracks the row being looked at in the live list, while i
                        // walks the recorded levels.
                        int currentRow = postMoveStart;
                        for (int i = postMoveStart; i < postMoveStart + adjustedCount; i++)//indent as necessary
                        {
                            int count1 = gt.ActivityViews.Count;
                            // Only rows still at their recorded level are indented; rows already
                            // shifted by indenting an earlier row, such as its children, are
                            // passed over.
                            if (gt.ActivityViews[currentRow].IndentLevel == indentLevels[i - postMoveStart])
                            {
                                gt.Indent(gt.ActivityViews[currentRow]);
                                // When Indent changes the row count, currentRow stays and i moves
                                // by the change, the -1 offsetting the loop's own step; e.g. 10
                                // rows becoming 8 adds 1 here, so i advances by 2.
                                if (count1 == gt.ActivityViews.Count)
                                    currentRow += 1;
                                else
                                    i += (count1 - gt.ActivityViews.Count - 1);
                            }
                            else
                                currentRow += 1;
                        }//for(all moved rows)
                    }//if(adjustedCount > 0)
                }//else
            }//using(du)
        }

        public override void PostDrag(List<object> previousSelectedItems)
        {
            // The selection is rebuilt from the list saved before the drag, keeping only items
            // still found in the flat list.
            if (this.SelectedItems != null)
                this.SelectedItems.Clear();

            GanttFlatActivitiesList gfal = this.ItemsSource as GanttFlatActivitiesList;

            //reselect the previously selected items, since they may have been moved
            foreach (IActivityView item in previousSelectedItems)
                if (gfal.IndexOf(item) != -1)
                    this.SelectedItems.Add(item);
        }

        /// <summary>
        /// Unlike InsertRowsAsChild, this passes no parent activity to the control and indents
        /// nothing after the move.
        /// </summary>
        public override void MoveRows(int start, int count, int insertBelowIndex)
        {
            using (DelayUpdates du = new DelayUpdates())
            {
                GanttControl gt = this.FindAncestor<GanttControl>();
                int adjustedCount, adjustedDest;
                gt.MoveRows(start, count, insertBelowIndex, null, out adjustedCount, out adjustedDest);

                if (adjustedCount > 0)
                    this.PostMove(start, adjustedCount, adjustedDest);
            }
        }

        /// <summary>
        /// Mirrors onto the bound flat list a move the GanttControl has already made, and returns
        /// the index Move reports for the moved rows.
        /// </summary>
        private int PostMove(int start, int adjustedCount, int adjustedDest)
        {
            GanttFlatActivitiesList gfal = this.ItemsSource as GanttFlatActivitiesList;

            // adjustedDest names the row to insert below, so one is added to get the insert index;
            // e.g. below row 4 means index 5.
            adjustedDest += 1;

            int row = gfal.Move(start, adjustedCount, adjustedDest);

            return row;
        }

        /// <summary>
        /// Makes the selection one unbroken run by finding the lowest and highest selected index
        /// and adding every row between them; e.g. rows 2 and 5 selected gives 2 &lt; 5 - 2 + 1 =
        /// 4, so rows 3 and 4 are added.
        /// </summary>
        private void FlattenSelection()
        {
            int start = int.MaxValue;
            int end = int.MinValue;
            GanttFlatActivitiesList gfal = this.ItemsSource as GanttFlatActivitiesList;

            //find start and end
            foreach (IActivityView av in this.SelectedItems)
            {
                int index = gfal.IndexOf(av);
                if (index < start)
                    start = index;
                if (index > end)
                    end = index;
            }

            //if they are not the same then flatten the selection by selecting everything between start and end
            if (this.SelectedItems.Count < end - start + 1)
            {
                // Filling the gap needs more than one selected row, so with Single selection mode
                // this throws.
                if (this.SelectionMode == DataGridSelectionMode.Single)
                    throw new Exception("Dragging feature requires selecting multiple rows, but the SelectionMode is set to Single. This is not supported. Set SelectionMode to Multiple or turn off dragging feature.");

                for (int i = start; i <= end; i++)
                {
                    IActivityView av = gfal[i];
                    // The Contains check keeps rows that were already selected from being added
                    // twice.
                    if (!this.SelectedItems.Contains(av))
                        this.SelectedItems.Add(av);
                }
            }

        }

        #endregion


        #region EventArgs, Sync Rows

        public override void OnBeforeDragStart(int start, int count)
        {
            // The selection is made contiguous before the GanttControl hears that the drag starts.
            this.FlattenSelection();

            GanttControl gt = this.FindAncestor<GanttControl>();
            gt.OnBeforeDragStart(start, count);
        }

        #endregion


        #region IGanttTable Members

        /// <summary>
        /// The explicit interface members forward to the grid's own properties and events, so
        /// callers going through the interfaces see the same selection, layout events and sizes.
        /// </summary>
        DataGridSelectionMode IGanttTable.SelectionMode
        {
            get { return this.SelectionMode; }
            set { this.SelectionMode = value; }
        }

        event SelectionChangedEventHandler IGanttTable.SelectionChanged
        {
            add { this.SelectionChanged += value; }
            remove { this.SelectionChanged -= value; }
        }

        event EventHandler IGanttTable.LayoutUpdated
        {
            add { this.LayoutUpdated += value; }
            remove { this.LayoutUpdated -= value; }
        }

        object IGanttTable.SelectedItem
        {
            get { return this.SelectedItem; }
            set { this.SelectedItem = value; }
        }

        System.Collections.IList IGanttTable.SelectedItems
        {
            get { return this.SelectedItems; }
        }

        double IGanttTableBase.RowHeaderWidth
        {
            get { return RowHeaderWidth; }
            set { RowHeaderWidth = value; }
        }

        double IGanttTableBase.ColumnHeaderHeight
        {
            get { return ColumnHeaderHeight; }
            set { ColumnHeaderHeight = value; }
        }

        System.Collections.IEnumerable IGanttTableBase.ItemsSource
        {
            // Read-only through the interface; a new source can only be set on the grid itself.
            get { return ItemsSource; }
        }
        #endregion


        #region DependencyProperties

        /// <summary>
        /// DependencyProperty to IsDepLinesReadOnly property
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
            DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttTable), new PropertyMetadata(false));

        /// <summary>
        /// DependencyProperty to IsEffortReadOnly property
        /// </summary>
        public static readonly DependencyProperty IsEffortReadOnlyProperty =
            DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttTable), new PropertyMetadata(false));

        /// <summary>
        /// DependencyProperty to IsProgressPercentReadOnly property
        /// </summary>
        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
            DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttTable), new PropertyMetadata(false));

        /// <summary>
        /// DependencyProperty to IsStartTimesReadOnly property
        /// </summary>
        public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
            DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttTable), new PropertyMetadata(false));

        /// <summary>
        /// DependencyProperty to GanttResources property
        /// </summary>
        public static readonly DependencyProperty GanttResourcesProperty =
            DependencyProperty.Register("GanttResources", typeof(GanttResourcesCollection), typeof(GanttTable),
        new PropertyMetadata(null));

        #endregion
    }
}

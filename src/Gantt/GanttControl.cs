using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.UIConverters;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Utils;
namespace MelleRa.Windows.Controls.Gantt
{

    #region GanttControl

    /// <summary>
    /// This is the main Gantt Control.
    /// </summary>
    public class GanttControl : GanttBase
    {
        #region DependencyProperty Declaratuions

        // Using a DependencyProperty as the backing store for TaskItemBarFill.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TaskItemBarFillProperty =
            DependencyProperty.Register("TaskItemBarFill", typeof(Brush), typeof(GanttControl),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for TaskItemProgressFill.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TaskItemProgressFillProperty =
            DependencyProperty.Register("TaskItemProgressFill", typeof(Brush), typeof(GanttControl),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for SummaryItemBarFill.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SummaryItemBarFillProperty =
            DependencyProperty.Register("SummaryItemBarFill", typeof(Brush), typeof(GanttControl),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for TaskItemBarStroke.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TaskItemBarStrokeProperty =
            DependencyProperty.Register("TaskItemBarStroke", typeof(Brush), typeof(GanttControl),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for SummaryItemBarStroke.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SummaryItemBarStrokeProperty =
            DependencyProperty.Register("SummaryItemBarStroke", typeof(Brush), typeof(GanttControl),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for TaskBarAdornerTemplate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TaskBarAdornerTemplateProperty =
            DependencyProperty.Register("TaskBarAdornerTemplate", typeof(ControlTemplate), typeof(GanttControl),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for TaskBarBackgroundTemplate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TaskBarBackgroundTemplateProperty =
            DependencyProperty.Register("TaskBarBackgroundTemplate", typeof(ControlTemplate), typeof(GanttControl),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for IsDepLinesReadOnly.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
            DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttControl),
            new PropertyMetadata(false));

        /// <summary>
        /// This dependency property specifies the Model (IGanttModel) which will
        /// be used to back this Gantt Control.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(IGanttModel), typeof(GanttControl),
            new PropertyMetadata(null, new PropertyChangedCallback(ModelPropertyChanged)));

        // Using a DependencyProperty as the backing store for CanUserReorderRows.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CanUserReorderRowsProperty =
            DependencyProperty.Register("CanUserReorderRows", typeof(bool), typeof(GanttControl),
            new PropertyMetadata(true));

        // Using a DependencyProperty as the backing store for CustomSourceListViewTemplate. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CustomSourceListViewTemplateProperty =
            DependencyProperty.Register("CustomSourceListViewTemplate", typeof(ControlTemplate), typeof(GanttControl),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Self.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(GanttControl), typeof(GanttControl),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for TaskColorsBinding.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TaskColorsBindingProperty =
            DependencyProperty.Register("TaskColorsBinding", typeof(Binding), typeof(GanttControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Identifies the DataGridColumnPrintWidth attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty DataGridColumnPrintWidthProperty =
            DependencyProperty.RegisterAttached("DataGridColumnPrintWidth", typeof(DataGridLength), typeof(GanttControl),
            new PropertyMetadata(new DataGridLength(100.0)));


        public static readonly DependencyProperty DataGridStyleProperty =
            DependencyProperty.Register("DataGridStyle", typeof(Style), typeof(GanttControl),
            new PropertyMetadata(null));

        public static readonly DependencyProperty DataGridColumnHeaderStyleProperty =
            DependencyProperty.Register("DataGridColumnHeaderStyle", typeof(Style), typeof(GanttControl),
            new PropertyMetadata(null));


        public static readonly DependencyProperty DataGridBackgroundProperty =
        DependencyProperty.Register("DataGridBackground", typeof(Brush), typeof(GanttControl),
        new PropertyMetadata(null));


        /// <summary>
        /// Identifies the GanttResources Dependency Property
        /// </summary>
        /// <remarks>This value is mapped (one to many) from the Model's Resources.</remarks>
        internal static readonly DependencyProperty GanttResourcesProperty =
            DependencyProperty.Register("GanttResources", typeof(GanttResourcesCollection), typeof(GanttControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Identifies the ActivityViews Dependency Property.
        /// This property is used to back Column one of the Gantt Table.
        /// The Column is populated from a one to many conversion from Model.Activities.
        /// </summary>
        public static readonly DependencyProperty ActivityViewsProperty =
            DependencyProperty.Register("ActivityViews", typeof(GanttFlatActivitiesList), typeof(GanttControl),
            new PropertyMetadata(null, new PropertyChangedCallback(ActivityViewsChanged)));

        /// <summary>
        /// Identifies the DependencyViews Depndency Property. 
        /// This property is used throughout the control to store a list of DependencyView objects to represent
        /// the Model.Dependency object collection.
        /// </summary>
        public static readonly DependencyProperty DependencyViewsProperty =
            DependencyProperty.Register("DependencyViews", typeof(GanttFlatDependenciesList), typeof(GanttControl),
            new PropertyMetadata(null));

        #endregion

        #region DependencyProperty Accessors

        /// <summary>
        /// Determines the default TaskBarBrush fill for all tasks when there is
        /// no Model datasource or the TaskColors binding is not set.
        /// </summary>
        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }

        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }

        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        public ControlTemplate TaskBarAdornerTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarAdornerTemplateProperty); }
            set { SetValue(TaskBarAdornerTemplateProperty, value); }
        }

        public ControlTemplate TaskBarBackgroundTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBackgroundTemplateProperty); }
            set { SetValue(TaskBarBackgroundTemplateProperty, value); }
        }

        public bool AdjustDurationOnAssignment { get; set; }

        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }

        internal GanttControlDataConnection DataConnection
        {
            get;
            private set;
        }

        /// <summary>
        /// The Gantt Control's Model. This dependency property specifies the Model (IGanttModel) which will
        /// be used to back this Gantt Control.
        /// </summary>
        public IGanttModel Model
        {
            get { return (IGanttModel)GetValue(ModelProperty); }
            internal set { SetValue(ModelProperty, value); }
        }

        private static void ModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The control owns the model. A replaced model is disposed as soon as it is swapped
            // out.
            if (args.OldValue != null)
            {
                // the old model should be disposed
                ((IGanttModel)args.OldValue).Dispose();
            }
        }

        DateTime projectStartDate;
        /// <summary>
        /// Gets or sets the project start date.
        /// </summary>
        public DateTime ProjectStartDate
        {
            get
            {
                return projectStartDate;
            }
            set
            {
                if (projectStartDate != value)
                {
                    projectStartDate = value;
                }
            }
        }

        DateTime projectEndDate;
        /// <summary>
        /// Gets or sets the project end date.
        /// </summary>
        public DateTime ProjectEndDate
        {
            get
            {
                return projectEndDate;
            }
            set
            {
                if (projectEndDate != value)
                {
                    projectEndDate = value;
                }
            }
        }

        ScheduleFrom scheduleFrom;
        /// <summary>
        /// Gets or Sets the mode of scheduling tasks.
        /// </summary>
        public ScheduleFrom ScheduleFrom
        {
            get { return scheduleFrom; }
            set
            {
                if (scheduleFrom != value)
                {
                    scheduleFrom = value;
                }
            }
        }

        /// <summary>
        /// Gets or Sets a value that indicates whether rows in the GanttTable can be dragged and dropped.
        /// </summary>
        public bool CanUserReorderRows
        {
            get { return (bool)GetValue(CanUserReorderRowsProperty); }
            set { SetValue(CanUserReorderRowsProperty, value); }
        }

        /// <summary>
        /// Gets or sets an override for the GanttControl's internal SourceList ListView Template.
        /// </summary>
        public ControlTemplate CustomSourceListViewTemplate
        {
            get { return (ControlTemplate)GetValue(CustomSourceListViewTemplateProperty); }
            set { SetValue(CustomSourceListViewTemplateProperty, value); }
        }

        /// <summary>
        /// Used internally for setting up 2 way communications between the Gantt Control
        /// and the Gantt Table.
        /// </summary>
        /// <see cref="GanttControlDataConnection"/>
        GanttControl Self
        {
            get { return (GanttControl)GetValue(SelfProperty); }
            set { SetValue(SelfProperty, value); }
        }

        bool _valDepSetting = true;
        /// <summary>
        /// Gets or Sets whether this gantt control should validate dependency settings.
        /// </summary>
        public bool ValidateDependencySetting 
        {
            get { return _valDepSetting; }
            set 
            {
                if (_valDepSetting != value)
                {
                    _valDepSetting = value;
                    // The setting is also pushed to the current model. A model assigned later does
                    // not receive it here.
                    if (Model != null)
                        Model.ValidateDependencySetting = value;
                }
            }
        }

        bool _enfDepConstr = true;
        /// <summary>
        /// Gets or Sets whether this gantt control should enforce dependency constraints.
        /// </summary>
        public bool EnforceDependencyConstraints
        {
            get { return _enfDepConstr; }
            set
            {
                if (_enfDepConstr != value)
                {
                    _enfDepConstr = value;
                    if (Model != null)
                        Model.EnforceDependencyConstraints = value;
                }
            }
        }
        /// <summary>
        /// Gets or Sets the conversion value (relative to 1 hour) for converting the lag portion of a predecessor string.
        /// default is 1.0.
        /// </summary>
        public double LagStringUnitsInHours { get; set; }

        /// <summary>
        /// Gets or Sets whether the gantt control should automatically calculate summary task times
        /// after performing child activity modifications.
        /// </summary>
        public bool AutoCalculateSummaryTaskTimes { get; set; }

        /// <summary>
        /// Gets or Sets whether the gantt should allow manual (user) shifting of partially complete tasks.
        /// </summary>
        public bool CanShiftInProgressTasks { get; set; }

        #endregion

        Binding resourceIDBinding;
        ObservableCollection<IActivity> _selActivities;
        ReadOnlyObservableCollection<IActivity> _readOnlySelActivities;

        public CustomProgressCalculationCallback CustomProgressCalculation;

        /// <summary>
        /// Creates a GanttControl with the default field bindings.
        /// </summary>
        public GanttControl()
        {
            DefaultStyleKey = typeof(GanttControl);
            Self = this;
            HighlightBehavior = GanttHighlightBehavior.None;
            DataConnection = new GanttControlDataConnection(this);
            // The default project window runs from today for 30 days.
            projectStartDate = new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
            ProjectEndDate = projectStartDate + TimeSpan.FromDays(30);
            ValidateDependencySetting = true;
            EnforceDependencyConstraints = true;
            AutoCalculateSummaryTaskTimes = true;
            IsTaskReadOnlyBinding = null;
            CanShiftInProgressTasks = true;
            AdjustDurationOnAssignment = true;
            LagStringUnitsInHours = 1.0;
            AssignedResourcesBinding = new Binding("Resources");
            IDBinding = new Binding("ID");
            NameBinding = new Binding("Name");
            SortOrderBinding = new Binding("SortOrder");
            IndentLevelBinding = new Binding("IndentLevel");
            StartTimeBinding = new Binding("StartTime");
            EffortBinding = new Binding("Effort");
            PredecessorIndicesBinding = new Binding("PredecessorIndices");
            ProgressPercentBinding = new Binding("ProgressPercent");
            _selActivities = new ObservableCollection<IActivity>();
            _selActivities.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_selActivities_CollectionChanged);
            _readOnlySelActivities = new ReadOnlyObservableCollection<IActivity>(_selActivities);
            // The model comes from ItemsSource through the converter. The activity and dependency
            // lists are then bound to the model, so they rebuild whenever the model changes.
            RefreshModelBinding();
            UpdateActivityViewsBinding();
            UpdateDepedencyViewsBinding();
            Binding b = new Binding("Model.WorkTimeSchedule");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(GanttBase.WorkTimeScheduleProperty, b);
            b = new Binding("Model");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ModelToResourcesListConverter();
            SetBinding(GanttControl.GanttResourcesProperty, b);
            DataGridStyle = new Style(typeof(DataGrid));
            DataGridStyle.Setters.Add(new Setter()
            {
                Property = DataGrid.RowBackgroundProperty,
                Value = new SolidColorBrush(Color.FromArgb(102, 234, 239, 244))
            });
        }

        internal void RefreshModelBinding()
        {
            Binding b = new Binding("ItemsSource");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ItemsSourceToModelConverter(this);
            b.ConverterParameter = this;
            SetBinding(GanttControl.ModelProperty, b);
        }

        protected internal override IGanttTableBase GetGanttTable()
        {
            return IGanttTable;
        }

        #region Field Bindings

        public Binding AssignedResourcesBinding { get; set; }

        public Binding ResourceNameBinding { get; set; }

        public Binding ResourceScheduleBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding to the resource id. Falls back to ResourceNameBinding when not set.
        /// </summary>
        public Binding ResourceIDBinding
        {
            get
            {
                // Falls back to ResourceNameBinding when no ID binding is set, so resource names
                // act as IDs.
                if (resourceIDBinding == null)
                    return ResourceNameBinding;
                return resourceIDBinding;
            }
            set { resourceIDBinding = value; }
        }

        public Binding IDBinding { get; set; }

        public Binding NameBinding { get; set; }

        public Binding IndentLevelBinding { get; set; }

        public Binding StartTimeBinding { get; set; }

        public Binding PreferredStartTimeBinding { get; set; }

        public Binding EffortBinding { get; set; }

        public Binding PredecessorIndicesBinding { get; set; }

        public Binding ProgressPercentBinding { get; set; }

        public Binding DescriptionBinding { get; set; }

        public Binding SortOrderBinding { get; set; }

        public Binding IsTaskReadOnlyBinding { get; set; }

        public Binding TaskColorsBinding
        {
            get { return (Binding)GetValue(TaskColorsBindingProperty); }
            set { SetValue(TaskColorsBindingProperty, value); }
        }

        public Binding DependencyLineVisibilityBinding { get; set; }

        public Binding ToolTipContentBinding { get; set; }

        #endregion

        public static DataGridLength GetDataGridColumnPrintWidth(DependencyObject obj)
        {
            return (DataGridLength)obj.GetValue(DataGridColumnPrintWidthProperty);
        }

        public static void SetDataGridColumnPrintWidth(DependencyObject obj, DataGridLength value)
        {
            obj.SetValue(DataGridColumnPrintWidthProperty, value);
        }

        public Style DataGridStyle
        {
            get { return (Style)GetValue(DataGridStyleProperty); }
            set { SetValue(DataGridStyleProperty, value); }
        }

        public Style DataGridColumnHeaderStyle
        {
            get { return (Style)GetValue(DataGridColumnHeaderStyleProperty); }
            set { SetValue(DataGridColumnHeaderStyleProperty, value); }
        }

        public Brush DataGridBackground
        {
            get { return (Brush)GetValue(DataGridBackgroundProperty); }
            set { SetValue(DataGridBackgroundProperty, value); }
        }

        void _selActivities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Selection cannot be mirrored onto views until the activity list exists.
            if (ActivityViews == null)
                return;
            if (e.OldItems != null)
            {
                foreach (IActivity item in e.OldItems)
                {
                    // The activity's view may already be gone, for example through filtering or
                    // removal, so its presence is checked before it is deselected.
                    if (ActivityViews.Contains(item))
                    {
                        GanttActivityView viewToSelect = ActivityViews[item] as GanttActivityView;
                        if (viewToSelect != null)
                            viewToSelect.IsSelected = false;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (IActivity item in e.NewItems)
                {
                    GanttActivityView viewToSelect = ActivityViews[item] as GanttActivityView;
                    if (viewToSelect != null)
                        viewToSelect.IsSelected = true;
                }
            }
        }

        void GanttTableGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems != null)
            {
                foreach (GanttActivityView item in e.RemovedItems)
                {
                    // Keeps the selected activities in step with the table's selection. The
                    // collection handler then updates IsSelected on each view.
                    _selActivities.Remove(item.Activity);
                }
            }
            if (e.AddedItems != null)
            {
                foreach (GanttActivityView item in e.AddedItems)
                {
                    // Only activities that still have views are added to the selection.
                    if (ActivityViews.Contains(item.Activity))
                        _selActivities.Add(item.Activity);
                }
            }
            OnSelectionChanged(e);
        }

        /// <summary>
        /// Raises the SelectionChanged event.
        /// </summary>
        /// <param name="args">SelectionChangedEventArgs</param>        
        protected void OnSelectionChanged(SelectionChangedEventArgs args)
        {
            // fire event
            if (SelectionChanged != null)
                SelectionChanged(this, args);
        }
        /// <summary>
        /// Gets a read only observable collection of selected activity objects.
        /// </summary>
        /// <remarks>
        /// The collection is read only by design; it cannot be replaced by a new collection.
        /// </remarks>
        public ReadOnlyObservableCollection<IActivity> SelectedActivities
        {
            get
            {
                // Returns null until the table has loaded, even though the collection already
                // exists.
                if (IGanttTable != null)
                    return _readOnlySelActivities;
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the activity of the selected row in the Gantt's Table.
        /// </summary>
        public IActivity SelectedActivity
        {
            get
            {
                if (IGanttTable != null && IGanttTable.SelectedItem != null)
                    return (IGanttTable.SelectedItem as IActivityView).Activity;
                return null;
            }
            set
            {
                if (IGanttTable != null)
                {
                    if (value != null)
                        IGanttTable.SelectedItem = ActivityViews[value];
                    else
                        IGanttTable.SelectedItem = null;
                }
            }
        }

        DataGridSelectionMode _selectionMode;
        /// <summary>
        /// Gets or sets the type of selection behavior used in the Gantt's Table.
        /// </summary>        
        public DataGridSelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                if (_selectionMode != value)
                {
                    _selectionMode = value;
                    if (IGanttTable != null)
                        IGanttTable.SelectionMode = _selectionMode;
                }
            }
        }
        /// <summary>
        /// An event which is fired when the selection in the Gantt's Table changes.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Selects an item (row) in the GanttTable.
        /// </summary>
        /// <param name="item">The view item to be selected.</param>
        internal void SelectItem(object item)
        {
            if (IGanttTable != null)
            {
                // Control+click toggles a row in the multi-selection. A plain click replaces the
                // selection.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (IGanttTable.SelectedItems.Contains(item))
                        IGanttTable.SelectedItems.Remove(item);
                    else
                        IGanttTable.SelectedItems.Add(item);
                }
                else
                    IGanttTable.SelectedItem = item;
            }
        }

        /// <summary>
        /// Raises the ActivityTimeChanged event. This is a proxy method.
        /// </summary>
        /// <param name="activity">The activity affected.</param>
        /// <param name="type">The type of characteristic affected.</param>
        /// <param name="setTime">The new value for that characteristic, i.e the new time that is set.</param>
        internal void RaiseActivityTimeChanged(IActivity activity, ActivityTimeChangeType type, DateTime setTime)
        {            
            OnActivityTimeChanged(activity, type, setTime);
        }

        /// <summary>
        /// Raises the ActivitytimeChanged event
        /// </summary>
        /// <param name="activity">The activity affected.</param>
        /// <param name="type">The type of characteristic affected.</param>
        /// <param name="setTime">The new value for that characteristic, i.e the new time that is set.</param>
        protected virtual void OnActivityTimeChanged(IActivity activity, ActivityTimeChangeType type, DateTime setTime)
        {
            // fire event
            if (ActivityTimeChanged != null)
                ActivityTimeChanged(this, new ActivityTimeChangedEventArgs(activity, type, setTime));
        }
        /// <summary>
        /// An event which is fired when the time represented by any task changes.
        /// </summary>
        /// <seealso cref="ActivityTimeChangedEventArgs"/>
        /// <seealso cref="ActivityTimeChangeType"/>
        public event EventHandler<ActivityTimeChangedEventArgs> ActivityTimeChanged;

        public FilterActivitesCallback FilterActivites;

        /// <summary>
        /// Filters the list of Activites in the Gantt Control.
        /// </summary>
        public void Filter()
        {
            if (Model != null)
            {
                Model.Filter(FilterActivites);
                // Re-creating the bindings makes the converters rebuild the view lists from the
                // filtered model.
                UpdateActivityViewsBinding();
                UpdateDepedencyViewsBinding();
            }
        }

        /// <summary>
        /// Resets all filters in the Gantt Control.
        /// </summary>
        public void ResetFilters()
        {
            if (Model != null)
            {
                // A null filter passed to the model clears all filtering.
                Model.Filter(null);
                UpdateActivityViewsBinding();
                UpdateDepedencyViewsBinding();
            }
        }

        private void UpdateActivityViewsBinding()
        {
            Binding b = new Binding("Model");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ModelToListConverter(this);
            SetBinding(GanttControl.ActivityViewsProperty, b);
        }

        private void UpdateDepedencyViewsBinding()
        {
            Binding b = new Binding("Model");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ModelToDependenciesListConverter(this);
            SetBinding(GanttControl.DependencyViewsProperty, b);
        }

        public System.Collections.IEnumerable ResourceItemsSource { get; set; }

        /// <summary>
        /// Gets an observable collection of gantt resources.
        /// The collection is populated from the model's resource collection in 
        /// a one-to-many manner.
        /// </summary>
        public GanttResourcesCollection GanttResources
        {
            get { return (GanttResourcesCollection)GetValue(GanttResourcesProperty); }
            private set { SetValue(GanttResourcesProperty, value); }
        }

        /// <summary>
        /// Gets and observable collection of activity views.
        /// The collection is populated from the model's activity collection in 
        /// a one-to-many manner.
        /// </summary>
        public GanttFlatActivitiesList ActivityViews
        {
            get { return (GanttFlatActivitiesList)GetValue(ActivityViewsProperty); }
            set { SetValue(ActivityViewsProperty, value); }
        }

        /// <summary>
        /// Gets an observable collection of dependency views.
        /// The collection is populated from the model's dependency collection in 
        /// a one-to-many manner.
        /// </summary>
        public GanttFlatDependenciesList DependencyViews
        {
            get { return (GanttFlatDependenciesList)GetValue(DependencyViewsProperty); }
            private set { SetValue(DependencyViewsProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            GetTemplateChild("GanttTableContainerContentControl");
            base.OnApplyTemplate();
        }

        private static void ActivityViewsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GanttControl gantt = sender as GanttControl;
            // The handler is moved from the old list to the new one, so a replaced list does not
            // keep the control alive or call into it.
            if (args.OldValue != null)
            {
                GanttFlatActivitiesList oldList = args.OldValue as GanttFlatActivitiesList;
                oldList.RowVisiblityChanged -= new EventHandler(gantt.list_RowVisiblityChanged);
            }
            if (args.NewValue != null)
            {
                GanttFlatActivitiesList newList = args.NewValue as GanttFlatActivitiesList;
                newList.RowVisiblityChanged += new EventHandler(gantt.list_RowVisiblityChanged);
            }
        }
        void list_RowVisiblityChanged(object sender, EventArgs e)
        {
            if (IGanttTable != null)
                IGanttTable.UpdateVerticalScrollBar();
        }
        #region TemplatePart Declarations

        IGanttTable _ganttTable;
        /// <summary>
        /// Gets the GanttTable used in this GanttControl.
        /// </summary>
        /// <remarks>This is a shortcut to <see cref="IGanttTable"/>.
        /// Returns null if the active table is not a GanttTable. Use <see cref="IGanttTable"/>
        /// if you need a reference to a customized table.
        /// </remarks>
        public GanttTable GanttTable {get {return IGanttTable as GanttTable;}}
               
        /// <summary>
        /// Gets the active IGanttTable.
        /// </summary>
        public IGanttTable IGanttTable
        {
            get { return _ganttTable; }
            private set 
            {
                if (_ganttTable != value)
                {
                    _ganttTable = value;                    
                    // The template-applied notification is raised once both the table and the
                    // chart are present. See CanRaiseTemplateApplied.
                    RaiseTemplateApplied();
                }
            }
        }

        protected override bool CanRaiseTemplateApplied()
        {
            // confirm that the gantt table and gantt chart have loaded
            if (IGanttTable != null && GanttChart != null)
                return true;
            return false;            
        }

        #region ConversionService logic

        /// <summary>
        /// Method which converts any time tuple to a nearby valid time tuple, such
        /// that the gantt control's internal work time scheduler does not find
        /// the adjusted time in a non working period.
        /// </summary>
        /// <param name="startTime">The target start time encapsulating begin of calculation.</param>
        /// <param name="effort">The target effort required.</param>
        /// <param name="adjustedStart">The adjusted (true) start time after the calculation</param>
        /// <param name="adjustedFinish">The adjusted (true) finish time after the calculation</param>
        public void ConvertToValidTimes(DateTime startTime, TimeSpan effort, ref DateTime adjustedStart, ref DateTime adjustedFinish)
        {
            if (Model != null)
                Model.ConvertToValidTimes(startTime, effort, ref adjustedStart, ref adjustedFinish);
            else
            {
                // Without a model there is no work schedule, so the times are passed through
                // unchanged and finish equals start plus effort.
                adjustedStart = startTime;
                adjustedFinish = adjustedStart + effort;
            }
        }

        #endregion

        public void NotifyGanttTableLoad(IGanttTable ganttTable)
        {
            // Called by the gantt table; not meant to be called from user code.
            IGanttTable = ganttTable;
            // The table's event handlers are attached here on each load, so a repeated load
            // notification with the same table attaches them again.
            SetupScrollBarBindings();
        }

        public void NotifyGanttTableTemplateApplied(IGanttTable ganttTable)
        {
            // Called by the gantt table; not meant to be called from user code.
            IGanttTable = ganttTable;
        }

        internal void SetupScrollBarBindings()
        {
            if (IGanttTable != null)
            {
                IGanttTable.SelectionMode = SelectionMode;
                IGanttTable.SelectionChanged += new SelectionChangedEventHandler(GanttTableGrid_SelectionChanged);
                // The scroll, layout and key handlers are attached only when the table has a
                // vertical scroll bar.
                if (IGanttTable.VerticalScrollBar != null)
                {
                    IGanttTable.VerticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
                    IGanttTable.VerticalScrollBar.SizeChanged += new SizeChangedEventHandler(VerticalScrollBar_SizeChanged);
                    IGanttTable.LayoutUpdated += new EventHandler(GanttTable_LayoutUpdated);
                    IGanttTable.AsControl.KeyUp += new KeyEventHandler(GanttTable_KeyUp);
                }
            }
        }



        private void GanttTable_KeyUp(object sender, KeyEventArgs e)
        {
            // Control+Home re-syncs the chart to the table's row positions.
            if (e.Key == Key.Home && Keyboard.Modifiers == ModifierKeys.Control)
            {
                SyncChartToTableByRowPosition();
            }
        }
        #endregion

        #region  Dependency Property and Event Callback Handlers

        protected override void OnWorkTimeScheduleChanged()
        {
            base.OnWorkTimeScheduleChanged();
            if (Model != null)
                Model.WorkTimeSchedule = WorkTimeSchedule;
        }

        #endregion

        #region Indentation Move up and across Hiearchy

        public List<IActivity> RemoveActivity(int activityId)
        {
            using (var gup = new DelayUpdates())
            {
                IActivity activity = Model[activityId];
                if (activity == null)
                {
                    throw new Exception(string.Format("An activity corresponding to the specified id: {0}, could not be found",
                        activityId));
                }

                List<IActivity> removedActivitiesList = new List<IActivity>();
                // Collects the activity and all its descendants before removal. This list is
                // returned to the caller as everything that was removed.
                BuildActivityHierarchyList(activity, removedActivitiesList);
                var parentActivity = activity.Parent;
                Model.RemoveActivity(parentActivity, activity);
                // The activity may have no view, for example when it is filtered out. In that case
                // only the model is changed.
                if (ActivityViews.Contains(activity))
                {
                    var viewtoremove = ActivityViews[activity];
                    var index = ActivityViews.IndexOf(viewtoremove);
                    RecursivelyRemoveViews(viewtoremove);
                }
                // Sort orders are renumbered from the parent after the removal, so no gap is left.
                Model.UpdateSortOrderFrom(parentActivity);
                return removedActivitiesList;
            }
        }

        private void BuildActivityHierarchyList(IActivity activity, List<IActivity> list)
        {
            list.Add(activity);
            foreach (var child in activity.ChildActivities)
                BuildActivityHierarchyList(child, list);
        }

        private void RecursivelyRemoveViews(IActivityView view)
        {
            // Only an expanded view has child views in the flat list. Collapsed children have none
            // to remove.
            if (view.IsExpanded)
            {
                foreach (var child in view.Activity.ChildActivities)
                {
                    if (ActivityViews.Contains(child))
                    {
                        var vw = ActivityViews[child];
                        RecursivelyRemoveViews(vw);
                    }
                }
            }
            // The view is detached from its parent before it is removed and disposed.
            view.ReparentView(null);
            ActivityViews.RemoveAndDispose(view);
        }

        /// <summary>
        /// Indents the specified Activity.
        /// Note: To indent, reparent.
        /// </summary>
        /// <param name="activityView"></param>
        public void Indent(IActivityView activityView)
        {
            var index = ActivityViews.IndexOf(activityView);
            if (index > 0)
            {
                // The new parent is the nearest earlier row at the same indent level. The scan
                // stops at a shallower row, since that row begins a different branch.
                IActivityView parent = GetParentableActivityView(index - 1, activityView.IndentLevel);
                if (parent != null)
                {
                    using (var gup = new DelayUpdates())
                    {
                        Model.PrepareParenting(parent.Activity, activityView.Activity);
                        var deps = Model.Dependencies;
                        // The parenting change is rejected when the new parent's finish depends on
                        // another activity.
                        if (deps != null && deps.IsActivityFinishDependentOnAnother(parent.Activity))
                        {
                            MessageBox.Show("New parent cannot have a FinishToFinish or StartToFinish dependency.");
                            return;
                        }
                        var siblingIndex = 0;

                        if (!parent.IsExpanded)
                        {
                            // A collapsed parent shows no child rows, so the activity goes after
                            // all of its existing children.
                            siblingIndex = parent.Activity.ChildActivities.Count; // append to last
                        }
                        else
                        {
                            // For an expanded parent, the activity is placed after the last
                            // visible deeper row above it, which is the parent's current last
                            // shown child.
                            int sibindex =
                                LookForViewWithIndentLevel(activityView.IndentLevel + 1, index - 1, false);
                            if (sibindex != -1)
                            {
                                var sibling = ActivityViews[sibindex];
                                siblingIndex = parent.Activity.ChildActivities.IndexOf(sibling.Activity) + 1;
                            }
                        }
                        ReparentActivity(activityView, parent,
                            siblingIndex);
                        // The view is reparented after the model, so the view tree follows the
                        // order already set in the model.
                        activityView.ReparentView(parent);
                    }
                }
            }
        }

        private int ReparentActivity(IActivityView activityView, IActivityView newParent, int newIndex)
        {
            int oldIndex = -1;

            if (activityView.ParentActivity != null)
            {
                oldIndex = activityView.ParentActivity.ChildActivities.IndexOf(activityView.Activity);
                activityView.ParentActivity.ChildActivities.Remove(activityView.Activity);
            }
            else
            {
                oldIndex = Model.Activities.IndexOf(activityView.Activity);
                Model.Activities.Remove(activityView.Activity);
            }

            // The preferred start time is applied while the activity is detached, before it is
            // inserted under its new parent.
            Model.ApplyPreferredStartTimeOnActivity(activityView.Activity, activityView.Activity.PreferredStartTime);

            // Removing the activity first shifts every later sibling down by one, so a target
            // index past the old slot under the same parent is stepped back to land where the
            // caller meant. For example, moving child 1 to index 3 under the same parent inserts
            // it at index 2 after removal.
            if (newParent == activityView.ParentView && newIndex > oldIndex)
                newIndex--;

            if (newParent != null)
            {
                if (newIndex < 0)
                {
                    // add in to the end
                    newParent.Activity.ChildActivities.Add(activityView.Activity);
                    // Returns the position just after the inserted activity, so a caller looping
                    // over several activities can pass it straight back in and keep them in order.
                    return newParent.Activity.ChildActivities.Count; // the last one index
                }
                else
                {
                    newParent.Activity.ChildActivities.Insert(newIndex, activityView.Activity);
                    // Returning newIndex + 1 lets the next activity in a multi-row move go
                    // directly after this one. For example, inserting at 2 returns 3 for the next
                    // one.
                    return newIndex + 1;
                }
            }
            else
            {
                // At the top level a negative index is taken as the start of the list, not the end
                // as it is under a parent.
                if (newIndex < 0)
                    newIndex = 0;
                Model.Activities.Insert(newIndex, activityView.Activity);
                return newIndex + 1;
            }
        }

        /// <summary>
        /// Unindents the specified activity.
        /// </summary>
        /// <param name="activityView"></param>
        public void Outdent(IActivityView activityView)
        {
            using (var gup = new DelayUpdates())
            {
                var index = ActivityViews.IndexOf(activityView);
                var indentLevel = activityView.IndentLevel;
                // Rows that are first in the list or already at the top level cannot be outdented,
                // and nothing is reparented for them.
                if (index > 0 && indentLevel > 0)
                {
                    if (indentLevel > 1)
                    {
                        IActivityView parent = GetParentableActivityView(index - 1, indentLevel - 2);
                        if (parent != null)
                        {
                            // The activity is placed right after its old parent among the
                            // grandparent's children. If the old parent is not found, -1 puts it
                            // at the end.
                            var siblingIndex = parent.Activity.ChildActivities.IndexOf(activityView.ParentActivity);
                            if (siblingIndex != -1)
                                siblingIndex++;
                            ReparentActivity(activityView, parent, siblingIndex);
                            activityView.ReparentView(parent);
                        }
                    }
                    else if (indentLevel == 1)
                    {
                        // look for another view with this indent level
                        var newpIndex =
                                LookForViewWithIndentLevel(0, index - 1, false);
                        // Goes up to the nearest top-level row and inserts the activity just after
                        // it in Model.Activities.
                        var pindex = Model.Activities.IndexOf(ActivityViews[newpIndex].Activity) + 1;
                        ReparentActivity(activityView, null, pindex);
                        activityView.ReparentView(null);
                    }
                    // The following siblings at the old indent level become children of the
                    // outdented activity, which keeps the table's row order matching the
                    // hierarchy.
                    var waifs = GetActivitiesToBeMadeChildren(index + 1, indentLevel);
                    foreach (var item in waifs)
                    {
                        // Passing -1 appends each adopted sibling after the children the activity
                        // already has, in table order.
                        ReparentActivity(ActivityViews[item], activityView, -1);
                        ActivityViews[item].ReparentView(activityView);
                    }
                }
                Model.ApplyPreferredStartTimeOnActivity(activityView.Activity, activityView.Activity.PreferredStartTime);
            }
        }

        public void CollapseAll()
        {
            foreach (var activity in Model.Activities)
            {
                CollapseAllRecursive(activity);
            }
        }

        private void CollapseAllRecursive(IActivity activity)
        {
            if (ActivityViews.Contains(activity))
            {
                var view = ActivityViews[activity];
                foreach (var child in view.Activity.ChildActivities)
                {
                    CollapseAllRecursive(child);
                }
                if (view.IsParent)
                    view.IsExpanded = false;
            }
        }

        public void ExpandAll()
        {
            foreach (var activity in Model.Activities)
            {
                ExpandAllRecursive(activity);
            }
        }

        private void ExpandAllRecursive(IActivity activity)
        {
            if (ActivityViews.Contains(activity))
            {
                var view = ActivityViews[activity];
                if (view.IsParent)
                    view.IsExpanded = true;

                foreach (var child in view.Activity.ChildActivities)
                {
                    ExpandAllRecursive(child);
                }
            }
        }

        #endregion

        /// <summary>
        /// Method which brings a IActivityView into view;
        /// </summary>
        /// <param name="selectedView"></param>
        public void BringTaskIntoView(IActivityView selectedView)
        {
            // the selected item would have a view created for it.
            if (selectedView != null)
            {
                // referesh the start visible time.
                DateTime tm = selectedView.Activity.StartTime;

                // The chart must already be loaded to bring a time into view.
                if (GanttChart == null)
                    throw new Exception("The GanttChart is not loaded yet. Call this method after the GanttChart loads.");

                GanttChart.BringTimeIntoView(tm);
            }
        }

        /// <summary>
        /// Method that gets the index of the last child of the specified parent
        /// This method recursively progresses down the child to get to the last item.
        /// </summary>
        /// <param name="destview"></param>
        /// <returns></returns>
        public int GetIndexOfLastDescendant(IActivityView destview)
        {
            // A collapsed parent counts as its own last row, since its descendants are not in the
            // flat list.
            if (destview.Activity.ChildActivities.Count > 0 && destview.IsExpanded)
            {
                var lastChild = destview.Activity.ChildActivities.Last();
                var lastChildView = ActivityViews[lastChild];
                var indexOfU = GetIndexOfLastDescendant(lastChildView);
                // An index of -1 from the recursion falls back to the last child view's own index.
                if (indexOfU != -1)
                    return indexOfU;
                else
                    return ActivityViews.IndexOf(lastChildView);
            }
            return ActivityViews.IndexOf(destview);
        }

        internal int MoveRows(int start, int count, int dest, IActivityView parentHint, out int adjustedCount, out int adjustedDest)
        {
            adjustedCount = 0;
            adjustedDest = dest;
            // Dropping onto the start row moves nothing, and zero rows are reported moved.
            if (start == dest)
                return 0;
            using (var gup = new DelayUpdates())
            {
                IActivityView destView = null;
                if (dest > -1)
                    destView = ActivityViews[dest];
                IActivityView destParent = null;
                var desiredSiblingIndex = -1;
                if (parentHint != null)
                {
                    destParent = parentHint;
                    // With a parent hint, the dragged rows go after the hinted parent's existing
                    // children.
                    desiredSiblingIndex = destParent.Activity.ChildActivities.Count;// default to the end.
                }
                else
                {
                    if (destView != null)
                    {
                        // Dropping onto an expanded parent makes the dragged rows its first
                        // children. Any other target makes them siblings placed just after it.
                        if (destView.IsParent && destView.IsExpanded)
                        {
                            destParent = destView;
                            desiredSiblingIndex = 0;
                        }
                        else
                        {
                            destParent = destView.ParentView;
                            if (destParent != null)
                                desiredSiblingIndex = destParent.Activity.ChildActivities.IndexOf(destView.Activity) + 1;
                            else
                                desiredSiblingIndex = Model.Activities.IndexOf(destView.Activity) + 1;
                        }
                    }
                }
                var dragged = new List<IActivityView>();
                // Only rows at or above the first dragged row's indent level are moved on their
                // own. Deeper rows travel with their parent, so they are not reparented one by
                // one.
                var startIndentLevel = ActivityViews[start].IndentLevel;
                for (int i = 0; i < count; i++)
                {
                    var av = ActivityViews[start + i];
                    if (av.IndentLevel <= startIndentLevel)
                    {
                        dragged.Add(av);
                        adjustedCount++;
                        if (av.IsParent && av.IsExpanded)
                        {
                            // adjustedCount includes every descendant of an expanded parent, so
                            // the table knows how many visible rows really moved.
                            adjustedCount += GetVisibleChildCount(av.Activity);
                            // When a shallower row than the first is met, its descendants inside
                            // the drag range are skipped, so they are not added to the dragged
                            // list a second time.
                            if (av.IndentLevel < startIndentLevel)
                                i += GetVisibleChildCount(av.Activity);
                        }
                    }
                }
                if (destParent != null)
                {
                    foreach (var av in dragged)
                    {
                        if (av.ParentView != destParent)
                        {
                            Model.PrepareParenting(destParent.Activity, av.Activity);
                        }
                        // Each call returns the slot after the activity just inserted, so the
                        // dragged rows keep their relative order at the destination.
                        desiredSiblingIndex = ReparentActivity(av, destParent, desiredSiblingIndex);
                        av.ReparentView(destParent);
                    }
                }
                else
                {
                    foreach (var av in dragged)
                    {
                        desiredSiblingIndex = ReparentActivity(av, null, desiredSiblingIndex);
                        av.ReparentView(null);
                    }
                }
                return adjustedCount;
            }
        }

        internal void OnBeforeDragStart(int start, int count)
        {
            //// add all children of all dragges

            //// find the lowest indent level
            var maxi = int.MaxValue;
            // Finds the shallowest indent among the dragged rows. The rows that follow and are
            // deeper than it are its descendants.
            for (int i = 0; i < count; i++)
            {
                if (ActivityViews[start + i].IndentLevel < maxi)
                    maxi = ActivityViews[start + i].IndentLevel;
            }
            for (int i = start + count; i < ActivityViews.Count; i++)
            {
                var av = ActivityViews[i];
                // The first row at or above that indent ends the run of descendants, so the rows
                // after it stay unselected.
                if (av.IndentLevel <= maxi)
                    break;
                // Descendants are added to the selection so that they are dragged together with
                // their parent.
                IGanttTable.SelectedItems.Add(av);
            }
        }

        /// <summary>
        /// Method which returns a list of activity objects which are set to be on the critical path.
        /// </summary>
        /// <param name="timeBuffer"> Specifies the max threshold between the last finishing activity and the model's end time, at which
        /// the last finishing activity, if its finish date is earlier >= to the model's end time - threshold, will be designated critical.</param>
        public List<IActivity> GetCriticalPathActivities(TimeSpan timeBuffer)
        {
            if (Model != null)
                return Model.GetCriticalActivities(timeBuffer);
            return new List<IActivity>();
        }

        /// <summary>
        /// Method which initiates resource levelling on the underlying model. 
        /// </summary>
        /// <param name="includeCompletingTasks">Sets this value to include tasks which are already complete in the levelling calculation.</param>
        /// <param name="start">Sets the start time from which all activities will be moved forward as a result of resource levelling.</param>
        public void LevelResources(bool includeCompletingTasks, DateTime start)
        {
            if (Model != null)
            {
                Model.LevelResources(includeCompletingTasks, start);
            }
        }

        #region Private methods
        /// <summary>
        /// Counts every descendant at all depths, not only direct children. For example, a parent
        /// with two children, one of which has three children, gives 5.
        /// </summary>
        int GetChildCount(IActivity activity)
        {
            int ch = 0;
            foreach (var ac in activity.ChildActivities)
            {
                ch++;
                ch += GetChildCount(ac);
            }
            return ch;

        }
        /// <summary>
        /// Counts the descendants that have rows in the flat list, going below a child only when
        /// that child is expanded.
        /// </summary>
        int GetVisibleChildCount(IActivity activity)
        {
            int ch = 0;
            foreach (var ac in activity.ChildActivities)
            {
                if (!ActivityViews.Contains(ac))
                    continue;
                ch++;
                if (ActivityViews[ac].IsExpanded)
                    ch += GetVisibleChildCount(ac);
            }
            return ch;
        }
        private List<int> GetActivitiesToBeMadeChildren(int index, int indentLevel)
        {
            List<int> ls = new List<int>();
            for (int i = index; i < ActivityViews.Count; i++)
            {
                // The scan stops at the first shallower row, because that row ends the current
                // subtree.
                if (ActivityViews[i].IndentLevel < indentLevel)
                    break;
                else if (ActivityViews[i].IndentLevel == indentLevel)
                    ls.Add(i);
            }
            return ls;
        }

        /// <summary>
        /// Method that returns the ActivityView object which which can be a parent
        /// for an item with indentLevel starting from index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="parentIndentLevel"></param>
        /// <returns></returns>
        private IActivityView GetParentableActivityView(int index, int parentIndentLevel)
        {
            for (int i = index; i >= 0; i--)
            {
                if (ActivityViews[i].IndentLevel == parentIndentLevel)
                    return ActivityViews[i];
                else if (ActivityViews[i].IndentLevel < parentIndentLevel)
                    break;
            }
            return null;
        }

        /// <summary>
        /// Look for a view at an indentLevel below (forward) or above (backward) the given index.
        /// </summary>
        /// <param name="indentLevel"></param>
        /// <param name="from"></param>
        /// <param name="forward"></param>
        /// <returns></returns>
        private int LookForViewWithIndentLevel(int indentLevel, int from, bool forward = true)
        {
            if (forward == true)
            {
                for (int i = from; i < ActivityViews.Count; i++)
                {
                    if (ActivityViews[i].IndentLevel == indentLevel)
                        return i;
                }
            }
            else
            {
                // Searches backwards and includes the from row itself. Returns -1 when no row at
                // that indent level is found.
                for (int i = from; i >= 0; --i)
                {
                    if (ActivityViews[i].IndentLevel == indentLevel)
                        return i;
                }
            }
            return -1;
        }

        #endregion

        #region Miscellanous Methods

        /// <summary>
        /// Adds a new item to the underlying model's datasource collection.
        /// </summary>   
        public IActivity AddNewItem(object optionalArgument)
        {
            return Model.CreateNewActivity(optionalArgument, true);
        }

        public IActivity AddNewItem(object optionalArgument, bool addToList)
        {
            return Model.CreateNewActivity(optionalArgument, addToList);            
        }

        /// <summary>
        /// Inserts a new model item as a sibling of the specified index.
        /// </summary>
        public IActivity InsertNewItemAsSiblingBelow(object optionalArgument, int index)
        {
            return InsertNewItemAsSiblingBelow(optionalArgument, index, true);
        }

        public IActivity InsertNewItemAsSiblingBelow(object optionalArgument, int index, bool addToList)
        {
            // The new activity is added at the end of the list, then moved up below the row at
            // index.
            var newActivity = AddNewItem(optionalArgument, addToList);
            IActivityView rowWhichBecomesChild = null;
            var isExpanded = true;
            if (index != -1)
            {
                rowWhichBecomesChild = ActivityViews[index];
                isExpanded = rowWhichBecomesChild.IsExpanded;
                // The target row is collapsed for the move, so the new row lands after it rather
                // than as its first child. Its expanded state is restored afterwards.
                rowWhichBecomesChild.IsExpanded = false;
            }
            // With index -1, MoveRows receives -1 as the destination.
            IGanttTable.MoveRows(ActivityViews.Count - 1, 1, index);
            if (rowWhichBecomesChild != null)
            {
                rowWhichBecomesChild.IsExpanded = isExpanded;
            }
            return newActivity;
        }

        /// <summary>
        /// Inserts a new item as a child of the specified parent.
        /// </summary>
        public IActivity InsertNewItemAsChildOf(object optionalArgument, int destParent)
        {
            return InsertNewItemAsChildOf(optionalArgument, destParent, true);
        }

        public IActivity InsertNewItemAsChildOf(object optionalArgument, int destParent, bool addToList)
        {
            var newActivity = AddNewItem(optionalArgument, addToList);
            // The newly added activity is taken to be the last row, at ActivityViews.Count - 1.
            IGanttTable.InsertRowsAsChild(ActivityViews.Count - 1, 1, destParent);
            return newActivity;
        }
        #endregion

        private bool IsDepStackHighlightOn()
        { return (HighlightBehavior & GanttHighlightBehavior.HighlightFullDependencyStackOnMouseOver) ==
                GanttHighlightBehavior.HighlightFullDependencyStackOnMouseOver; }
        internal void OnActivityHighlighted(IActivity activity, bool highlighted)
        {
            if (IsDepStackHighlightOn())
            {
                // Highlighting spreads through the whole chain of predecessors and the whole chain
                // of successors, not just direct neighbours.
                HighlightDependentBarsRecursively(activity, true, highlighted);
                HighlightDependentBarsRecursively(activity, false, highlighted);
            }
        }

        internal void OnDependencyHighlighted(IActivityDependency dep, bool highlighted)
        {
            if (IsDepStackHighlightOn())
            {
                // For a dependency line, the predecessors of its target and the successors of its
                // source are highlighted, which covers the chain on both sides.
                HighlightDependentBarsRecursively(dep.ToActivity, true, highlighted);
                HighlightDependentBarsRecursively(dep.FromActivity, false, highlighted);
            }
        }

        /// <summary>
        /// Recursion follows dependency links with no visited set, so it relies on the dependency
        /// graph having no cycles.
        /// </summary>
        private void HighlightDependentBarsRecursively(IActivity activity, bool pred, bool highlighted)
        {
            // search for dependents (predecessors or successors)
            IList<IActivityDependency> list = null;
            if (pred)
                list = Model.Dependencies.GetPredecessors(activity);
            else
                list = Model.Dependencies.GetSuccessors(activity);
            foreach (var d in list)
            {
                // Dependencies or activities without a view are skipped for highlighting, but the
                // recursion still continues through them.
                var depView = DependencyViews.ContainsKey(d) ? DependencyViews[d] : null;
                if (depView != null)
                    depView.IsRelatedItemHighlighted = highlighted;
                if (pred)
                {                    
                    var av = ActivityViews.Contains(d.FromActivity) ? ActivityViews[d.FromActivity] : null;
                    if (av != null)
                        av.IsRelatedItemHighlighted = highlighted;
                    HighlightDependentBarsRecursively(d.FromActivity, true, highlighted);
                }
                else
                {
                    var av = ActivityViews.Contains(d.ToActivity) ? ActivityViews[d.ToActivity] : null;
                    if (av != null)
                        av.IsRelatedItemHighlighted = highlighted;
                    HighlightDependentBarsRecursively(d.ToActivity, false, highlighted);
                }
            }
        }

        /// <summary>
        /// Gets the items control which hosts the task bar rows in the Chart.
        /// </summary>
        public Control TaskItemsControlHost
        {
            get
            {
                if (_taskItemsControlHost == null)
                {
                    // The host is looked up once and cached.
                    _taskItemsControlHost = GanttChart.TopContentControl.GetChild<GanttTaskItemsControl>(false);
                }
                return _taskItemsControlHost;
            }
        }

        GanttTaskItemsControl _taskItemsControlHost;

        protected override UIElement GetMatchingChartRow(int index)
        {
            if (TaskItemsControlHost == null)
                throw new Exception("GanttControl.TaskItemsControlHost is found to be null. This could happen if the GanttControl's template was customized in an unsupported way.");
            // Any task bar is found only to reach the panel that holds all bars. The index then
            // picks the row inside that panel.
            var rowBar = TaskItemsControlHost.GetChild<GanttTaskItemBar>(false);
            var panel = VisualTreeHelper.GetParent(rowBar) as Panel;
            if (panel == null)
                throw new Exception("Could not find the StackPanel that contains the GanttTaskItemBars. This could happen if the GanttControl's template was customized in an unsupported way.");
            return panel.Children[index] as UIElement;
        }

        protected override UIElement GetMatchingChartRow(object activityView)
        {
            if (TaskItemsControlHost == null)
                throw new Exception("GanttControl.TaskItemsControlHost is found to be null. This could happen if the GanttControl's template was customized in an unsupported way.");
            var rowBar = TaskItemsControlHost.GetChild<GanttTaskItemBar>(false);
            var panel = VisualTreeHelper.GetParent(rowBar) as Panel;
            if (panel == null)
                throw new Exception("Could not find the StackPanel that contains the GanttTaskItemBars. This could happen if the GanttControl's template was customized in an unsupported way.");
            foreach (GanttTaskItemBar item in panel.Children)
            {
                if (item.ActivityView == activityView)
                    return item;
            }

            return null;
        }

        protected override bool ShouldSyncChartToTableByRowPosition()
        {
            return true;
        }

        protected override void RefreshDisplayIndexOfChildren()
        {
            ActivityViews.RefreshDisplayIndexOfChildren();
        }
    }
    #endregion
}

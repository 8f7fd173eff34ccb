using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt;
using System.Collections;
using System.Windows.Data;
using System.Collections.Specialized;


namespace MelleRa.Windows.Controls.FlexyGantt
{
    #region DependencyViewList

    /// <summary>
    /// DependencyViewList that is used as a style for the dependency panel.
    /// </summary>
    public class FGDependencyViewList : DependencyViewList
    {
        FlexyGantt _fg = null;
        System.Collections.IEnumerable _dataSource = null;

        /// <summary>
        /// Create an instance of FGDependencyViewList class.
        /// </summary>
        public FGDependencyViewList(System.Collections.IEnumerable dependencyListSource, FlexyGantt fg)
        {
            this._fg = fg;
            this.HiddenList = new DependencyViewList();
            DataSource = dependencyListSource;
        }

        /// <summary>
        /// The DependencyListSource.
        /// </summary>
        System.Collections.IEnumerable DataSource
        {
            get
            {
                return this._dataSource;
            }
            set
            {
                // Setting the same collection again does nothing, so rebuilding does not cost a
                // full rebuild and handlers are not attached twice.
                if (this._dataSource != value)
                {
                    // The old collection is detached before the field changes, because
                    // UnwireDataSourceEvents reads DataSource to find what to detach from.
                    if (this._dataSource != null)
                    {
                        UnwireDataSourceEvents();
                    }
                    this._dataSource = value;
                    if (this._dataSource != null)
                    {
                        WireDataSourceEvents();
                    }
                    // Rebuilding runs for every change, including to null, so the views always
                    // match the current source.
                    UpdateList();
                }
            }
        }

        /// <summary>
        /// Unwire the data source events
        /// </summary>
        void UnwireDataSourceEvents()
        {
            INotifyCollectionChanged ncc = DataSource as INotifyCollectionChanged;
            if (ncc != null)
            {
                ncc.CollectionChanged -= NotifyingDataSource_CollectionChanged;
            }
        }

        /// <summary>
        /// Wire the data source events.
        /// </summary>
        void WireDataSourceEvents()
        {
            INotifyCollectionChanged ncc = DataSource as INotifyCollectionChanged;
            if (ncc != null)
            {
                ncc.CollectionChanged += new NotifyCollectionChangedEventHandler(NotifyingDataSource_CollectionChanged);
            }
        }

        /// <summary>
        /// Dispose the item and unwire the events.
        /// </summary>
        public void Dispose()
        {
            // Setting the source to null detaches the collection handler and disposes every view
            // through UpdateList.
            DataSource = null;
        }

        /// <summary>
        /// Called when the NotifyingDataSource's CollectionChanged event is
        /// fired.
        /// </summary>
        private void NotifyingDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add, Remove and Replace are applied one item at a time; Reset rebuilds everything
            // from the source.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnItemsAdded(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnItemsRemoved(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    OnItemsRemoved(e.OldItems);
                    OnItemsAdded(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    UpdateList();
                    break;
                // Order in this list does not matter to drawing, so a move needs no action.
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Update list.
        /// </summary>
        private void UpdateList()
        {
            // Each old view is disposed to detach it from the flat row source, and its position
            // handler is removed so a discarded view can no longer add itself back into this list
            // or the hidden list.
            foreach (IDependencyView dv in this)
            {
                dv.Dispose();
                dv.VerticalPositionChanged -= depView_VerticalPositionChanged;
            }
            foreach (IDependencyView dv in HiddenList)
            {
                dv.Dispose();
                dv.VerticalPositionChanged -= depView_VerticalPositionChanged;
            }
            HiddenList.Clear();
            // Clearing happens before the source is checked, so setting the source to null leaves
            // an empty list with every old view detached.
            this.Clear();
            if (DataSource == null)
            {
                return;
            }
            foreach (object depItem in DataSource)
            {
                OnAddItem(depItem);
            }

        }

        /// <summary>
        /// Add new items.
        /// </summary>
        private void OnItemsAdded(System.Collections.IList newItems)
        {
            foreach (object newItem in newItems)
            {
                OnAddItem(newItem);
            }

        }

        /// <summary>
        /// Add new items.
        /// </summary>
        private void OnAddItem(object item)
        {
            // Each new view gets its own bindings from the chart settings and watches the flat row
            // source until it is disposed.
            FGDependencyView dependencyView = new FGDependencyView(item, this._fg);
            dependencyView.VerticalPositionChanged += new EventHandler(depView_VerticalPositionChanged);
            this.Add(dependencyView);
        }

        /// <summary>
        /// Remove items.
        /// </summary>
        private void OnItemsRemoved(System.Collections.IList oldItems)
        {
            foreach (object oldItem in oldItems)
            {
                OnRemoveItem(oldItem);
            }
        }

        /// <summary>
        /// Remove an item.
        /// </summary>
        private void OnRemoveItem(object item)
        {
            // The indexer looks a view up by its data item; a removed item with no view is
            // ignored.
            IDependencyView dependencyView = this[item] ?? HiddenList[item];
            if (dependencyView != null)
            {
                // Both this list and the hidden list are searched, so the view for the removed
                // item leaves whichever list holds it.
                this.Remove(dependencyView);
                HiddenList.Remove(dependencyView);
                dependencyView.VerticalPositionChanged -= depView_VerticalPositionChanged;
                dependencyView.Dispose();
            }
        }

        /// <summary>
        /// Holds views whose two rows are both off screen, so they can come back when either row
        /// shows again.
        /// </summary>
        DependencyViewList HiddenList { get; set; }

        /// <summary>
        /// The row position of one of the items is changed. Take action based on that.
        /// </summary>
        void depView_VerticalPositionChanged(object sender, EventArgs e)
        {
            // The sender is always an FGDependencyView from this list, because this handler is
            // only attached in OnAddItem and UpdateList.
            IDependencyView dv = sender as IDependencyView;

            //If neither of the items is visible, then this dependency should not be displayed
            if (dv.StartRowIndex == -1 && dv.EndRowIndex == -1)
            {
                //add it to the hidden list only if it is not already there, and remove it from the actual list.
                if (HiddenList[dv.DataSource] == null)
                {
                    HiddenList.Add(dv);
                }
                this.Remove(dv);
            }
            else
            {
                //check whether it is in the hidden list. If so, then this item should be displayed
                if (HiddenList[dv.DataSource] != null)
                {
                    HiddenList.Remove(dv);
                    this.Add(dv);
                }
            }
        }
    }

    #endregion

    #region DependencyView

    /// <summary>
    /// Represents a dependency relation between two items.
    /// </summary>
    public class FGDependencyView : FrameworkElement, IDependencyView, IDisposable
    {
        FlexyGantt _fg = null;
        private GanttChart GanttChart
        {
            get
            {
                return _fg.GanttChart;
            }
        }

        /// <summary>
        /// Create a new instance of DependencyView.
        /// Initializes the StartTime and EndTime properties to their extreme ends, so that they are displayed immediately without
        /// waiting for the user to set it.
        /// </summary>
        public FGDependencyView(object dataSource, FlexyGantt fg)
        {
            this.DataContext = dataSource;
            _fg = fg;

            //Setup bindings
            if (fg.DependencyLineTypeBinding != null)
            {
                SetupBinding(fg.DependencyLineTypeBinding, DependencyTypeProperty);
            }
            if (fg.DependencyLineStartItemBinding != null)
            {
                SetupBinding(fg.DependencyLineStartItemBinding, StartItemProperty);
            }
            if (fg.DependencyLineEndItemBinding != null)
            {
                SetupBinding(fg.DependencyLineEndItemBinding, EndItemProperty);
            }
            //setup shape bindings
            if (fg.DependencyLineIsStartFixedShapeBinding != null)
            {
                SetupBinding(fg.DependencyLineIsStartFixedShapeBinding, IsStartFixedShapeProperty);
            }
            if (fg.DependencyLineIsEndFixedShapeBinding != null)
            {
                SetupBinding(fg.DependencyLineIsEndFixedShapeBinding, IsEndFixedShapeProperty);
            }

            //Setup row positioning
            if (fg.DependencyLineStartRowItemBinding != null)
            {
                SetupBinding(fg.DependencyLineStartRowItemBinding, StartRowItemProperty);
            }
            if (fg.DependencyLineEndRowItemBinding != null)
            {
                SetupBinding(fg.DependencyLineEndRowItemBinding, EndRowItemProperty);
            }
            if (fg.DependencyLineStartItemYPosAdjustmentBinding != null)
            {
                SetupBinding(fg.DependencyLineStartItemYPosAdjustmentBinding, StartItemYPosAdjustmentProperty);
            }
            if (fg.DependencyLineEndItemYPosAdjustmentBinding != null)
            {
                SetupBinding(fg.DependencyLineEndItemYPosAdjustmentBinding, EndItemYPosAdjustmentProperty);
            }

            //setup start/end time bindings
            this.SetupStartTimeBinding();
            this.SetupEndTimeBinding();

            //Monitor
            _fg.FlatTreeItemsSource.CollectionChanged += FlatTreeItemsSource_CollectionChanged;
        }

        /// <summary>
        /// Dispose the instance
        /// </summary>
        public void Dispose()
        {
            // The row source would otherwise hold this view alive through its handler, and it
            // would keep reacting to row changes.
            _fg.FlatTreeItemsSource.CollectionChanged -= FlatTreeItemsSource_CollectionChanged;
        }

        #region time properties

        /// <summary>
        /// Setup starttime binding
        /// </summary>
        void SetupStartTimeBinding()
        {
            Binding startItemTimeBind = null;
            //Setup StartTime property
            if (DependencyType == DependencyType.FinishToStart || DependencyType == DependencyType.FinishToFinish)
            {
                startItemTimeBind = _fg.TaskEndTimeBinding;
            }
            else
            {
                startItemTimeBind = _fg.TaskStartTimeBinding;
            }
            // With no start item the start time goes back to DateTime.MinValue instead of keeping
            // a stale binding.
            if (StartItem != null)
            {
                SetupBinding(startItemTimeBind, StartTimeProperty, StartItem);
            }
            else
            {
                ClearValue(StartTimeProperty);
            }
        }

        /// <summary>
        /// Setup endtime binding
        /// </summary>
        void SetupEndTimeBinding()
        {
            Binding endItemTimeBind = null;
            // With FinishToStart or StartToStart the line ends at the start time of the target
            // task; otherwise it ends at its end time. For example FinishToStart joins the
            // source's end to the target's start.
            if (DependencyType == DependencyType.FinishToStart || DependencyType == DependencyType.StartToStart)
            {
                endItemTimeBind = _fg.TaskStartTimeBinding;
            }
            else
            {
                endItemTimeBind = _fg.TaskEndTimeBinding;
            }
            if (EndItem != null)
            {
                SetupBinding(endItemTimeBind, EndTimeProperty, EndItem);
            }
            else
            {
                ClearValue(EndTimeProperty);
            }
        }

        #endregion

        #region row index properties

        void FlatTreeItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //Do we need to change index binding ?
            if (e.NewItems != null)
            {
                // Rows that appear bind the index to their new node; rows that disappear go
                // through the same call, which finds no node and sets the index to -1.
                foreach (object newItem in e.NewItems)
                {
                    // Items in the flat row source are assumed to be FlexyNodeData; any other item
                    // type causes a null reference here.
                    FlexyNodeData itemChanged = newItem as FlexyNodeData;
                    if (itemChanged.Data == this.StartRowItem)
                    {
                        OnStartRowItemChanged();
                    }
                    if (itemChanged.Data == this.EndRowItem)
                    {
                        OnEndRowItemChanged();
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    FlexyNodeData itemChanged = oldItem as FlexyNodeData;
                    if (itemChanged.Data == this.StartRowItem)
                    {
                        OnStartRowItemChanged();
                    }
                    if (itemChanged.Data == this.EndRowItem)
                    {
                        OnEndRowItemChanged();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Setup individual binding for this item.
        /// This is not possible using XAML in begin binding or in constructor, as these properties are
        /// not available.
        /// </summary>
        private void SetupBinding(Binding binding, DependencyProperty prop, object dataContext)
        {
            // A fresh binding is built for each view, copying only path, converter, converter
            // parameter and mode from the shared template.
            Binding newBinding = new Binding();
            newBinding.Path = binding.Path;
            newBinding.Converter = binding.Converter;
            newBinding.ConverterParameter = binding.ConverterParameter;
            newBinding.Mode = binding.Mode;
            // A null context keeps the view's own DataContext, the link item, as the binding
            // source.
            if (dataContext != null)
            {
                newBinding.Source = dataContext;
            }
            // A converter with no parameter of its own gets the link item, so one shared converter
            // can tell which link it is converting for.
            if (newBinding.Converter != null && newBinding.ConverterParameter == null)
            {
                //provide the host as converter parameter
                newBinding.ConverterParameter = this.DataContext;
            }
            SetBinding(prop, newBinding);
        }

        private void SetupBinding(Binding binding, DependencyProperty prop)
        {
            SetupBinding(binding, prop, null);
        }

        #region DataSource Property

        /// <summary>
        /// Returns the DataSource item.
        /// </summary>
        public object DataSource { get { return DataContext; } }

        #endregion

        #region StartRowIndex Property
        /// <summary>
        /// Gets or sets the start row index for the dependancy line.
        /// </summary>
        /// <remarks>The dependency line will be drawn starting from the right boundary of the task at this row.</remarks>
        /// <DefaultValue>-1</DefaultValue>
        public int StartRowIndex
        {
            get { return (int)GetValue(StartRowIndexProperty); }
            set { SetValue(StartRowIndexProperty, value); }
        }

        /// <summary>
        /// Dependency StartRowIndex.
        /// </summary>
        public static readonly DependencyProperty StartRowIndexProperty =
            DependencyProperty.Register("StartRowIndex", typeof(int), typeof(FGDependencyView),
            new PropertyMetadata(-1, DisplayIndexChanged));

        #endregion

        #region EndRowIndex Property

        /// <summary>
        /// Gets or sets the end row index for the dependancy line.
        /// </summary>
        /// <remarks>The dependency line will be drawn ending at the left boundary of the task at this row.</remarks>
        /// <DefaultValue>-1</DefaultValue>
        public int EndRowIndex
        {
            get { return (int)GetValue(EndRowIndexProperty); }
            set { SetValue(EndRowIndexProperty, value); }
        }



        /// <summary>
        /// Dependency Row Index
        /// </summary>
        public static readonly DependencyProperty EndRowIndexProperty =
            DependencyProperty.Register("EndRowIndex", typeof(int), typeof(FGDependencyView),
            new PropertyMetadata(-1, DisplayIndexChanged));

        #endregion

        #region StartItem Property

        /// <summary>
        /// Gets or sets the actual business item whose time is to be used as start time of this dependency.
        /// </summary>
        public object StartItem
        {
            get { return (object)GetValue(StartItemProperty); }
            set { SetValue(StartItemProperty, value); }
        }

        /// <summary>
        /// Dependency Start Item.
        /// </summary>
        public static readonly DependencyProperty StartItemProperty =
            DependencyProperty.Register("StartItem", typeof(object), typeof(FGDependencyView),
            new PropertyMetadata(null, TimeSourceChanged));

        #endregion

        #region StartTime Property
        /// <summary>
        /// Gets or sets the Start time for the dependancy line.
        /// It is synchronized with the task at the StartRowIndex.
        /// </summary>
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// Dependency Start Time.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(FGDependencyView),
            new PropertyMetadata(DateTime.MinValue));

        #endregion

        #region EndItem Property

        /// <summary>
        /// Gets or sets the actual business item whose time is to be used as end time of this dependency.
        /// </summary>
        public object EndItem
        {
            get { return (object)GetValue(EndItemProperty); }
            set { SetValue(EndItemProperty, value); }
        }

        /// <summary>
        /// Dependency End Item.
        /// </summary>
        public static readonly DependencyProperty EndItemProperty =
            DependencyProperty.Register("EndItem", typeof(object), typeof(FGDependencyView),
            new PropertyMetadata(null, TimeSourceChanged));

        #endregion


        #region EndTime Property
        /// <summary>
        /// Gets or sets the End time for the dependancy line.
        /// It is synchronized with the task at the EndRowIndex.
        /// </summary>
        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        /// <summary>
        /// Dependency EndTime.
        /// </summary>
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(FGDependencyView),
            new PropertyMetadata(DateTime.MinValue));

        #endregion

        #region DependencyType property.
        /// <summary>
        /// Gets or sets the type of Dependency Line which needs to be drawn.
        /// </summary>
        /// <remarks>The default value is FinishToStart.</remarks>
        public DependencyType DependencyType
        {
            get { return (DependencyType)GetValue(DependencyTypeProperty); }
            set { SetValue(DependencyTypeProperty, value); }
        }

        /// <summary>
        /// Dependency Type.
        /// </summary>
        public static readonly DependencyProperty DependencyTypeProperty =
            DependencyProperty.Register("DependencyType", typeof(DependencyType), typeof(FGDependencyView),
            new PropertyMetadata(DependencyType.FinishToStart, TimeSourceChanged));

        /// <summary>
        /// Handle a DependencyType, StartItem or EndItem change: each decides which time the start
        /// and end times are bound to.
        /// </summary>
        static void TimeSourceChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView depView = d as FGDependencyView;
            if (depView != null)
            {
                depView.SetupStartTimeBinding();
                depView.SetupEndTimeBinding();
            }
        }

        #endregion

        #region IsHighlited

        /// <summary>
        /// Gets or sets a value that indicates whether this dependency line is highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Dependency IsHighlighted.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(FGDependencyView),
            new PropertyMetadata(false));

        #endregion

        #region IsRelatedItemHighlighted

        /// <summary>
        /// Gets or sets a value that indicates whether a related item of this dependency line is highlighted.
        /// </summary>
        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        /// <summary>
        /// Dependency IsRelatedItemHighlighted.
        /// </summary>
        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(FGDependencyView),
            new PropertyMetadata(false));

        #endregion

        #region IsEndFixedShape
        /// <summary>
        /// Gets or sets a value indicating whether to draw a fixed shape for End point of the dependency.
        /// </summary>
        /// <remarks>
        /// By default, the EndPoint shape is an arrowhead. The user can enable or disable a fixed shape
        /// using this property. Disabling the property, will render the arrowhead. 
        /// </remarks>
        public bool IsEndFixedShape
        {
            get { return (bool)GetValue(IsEndFixedShapeProperty); }
            set { SetValue(IsEndFixedShapeProperty, value); }
        }

        /// <summary>
        /// Dependency IsEndFixedShape.
        /// </summary>
        public static readonly DependencyProperty IsEndFixedShapeProperty =
            DependencyProperty.Register("IsEndFixedShape", typeof(bool), typeof(FGDependencyView),
            new PropertyMetadata(false));

        #endregion

        #region IsStartFixedShape
        /// <summary>
        /// Gets or sets a value indicating whether to draw a fixed shape for starting point of the dependency.
        /// </summary>
        /// <remarks>
        /// Currently, starting point of the dependency is drawn as an ellipse. Enabling this property, 
        /// will render a square for the start point.        
        /// </remarks>
        public bool IsStartFixedShape
        {
            get { return (bool)GetValue(IsStartFixedShapeProperty); }
            set { SetValue(IsStartFixedShapeProperty, value); }
        }

        /// <summary>
        /// Dependency IsStartFixedShape.
        /// </summary>
        public static readonly DependencyProperty IsStartFixedShapeProperty =
            DependencyProperty.Register("IsStartFixedShape", typeof(bool), typeof(FGDependencyView),
            new PropertyMetadata(false));

        #endregion

        #region StartRowItem property

        /// <summary>
        /// Gets or sets the actual business item at which the StartRowIndex has to be updated.
        /// </summary>
        /// <remarks>The dependency line will be drawn starting from the right boundary of the task at this row.</remarks>
        /// <DefaultValue>null</DefaultValue>
        public object StartRowItem
        {
            get { return (object)GetValue(StartRowItemProperty); }
            set { SetValue(StartRowItemProperty, value); }
        }

        /// <summary>
        /// Dependency start row item.
        /// </summary>
        public static readonly DependencyProperty StartRowItemProperty =
            DependencyProperty.Register("StartRowItem", typeof(object), typeof(FGDependencyView),
            new PropertyMetadata(new PropertyChangedCallback(StartRowItemChanged)));

        #endregion

        #region EndRowItem property

        /// <summary>
        /// Gets or sets the actual business item at which the EndRowIndex has to be updated.
        /// </summary>
        /// <remarks>The dependency line will be drawn ending at the left boundary of the task at this row.</remarks>
        /// <DefaultValue>null</DefaultValue>
        public object EndRowItem
        {
            get { return (object)GetValue(EndRowItemProperty); }
            set { SetValue(EndRowItemProperty, value); }
        }

        /// <summary>
        /// Dependency end row item.
        /// </summary>
        public static readonly DependencyProperty EndRowItemProperty =
            DependencyProperty.Register("EndRowItem", typeof(object), typeof(FGDependencyView),
            new PropertyMetadata(new PropertyChangedCallback(EndRowItemChanged)));

        #endregion

        #region StartItemYPosAdjustment property

        /// <summary>
        /// Gets or sets the adjustment to StartItem so that dependency is shown easily.
        /// </summary>
        /// <remarks>The dependency line will be drawn starting from the starting item's CenterY position + 
        /// this adjustment.
        /// Since the dependency item alone knows the image/display template it will use to render, 
        /// the dependency item must decide this adjustment.</remarks>
        /// <DefaultValue>0</DefaultValue>
        public double StartItemYPosAdjustment
        {
            get { return (double)GetValue(StartItemYPosAdjustmentProperty); }
            set { SetValue(StartItemYPosAdjustmentProperty, value); }
        }

        /// <summary>
        /// Dependency start item YPosAdjustment
        /// </summary>
        public static readonly DependencyProperty StartItemYPosAdjustmentProperty =
            DependencyProperty.Register("StartItemYPosAdjustment", typeof(double), typeof(FGDependencyView),
            new PropertyMetadata(new PropertyChangedCallback(DisplayIndexChanged))); 

        #endregion

        #region EndItemYPosAdjustment property

        /// <summary>
        /// GEts or sets adjustment to EndItem so that the dependency is shown easily
        /// </summary>
        /// <remarks>The dependency line will be drawn ending at the End item's CenterY position + 
        /// this adjustment.
        /// Since the dependency item alone knows the image/display template it will use to render, 
        /// the dependency item must decide this adjustment.</remarks>
        /// <DefaultValue>0</DefaultValue>
        public double EndItemYPosAdjustment
        {
            get { return (double)GetValue(EndItemYPosAdjustmentProperty); }
            set { SetValue(EndItemYPosAdjustmentProperty, value); }
        }

        /// <summary>
        /// Dependency end item
        /// </summary>
        public static readonly DependencyProperty EndItemYPosAdjustmentProperty =
            DependencyProperty.Register("EndItemYPosAdjustment", typeof(double), typeof(FGDependencyView),
            new PropertyMetadata(new PropertyChangedCallback(DisplayIndexChanged)));

        #endregion

        #region StartRowItem processing

        static void StartRowItemChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView depView = d as FGDependencyView;
            if (depView != null)
            {
                depView.OnStartRowItemChanged();
            }
        }

        void OnStartRowItemChanged()
        {
            SetupStartIndexBinding();
        }

        /// <summary>
        /// Setup the start index binding
        /// </summary>
        void SetupStartIndexBinding()
        {
            //Setup binding...
            if (StartRowItem != null)
            {
                // A row item with no node in the flat source is not visible, for example under a
                // collapsed parent.
                IFlexyNodeData nodeData = _fg.FlatTreeItemsSource.GetItemFromDataSource(StartRowItem);
                if (nodeData == null)
                {
                    //item should be hidden. This item is invisible, so dependency should not render.
                    this.StartRowIndex = -1;
                    return;
                }

                // Binding to the node's DisplayIndex keeps the start row correct as rows above are
                // added or removed.
                Binding displayIndexBind = new Binding("DisplayIndex");
                displayIndexBind.Source = nodeData;
                SetBinding(StartRowIndexProperty, displayIndexBind);
            }

        }

        #endregion

        #region EndRowItem processing

        static void EndRowItemChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView depView = d as FGDependencyView;
            if (depView != null)
            {
                depView.OnEndRowItemChanged();
            }
        }

        void OnEndRowItemChanged()
        {
            SetupEndIndexBinding();
        }

        /// <summary>
        /// Setup the end index binding
        /// </summary>
        void SetupEndIndexBinding()
        {
            //Setup binding...
            if (EndRowItem != null)
            {
                IFlexyNodeData nodeData = _fg.FlatTreeItemsSource.GetItemFromDataSource(EndRowItem);
                if (nodeData == null)
                {
                    //item should be hidden. This item is invisible, so dependency should not render.
                    this.EndRowIndex = -1;
                    return;
                }

                Binding displayIndexBind = new Binding("DisplayIndex");
                displayIndexBind.Source = nodeData;
                SetBinding(EndRowIndexProperty, displayIndexBind);
            }

        }

        #endregion

        #region DisplayIndexChanged event

        static void DisplayIndexChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView depView = d as FGDependencyView;
            if (depView != null)
            {
                depView.OnVerticalPositionChanged();
            }
        }

        /// <summary>
        /// Invokes the VerticalPositionChanged event
        /// </summary>
        protected virtual void OnVerticalPositionChanged()
        {
            // The handler list is read from the field once per test and call; the add and remove
            // accessors only ever swap in a whole new delegate, so any list seen here is complete.
            if (this.cb != null)
            {
                this.cb(this, EventArgs.Empty);
            }
        }

        EventHandler cb;

        /// <summary>
        /// This event is fired whenever either start /end row index has changed.
        /// </summary>
        public event EventHandler VerticalPositionChanged
        {
            add
            {
                EventHandler eh2;
                EventHandler eh = this.cb;
                do
                {
                    eh2 = eh;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eh2, value);
                    eh = System.Threading.Interlocked.CompareExchange<EventHandler>(ref
                            this.cb, value2, eh2);
                }
                while (eh != eh2);
                      
            }
            remove
            {
                EventHandler eh2;
                EventHandler eh = this.cb;
                do
                {
                    eh2 = eh;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eh2, value);
                    eh = System.Threading.Interlocked.CompareExchange<EventHandler>(ref
                        this.cb, value2, eh2);
                }
                while (eh != eh2);

            }
        }

        #endregion
        
    }
    #endregion        

   

    #region Converter
    /// <summary>Does the following conversion:
    /// DependencyInfoList to DependencyViewList
    /// </summary>
    public class DepListToDepViewListConverter : IValueConverter
    {
        FlexyGantt _fg = null;

        public DepListToDepViewListConverter(FlexyGantt fg)
        {
            this._fg = fg;
        }

        /// <summary>
        /// Do the conversion.
        /// </summary>
        /// <returns>Expects IEnumerable. Returns DependencyViewList</returns>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Without the flat row source no view could watch the rows, so conversion gives null
            // until it exists.
            if (_fg.FlatTreeItemsSource == null || value == null)
            {
                return null;
            }

            // A value that is not IEnumerable becomes a null source and so an empty list.
            return new FGDependencyViewList(value as System.Collections.IEnumerable, this._fg);
        }

        /// <summary>
        /// The view list is display only and can't be converted back to link items.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    
    #endregion



}

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Automation.Provider;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Connects the control's ItemsSource to a scheduling model and rebuilds that model when the
    /// source collection is replaced or reset.
    /// </summary>
    internal class GanttControlDataConnection
    {


        public GanttControlDataConnection(GanttControl gc)
        {
            GanttControl = gc;

        }
        private GanttControl GanttControl
        {
            get;
            set;
        }


        IEnumerable _dataSource;
        /// <summary>
        /// Moves the change subscription whenever the source changes, so the connection listens to
        /// one collection at a time and stops hearing from one it has left.
        /// </summary>
        private IEnumerable DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                // Assigning the same collection again does nothing, so the handler is never
                // subscribed twice.
                if (_dataSource != value)
                {
                    if (_dataSource != null)
                        UnwireDataSourceEvents();
                    _dataSource = value;
                    if (_dataSource != null)
                        WireDataSourceEvents();

                }
            }
        }
        public IGanttModel Model { get; set; }
        internal void OnItemsSourceUpdated()
        {

            // Taking the source from the control again also re-subscribes to its collection
            // events.
            DataSource = GanttControl.ItemsSource;
            UpdateModel(DataSource);

        }
        void UpdateModel(IEnumerable items)
        {
            // A null source leaves the control with no model instead of an empty one.
            if (items == null)
            {
                Model = null;
                return;
            }
            // A source that already is a model is used as given, and none of the control's
            // settings or bindings are applied to it.
            if (items is IGanttModel)
            {
                Model = items as IGanttModel;
                return;
            }

            var gc = GanttControl;

            // The model takes a snapshot of the control's settings and bindings, so changing them
            // later only matters once the model is rebuilt.
            Model = new DataBoundGanttModel(items, gc.ProjectStartDate, gc.ProjectEndDate, gc.ScheduleFrom,
                gc.ValidateDependencySetting, gc.EnforceDependencyConstraints, gc.AutoCalculateSummaryTaskTimes, gc.AdjustDurationOnAssignment, gc.LagStringUnitsInHours,
              gc.IDBinding, gc.SortOrderBinding, gc.NameBinding, gc.IndentLevelBinding, gc.StartTimeBinding, gc.PreferredStartTimeBinding,
            gc.EffortBinding, gc.PredecessorIndicesBinding, gc.ProgressPercentBinding, gc.DescriptionBinding,
            gc.ResourceItemsSource, gc.ResourceNameBinding, gc.ResourceIDBinding, gc.ResourceScheduleBinding, gc.AssignedResourcesBinding, gc.CustomProgressCalculation, gc.WorkTimeSchedule
    )
    {
        CanShiftInProgressTasks = gc.CanShiftInProgressTasks
    };

            // The filter is applied only to a model built here.
            if (gc.FilterActivites != null)
                Model.Filter(gc.FilterActivites);


        }
        void UnwireDataSourceEvents()
        {
            var dataSource = DataSource as INotifyCollectionChanged;
            if (dataSource != null)
            {
                dataSource.CollectionChanged -= NotifyingDataSource_CollectionChanged;
            }
        }
        void WireDataSourceEvents()
        {
            var dataSource = DataSource as INotifyCollectionChanged;
            if (dataSource != null)
            {
                dataSource.CollectionChanged += NotifyingDataSource_CollectionChanged;
            }
        }


        double oldVScrollPos;
        void NotifyingDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
              {
            case NotifyCollectionChangedAction.Replace:
                                     // Clearing the source first removes the handler and makes the
                                     // next assignment count as a change, so the rebuild
                                     // subscribes again.
                                     DataSource = null;
                                     GanttControl.RefreshModelBinding();
                                     break;
            case NotifyCollectionChangedAction.Reset:
                                     // The scroll position is read from the grid when it is
                                     // visible and from the chart otherwise, and it is restored
                                     // the same way after the layout pass.
                                     if (GanttControl.GanttChart.IsGridVisible)
                                     {

                                         if (GanttControl.GanttTable.GetScrollProvider() != null)
                                         {
                                             // If the grid has no scroll provider, the value kept
                                             // from the previous reset is restored.
                                             oldVScrollPos = GanttControl.GanttTable.GetScrollProvider().VerticalScrollPercent;
                                         }
                                     }
                                     else
                                     {
                                         oldVScrollPos = GanttControl.GanttChart.GetVerticalScrollPercent();
                                         // These flags are set before the chart is scrolled to the
                                         // top, so that scroll is not passed on as the user's own.
                                         GanttControl.ignoreChartScroll = true;
                                         GanttControl.ignoreGridScroll = true;
                                         GanttControl.GanttChart.SetVerticalScrollPercent(0);

                                     }
                                     DataSource = null;
                                     GanttControl.RefreshModelBinding();
                                     // The position can only be restored once the rebuilt rows
                                     // have been laid out, so this waits for the next layout pass
                                     // of the table.
                                     GanttControl.GanttTable.LayoutUpdated += GanttTable_LayoutUpdated;
                                     break;

              }
 
        }
        void GanttTable_LayoutUpdated(object sender, EventArgs e)
        {

            if (GanttControl.GanttChart.IsGridVisible)
            {

                IScrollProvider scroll = GanttControl.GanttTable.GetScrollProvider();
                if (scroll != null)
                {
                    // A percentage is only set when there is content to scroll, for example with
                    // fewer rows than fit on screen.
                    if (scroll.VerticallyScrollable)
                        scroll.SetScrollPercent(0, oldVScrollPos);
                }
            }
            else
            {
                GanttControl.GanttChart.SetVerticalScrollPercent(oldVScrollPos);

            }

            // The handler removes itself so the position is restored only once per reset and does
            // not undo later scrolling.
            GanttControl.GanttTable.LayoutUpdated -= GanttTable_LayoutUpdated;
        }


    }
}

/*
 * Keeps a live list of the source items whose start and end times fall within the Gantt chart's
 * computed view range, widened on both sides by a buffer. The list is rebuilt on load, when the
 * view time range changes, and when the source collection is reset or has items replaced. Added
 * source items are tested one by one and removed ones are dropped without a test. A non-null
 * result from the FlexyGantt's filter event replaces the built-in range test and becomes the whole
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;

using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    internal class TimeRangeFilteredItems : ItemsSourceListening
    {
        /// <summary>
        /// Read from the gantt on every test, so a new buffer value takes effect at the next
        /// rebuild.
        /// </summary>
        public TimeSpan Buffer { get { return this.FlexyGantt.TimeRangeFilteredTasksTimeBuffer; } }

        public TimeRangeFilteredItems(FlexyGantt gantt,
                                      IEnumerable sourceItems, Binding startTimeBinding,
                                      Binding endTimeBinding)
            :base(gantt, sourceItems, startTimeBinding, endTimeBinding)
        {
            this.FlexyGantt.GanttChart.ViewTimeRangeChanged += new EventHandler(_gc_ViewTimeRangeChanged);

            // Until the chart is loaded, no filtering happens; the first rebuild is deferred to
            // its Loaded event.
            if (this.FlexyGantt.GanttChart.IsLoaded)
            {
                Filter();
            }
            else
            {
                this.FlexyGantt.GanttChart.Loaded += new RoutedEventHandler(GanttChart_Loaded);
            }
        }

        void GanttChart_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself so the load-time rebuild runs once; later rebuilds come
            // from view range changes.
            this.FlexyGantt.GanttChart.Loaded -= new RoutedEventHandler(GanttChart_Loaded);
            Filter();
        }

        void _gc_ViewTimeRangeChanged(object sender, EventArgs e)
        {
            Filter();        
        }

        private void Filter()
        {
            // The list is emptied first, so every rebuild starts from nothing rather than
            // adjusting the previous result.
            Clear();
            // A non-null result is added as it stands, with no range test; null means the built-in
            // test is used.
            IEnumerable customFilteredItems = this.FlexyGantt.RaiseFilterTasksByTimeRange(this.SourceItems);
            if (customFilteredItems != null)
            {
                foreach (object o in customFilteredItems)
                {
                    Add(o);
                }
            }
            else
            {
                foreach (object o in SourceItems)
                {
                    bool bInTime = IsInTimeRange(o);
                    if (bInTime)
                    {
                        Add(o);
                    }
                }
            }
        }


        /// <summary>
        /// An item is kept unless both times lie before ComputedStartTime minus Buffer or both lie
        /// after ComputedEndTime plus Buffer. With a view of 10:00–12:00 and a 1 h buffer, an item
        /// from 07:00 to 08:30 is dropped (both before 09:00), 08:00–09:30 is kept, and 06:00–20:00
        /// is kept because it spans the view. An item whose start or end equals DateTime.MinValue
        /// is never kept.
        /// </summary>
        private bool IsInTimeRange(object item)
        {
            DateTime itemStartTime = new ValueBinder<DateTime>(item, StartTimeBinding, BindingMode.OneWay).Value;
            DateTime itemEndTime = new ValueBinder<DateTime>(item, EndTimeBinding, BindingMode.OneWay).Value;
            if (itemStartTime != DateTime.MinValue && itemEndTime != DateTime.MinValue)
            {
                if ((itemStartTime < this.FlexyGantt.GanttChart.ComputedStartTime - Buffer
                    && itemEndTime < this.FlexyGantt.GanttChart.ComputedStartTime - Buffer)
                    || (itemStartTime > this.FlexyGantt.GanttChart.ComputedEndTime + Buffer
                    && itemEndTime > this.FlexyGantt.GanttChart.ComputedEndTime + Buffer))
                {
                    return false;
                }

                return true;
            }

            return false;
        }


        protected override void OnSourceItemsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // With a custom filter the whole source is re-filtered, because the handler's
                    // result may change beyond the new items.
                    IEnumerable customFilteredItems = this.FlexyGantt.RaiseFilterTasksByTimeRange(this.SourceItems);
                    if (customFilteredItems != null)
                    {
                        Clear();
                        foreach (object o in customFilteredItems)
                        {
                            Add(o);
                        }

                        break;
                    }

                    // Without one, only the new items are tested and appended, leaving existing
                    // entries in place.
                    foreach (object i in e.NewItems)
                    {
                        if (IsInTimeRange(i))
                        {
                            Add(i);
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Old items are removed without a range test; any that were filtered out are
                    // simply not found.
                    foreach (object i in e.OldItems)
                    {
                        Remove(i);
                    }

                    break;

                case NotifyCollectionChangedAction.Replace:
                // Replace and Reset rebuild from scratch; Move and any other action leave the list
                // as it is.
                case NotifyCollectionChangedAction.Reset:
                    Filter();
                    break;
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;


namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Tracks the position of tasks in order to give better performance 
    /// for showing tasks in required frame
    /// </summary>
    public class TasksPositionTracker
    {

        #region Private Fields

        /// <summary>
        /// Held for subclasses; not read in this class.
        /// </summary>
        FlexyGantt _fg;

        IEnumerable _sourceItems;

        Binding _startTimeBinding;

        StartTimesList _startTimesList;

        #endregion Private Fields



        #region Protected Properties

        /// <summary>
        /// Gets the FlexyGantt control to which this instance is associated.
        /// </summary>
        protected FlexyGantt FlexyGantt
        {
            get { return _fg; }
        }


        /// <summary>
        /// Gets the source items from which filtered items are to be generated.
        /// </summary>
        protected IEnumerable SourceItems
        {
            get { return _sourceItems; }
        }

        
        /// <summary>
        /// Gets the path to be used for evaluating the startTime from an instance of item generically.
        /// </summary>
        protected Binding StartTimeBinding
        {
            get { return _startTimeBinding; }
        }

        #endregion Protected Properties

        #region Constructor

        /// <summary>
        /// The list is built from the whole source once here and then kept in step by change
        /// notifications.
        /// </summary>
        public TasksPositionTracker(FlexyGantt gantt, IEnumerable sourceItems, Binding startTimeBinding)
        {
            _fg = gantt;
            _sourceItems = sourceItems;
            _startTimeBinding = startTimeBinding;

     
            //Subscribe to events
            if (_sourceItems is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)_sourceItems).CollectionChanged += new NotifyCollectionChangedEventHandler(TimeRangeBasedItemsFilter_CollectionChanged);
            }

            _startTimesList = new StartTimesList();

            InitOrderedList();

        }

        #endregion



        #region Private Methods

        void TimeRangeBasedItemsFilter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSourceItemsCollectionChanged(e);
        }

        #endregion Private Methods




        /// <summary>
        /// Moves one task's start time; the old value must be one that was added, or the new one is
        /// added without removing anything.
        /// </summary>
        public  void UpdateTimes(DateTime newValue, DateTime oldValue)
        {
            _startTimesList.RemoveStartTimeFromList(oldValue);
            _startTimesList.AddStartTimeToList(newValue);
        }


        /// <summary>
        /// This indicated whether there are tasks that start before the given time
        /// </summary>
        public bool AreTasksAvailableBefore(DateTime time)
        {
            int index = _startTimesList.GetMatchingEntry(time);
            // Means no tasks
            if (index == -1)
                return false;
            // Is given time exactly at or before a task start time, have to go back
            if (time <= _startTimesList.GetTimeAtIndex(index) && index > 0)
                return true;

            //If the time is greater, there is no need to go back
            if (time > _startTimesList.GetTimeAtIndex(index))
                return true;

            return false;
        }

        /// <summary>
        /// Gets the start time of next task of tasks that start before the given time
        /// </summary>
        public DateTime GetNextTaskStartTimeLeft(DateTime time)
        {
            int index = _startTimesList.GetMatchingEntry(time);
            // Means no tasks
            if (index == -1)
                return DateTime.MinValue;
            // Is given time exactly at or before a task start time, have to go back
            if (time <= _startTimesList.GetTimeAtIndex(index) && index > 0)
                return _startTimesList.GetTimeAtIndex(index - 1);

            //If the time is greater, there is no need to go back
            if (time > _startTimesList.GetTimeAtIndex(index))
                return _startTimesList.GetTimeAtIndex(index);

            // Time is at or before the first start, so nothing lies to the left.
            return DateTime.MinValue;
        }

        /// <summary>
        /// This indicated whether there are tasks that start after the given time
        /// </summary>
        public bool AreTasksAvailableAfter(DateTime time)
        {
            int index = _startTimesList.GetMatchingEntry(time);
            // Means no tasks
            if (index == -1)
                return false;

            // Is given time exactly at a task start time or before
            if (time <= _startTimesList.GetTimeAtIndex(index))
                return true;

            //If the time is less than list time, there couldn't possibly be a task which starts before this 
            //and yet after or at the given time
            if (time > _startTimesList.GetTimeAtIndex(index))
                return false;
            return false;
        }

        
        /// <summary>
        /// Gets the closest task start time which is after the given time
        /// </summary>
        public DateTime GetNextTaskStartTimeRight(DateTime time)
        {
            int index = _startTimesList.GetMatchingEntry(time);
            // Means no tasks
            if (index == -1)
                return DateTime.MinValue;

            // An equal start counts as to the right, so a task starting exactly at time is
            // returned.
            if (time <= _startTimesList.GetTimeAtIndex(index))
                return _startTimesList.GetTimeAtIndex(index);

            if (time > _startTimesList.GetTimeAtIndex(index))
                return DateTime.MinValue;
            return DateTime.MinValue;
        }


        /// <summary>
        /// Null items are tracked as DateTime.MinValue, so they still occupy a slot in the list.
        /// </summary>
        private DateTime GetStartTime(object item)
        {
            if (item == null)
                return DateTime.MinValue;

            // A new binder per item evaluates the binding once; later changes to an item's start
            // time are not followed unless UpdateTimes is called.
            ValueBinder<DateTime> valueBinder = new ValueBinder<DateTime>(item, StartTimeBinding, BindingMode.OneWay);

            DateTime st = valueBinder.Value;

            return st;
        }

        protected virtual void OnSourceItemsCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object addedObject in e.NewItems)
                {
                    _startTimesList.AddStartTimeToList(GetStartTime(addedObject));
                }
            }

            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object removedObject in e.OldItems)
                {
                    _startTimesList.RemoveStartTimeFromList(GetStartTime(removedObject));
                }
            }

            else
            {
                // Replace, Move and Reset rebuild the whole list from the source, since only Add
                // and Remove are handled item by item.
                InitOrderedList();
            }

        }

        // Copy the given times to the list
        private void InitOrderedList()
        {
            _startTimesList.Clear();

            foreach (object item in this.SourceItems)
            {
                _startTimesList.AddStartTimeToList(GetStartTime(item));
            }
        }




        /// <summary>
        /// Unsubscribes with a new delegate of the same method and target, which removes the
        /// handler added in the constructor.
        /// </summary>
        internal void Dispose()
        {
            //Unsubscribe from events
            if (_sourceItems is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)_sourceItems).CollectionChanged -= new NotifyCollectionChangedEventHandler(TimeRangeBasedItemsFilter_CollectionChanged);
            }

            _startTimesList.Clear();
        }
    }
}

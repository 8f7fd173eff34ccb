using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Data;


namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Listens to the collection changes raised by the source items.
    /// </summary>
    class ItemsSourceListening : ObservableCollection<object>
    {

        #region Private Fields

        /// <summary>
        /// Held only for subclasses; this class does not read it.
        /// </summary>
        FlexyGantt _fg;

        IEnumerable _sourceItems;

        Binding _startTimeBinding;
        Binding _endTimeBinding;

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

        /// <summary>
        /// Gets the path to be used for evaluating the endTime from an instance of item generically.
        /// </summary>
        protected Binding EndTimeBinding
        {
            get { return _endTimeBinding; }
        }


        #endregion Protected Properties


        #region Constructor

        /// <summary>
        /// Subscribes only when the source raises change notifications; a plain IEnumerable is kept
        /// but never observed. Nothing here unsubscribes, so the source keeps this instance alive.
        /// </summary>
        public ItemsSourceListening(FlexyGantt gantt, IEnumerable sourceItems, Binding startTimeBinding, Binding endTimeBinding)
        {
            _fg = gantt;
            _sourceItems = sourceItems;
            _startTimeBinding = startTimeBinding;
            _endTimeBinding = endTimeBinding;
     
            //Subscribe to events
            if (_sourceItems is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)_sourceItems).CollectionChanged += new NotifyCollectionChangedEventHandler(TimeRangeBasedItemsFilter_CollectionChanged);
            }
  

        }

        #endregion



        #region Private Methods

        void TimeRangeBasedItemsFilter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSourceItemsCollectionChanged(e);
        }

        #endregion Private Methods



        #region Protected Methods


        /// <summary>
        /// Empty hook; subclasses override it to react to source changes.
        /// </summary>
        protected virtual void OnSourceItemsCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        #endregion
    }
}

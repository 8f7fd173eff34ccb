namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;

    /// <summary>
    /// Holds the custom date ranges to highlight: fixed ones in DiscreetCustomRanges, and repeating
    /// ones supplied per view through ProvideRepeatingCustomRanges.
    /// </summary>
    public class CustomRangesInfos
    {
        public event CustomRangeInformationEventHandler ProvideRepeatingCustomRanges;
   
        public ObservableCollection<CustomRangeInfo> DiscreetCustomRanges { get; private set; }

        /// <summary>
        /// Does nothing when no handler is attached, so the args' CustomRanges list stays empty.
        /// </summary>
        internal void RaiseProvideRepeatingCustomRanges(CustomRangeInformationEventArgs args)
        {
            if (ProvideRepeatingCustomRanges != null)
                ProvideRepeatingCustomRanges(this, args);
        }

        public CustomRangesInfos()
        {
            DiscreetCustomRanges = new ObservableCollection<CustomRangeInfo>();
        }
    }
    
    /// <summary>
    /// A highlighted date range with the template used to draw it; start and end are fixed after
    /// construction.
    /// </summary>
    public class CustomRangeInfo
    {
        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public DataTemplate DataTemplate { get; private set; }

        /// <summary>
        /// Optional extra information about this custom range.
        /// </summary>
        public object Tag { get; set; }

        public CustomRangeInfo(DateTime startTime, DateTime endTime, DataTemplate dataTemplate)
        {
            StartTime = startTime;
            EndTime = endTime;

            // Equal start and end are accepted, giving a zero-length range.
            if (endTime < startTime)
            {
                throw new ArgumentException(
                    "endTime cannot be earlier than startTime in a call to CustomRangeInfo constructor.");
            }

            DataTemplate = dataTemplate;
        }
    }

    public class CustomRangeInformationEventArgs : EventArgs
    {
        public DateTime ViewStartTime { get; private set; }

        public DateTime ViewEndTime { get; private set; }

        public List<CustomRangeInfo> CustomRanges { get; private set; }

        /// <summary>
        /// CustomRanges starts empty so handlers can add to it directly.
        /// </summary>
        public CustomRangeInformationEventArgs(DateTime viewStartTime, DateTime viewEndTime)
        {
            ViewStartTime = viewStartTime;
            ViewEndTime = viewEndTime;

            CustomRanges = new List<CustomRangeInfo>();
        }
    }
}

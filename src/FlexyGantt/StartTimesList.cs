using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Sorted list of distinct start times with a per-time count, so duplicate start times share
    /// one slot and are removed only when the last one goes.
    /// </summary>
    class StartTimesList
    {
        List<DateTime> _orderedStartTimes;

        Dictionary<DateTime, int> _timeVsEntries;


        public StartTimesList()
        {
            _orderedStartTimes = new List<DateTime>();
            _timeVsEntries = new Dictionary<DateTime, int>();
        }

        /// <summary>
        /// All indexes >= the count will return DateTime.MinValue
        /// </summary>
        public DateTime GetTimeAtIndex(int index)
        {
            // Negative indexes are not caught here and will throw.
            if (_orderedStartTimes.Count <= index)
                return DateTime.MinValue;

            return (_orderedStartTimes[index]);
        }

        /// <summary>
        /// Computes the appropriate place in the Ordered List and place it and 
        /// also adds or increments the matching entry of _timeVsEntries
        /// </summary>
        public void AddStartTimeToList(DateTime st)
        {
            if (_orderedStartTimes.Count == 0)
            {
                _orderedStartTimes.Add(st);
                _timeVsEntries[st] = 1; // number of entries
                return;
            }


            // The search returns the equal entry, else the nearest later one, else the last index
            // when every entry is earlier.
            int index = GetMatchingEntryRecursively(0, _orderedStartTimes.Count - 1, st);

            //Already has such an entry just increment the number of entries with such time
            if (_orderedStartTimes[index] == st)
            {

                _timeVsEntries[st]++;
                return;
            }

            // Added after the matched entry
            if ((_orderedStartTimes[index] < st))
            {
                // Only reached when every entry is earlier than st, so it appends at the end.
                _orderedStartTimes.Insert(index + 1, st);
                _timeVsEntries[st] = 1; // number of entries
                return;
            }

            if ((_orderedStartTimes[index] > st))
            {
                _orderedStartTimes.Insert(index, st);
                _timeVsEntries[st] = 1;
            }

        }


        /// <summary>
        /// Removes the start time entry from the Ordered List and removes
        /// an entry of _timeVsEntries field
        /// </summary>
        public void RemoveStartTimeFromList(DateTime st)
        {
            // Removing a time that is not present does nothing; the count of other times is
            // untouched.
            if (_orderedStartTimes.Count == 0)
                return;

            int index = GetMatchingEntryRecursively(0, _orderedStartTimes.Count - 1, st);

            //Already has such an entry just decrement the number of entries with such time
            if (_orderedStartTimes[index] == st)
            {

                _timeVsEntries[st]--;

                //If there is no entry with such time, remove such an entry
                if (_timeVsEntries[st] == 0)
                {
                    _orderedStartTimes.RemoveAt(index);
                    _timeVsEntries.Remove(st);
                }
            }
        }

        public void Clear()
        {
            _timeVsEntries.Clear();
            _orderedStartTimes.Clear();
        }


        /// <summary>
        /// Returns the index of the item which is equal to given time or the closest
        /// item after it; the last index if all items are before the given time.
        /// </summary>
        public int GetMatchingEntry(DateTime time)
        {
            // -1 marks an empty list; callers test it before indexing.
            if (_orderedStartTimes.Count == 0)
                return -1;

            return GetMatchingEntryRecursively(0, _orderedStartTimes.Count - 1, time);


        }


        #region Private Methods
        /// <summary>
        /// This method is at the heart of all purposes of this class, making this class relatively efficient.
        /// This searches, within the given range, for the entry whose start time matches 
        /// the given time or is the closest one after it.
        /// </summary>
        private int GetMatchingEntryRecursively(int startPos, int lastPos, DateTime time)
        {

            // If the given time is before the given starting position
            // return the  startingposition
            if (time < _orderedStartTimes[startPos])
            {
                return startPos;
            }

            // If the given time is after the given ending position
            // return the  ending position
            if (_orderedStartTimes[lastPos] < time)
            {
                return lastPos;
            }


            if (time == _orderedStartTimes[startPos])
            {
                return startPos;
            }
            if (time == _orderedStartTimes[lastPos])
            {
                return lastPos;
            }

            int midPos = (lastPos + startPos) / 2;

            // this will be good for finding exact match, but it's not necessary

            if (_orderedStartTimes[midPos] == time)
            {
                return midPos;
            }

            if (_orderedStartTimes[midPos] < time)
            {
                return GetMatchingEntryRecursively(midPos + 1, lastPos, time);
            }

            // midPos stays in the range because the entry there may be the nearest later one.
            return GetMatchingEntryRecursively(startPos, midPos, time);
        }

        #endregion
    }
}

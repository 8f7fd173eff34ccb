using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents a collection of <see cref="TimePeriod"/>s.
    /// </summary>
    public class TimePeriodCollection : IEnumerable<TimePeriod>
    {
        /// <summary>
        /// The internal generic list of <see cref="TimePeriod"/>s.
        /// </summary>
        private List<TimePeriod> _intervals;
        /// <summary>
        /// The minimum <see cref="T:System.DateTime"/>, represented by the <see cref="TimePeriod"/>s in the collection.
        /// </summary>
        private DateTime _start;
        /// <summary>
        /// The cumulative length of all <see cref="TimePeriod"/>s in the collection.
        /// </summary>
        private TimeSpan _duration;
        /// <summary>
        /// The maximum <see cref="T:System.DateTime"/>, represented by the <see cref="TimePeriod"/>s in the collection.
        /// </summary>
        private DateTime _end;

        /// <summary>
        /// Initializes a new instance of <see cref="TimePeriodCollection"/>.
        /// </summary>
        public TimePeriodCollection()
        {
            // Start begins at MaxValue and end at MinValue, so the first Add replaces both; an
            // empty collection reports these sentinels.
            _intervals = new List<TimePeriod>();
            _start = DateTime.MaxValue;
            _duration = TimeSpan.Zero;
            _end = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TimePeriodCollection"/> which contains elements copied from the specified initial values list.
        /// </summary>
        /// <param name="initialValues">List of <see cref="TimePeriod"/>s which will be added to the <see cref="TimePeriodCollection"/>.</param>
        public TimePeriodCollection(IEnumerable<TimePeriod> initialValues):this()
        {
             if(initialValues!=null)
                 AddRange(initialValues);
        }

        /// <summary>
        /// Adds a <see cref="TimePeriod"/> object to the <see cref="TimePeriodCollection"/>.
        /// </summary>
        /// <param name="timePeriod">The <see cref="TimePeriod"/> to add.</param>
        /// <remarks>
        /// When <see cref="TimePeriod"/>s are added to the <see cref="TimePeriodCollection"/> they are sorted in ascending order. Start and end values are updated accordingly.
        /// Overlaped time periods are joined into a single <see cref="TimePeriod"/>.
        /// </remarks>
        public void Add(TimePeriod timePeriod)
        {
            // Periods are stored read-only so that indexed copies cannot be changed; the caller's
            // struct is a copy and is not affected.
            timePeriod.IsReadOnly = true;

            // Negative periods are flipped to run forwards, so every stored period has a
            // non-negative duration.
            if (timePeriod.Duration < TimeSpan.Zero)
            {
                timePeriod = new TimePeriod(timePeriod.End, timePeriod.Start, true);
            }


            // Optimization, since most often intervals added to this collection
            // last the last start, hence, this new one will start, after this collection's finish.
            if (timePeriod.Start >= _end)
            {
                _intervals.Add(timePeriod);
                if (timePeriod.Start < _start)
                    _start = timePeriod.Start;
                _duration += timePeriod.Duration;
                _end = timePeriod.End;
                return;
            }

            // Periods are kept sorted and non-overlapping; each branch below merges with every
            // neighbour it reaches and then returns.
            for (int i = 0; i < Count; i++)
            {
                TimePeriod item = _intervals[i];

                // If the new interval is before the current, insert it and return;
                if (timePeriod.End < item.Start)
                {
                    _intervals.Insert(i, timePeriod);
                    if (timePeriod.Start < _start)
                        _start = timePeriod.Start;
                    _duration += timePeriod.Duration;
                    return;
                }

                if (timePeriod.Start < item.Start)
                {
                    // The new period starts before this item and overlaps it, because the test
                    // above did not return.
                    TimePeriod? previousPeriod = (i <= 0) ? default(TimePeriod?) : new TimePeriod?(_intervals[i - 1]);
                    if (!previousPeriod.HasValue || (timePeriod.Start > previousPeriod.Value.End))
                    {
                        TimePeriod tp = item.Union(timePeriod);
                        _intervals[i] = tp;
                        if (tp.Start < _start)
                            _start = tp.Start;
                        _duration += tp.Duration - item.Duration;
                        MergeFollowing(i);
                        if (tp.End > _end)
                            _end = tp.End;
                        return;
                    }

                    TimePeriod tp2 = previousPeriod.Value;
                    // Bridges the previous period and this item; later stored periods that the
                    // merged period reaches are joined as well.
                    TimePeriod tp3 = item.Union(tp2).Union(timePeriod);
                    _intervals.RemoveAt(i);
                    _intervals[i - 1] = tp3;
                    // The total duration stays the sum of the stored periods: remove the old
                    // lengths and add the merged length.
                    _duration += tp3.Duration - item.Duration - tp2.Duration;
                    MergeFollowing(i - 1);
                    if (tp3.End > _end)
                        _end = tp3.End;
                    return;
                }

                if (timePeriod.Start < item.End)
                {
                    // The new period starts inside this item; it may reach the next one.
                    TimePeriod? nextPeriod = (i >= Count - 1) ? default(TimePeriod?) : new TimePeriod?(_intervals[i + 1]);
                    if (!nextPeriod.HasValue || (timePeriod.End < nextPeriod.Value.Start))
                    {
                        TimePeriod tp = item.Union(timePeriod);
                        _intervals[i] = tp;
                        _duration += tp.Duration - item.Duration;
                        if (tp.End > _end)
                            _end = tp.End;
                        return;
                    }
                    TimePeriod tp2 = nextPeriod.Value;
                    TimePeriod tp3 = item.Union(tp2).Union(timePeriod);
                    _intervals.RemoveAt(i);
                    // After RemoveAt(i) the next period has shifted to index i, so the merged
                    // result overwrites it.
                    _intervals[i] = tp3;
                    _duration += tp3.Duration - item.Duration - tp2.Duration;
                    MergeFollowing(i);
                    if (tp3.End > _end)
                        _end = tp3.End;
                    return;
                }
            }

            // Reached only when the loop found no place for the period; it is appended as the last
            // entry.
            _intervals.Add(timePeriod);
            if (timePeriod.Start < _start)
                _start = timePeriod.Start;
            _duration += timePeriod.Duration;
            _end = timePeriod.End;
        }

        /// <summary>
        /// Joins the stored periods that follow the specified index and overlap the period at that index.
        /// </summary>
        private void MergeFollowing(int index)
        {
            while (index + 1 < _intervals.Count && _intervals[index + 1].Start <= _intervals[index].End)
            {
                TimePeriod current = _intervals[index];
                TimePeriod next = _intervals[index + 1];
                TimePeriod merged = current.Union(next);
                _intervals[index] = merged;
                _intervals.RemoveAt(index + 1);
                _duration += merged.Duration - current.Duration - next.Duration;
            }
        }

        /// <summary>
        /// Adds a range of <see cref="TimePeriod"/> objects to the <see cref="TimePeriodCollection"/>.
        /// </summary>
        /// <param name="timeIntervals">The list of <see cref="TimePeriod"/> to add.</param>
        public void AddRange(IEnumerable<TimePeriod> timeIntervals)
        {
            foreach (var current in timeIntervals)
            {
                Add(current);
            }
        }

        /// <summary>
        /// Returns an enumerator that is used to iterate through the elements of a <see cref="TimePeriodCollection"/>. This is a <b>foreach</b> language support method.
        /// </summary>
        public IEnumerator<TimePeriod> GetEnumerator()
        {
            return _intervals.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that is used to iterate through the elements of a <see cref="TimePeriodCollection"/>. This is a <b>foreach</b> language support method.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets the ordered enumeration of <see cref="TimePeriod"/>s in the <see cref="TimePeriodCollection"/> in ascending order.
        /// </summary>
        public IEnumerable<TimePeriod> Ascending
        {
            get
            {
                
                // The list is already kept sorted; this copies it by start.
                var res = _intervals.OrderBy(interval => interval.Start);
                return res;
            }
        }

        /// <summary>
        /// Gets the number of elements actually contained in the <see cref="TimePeriodCollection"/>.
        /// </summary>
        public int Count
        {
            get { return _intervals.Count; }
        }

        /// <summary>
        /// Gets the ordered enumeration of <see cref="TimePeriod"/>s in the <see cref="TimePeriodCollection"/> in descending order.
        /// </summary>
        public IEnumerable<TimePeriod> Descending
        {
            get
            {
               
                var res = _intervals.OrderByDescending(interval => interval.Start);
                return res;
            }
        }

        /// <summary>
        /// Gets the sum of <see cref="T:System.TimeSpan"/>s of all <see cref="TimePeriod"/>s in the <see cref="TimePeriodCollection"/>.
        /// </summary>
        public TimeSpan Duration
        {
            get { return _duration; }
        }

        /// <summary>
        /// Gets the <see cref="T:System.DateTime"/> value that represents the highest value of the <see cref="TimePeriod.End"/> property of all <see cref="TimePeriod"/>s in the <see cref="TimePeriodCollection"/>.
        /// </summary>
        public DateTime Finish
        {
            get { return _end; }
        }

        /// <summary>
        /// Gets the <see cref="TimePeriod"/> at the specified index.
        /// </summary>
        public TimePeriod this[int index]
        {
            get { return _intervals[index]; }
        }

        /// <summary>
        /// Gets the <see cref="T:System.DateTime"/> value that represents the lowest value of the <see cref="TimePeriod.Start"/> property of all <see cref="TimePeriod"/>s in the <see cref="TimePeriodCollection"/>.
        /// </summary>
        public DateTime Start
        {
            get { return _start; }
        }
    }
}

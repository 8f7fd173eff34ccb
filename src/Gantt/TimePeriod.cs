/*
 * Holds a span of time as a start, a signed duration and a cached end that every constructor and
 * setter recomputes as start plus duration. Durations may be negative, and they are clamped so the
 * end never leaves the DateTime range. A read-only flag makes the setters throw. Intersect and
 * Union first turn both periods into ascending bounds, compute on those, and then give the result
 * the same direction as the inputs when both run the same way, and the reverse when they differ.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt
{
    public struct TimePeriod : IEquatable<TimePeriod>, IComparable<TimePeriod>
    {
        private DateTime _start;
        private TimeSpan _duration;
        private DateTime _end;
        private static TimePeriod _emptyPeriod;

        public TimePeriod(DateTime start, TimeSpan duration):this(start, duration, false)
        {
            
        }

        static TimePeriod()
        {
            // Built read-only, so code that tries to change a copy of Empty gets an exception from
            // the setters.
            _emptyPeriod = new TimePeriod(DateTime.MinValue, DateTime.MinValue, true);
        }
        
        public static TimePeriod Empty
        {
            get { return _emptyPeriod; }
        }

        public bool IsEmpty
        {
            // Any period with both ends at DateTime.MinValue counts as empty, read-only or not.
            get { return (Start == DateTime.MinValue && End == DateTime.MinValue); }
        }

        /// <summary>
        /// A finish before start gives a negative duration.
        /// </summary>
        public TimePeriod(DateTime start, DateTime finish):this(start, (finish-start))
        {
        }

        internal TimePeriod(DateTime start, DateTime end, bool isReadOnly):this(start, end-start, isReadOnly)
        {

        }

        public TimePeriod(DateTime start, TimeSpan duration, bool isReadOnly)
            : this()
        {

            // Clamping keeps start.Add from throwing: with start at DateTime.MaxValue minus one
            // day and a two-day duration, the duration becomes one day and the end is
            // DateTime.MaxValue.
            if (duration > TimeSpan.Zero && duration > (DateTime.MaxValue - start))
            {
                duration = (DateTime.MaxValue - start);
            }
            else if (duration < TimeSpan.Zero && duration < (DateTime.MinValue - start))
            {
                duration = (DateTime.MinValue - start);
            }
            _start = start;
            _duration = duration;
            _end = start.Add(duration);
            IsReadOnly = isReadOnly;
        }

        
        /// <summary>
        /// Copies the argument, not this instance, keeping its read-only flag.
        /// </summary>
        public TimePeriod Clone(TimePeriod from)
        {
            return new TimePeriod(from.Start, from.End, from.IsReadOnly);
        }

        /// <summary>
        /// TimePeriodCollection.Add sets this on the copies it stores.
        /// </summary>
        internal Boolean IsReadOnly{ get; set; }

        [System.ComponentModel.Category("Content")]
        public DateTime Start
        {
            get { return _start; }
            set
            {
                if (IsReadOnly)
                {
                    throw new Exception("Cannot set Start on a ReadOnly TimePeriod.");
                }
                if (value == _start)
                    return;
                // The duration is kept, so setting Start shifts the whole period.
                _start = value;
                _end = _start.Add(_duration);
            }
        }

        [System.ComponentModel.Category("Content")]
        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                if (IsReadOnly)
                {
                    throw new Exception("Cannot set Duration on a ReadOnly TimePeriod.");
                }
                // Same clamping as the constructor, using the current start.
                if (value > TimeSpan.Zero && value > (DateTime.MaxValue - _start))
                {
                    value = (DateTime.MaxValue - _start);
                }
                else if (value < TimeSpan.Zero && value < (DateTime.MinValue - _start))
                {
                    value = (DateTime.MinValue - _start);
                }
                if (value == _duration)
                    return;
                _duration = value;
                _end = _start.Add(_duration);
            }
        }

        [System.ComponentModel.Category("Content")]
        public DateTime End
        {
            get { return _end; }
            set
            {
                if (IsReadOnly)
                {
                    throw new Exception("Cannot set End on a ReadOnly TimePeriod.");
                }
                // Start stays fixed and only the duration changes: with start 08:00, setting End
                // to 06:00 gives a duration of minus two hours.
                Duration = (value - Start);
            }
        }

        public bool Equals(TimePeriod other)
        {
            // Only start and duration are compared; the read-only flag is ignored.
            if (!Start.Equals(other.Start))
                return false;

            return Duration.Equals(other.Duration);
        }

        public int CompareTo(TimePeriod other)
        {
            // Ordering uses the start alone, so two periods with the same start but different
            // lengths compare as 0 while Equals returns false.
            return Start.CompareTo(other.Start);
        }

        /// <summary>
        /// Intersects one time period with another. Returns null, if they do not intersect.
        /// </summary>
        /// <param name="other">The other time period.</param>
        public TimePeriod? Intersect(TimePeriod other)
        {
            DateTime otherStart, otherFinish;
            DateTime thisStart, thisFinish;

            if (IsPositiveDuration(this))
            {
                thisStart = this.Start;
                thisFinish = this.End;
            }
            else
            {
                thisStart = this.End;
                thisFinish = this.Start;
            }
            
            if (IsPositiveDuration(other))
            {
                 otherStart = other.Start;
                 otherFinish = other.End;
            }
            else
            {
                otherStart = other.End;
                otherFinish = other.Start;
            }

            // Periods that only touch, such as 08:00-10:00 and 10:00-12:00, count as not
            // intersecting.
            if (thisStart >= otherFinish || thisFinish <= otherStart)
                return null;
            DateTime num = (thisStart > otherStart) ? thisStart : otherStart;
            DateTime num2 = (thisFinish < otherFinish) ? thisFinish : otherFinish;
            // Example: 08:00-12:00 with 10:00-14:00 gives 10:00-12:00; if the other is 14:00 with
            // minus four hours, the result starts at 12:00 with minus two hours.
            if (IsPositiveDuration(this) == IsPositiveDuration(other))
            {
                return new TimePeriod(num, num2);
            }
            return new TimePeriod(num2, num);
        }

        private static bool IsPositiveDuration(TimePeriod tp)
        {
            // A zero duration counts as positive.
            return (tp.Duration >= TimeSpan.Zero);
        }

        /// <summary>
        /// Makes a union of two time periods.
        /// </summary>
        /// <param name="other">The other time period.</param>
        public TimePeriod Union(TimePeriod other)
        {
            DateTime otherStart, otherFinish;
            DateTime thisStart, thisFinish;

            if (IsPositiveDuration(this))
            {
                thisStart = this.Start;
                thisFinish = this.End;
            }
            else
            {
                thisStart = this.End;
                thisFinish = this.Start;
            }

            if (IsPositiveDuration(other))
            {
                otherStart = other.Start;
                otherFinish = other.End;
            }
            else
            {
                otherStart = other.End;
                otherFinish = other.Start;
            }

            // Gaps are covered as well: 08:00-09:00 joined with 11:00-12:00 gives 08:00-12:00.
            DateTime num = (thisStart < otherStart) ? thisStart : otherStart;
            DateTime num2 = (thisFinish > otherFinish) ? thisFinish : otherFinish;
            if (IsPositiveDuration(this) == IsPositiveDuration(other))
            {
                return new TimePeriod(num, num2);
            }
            return new TimePeriod(num2, num);
        }
    }
}

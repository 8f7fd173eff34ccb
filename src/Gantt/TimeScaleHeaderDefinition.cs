namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    using MelleRa.Windows.Controls.Gantt.View;

    /// <summary>
    /// Describes one header row of the time axis; compared with ==, &gt; and &lt;, and copied with
    /// Clone.
    /// </summary>
    public class TimeScaleHeaderDefinition : DependencyObject
    {
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(
            "Type", typeof(TimeScaleType), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(TimeScaleType.Days));

        public static readonly DependencyProperty BaseTimeUnitWidthProperty = DependencyProperty.Register(
            "BaseTimeUnitWidth",
            typeof(double),
            typeof(TimeScaleHeaderDefinition),
            new PropertyMetadata(25d));

        public static readonly DependencyProperty BaseTimeScaleTypeProperty = DependencyProperty.Register(
            "BaseTimeScaleType", typeof(TimeScaleType), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(TimeScaleType.Hours));

        public static readonly DependencyProperty TextFormatProperty = DependencyProperty.Register(
            "TextFormat", typeof(string), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty HeaderHeightProperty = DependencyProperty.Register(
            "HeaderHeight",
            typeof(double),
            typeof(TimeScaleHeaderDefinition),
            new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty TimeUnitTemplateProperty = DependencyProperty.Register(
            "TimeUnitTemplate", typeof(DataTemplate), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(null));

        /// <summary>
        /// The default is evaluated once when the property is registered, not per instance.
        /// </summary>
        internal static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register(
            "StartTime", typeof(DateTime), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(DateTime.UtcNow));

        internal static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register(
            "EndTime", typeof(DateTime), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(DateTime.UtcNow));

        internal static readonly DependencyProperty WorkTimeScheduleProperty = DependencyProperty.Register(
            "WorkTimeSchedule",
            typeof(WorkTimeSchedule),
            typeof(TimeScaleHeaderDefinition),
            new PropertyMetadata(null));

        public event ProvideCustomTimeIntervalsEventHandler ProvideCustomTimeIntervals;

        internal void OnProvideTimeUnits(ProvideCustomTimeIntervalsEventArgs args)
        {
            if (ProvideCustomTimeIntervals != null)
                ProvideCustomTimeIntervals(this, args);
        }

        /// <summary>
        ///  Can be used to customize the header's displayed string (if no template is defined).
        /// </summary>
        private string _name;

        public string Name
        {
            get
            {
                // Returns the enum name for non-custom types when no name is set; a Custom header
                // with no name returns an empty string.
                if (string.IsNullOrEmpty(_name)
                    && (Type != TimeScaleType.Custom))
                    return this.Type.ToString();

                return _name ?? string.Empty;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// NOTE: If any property is changed, make sure you update the CLONE method!
        /// </summary>
        public event ProvideCustomHeaderTextEventHandler ProvideCustomHeaderText;

        internal void OnProvideCustomHeaderText(ProvideCustomHeaderTextEventArgs args)
        {
            if (ProvideCustomHeaderText != null)
                ProvideCustomHeaderText(this, args);
        }

        /// <summary>
        /// Lets callers skip building event args when no handler would read them.
        /// </summary>
        internal bool IsProvideCustomHeaderTextHandlerSet
        {
            get { return ProvideCustomHeaderText != null; }
        }

        public CustomTimeScaleTypeHint CustomTimeScaleTypeHint
        {
            get;
            set;
        }

        public TimeScaleType Type
        {
            get
            {
                return (TimeScaleType)this.GetValue(TypeProperty);
            }

            set
            {
                this.SetValue(TypeProperty, value);
            }
        }

        public double BaseTimeUnitWidth
        {
            get
            {
                return (double)this.GetValue(BaseTimeUnitWidthProperty);
            }

            // Only this class can set it, and Clone does not copy it, so a clone keeps the 25
            // default.
            private set
            {
                this.SetValue(BaseTimeUnitWidthProperty, value);
            }
        }

        /// <summary>
        /// Indicates which is the base time scale type for this header. Eg: if we are displaying Days + Hours, base type = Days, second = Hours.
        /// Internally, the Gantt control sets this to the BaseTimeScaleType in the next or previous header, as appropriate.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public TimeScaleType BaseTimeScaleType
        {
            get
            {
                return (TimeScaleType)this.GetValue(BaseTimeScaleTypeProperty);
            }

            internal set
            {
                this.SetValue(BaseTimeScaleTypeProperty, value);
            }
        }

        public string TextFormat
        {
            get
            {
                return (string)this.GetValue(TextFormatProperty);
            }

            set
            {
                this.SetValue(TextFormatProperty, value);
            }
        }

        public double HeaderHeight
        {
            get
            {
                return (double)this.GetValue(HeaderHeightProperty);
            }

            set
            {
                this.SetValue(HeaderHeightProperty, value);
            }
        }

        public DataTemplate TimeUnitTemplate
        {
            get
            {
                return (DataTemplate)GetValue(TimeUnitTemplateProperty);
            }

            set
            {
                SetValue(TimeUnitTemplateProperty, value);
            }
        }

        /// <summary>
        /// Each instance gets its own cache; Clone does not share it, so a clone starts with an
        /// empty cache.
        /// </summary>
        internal TimeUnitsCache _timeUnitsCache = new TimeUnitsCache();

        internal TimeUnitsCache TimeUnitsCache
        {
            get { return _timeUnitsCache; }
        }

        public override string ToString()
        {
            return string.Format("Type={0}, BaseTimeScaleType={1}, TextFormat={2}", this.Type, this.BaseTimeScaleType, this.TextFormat);
        }

        /// <summary>
        /// Copies the public settings and subscribes the same handlers to the copy.
        /// BaseTimeScaleType, BaseTimeUnitWidth, Name and the internal time properties are not
        /// copied. Any new compared property must be added here and in ==.
        /// </summary>
        public TimeScaleHeaderDefinition Clone()
        {
            TimeScaleHeaderDefinition ret = new TimeScaleHeaderDefinition();

            ret.CustomTimeScaleTypeHint = this.CustomTimeScaleTypeHint;
            ret.HeaderHeight = this.HeaderHeight;
            ret.TextFormat = this.TextFormat;
            ret.Type = this.Type;
            ret.TimeUnitTemplate = this.TimeUnitTemplate;

            if (this.ProvideCustomHeaderText != null)
            {
                // The handlers are added one by one in order, so the clone's invocation lists
                // match the source and == returns true.
                foreach (var handler in this.ProvideCustomHeaderText.GetInvocationList())
                {
                    ret.ProvideCustomHeaderText += (handler as ProvideCustomHeaderTextEventHandler);
                }
            }

            if (this.ProvideCustomTimeIntervals != null)
            {
                foreach (var handler in this.ProvideCustomTimeIntervals.GetInvocationList())
                {
                    ret.ProvideCustomTimeIntervals += (handler as ProvideCustomTimeIntervalsEventHandler);
                }
            }

            return ret;
        }

        /// <summary>
        /// Value equality over the settings Clone copies, plus identical handler lists in the same
        /// order. The casts to object avoid calling this operator again.
        /// </summary>
        public static bool operator ==(TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right)
        {
            if ((left as object) == null && (right as object) == null)
                return true;

            if ((left as object) == null || (right as object) == null)
                return false;

            if (left.CustomTimeScaleTypeHint != right.CustomTimeScaleTypeHint)
                return false;

            // CompareTo treats NaN as equal to NaN, unlike !=. Two unset (NaN) heights therefore
            // count as equal. If only one is NaN, the != check below fails.
            if (left.HeaderHeight.CompareTo(double.NaN) != 0
                || right.HeaderHeight.CompareTo(double.NaN) != 0)
            {
                if (left.HeaderHeight != right.HeaderHeight)
                    return false;
            }

            if (left.TextFormat != right.TextFormat)
                return false;

            if (left.Type != right.Type)
                return false;

            // Templates are compared by reference.
            if (left.TimeUnitTemplate != right.TimeUnitTemplate)
                return false;

            if (left.ProvideCustomHeaderText == null
                && right.ProvideCustomHeaderText != null)
                return false;

            if (left.ProvideCustomHeaderText != null
                && right.ProvideCustomHeaderText == null)
                return false;

            if (left.ProvideCustomHeaderText != null
                && right.ProvideCustomHeaderText != null)
            {
                Delegate[] delsLeft = left.ProvideCustomHeaderText.GetInvocationList();
                Delegate[] delsRight = right.ProvideCustomHeaderText.GetInvocationList();

                if (delsLeft.Length != delsRight.Length)
                    return false;

                // Order matters: the same handlers subscribed in a different order compare
                // unequal.
                for (int i = 0; i < delsLeft.Length; i++)
                {
                    if (delsLeft[i] != delsRight[i])
                        return false;
                }
            }

            if (left.ProvideCustomTimeIntervals == null
                && right.ProvideCustomTimeIntervals != null)
                return false;

            if (left.ProvideCustomTimeIntervals != null
                && right.ProvideCustomTimeIntervals == null)
                return false;

            if (left.ProvideCustomTimeIntervals != null
                && right.ProvideCustomTimeIntervals != null)
            {
                Delegate[] delsLeft = left.ProvideCustomTimeIntervals.GetInvocationList();
                Delegate[] delsRight = right.ProvideCustomTimeIntervals.GetInvocationList();

                if (delsLeft.Length != delsRight.Length)
                    return false;

                for (int i = 0; i < delsLeft.Length; i++)
                {
                    if (delsLeft[i] != delsRight[i])
                        return false;
                }
            }

            return true;
        }

        public static bool operator !=(TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Orders headers by time scale type, coarser being greater. A Custom header uses its
        /// hint's EquivalentType. It throws if that hint is missing.
        /// </summary>
        public static bool operator >(TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right)
        {
            TimeScaleType leftType = left.Type;
            TimeScaleType rightType = right.Type;

            if (leftType == TimeScaleType.Custom)
            {
                if (left.CustomTimeScaleTypeHint == null)
                    throw new Exception("Encountered a Custom TimeScaleType header with CustomTimeScaleTypeHint not set in TimeScaleHeaderDefinition's > operator.");

                leftType = left.CustomTimeScaleTypeHint.EquivalentType;
            }

            if (rightType == TimeScaleType.Custom)
            {
                if (right.CustomTimeScaleTypeHint == null)
                    throw new Exception("Encountered a Custom TimeScaleType header with CustomTimeScaleTypeHint not set in TimeScaleHeaderDefinition's > operator.");

                rightType = right.CustomTimeScaleTypeHint.EquivalentType;
            }

            if (leftType > rightType)
                return true;

            // With the same effective type, the one with more EquivalentUnits is greater; a plain
            // type counts as 1 unit. For example, a custom hint of 2 units compares greater than a
            // plain header of the same type.
            if (leftType == rightType)
            {
                if ((left.Type == TimeScaleType.Custom)
                    || (right.Type == TimeScaleType.Custom))
                {
                    int leftEquivalentUnits = (left.Type == TimeScaleType.Custom)
                                                  ? left.CustomTimeScaleTypeHint.EquivalentUnits
                                                  : 1;

                    int rightEquivalentUnits = (right.Type == TimeScaleType.Custom)
                                                   ? right.CustomTimeScaleTypeHint.EquivalentUnits
                                                   : 1;

                    if (leftEquivalentUnits > rightEquivalentUnits)
                        return true;

                    /*  Technically this should be: if (leftEquivalentUnits == rightEquivalentUnits) return false; 
                     *  However, we want to ensure the time axis displays - even if that implies violating a tiny bit
                     *  the "custom must be less" requirement.     
                     *  We do this to handle a case where custom days and days are the same, etc.
                     */

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Defined as not greater, so headers that are equal in order also count as less: a &lt; b
        /// and b &lt; a can both be true.
        /// </summary>
        public static bool operator <(TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right)
        {
            return !(left > right);
        }
    }

    /// <summary>
    /// Keeps TimeUnits for at most five ranges, keyed by the text of the start and end times.
    /// </summary>
    internal class TimeUnitsCache
    {
        private System.Collections.Generic.Dictionary<string, TimeUnits> _timeUnitsByRange;

        public TimeUnitsCache()
        {
            _timeUnitsByRange = new System.Collections.Generic.Dictionary<string, TimeUnits>();
        }

        public TimeUnits GetTimeUnitsCacheForRange(DateTime start, DateTime end)
        {
            string key = GetRangeString(start, end);

            if (_timeUnitsByRange.ContainsKey(key))
                return _timeUnitsByRange[key];

            return null;
        }

        public void SetTimeUnitsCacheForRange(DateTime start, DateTime end, TimeUnits timeUnits)
        {
            string key = GetRangeString(start, end);

            // Once five entries are held, one entry is dropped before adding. That keeps the count
            // at five, but a Dictionary does not promise which key comes first.
            if (_timeUnitsByRange.Keys.Count > 4)
            {
                _timeUnitsByRange.Remove(_timeUnitsByRange.Keys.First());
            }

            // An existing key is overwritten. Even so, the removal above still runs when the cache
            // is full.
            _timeUnitsByRange[key] = timeUnits;
        }

        public void ClearTimeUnitsCacheForRange(DateTime start, DateTime end)
        {
            string key = GetRangeString(start, end);

            _timeUnitsByRange.Remove(key);
        }

        private string GetRangeString(DateTime start, DateTime end)
        {
            // DateTime.ToString uses the current culture and drops milliseconds, so times under a
            // second apart share a key.
            return start.ToString() + "-" + end.ToString();
        }
    }
}

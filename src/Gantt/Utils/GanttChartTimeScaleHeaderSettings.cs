/*
 * Holds time-scale header settings for a Gantt control and applies them to a GanttBase once it is
 * assigned to BoundGantt. A checked-list source wraps all available header definitions and tracks
 * the selected ones. The selected list is read with its first entry as the top header and its last
 * as the bottom one, and it drives the applied headers and widths. Assigning BoundGantt checks the
 * numeric limits and then, inside one delayed-update batch, replaces the gantt's headers and
 * derives minimum, maximum and default base-unit widths. When auto-hiding is on, it also
 * subscribes to Zoomed so that at most MaximumTimeScaleHeadersCount viewable headers stay shown.
 * Replacing or clearing BoundGantt, as Dispose does, unsubscribes from the previous gantt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class GanttChartTimeScaleHeaderSettings : IDisposable
    {
        TimeScaleHeaderDefinitions _hdrs;
        CheckedListBoxSourceList<TimeScaleHeaderDefinition> _chckdLstItmsSrc;

        GanttBase _boundGantt;

        public GanttChartTimeScaleHeaderSettings(TimeScaleHeaderDefinitions headers)
            : this(headers, null)
        {
        }

        public GanttChartTimeScaleHeaderSettings(TimeScaleHeaderDefinitions headers, List<TimeScaleHeaderDefinition> selHeaders)
        {
            // These defaults pass the checks in ApplySettingsOnGantt; a DefaultBottomHeaderWidth
            // of -1 means a width picked by base time type in GetDefaultBottomHeaderWidth.
            AutoHidingTimeScaleHeaders = true;
            MaximumTimeScaleHeadersCount = 2;
            DefaultBottomHeaderWidth = -1;
            BottomHeaderMaxWidth = 35;
            TopHeaderMinWidth = 40;

            // SelectedHeaders and HeadersList both read from this source, built from all headers
            // plus the initial selection.
            _chckdLstItmsSrc = new CheckedListBoxSourceList<TimeScaleHeaderDefinition>(headers, selHeaders);
            TimeScaleHeaders = headers;
        }

        /// <summary>
        /// Clearing BoundGantt goes through its setter, which removes the Zoomed handler from the
        /// bound gantt.
        /// </summary>
        public void Dispose()
        {
            BoundGantt = null;
        }

        public bool AutoHidingTimeScaleHeaders { get; set; }
        public int MaximumTimeScaleHeadersCount { get; set; }
        public double BottomHeaderMaxWidth { get; set; }
        public double TopHeaderMinWidth { get; set; }
        public double DefaultBottomHeaderWidth { get; set; }
        public bool ResizeToFit { get; set; }

        public TimeScaleHeaderDefinitions TimeScaleHeaders
        {
            get { return _hdrs; }
            set
            {
                _hdrs = value;
            }
        }

        public List<TimeScaleHeaderDefinition> SelectedHeaders
        {
            get { return _chckdLstItmsSrc.SelectedItems; }
        }

        /// <summary>
        /// The clone refers to the same TimeScaleHeaders object and starts with no BoundGantt, so
        /// it applies nothing until it is bound.
        /// </summary>
        public GanttChartTimeScaleHeaderSettings Clone()
        {
            GanttChartTimeScaleHeaderSettings clone = new GanttChartTimeScaleHeaderSettings(this.TimeScaleHeaders, this.SelectedHeaders);
            clone.AutoHidingTimeScaleHeaders = this.AutoHidingTimeScaleHeaders;
            clone.BottomHeaderMaxWidth = this.BottomHeaderMaxWidth;
            clone.DefaultBottomHeaderWidth = this.DefaultBottomHeaderWidth;
            clone.MaximumTimeScaleHeadersCount = this.MaximumTimeScaleHeadersCount;
            clone.TopHeaderMinWidth = this.TopHeaderMinWidth;
            clone.ResizeToFit = this.ResizeToFit;
            return clone;
        }

        /// <summary>
        /// The casts to Object make the null checks compare references instead of calling this
        /// operator again. TimeScaleHeaders is compared by reference, while selected headers are
        /// compared by count and membership, so [A, B] equals [B, A].
        /// </summary>
        public static bool operator ==(GanttChartTimeScaleHeaderSettings left, GanttChartTimeScaleHeaderSettings right)
        {
            Object o1 = left;
            Object o2 = right;
            
            if (o1 == null && o2 == null)
                return true;
            
            if (o1 == null || o2 == null)
                return false;

            if (left.AutoHidingTimeScaleHeaders != right.AutoHidingTimeScaleHeaders)
                return false;

            if (left.BottomHeaderMaxWidth != right.BottomHeaderMaxWidth)
                return false;

            if (left.DefaultBottomHeaderWidth != right.DefaultBottomHeaderWidth)
                return false;

            if (left.MaximumTimeScaleHeadersCount != right.MaximumTimeScaleHeadersCount)
                return false;

            if (left.TopHeaderMinWidth != right.TopHeaderMinWidth)
                return false;

            if (left.ResizeToFit != right.ResizeToFit)
                return false;

            if (left.TimeScaleHeaders != right.TimeScaleHeaders)
                return false;

            if (left.SelectedHeaders.Count != right.SelectedHeaders.Count)
                return false;

            foreach (TimeScaleHeaderDefinition hdr in left.SelectedHeaders)
            {
                if (right.SelectedHeaders.IndexOf(hdr) == -1)
                    return false;
            }

            return true;
        }

        public static bool operator !=(GanttChartTimeScaleHeaderSettings left, GanttChartTimeScaleHeaderSettings right)
        {
            return !(left == right);
        }

        [System.Xml.Serialization.XmlIgnore]
        public CheckedListBoxSourceList<TimeScaleHeaderDefinition> HeadersList
        {
            get { return _chckdLstItmsSrc; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public GanttBase BoundGantt
        {
            get { return _boundGantt; }
            set
            {
                // Assigning the gantt that is already bound does nothing, so settings are not
                // applied twice.
                if (_boundGantt != value)
                {
                    if (_boundGantt != null)
                    { 
                        ClearGanttBinding(_boundGantt);
                    }
                    _boundGantt = value;
                    if (_boundGantt != null)
                    {
                        ApplySettingsOnGantt();
                    }
                }
            }
        }

        /// <summary>
        /// Throws before touching the gantt if any limit is out of range, for example
        /// MaximumTimeScaleHeadersCount 1, BottomHeaderMaxWidth 5 or TopHeaderMinWidth 250, or if
        /// no header is selected. The limits are only checked here, when a gantt is bound.
        /// </summary>
        private void ApplySettingsOnGantt()
        {
            GanttBase gantt = BoundGantt;

            if (MaximumTimeScaleHeadersCount <= 1)
                throw new Exception("MaximumTimeScaleHeadersCount cannot be less than 2.");

            if (BottomHeaderMaxWidth < 10 || BottomHeaderMaxWidth > 100)
                throw new Exception("BottomHeaderMaxWidth cannot be less than 10 or greater than 100.");

            if (TopHeaderMinWidth < 10 || TopHeaderMinWidth > 200)
                throw new Exception("TopHeaderMinWidth cannot be less than 10 or greater than 200.");

            if (DefaultBottomHeaderWidth < -1 || DefaultBottomHeaderWidth > 100)
                throw new Exception("DefaultBottomHeaderWidth cannot be less than -1 or greater than 100.");

            if (TimeScaleHeaders == null)
                throw new Exception("TimeScaleHeaders in GanttChartTimeScaleHeaderSettings cannot be null when BoundGantt property is set.");

            if (SelectedHeaders.Count == 0)
                throw new Exception("There are no selected TimeScaleHeaders to apply on the gantt in the call to ApplySettingsOnGantt.");

            // The changes below run as one delayed-update batch, or join an outer batch, so the
            // gantt's parts are refreshed once at the end of the outermost batch instead of after
            // each change.
            using (new DelayUpdates())
            {
                ApplyTimeScaleHeaderSettings();

                // The minimum keeps each top-header cell at least TopHeaderMinWidth wide, and the
                // maximum keeps each bottom-header cell at most BottomHeaderMaxWidth wide, both
                // expressed per base time unit.
                gantt.BaseTimeUnitWidthMinimum = GetPreferredMinimumBaseTimeUnitWidth();
                gantt.BaseTimeUnitWidthMaximum = GetPreferredMaximumBaseTimeUnitWidth();

                // The default width is clamped into the range just set. With a minimum of 1.33 and
                // a maximum of 5, a default of 25 becomes 5.
                double width = GetDefaultBaseTimeUnitWidth();
                if (width < gantt.BaseTimeUnitWidthMinimum)
                    width = gantt.BaseTimeUnitWidthMinimum;
                if (width > gantt.BaseTimeUnitWidthMaximum)
                    width = gantt.BaseTimeUnitWidthMaximum;

                gantt.BaseTimeUnitWidth = width;

                // GanttChart can be null before the control's template is applied, so the
                // ResizeToFit value is then set from a TemplateApplied handler instead.
                if (gantt.GanttChart != null)
                {
                    gantt.GanttChart.ResizeToFit = ResizeToFit;
                }
                else
                {
                    gantt.TemplateApplied += (sender, e) =>
                    {
                        gantt.GanttChart.ResizeToFit = ResizeToFit;
                    };
                }

                if (AutoHidingTimeScaleHeaders)
                {
                    gantt.Zoomed += new ZoomedEventHandler(gantt_Zoomed);
                }

                // Called once now so the header count already fits the current zoom before any
                // zoom happens.
                UpdateHeadersOnZoom(gantt);
            }
        }

        /// <summary>
        /// Replaces the gantt's headers with the selected ones and lets InsertInOrder place each
        /// one; it needs BoundGantt to be set.
        /// </summary>
        public void ApplyTimeScaleHeaderSettings()
        {
            GanttBase gantt = BoundGantt;

            gantt.TimeScaleHeaders.Clear();

            foreach (TimeScaleHeaderDefinition hdrDef in SelectedHeaders)
            {
                gantt.TimeScaleHeaders.InsertInOrder(hdrDef);
            }
        }

        private void ClearGanttBinding(GanttBase gantt)
        {
            // Removing works with a new delegate instance because delegates compare equal when
            // they have the same target and method.
            gantt.Zoomed -= new ZoomedEventHandler(gantt_Zoomed);
        }

        void gantt_Zoomed(object sender, ZoomedEventArgs args)
        {
            GanttBase gantt = sender as GanttBase;
            UpdateHeadersOnZoom(gantt);
        }

        /// <summary>
        /// Walks the selected headers from the bottom up. It makes sure each one is present until
        /// MaximumTimeScaleHeadersCount viewable headers have been counted, then removes the rest
        /// above. With [Year, Month, Week, Day] and a maximum of 2: if Day and Week are viewable,
        /// Month and Year are removed; if Day is not viewable at this zoom, Day stays, Week and
        /// Month are counted and only Year is removed. Nothing changes when the selection is no
        /// larger than the maximum.
        /// </summary>
        private void UpdateHeadersOnZoom(GanttBase gantt)
        {
            List<TimeScaleHeaderDefinition> hdrs = SelectedHeaders;
            if (hdrs.Count == 0)
                return;

            TimeScaleHeaderDefinition bottomHdr = hdrs.Last();

            if (bottomHdr == null || hdrs.Count <= MaximumTimeScaleHeadersCount)
                return;

            int visibleHdrs = 0;
            for (int i = hdrs.Count - 1; i >= 0; --i)
            {
                if (visibleHdrs < MaximumTimeScaleHeadersCount)
                {
                    if(gantt.TimeScaleHeaders.IndexOf(hdrs[i]) == -1)
                        gantt.TimeScaleHeaders.InsertInOrder(hdrs[i]);

                    if (gantt.IsHeaderViewable(hdrs[i], gantt.BaseTimeScaleType))
                        ++visibleHdrs;
                }
                else
                {
                    gantt.TimeScaleHeaders.Remove(hdrs[i]);
                }
            }
        }

        /// <summary>
        /// Converts TopHeaderMinWidth for one unit of the top header's type into a width per base
        /// unit. With base Days, top Months and 40, this gives 40 / 30 ≈ 1.33.
        /// </summary>
        private double GetPreferredMinimumBaseTimeUnitWidth()
        {
            List<TimeScaleHeaderDefinition> hdrs = SelectedHeaders;
            if (hdrs.Count == 0)
                return 20;

            TimeScaleType baseTimeType = hdrs.Last().BaseTimeScaleType;
            baseTimeType = GanttBase.AdjustBaseScaleType(baseTimeType);

            TimeScaleType topTimeType = hdrs.First().Type;

            return ConvertWidths(baseTimeType, topTimeType, TopHeaderMinWidth);
        }

        /// <summary>
        /// Converts BottomHeaderMaxWidth for one unit of the bottom header's type into a width per
        /// base unit. With base Days, bottom Weeks and 35, this gives 35 / 7 = 5.
        /// </summary>
        private double GetPreferredMaximumBaseTimeUnitWidth()
        {
            List<TimeScaleHeaderDefinition> hdrs = SelectedHeaders;
            if (hdrs.Count == 0)
                return 40;

            TimeScaleType baseTimeType = hdrs.Last().BaseTimeScaleType;
            baseTimeType = GanttBase.AdjustBaseScaleType(baseTimeType);

            TimeScaleType bottomTimeType = hdrs.Last().Type;

            return ConvertWidths(baseTimeType, bottomTimeType, BottomHeaderMaxWidth);
        }

        /// <summary>
        /// Converts the default bottom-header cell width into a width per base unit, the same way
        /// as the maximum.
        /// </summary>
        private double GetDefaultBaseTimeUnitWidth()
        {
            List<TimeScaleHeaderDefinition> hdrs = SelectedHeaders;
            if(hdrs.Count == 0)
                return GetDefaultBottomHeaderWidth();

            TimeScaleType baseTimeType = hdrs.Last().BaseTimeScaleType;
            baseTimeType = GanttBase.AdjustBaseScaleType(baseTimeType);

            TimeScaleType bottomTimeType = hdrs.Last().Type;

            return ConvertWidths(baseTimeType, bottomTimeType, GetDefaultBottomHeaderWidth());
        }

        /// <summary>
        /// The value -1 selects a width by the bottom header's base time type, with Days when
        /// nothing is selected; any other value is returned as set.
        /// </summary>
        private double GetDefaultBottomHeaderWidth()
        {
            if (DefaultBottomHeaderWidth == -1)
            {
                TimeScaleType baseType = TimeScaleType.Days;
                if (SelectedHeaders.Count > 0)
                {
                    baseType = SelectedHeaders.Last().BaseTimeScaleType;
                }
                switch (baseType)
                {
                    case TimeScaleType.Minutes:
                    case TimeScaleType.Hours:
                    case TimeScaleType.Days:
                        return 25.0;
                    case TimeScaleType.Weeks:
                        return 65.0;
                    case TimeScaleType.Months:
                        return 50.0;
                    case TimeScaleType.Years:
                        return 100.0;
                    default:
                        return 25.0;
                }
            }
            else
            {
                return DefaultBottomHeaderWidth;
            }
        }

        /// <summary>
        /// Divides the width of one `type` unit by an approximate number of base units in it, using
        /// 30-day months and 365-day years; with Hours base and Weeks type, 168 becomes 168 / 168 =
        /// 1. Equal types, and base types other than Minutes, Hours or Days, return the width
        /// unchanged.
        /// </summary>
        private double ConvertWidths(TimeScaleType baseType, TimeScaleType type, double width)
        {
            if (baseType == type)
                return width;
            switch (baseType)
            {
                case TimeScaleType.Minutes:
                    if (type == TimeScaleType.Years)
                        return width / (365 * 24 * 60);
                    if (type == TimeScaleType.Months)
                        return width / (30 * 24 * 60);
                    if (type == TimeScaleType.Weeks)
                        return width / (7 * 24 * 60);
                    if (type == TimeScaleType.Days)
                        return width / (24 * 60);
                    // In the Minutes branch, any other type is treated as Hours: 60 minutes per
                    // unit.
                    return width / 60;
                case TimeScaleType.Hours:
                    if (type == TimeScaleType.Years)
                        return width / (365 * 24);
                    if (type == TimeScaleType.Months)
                        return width / (30 * 24);
                    if (type == TimeScaleType.Weeks)
                        return width / (7 * 24);
                    // In the Hours branch, any other type is treated as Days: 24 hours per unit.
                    return width / (24);
                case TimeScaleType.Days:
                    if (type == TimeScaleType.Years)
                        return width / 365;
                    if (type == TimeScaleType.Months)
                        return width / 30;
                    // In the Days branch, any other type is treated as Weeks: 7 days per unit.
                    return width / 7;
            }

            return width;
        }
    }
}

/*
 * Turns horizontal drag distances into changes of a chart anchor time. Each pixel delta becomes a
 * time span at the base scale and is added to an unrounded running time. That time is then rounded
 * to the scale, and AnchorTimeChanged is raised only when the rounded value differs from
 * CurAnchorTime.
 */
using System;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt
{
    internal class GanttChartPanningUtil
    {
        public event EventHandler AnchorTimeChanged;

        /// <summary>
        /// Holds the exact, unrounded sum of all drags. Keeping it separate lets several small
        /// drags add up across a rounding step instead of each being rounded away.
        /// </summary>
        DateTime IntermediateAnchorTime { get; set; }
        public DateTime CurAnchorTime { get; set; }
        TimeScaleType BaseTimeScaleType { get; set; }
        double BaseTimeUnitWidth { get; set; }

        public GanttChartPanningUtil(DateTime anchorTime, TimeScaleType baseScaleType, double baseTimeUnitWidth)
        {
            IntermediateAnchorTime = anchorTime;
            CurAnchorTime = anchorTime;
            BaseTimeScaleType = baseScaleType;
            BaseTimeUnitWidth = baseTimeUnitWidth;
        }

        public void ApplyXChange(double x)
        {
            // Pixels become base units by dividing by the unit width. For example, x = 50 with
            // BaseTimeUnitWidth = 25 gives 2 units, such as two days on a day scale. Negative x
            // moves the anchor earlier.
            TimeSpan ts = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(BaseTimeScaleType, (double)x / BaseTimeUnitWidth);

            IntermediateAnchorTime += ts;

            DateTime roundedDate = AnchorTimeToStartTimeConverter.RoundAnchorTime(IntermediateAnchorTime, BaseTimeScaleType);

            // Listeners hear nothing while the drag stays inside one rounding step.
            if (roundedDate != CurAnchorTime)
            {
                CurAnchorTime = roundedDate;

                if (AnchorTimeChanged != null)
                {
                    AnchorTimeChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}

/*
 * Zoom triggers use distinct powers of two, so they combine with bitwise OR.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt
{
    [Flags]
    public enum ChartZoomOptions
    {
        None = 0,
        ShowZoomSliderInHeader = 1,
        MouseWheelZoomOnTimeScaleHeaders = 2,
        MouseWheelZoomOnGanttChart = 4,
        LeftMouseButtonDownDrag = 8
    }
}

using System;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Specifies the highlight effect of an activity in the gantt chart.
    /// </summary>
    [Flags]
    public enum GanttHighlightBehavior 
    {
        /// <summary>
        /// Bit flags; both highlight behaviours can be set together.
        /// </summary>
        None = 0,
        HighlightFullDependencyStackOnMouseOver = 1,
        HighlightInChartOnHeaderMouseHover = 2
    }
}

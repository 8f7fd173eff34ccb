using System;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Specifies what mouse combination should be used to scroll FlexyGanttControl.
    /// </summary>
    [Flags]
    public enum ChartScrollOptions
    {
        /// <summary>
        /// Marked Flags, but the values are 0, 1 and 2 with no explicit powers of two.
        /// </summary>
        None,
        LeftMouseButtonDownDrag,
        CtrlAndLeftMouseButtonDownDrag
    }
}

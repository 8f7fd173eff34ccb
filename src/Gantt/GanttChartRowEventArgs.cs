/*
 * Event data holding a single row object, which the private setter fixes at construction.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttChartRowEventArgs : EventArgs
    {
        public object Row { get; private set; }

        public GanttChartRowEventArgs(object newRow)
        {
            Row = newRow;
        }
    }

    
}

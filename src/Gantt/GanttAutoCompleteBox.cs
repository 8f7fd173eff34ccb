/*
 * Adds no behaviour to the auto-complete box; the constructor only calls the base.
 */
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttAutoCompleteBox : AutoCompleteBox
    {
        public GanttAutoCompleteBox()
            : base()
        {
            
        }
    }
}

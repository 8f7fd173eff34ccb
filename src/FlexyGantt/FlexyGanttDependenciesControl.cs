/*
 * Forwards a request to remove a dependency line to the owning FlexyGantt as a
 * DeleteDependencyClickedEventArgs that carries the line's source object; FG is the base GC cast
 * with as.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyGanttDependenciesControl : GanttDependenciesControl
    {
        private FlexyGantt FG
        {
            get { return GC as FlexyGantt; }
        }

        protected override void OnRemoveDependencyLine(object depLineSource)
        {
            FG.OnDeleteDependencyClicked(new DeleteDependencyClickedEventArgs(depLineSource));
            
        }
    }
}

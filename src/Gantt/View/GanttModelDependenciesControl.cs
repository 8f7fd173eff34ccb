/*
 * Removes a deleted dependency line's source from the host GanttControl's model, and hides Delete
 * when dependency lines or the whole control are read-only.
 */
using System;
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.Model;
using System.Windows.Input;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttModelDependenciesControl : GanttDependenciesControl
    {
        GanttControl GanttControl
        {
            get
            {
                return GC as GanttControl;
            }
        }

        protected override void OnRemoveDependencyLine(object depLineSource)
        {
            this.GanttControl.Model.Dependencies.Remove(depLineSource as IActivityDependency);
        }

        protected internal override void ShowDependenciesContextMenu(GanttDependencyLine line, MouseButtonEventArgs e)
        {
            // Visibility must be set before the base call, because that call opens the menu.
            DeleteItem.Visibility = (GanttControl.IsDepLinesReadOnly || GanttControl.IsReadOnly) ? Visibility.Collapsed : Visibility.Visible;
            base.ShowDependenciesContextMenu(line, e);
        }
    }
}

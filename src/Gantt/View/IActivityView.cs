/*
 * Declares a visual node wrapping one IActivity in the Gantt view tree, with its parent view and
 * activity, indent level, flags for expansion, selection, highlighting and editability, and
 * ReparentView to move it under another parent.
 */
using System;

using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Provides an interface for FlexyGantt visual nodes
    /// </summary>
    public interface IActivityView : IParentData, IHasDisplayIndexInfo, IDisposable
    {
        IActivity Activity { get; }

        IActivityView ParentView { get;  }
        IActivity ParentActivity { get; }

        int IndentLevel { get; }

        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        bool IsHighlighted { get; set; }
        bool IsRelatedItemHighlighted { get; set; }


        bool IsReadOnly { get; set; }
        bool IsParent { get; set; }
        bool IsRegularTask { get; set; }

        void ReparentView(IActivityView newParent);

        event EventHandler ExpandedChanged;
    }
}

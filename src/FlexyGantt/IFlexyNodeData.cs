/*
 * Declares the contracts for FlexyGantt tree nodes, each wrapping a data object at a tree depth
 * with parent and display-index information and disposal, plus enums for overlap rendering and for
 * how a task's time is changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public interface IFlexyNodeData : IParentData, IHasDisplayIndexInfo, IDisposable
    {
        bool IsParentType { get; }
        bool IsExpandable { get; }

        object Data { get; }

        int Level { get; }

        /// <summary>
        /// the largest overlapping block count
        /// </summary>
        int MaxOverlappingBlocksRowCount { get; }
    }

    /// <summary>
    /// Implemented by items whose overlap flag can be both read and set by other code.
    /// </summary>
    public interface ISupportsOverlapInfo
    {
        bool IsOverlapping { get; set; }
    }

    public delegate void NodeExpansionStateChangedEventHandler(object sender,NodeExpansionStateChangedEventArgs e);

    public enum OverlappedTasksRenderingOptimization
    {
        None,
        ShrinkHeight
    }

    public enum TaskTimeChangingType
    {
        Move,
        ResizeAtEnd,
        ResizeAtStart
    }
}

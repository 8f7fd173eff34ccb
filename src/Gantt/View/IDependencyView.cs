using System;

using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Represents a dependency view, abstracts away the notion of dependency in the model.
    /// </summary>
    public interface IDependencyView : IDisposable
    {
        /// <summary>
        /// Gets the data source, in this context, an IActivityDependency
        /// </summary>
        object DataSource { get; }
        /// <summary>
        /// Row indexes of the two ends of the line.
        /// </summary>
        int StartRowIndex { get; }
        int EndRowIndex { get; }
        DependencyType DependencyType { get; }
        /// <summary>
        /// IsStartFixedShape and IsEndFixedShape describe how each end of the line is drawn.
        /// </summary>
        bool IsEndFixedShape { get; }
        bool IsStartFixedShape { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get;  }
        event EventHandler VerticalPositionChanged;
        bool IsHighlighted { get; set; }
        bool IsRelatedItemHighlighted { get; set; }
        /// <summary>
        /// Vertical offsets added at each end of the line.
        /// </summary>
        double StartItemYPosAdjustment { get; }
        double EndItemYPosAdjustment { get; }
    }

    /// <summary>
    /// Provides an interface for use with GanttControl dependency views.
    /// </summary>
    public interface IGanttControlDependencyView : IDependencyView, IDisposable
    {
        /// <summary>
        /// Link between the dependency view and both the dependency and its owning control.
        /// </summary>
        IActivityDependency Dependency { get; }
        GanttControl GanttControl { get; }
    }
}

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Specifies the current context menu of the GanttControl.
    /// </summary>
    public enum ContextMenuType
    {
        /// <summary>
        /// The context menu the pops-up at the right-click event of a dependency line
        /// </summary>
        DependencyLineContextMenu,
        /// <summary>
        /// the context menu that pops-up at the right-click event of a table row
        /// </summary>
        TableRowContextMenu,
        /// <summary>
        /// the context menu that pops-up at the right-click event of a FlexyGantt
        /// activity bar
        /// </summary>
        FlexyGanttTaskBar,
        /// <summary>
        /// the context menu that pops-up at the right-click event of a FlexyGantt
        /// row
        /// </summary>
        FlexyGanttTaskRow,
        /// <summary>
        /// the context menu that pops-up at the right-click event of a gantt activity bar
        /// </summary>
        GanttControlTaskBar,
        /// <summary>
        /// the context menu that pops-up when there is a right-click over the gantt chart area
        /// </summary>
        Gantt
    }
}

using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Provides data for the DragOver and Drop events
    /// </summary>
    public class SelectedRowsDragEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Gets the target drop index of the current drag operation
        /// </summary>
        public int DragOverRowIndex { get; private set; }

        /// <summary>
        /// Gets whether the selected tasks are going to be dropped as children of the task
        /// found above the selected tasks  
        /// </summary>
        public bool DropAsChildren { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedRowsDragEventArgs"/> class
        /// </summary>
        /// <param name="dragOverRow"></param>
        /// <param name="dropAsChildren"></param>
        public SelectedRowsDragEventArgs(int dragOverRow, bool dropAsChildren)
        {
            // Both values are fixed at construction; handlers can only set Cancel, the one flag
            // CancelEventArgs exposes.
            this.DragOverRowIndex = dragOverRow;
            this.DropAsChildren = dropAsChildren;
        }
    }
}

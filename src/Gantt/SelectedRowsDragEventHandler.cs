using System;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents the EventHandler method to handle events with raised for "SelectedRowsDrag" events.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">A SelectedRowsDragEventArgs that contains event information.</param>
    public delegate void SelectedRowsDragEventHandler(object sender, SelectedRowsDragEventArgs args);
}

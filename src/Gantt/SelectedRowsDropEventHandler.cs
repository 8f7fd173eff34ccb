using System;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents the EventHandler method to handle events when user completes drag/drop for selected rows over the table.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">A SelectedRowsDropEventArgs that contains event information.</param>
    public delegate void SelectedRowsDropEventHandler(object sender, SelectedRowsDropEventArgs args);
}

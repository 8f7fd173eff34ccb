using System;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents the EventHandler method to handle events raised after rows dragged/dropped for selected rows over the table
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">SelectedRowsDroppedEventArgs that contains event information</param>
    public delegate void SelectedRowsDroppedEventHandler(object sender, SelectedRowsDroppedEventArgs args);
}

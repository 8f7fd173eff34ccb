using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.ProjectModel
{
    /// <summary>
    /// Represents the method that handles a change of the sort order.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">An object that contains event specific information.</param>
    public delegate void SortOrderChangedEventHandler(object sender, SortOrderChangedEventArgs args);
}

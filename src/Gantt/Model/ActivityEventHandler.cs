using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Represents the method that handles general Activity events.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">An object that contains Activity specific event information.</param>
    public delegate void ActivityEventHandler(object sender, ActivityEventArgs args);
}

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents the method that will handle the Zoomed event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">An object that contains event specific information.</param>
    public delegate void ZoomedEventHandler(object sender, ZoomedEventArgs args);
}

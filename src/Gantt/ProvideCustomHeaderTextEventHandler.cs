namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents the method that provides customize labels for custom timescale headers
    /// </summary>
    /// <param name="sender">The source of the event</param>
    /// <param name="args">An object that contains custom scale information.</param>
    public delegate void ProvideCustomHeaderTextEventHandler(object sender, ProvideCustomHeaderTextEventArgs args);
}

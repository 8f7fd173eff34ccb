using System;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents the EventHandler method to handle events to provide information about custom time intervals.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">An object that contains event information.</param>
    public delegate void ProvideCustomTimeIntervalsEventHandler(object sender, ProvideCustomTimeIntervalsEventArgs args);
}

using System;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// One of the events that get fired by the Gantt when user performs a control + mouse wheel zoom.
    /// </summary>
    public class ZoomedEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates whether the control zoomed in or out.
        /// </summary>
        public bool ZoomedIn { get; private set; }

        /// <summary>
        /// Raised after a control plus mouse wheel zoom; ZoomedIn is false when zooming out.
        /// </summary>
        public ZoomedEventArgs(bool zoomedIn)
        {
            ZoomedIn = zoomedIn;
        }
    }
}

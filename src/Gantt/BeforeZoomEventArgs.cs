using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The use can leverage this eas to stop the Gantt from zooming in when the current base unit width (width of an hour, day, week unit, 
    /// depending on the baes time scale type for the Gantt) would be greater than a certain number.
    /// </summary>
    public class BeforeZoomEventArgs : CancelEventArgs
    {
        /// <summary>
        /// The base time unit width the zoom would apply; set Cancel to keep the current width.
        /// </summary>
        public double NewBaseTimeUnitWidth { get; private set; }

        public BeforeZoomEventArgs(double newBaseTimeUnitWidth)
        {
            NewBaseTimeUnitWidth = newBaseTimeUnitWidth;
        }
    }
}

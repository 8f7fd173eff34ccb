using System.Windows;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Used to handle the mouse behavior when dragging in the Gantt header
    /// for the purpose of horizontal scrolling.
    /// </summary>
    internal class TimeSpanHeaderScrollTracker : TimeSpanHeaderMouseTracker
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="headers"></param>
        public TimeSpanHeaderScrollTracker(TimeSpanHeaders headers)
            : base(headers)
        {
        }


        /// <summary>
        /// Setup the tracker based on mouse action.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool StartDragging(MouseButtonEventArgs args, bool leftButtonDown)
        {
            // Positions are taken relative to the chart, so deltas are in chart pixels.
            LatestPos = args.GetPosition(Headers.GanttChart).X;

            IsDragging = true;
            Headers.GanttChart.StartPanning();
            return true;
        }


        /// <summary>
        /// Handle scrolling the chart when the user moves the
        /// mouse while dragging.
        /// </summary>
        /// <param name="args"></param>
        public void MouseMovedTo(MouseEventArgs args)
        {
            if (IsDragging)
            {

                double xdrag = args.GetPosition(Headers.GanttChart).X;
                // The delta is measured from the previous move, and LatestPos is then advanced, so
                // each move scrolls only by its own step. Example: 200 to 180 gives ScrollBy(20).
                double xdragChangeInPixels = LatestPos - xdrag;
                LatestPos = xdrag;
                Headers.GanttChart.ScrollBy(xdragChangeInPixels);
            }
        }


        /// <summary>
        /// The computed start time is refreshed once, when dragging ends, and the pan ends.
        /// </summary>
        protected override void OnDoneDragging()
        {
            Headers.GanttChart.RefreshComputedStartTime();
            Headers.GanttChart.EndPanning();
        }

    }
}

using System.Windows;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Used to handle the mouse behavior when dragging in the Gantt header
    /// for the purpose of ZOOM
    /// </summary>
    internal class TimeSpanHeaderZoomTracker : TimeSpanHeaderMouseTracker
    {   
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="headers"></param>
        public TimeSpanHeaderZoomTracker(TimeSpanHeaders headers)
            : base(headers)
        {
        }

        /// <summary>
        /// Width at the moment the drag starts. Every move recomputes from this value and the start
        /// position, not from the previous move.
        /// </summary>
        private double StartBTUW
        {
            get;
            set;
        }

        /// <summary>
        /// Setup the tracker based on mouse action.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool StartDragging(MouseButtonEventArgs args, bool leftButtonDown)
        {
            LatestPos = args.GetPosition(Headers.GanttChart).X;
            StartBTUW = Headers.GanttBase.BaseTimeUnitWidth;

            IsDragging = true;
            return true;
        }


        /// <summary>
        /// Handle zooming when the user moves the
        /// mouse while dragging.
        /// </summary>
        /// <param name="args"></param>
        public void MouseMovedTo(MouseEventArgs args)
        {
            if (IsDragging)
            {
                double xdrag = args.GetPosition(Headers.GanttChart).X;
                // LatestPos is not advanced here, so this is the total offset since the drag
                // began.
                double xdragChangeInPixels = LatestPos - xdrag;


                // Example: start width 20, mouse 50 px right of start. The change is -50, so the
                // new width is 20 + 10 = 30. Dragging left narrows the unit instead.
                double newBTUW = StartBTUW - (xdragChangeInPixels / 5);

                Headers.GanttBase.ValidateAndSetBaseTimeUnitWidth(newBTUW);
            }
            
        }


        /// <summary>
        /// The computed start time is refreshed once, when dragging ends.
        /// </summary>
        protected override void OnDoneDragging()
        {
            Headers.GanttChart.RefreshComputedStartTime();
        }
    }
}

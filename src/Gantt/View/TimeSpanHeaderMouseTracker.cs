using System.Windows;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Base class for mouse dragging behavior.
    /// </summary>
    internal abstract class TimeSpanHeaderMouseTracker
    {
        private double xLatestPos;
        private TimeSpanHeaders _headers;
        private bool _isDragging;

        protected abstract void OnDoneDragging();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="headers"></param>
        public TimeSpanHeaderMouseTracker(TimeSpanHeaders headers)
        {
            _headers = headers;
        }

        /// <summary>
        /// Returns the associated Gantt header control.
        /// </summary>
        protected TimeSpanHeaders Headers
        {
            get { return _headers; }
        }

        /// <summary>
        /// The last recorded mouse (x-axis) position.
        /// </summary>
        protected double LatestPos
        {
            get { return xLatestPos; }
            set { xLatestPos = value; }
        }

        /// <summary>
        /// Indicates whether the mouse is currently in dragging mode.
        /// </summary>
        public bool IsDragging
        {
            get { return _isDragging; }
            // Only a real change acts. Starting captures the mouse on the headers, so moves
            // outside them still arrive. Stopping releases capture first and then calls
            // OnDoneDragging.
            set 
            {
                if (_isDragging != value)
                {
                    _isDragging = value;
                    IsDraggingGlobal = value;

                    if (_isDragging)
                    {
                        _headers.CaptureMouse();
                    }
                    else
                    {
                        _headers.ReleaseMouseCapture();
                        this.OnDoneDragging();
                    }
                }
            }
        }


        /// <summary>
        /// Static, so it is shared by every tracker in the process. It holds the state of whichever
        /// tracker changed last.
        /// </summary>
        public static bool IsDraggingGlobal
        {
            get;
            private set;
        }
    }
}

using System;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Provides information relevant to the dependency line action.
    /// </summary>
    public class DependencyLineEventArgs : EventArgs
    {
        /// <summary>
        /// Gets information about the dependency line on which the event occured.
        /// </summary>
        public GanttDependencyLine DependencyLine { get; private set; }

        #region Constructor

        /// <summary>
        /// The constructor is internal, so only this assembly creates these arguments. The line
        /// passed in is exposed as it is.
        /// </summary>
        internal DependencyLineEventArgs(GanttDependencyLine depLine)
        {
            this.DependencyLine = depLine;
        }

        #endregion
    }
}

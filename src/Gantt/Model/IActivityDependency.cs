using System;
using System.ComponentModel;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Represents a dependency line between two activities that appears in the Gantt Chart area.
    /// </summary>
    public interface IActivityDependency : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The link goes from FromActivity to ToActivity; both are read-only once created.
        /// </summary>
        IActivity FromActivity { get; }
        IActivity ToActivity { get; }

        DependencyType Type { get; set; }
        /// <summary>
        /// Extra time applied to the link.
        /// </summary>
        TimeSpan Lag { get; set; }

        /// <summary>
        /// Latest start of ToActivity allowed by this link, its type and its lag.
        /// </summary>
        DateTime ComputeLatestToActivityStartTime();


        void EnsureActivityOrder();

        /// <summary>
        /// Gets or sets a place to provide optional arbitrary data to this dependency
        /// </summary>
        object Tag { get; set; }
    }
}

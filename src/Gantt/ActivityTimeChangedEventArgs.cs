using System;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt
{
    #region EventArgs

    /// <summary>
    /// Carries the activity whose time changed, what kind of change it was, and the time the user
    /// asked for.
    /// </summary>
    public class ActivityTimeChangedEventArgs : EventArgs
    {
        public Model.IActivity Activity { get; private set; }


        public ActivityTimeChangeType Type { get; private set; }
        public DateTime UserSpecifiedTime { get; private set; }
        public ActivityTimeChangedEventArgs(Model.IActivity activity,ActivityTimeChangeType type,DateTime setTime)
        {
            Activity = activity;
            Type = type;
            UserSpecifiedTime = setTime;
        }
    }

    #endregion
}

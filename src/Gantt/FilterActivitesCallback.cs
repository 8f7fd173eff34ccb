using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents a method to perform filtering logic
    /// </summary>
    /// <param name="activity">The activity to perform filtering on.</param>
    /// <returns>true: if the activity will be filtered out, else false</returns>
    public delegate bool FilterActivitesCallback(IActivity activity);
}

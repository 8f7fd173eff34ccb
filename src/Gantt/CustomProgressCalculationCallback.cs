using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt;
namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents a method for providing custom progress calculation logic.
    /// </summary>
    /// <param name="parentActivity">The parent activity the progress calculation must be performed.</param>
    /// <returns>The custom calculation progress result.</returns>
    public delegate double CustomProgressCalculationCallback(IActivity parentActivity);
}

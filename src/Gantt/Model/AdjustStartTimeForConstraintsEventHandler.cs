/*
 * Event signature for adjusting an activity's start time against constraints.
 */
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public delegate void AdjustStartTimeForConstraintsEventHandler(object sender, AdjustStartTimeEventArgs args);
}

using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Offers <see cref="GanttBase"/> host references, <see cref="StartTime"/>, <see cref="EndTime"/>, <see cref="BaseTimeScaleType"/>, <see cref="BaseTimeUnitWidth"/> and <see cref="WorkTimeSchedule"/>.
    /// </summary>
    public class GanttItemsControlBase : GanttChartRows
    {
    }
}

using System;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents the method that provides a work time schedule for the specified date
    /// </summary>
    /// <param name="date">The date to return the corresponding WorkTimeSchedule.</param>
    /// <returns>A TimePeriodCollection pertaining to the specified date.</returns>
    public delegate TimePeriodCollection WorkTimeScheduleProvider(DateTime date);
}

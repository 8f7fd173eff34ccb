/*
 * Observable list of time units, so bound item views update on add and remove.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class TimeUnits : ObservableCollection<TimeUnit>
    {
        public TimeUnits()
        {
        }
    }
}

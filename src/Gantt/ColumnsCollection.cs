/*
 * Holds data grid columns in a list that raises change notifications.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt
{
    public class ColumnsCollection : ObservableCollection<DataGridColumn>
    {
    }
}

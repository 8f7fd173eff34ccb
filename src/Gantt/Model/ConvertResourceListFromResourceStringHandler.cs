/*
 * Internal event signature for converting a resource string into a resource list.
 */
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    internal delegate void ConvertResourceListFromResourceStringHandler(object source, ConvertResourceListFromResourceStringEventArgs args);
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Dependency views keyed by their data source object, so each source may have only one view in
    /// the list.
    /// </summary>
    public class DependencyViewList : LookUpList<object, IDependencyView>
    {
        /// <summary>
        /// Implements method from abstract LookUp class and states the object's ID as the key.
        /// </summary>
        /// <param name="value">Object to get the ID for.</param>
        /// <returns>Object with given object's ID.</returns>
        protected override object GetKeyFromValue(IDependencyView value)
        {
            // The key uses the data source's own equality; adding two views of the same source
            // throws.
            return value.DataSource;
        }
    }
}

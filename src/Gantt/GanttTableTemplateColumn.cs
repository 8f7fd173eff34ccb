/*
 * Provides a Gantt table column that shows its normal display template instead of its editing
 * template for certain rows. Summary rows get this when the owning Gantt control calculates
 * summary times automatically, and read-only rows get it when ReferReadOnlyBinding is set. Event
 * data types for a cancelable drop of selected rows and for the items that were dropped are also
 * defined here, along with an obsolete alias of the column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
	/// <summary>
	/// A handler can set Cancel to veto the drop before any rows move.
	/// </summary>
	public class SelectedRowsDropEventArgs : System.ComponentModel.CancelEventArgs
	{
		public int TopSelectedIndex { get; private set; }
		public int Count { get; private set; }
		public int DestinationIndex { get; private set; }
		public bool DropAsChildren { get; private set; }

		public SelectedRowsDropEventArgs(int topSelIndex, int count, int destIndex, bool dropAsChildren)
		{
			TopSelectedIndex = topSelIndex;
			Count = count;
			DestinationIndex = destIndex;
			DropAsChildren = dropAsChildren;
		}
	}

	public class SelectedRowsDroppedEventArgs: EventArgs
	{
		public List<object> DroppedItems { get; set; }
		public SelectedRowsDroppedEventArgs(List<object> droppeddItems)
		{
			DroppedItems = droppeddItems;
		}
	}

	public class GanttTableTemplateColumn : DataGridTemplateColumn
	{
		public GanttTableTemplateColumn()
			: base()
		{
			ReferReadOnlyBinding = true;
		}

		/// <summary>
		/// Found once by walking up from the first edited cell, then reused for later cells.
		/// </summary>
		GanttControl GC { get; set; }

        /// <summary>
        /// Gets or Sets a value indicating whether the GanttTableTemplateColumn is shown Read-only 
        /// for rows whose GanttActivityView has its 'IsReadOnly' property set to true.
        /// </summary>
        public bool ReferReadOnlyBinding { get; set; }

		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, Object dataItem)
		{
            if (dataItem != null)
            {
                if (GC == null)
					GC = cell.FindAncestor<GanttControl>();
				var g = dataItem as View.GanttActivityView;
                // Returning the display element keeps such rows uneditable even when the cell
                // enters edit mode.
                if ((g.IsParent && GC.AutoCalculateSummaryTaskTimes) || (ReferReadOnlyBinding && g.IsReadOnly))    
					return base.GenerateElement(cell,dataItem);
            }
       		return base.GenerateEditingElement(cell, dataItem);	
        }
	}

	[ObsoleteAttribute("This type is renamed to " + nameof(GanttTableTemplateColumn) + " and is obsolete. Please use " + nameof(GanttTableTemplateColumn) + " instead.")]
	public class GanttSummaryRowReadOnlyTemplateColumn : GanttTableTemplateColumn
	{
		public GanttSummaryRowReadOnlyTemplateColumn(): base()
		{
		}
	}
}

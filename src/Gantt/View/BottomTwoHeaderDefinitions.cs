using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.View
{
	/// <summary>
	/// A header-definition list that keeps an attached Index property on each item equal to its
	/// position. Items that leave the list get -1. Inserts and removals renumber every remaining
	/// item, and a replacement takes over the index of the item it replaces.
	/// </summary>
	internal class BottomTwoHeaderDefinitions : TimeScaleHeaderDefinitions
	{
		#region IndexProperty

		/// <summary>
		/// The default of -1 marks a definition that belongs to no such list.
		/// </summary>
		public static readonly DependencyProperty IndexProperty =
			DependencyProperty.RegisterAttached("Index", typeof(int), typeof(BottomTwoHeaderDefinitions), new PropertyMetadata(-1));

		public static int GetIndex(DependencyObject obj)
		{
			return (int)obj.GetValue(IndexProperty);
		}

		public static void SetIndex(DependencyObject obj, int value)
		{
			obj.SetValue(IndexProperty, value);
		}

		#endregion

		protected override void InsertItem(int index, TimeScaleHeaderDefinition item)
		{
			base.InsertItem(index, item);
			UpdateIndexProperties();
		}

		protected override void RemoveItem(int index)
		{
			// The outgoing item is marked -1 before removal while it can still be reached by
			// index. Remaining items are renumbered after removal.
			SetIndex(this[index], -1);
			
			base.RemoveItem(index);
			UpdateIndexProperties();
		}

		/// <summary>
		/// The positions of the other items stay the same on replacement, so only the new item is
		/// numbered. It takes the index read from the old item before the old one is reset.
		/// </summary>
		protected override void SetItem(int index, TimeScaleHeaderDefinition item)
		{
			int prevIndex = GetIndex(this[index]);
			SetIndex(this[index], -1); // Set old index to -1
			
			base.SetItem(index, item);
			
			SetIndex(item, prevIndex);
		}

		/// <summary>
		/// Numbers every item 0 to Count − 1 in list order. One insert or removal therefore touches
		/// all items, not just the shifted ones.
		/// </summary>
		protected virtual void UpdateIndexProperties()
		{
			int index = 0;
			for (int j = 0; j < this.Items.Count; j++)
			{
				SetIndex(this.Items[j], index++);
			}
		}
	}
}

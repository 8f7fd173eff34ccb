/*
 * Extension methods that reach a DataGrid's scrolling, table and selection behavior through its UI
 * Automation peer instead of its visual tree. Each getter reuses the peer already attached to the
 * grid, creates one only when none exists, and asks it for one pattern interface. The scroll
 * helpers build on GetScrollProvider and turn a direction into a small step or a percentage
 * position on one axis. IndexOf instead walks the grid's ItemsSource. No state is kept between
 * calls, so every call looks the peer up again.
 */
using System;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    internal static class DataGridExtensions
	{
		#region Internal methods

		internal static IScrollProvider GetScrollProvider(this DataGrid grid)
		{
            // FromElement returns a peer only if one was already created for the grid, so
            // CreatePeerForElement is the fallback that makes one on first use.
            AutomationPeer peer = FrameworkElementAutomationPeer.FromElement(grid) ?? FrameworkElementAutomationPeer.CreatePeerForElement(grid) as AutomationPeer;
            // The `as` cast yields null when the peer does not support the Scroll pattern, which
            // is why the scroll helpers below check the provider for null.
            return peer.GetPattern(PatternInterface.Scroll) as IScrollProvider;
		}

		internal static ITableProvider GetTableProvider(this DataGrid grid)
		{
			AutomationPeer peer = FrameworkElementAutomationPeer.FromElement(grid) ?? FrameworkElementAutomationPeer.CreatePeerForElement(grid) as AutomationPeer;
			return peer.GetPattern(PatternInterface.Table) as ITableProvider;
		}

        internal static AutomationPeer GetDataGridPeer(this DataGrid grid)
        {
            AutomationPeer peer = FrameworkElementAutomationPeer.FromElement(grid) ?? FrameworkElementAutomationPeer.CreatePeerForElement(grid) as AutomationPeer;
			return peer;
        }

        internal static ISelectionProvider GetSelectionProvider(this DataGrid grid)
        {
            AutomationPeer peer = FrameworkElementAutomationPeer.FromElement(grid) ?? FrameworkElementAutomationPeer.CreatePeerForElement(grid) as AutomationPeer;
            return peer.GetPattern(PatternInterface.Selection) as ISelectionProvider;
        }

        internal static ISelectionItemProvider GetSelectionItemProvider(this DataGrid grid)
        {
            AutomationPeer peer = FrameworkElementAutomationPeer.FromElement(grid) ?? FrameworkElementAutomationPeer.CreatePeerForElement(grid) as AutomationPeer;
            return peer.GetPattern(PatternInterface.SelectionItem) as ISelectionItemProvider;
        }

		/// <summary>
		/// Moves one small step along a single axis and passes NoAmount for the other axis so it
		/// stays put; it does nothing when there is no provider or the chosen axis cannot scroll.
		/// </summary>
		internal static void Scroll(this DataGrid grid, ScrollDirection direction)
		{
			IScrollProvider provider = grid.GetScrollProvider();
			if (provider == null)
				return;
			
			// Up maps to (NoAmount, SmallDecrement), so only the vertical position moves back by
			// one small step; Right maps to (SmallIncrement, NoAmount).
			switch (direction)
			{
				case ScrollDirection.Up:
					if (provider.VerticallyScrollable)
						provider.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
					break;
				case ScrollDirection.Down:
					if (provider.VerticallyScrollable)
						provider.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
					break;
				case ScrollDirection.Right:
					if (provider.HorizontallyScrollable)
						provider.Scroll(ScrollAmount.SmallIncrement, ScrollAmount.NoAmount);
					break;
				case ScrollDirection.Left:
					if (provider.HorizontallyScrollable)
						provider.Scroll(ScrollAmount.SmallDecrement, ScrollAmount.NoAmount);
					break;
				default:
					break;
			}
		}

        /// <summary>
        /// Returns the zero-based position of dataItem in the ItemsSource enumeration, or -1 when
        /// ItemsSource is not set, dataItem is null or no item matches. With repeated equal items,
        /// the first one wins.
        /// </summary>
        public static int IndexOf(this DataGrid grid, object dataItem)
        {
            IEnumerable items = grid.ItemsSource as IEnumerable;

            if (items != null && dataItem != null)
            {
                int index = 0;
                foreach (object item in items)
                {
                    // The match uses dataItem.Equals, so the data item's type decides equality,
                    // and a null element never matches a non-null dataItem.
                    if ((dataItem == null && item == null) || dataItem.Equals(item))
                        return index;
                    ++index;
                }
            }
            
            return -1;
        }

		/// <summary>
		/// Same one-step vertical scroll as Scroll with ScrollDirection.Up.
		/// </summary>
		internal static void ScrollUp(this DataGrid grid)
		{
			IScrollProvider provider = grid.GetScrollProvider();
			if (provider != null)
			{
				if (provider.VerticallyScrollable)
					provider.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
			}
		}

		/// <summary>
		/// Same one-step vertical scroll as Scroll with ScrollDirection.Down.
		/// </summary>
		internal static void ScrollDown(this DataGrid grid)
		{
			IScrollProvider provider = grid.GetScrollProvider();
			if (provider != null)
			{
				if (provider.VerticallyScrollable)
					provider.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
			}
		}

		/// <summary>
		/// The UI Automation scroll pattern reports the view size as the visible share of the
		/// content width, in percent.
		/// </summary>
		internal static double GetHorizontalViewSize(this DataGrid grid)
		{
			IScrollProvider provider = grid.GetScrollProvider();
			return provider.HorizontalViewSize;
		}

		internal static double GetHorizontalScrollPositon(this DataGrid grid)
		{
			IScrollProvider provider = grid.GetScrollProvider();
			return provider.HorizontalScrollPercent;
		}

		internal static double GetVerticalViewSize(this DataGrid grid)
		{
			IScrollProvider provider = grid.GetScrollProvider();
			return provider.VerticalViewSize;
		}

		/// <summary>
		/// Returns 0 when the grid exposes no scroll provider.
		/// </summary>
		internal static double GetVerticalScrollPosition(this DataGrid grid)
		{
			IScrollProvider provider = grid.GetScrollProvider();
			return provider != null ? provider.VerticalScrollPercent : 0;
		}

		/// <summary>
		/// Percent is clamped to 0–100 first, so 130 becomes 100 and -5 becomes 0. Up and Down both
		/// set the same absolute vertical position, and Left and Right the same horizontal one: the
		/// direction only picks the axis. The -1 passed for the other axis is the UI Automation
		/// NoScroll value and leaves that axis unchanged.
		/// </summary>
		internal static void ScrollToPercent(this DataGrid grid, ScrollDirection direction, double percent)
		{
			if (percent < 0d)
				percent = 0d;
			else if (percent > 100d)
				percent = 100d;
			IScrollProvider provider = grid.GetScrollProvider();
			switch (direction)
			{
				case ScrollDirection.Up:
					if (provider != null)
					{
						if (provider.VerticallyScrollable)
							provider.SetScrollPercent(-1, percent);
					}
					break;
				case ScrollDirection.Down:
					if (provider != null)
					{
						if (provider.VerticallyScrollable)
							provider.SetScrollPercent(-1, percent);
					}
					break;
				case ScrollDirection.Right:
					if (provider != null)
					{
						if (provider.HorizontallyScrollable)
							provider.SetScrollPercent(percent, -1);
					}
					break;
				case ScrollDirection.Left:
					if (provider != null)
					{
						if (provider.HorizontallyScrollable)
							provider.SetScrollPercent(percent, -1);
					}
					break;
				default:
					break;
			}
		}

		#endregion
	}
}

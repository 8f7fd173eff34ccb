// Stand-in for Silverlight 5: the automation peers and patterns that this project drives (scrolling a
// ScrollViewer or DataGrid, counting a DataGrid's rows) and that its tests use to click a check box,
// written from this project's callers. Bounds need a renderer: a peer reports an empty rectangle.
using System;
using System.Collections.Generic;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace System.Windows.Automation
{
    public enum ScrollAmount
    {
        LargeDecrement = 0,
        SmallDecrement = 1,
        NoAmount = 2,
        LargeIncrement = 3,
        SmallIncrement = 4
    }

    public static class ScrollPatternIdentifiers
    {
        public const double NoScroll = -1.0;
    }
}

namespace System.Windows.Automation.Provider
{
    public interface IScrollProvider
    {
        double HorizontalScrollPercent { get; }

        double VerticalScrollPercent { get; }

        double HorizontalViewSize { get; }

        double VerticalViewSize { get; }

        bool HorizontallyScrollable { get; }

        bool VerticallyScrollable { get; }

        void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount);

        void SetScrollPercent(double horizontalPercent, double verticalPercent);
    }

    public interface ITableProvider
    {
        int RowCount { get; }
    }

    public interface ISelectionProvider
    {
    }

    public interface ISelectionItemProvider
    {
    }

    public interface IToggleProvider
    {
        void Toggle();
    }

    public interface IInvokeProvider
    {
        void Invoke();
    }
}

namespace System.Windows.Automation.Peers
{
    public enum PatternInterface
    {
        Invoke = 0,
        Selection = 1,
        Value = 2,
        RangeValue = 3,
        Scroll = 4,
        ScrollItem = 5,
        ExpandCollapse = 6,
        Grid = 7,
        GridItem = 8,
        MultipleView = 9,
        Window = 10,
        SelectionItem = 11,
        Dock = 12,
        Table = 13,
        TableItem = 14,
        Toggle = 15,
        Transform = 16
    }

    public abstract class AutomationPeer : DependencyObject
    {
        public virtual object GetPattern(PatternInterface patternInterface)
        {
            return null;
        }

        public List<AutomationPeer> GetChildren()
        {
            return this.GetChildrenCore();
        }

        protected virtual List<AutomationPeer> GetChildrenCore()
        {
            return new List<AutomationPeer>();
        }

        /// <summary>No element is on a screen here, so its bounds are empty.</summary>
        public Rect GetBoundingRectangle()
        {
            return Rect.Empty;
        }
    }

    public class FrameworkElementAutomationPeer : AutomationPeer
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<UIElement, AutomationPeer> peers = new System.Runtime.CompilerServices.ConditionalWeakTable<UIElement, AutomationPeer>();

        public FrameworkElementAutomationPeer(FrameworkElement owner)
        {
            this.Owner = owner;
        }

        public UIElement Owner { get; private set; }

        public static AutomationPeer FromElement(UIElement element)
        {
            AutomationPeer peer;
            return peers.TryGetValue(element, out peer) ? peer : null;
        }

        public static AutomationPeer CreatePeerForElement(UIElement element)
        {
            AutomationPeer peer = FromElement(element);
            if (peer == null)
            {
                ScrollViewer sv = element as ScrollViewer;
                DataGrid dg = element as DataGrid;
                peer = sv != null ? new ScrollViewerAutomationPeer(sv) : dg != null ? new DataGridAutomationPeer(dg) : (AutomationPeer)new FrameworkElementAutomationPeer((FrameworkElement)element);
                peers.Add(element, peer);
            }
            return peer;
        }
    }

    /// <summary>Scrolls a ScrollViewer by its offsets, in percent of the scrollable range.</summary>
    public class ScrollViewerAutomationPeer : FrameworkElementAutomationPeer, IScrollProvider
    {
        readonly ScrollViewer viewer;

        public ScrollViewerAutomationPeer(ScrollViewer owner) : base(owner)
        {
            this.viewer = owner;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.Scroll ? this : null;
        }

        public bool HorizontallyScrollable
        {
            get { return this.viewer.ScrollableWidth > 0; }
        }

        public bool VerticallyScrollable
        {
            get { return this.viewer.ScrollableHeight > 0; }
        }

        public double HorizontalScrollPercent
        {
            get { return this.HorizontallyScrollable ? 100 * this.viewer.HorizontalOffset / this.viewer.ScrollableWidth : ScrollPatternIdentifiers.NoScroll; }
        }

        public double VerticalScrollPercent
        {
            get { return this.VerticallyScrollable ? 100 * this.viewer.VerticalOffset / this.viewer.ScrollableHeight : ScrollPatternIdentifiers.NoScroll; }
        }

        public double HorizontalViewSize
        {
            get { return this.viewer.ExtentWidth <= 0 ? 100 : 100 * Math.Min(1, this.viewer.ViewportWidth / this.viewer.ExtentWidth); }
        }

        public double VerticalViewSize
        {
            get { return this.viewer.ExtentHeight <= 0 ? 100 : 100 * Math.Min(1, this.viewer.ViewportHeight / this.viewer.ExtentHeight); }
        }

        public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
        {
            this.viewer.ScrollToHorizontalOffset(this.viewer.HorizontalOffset + Step(horizontalAmount, this.viewer.ViewportWidth));
            this.viewer.ScrollToVerticalOffset(this.viewer.VerticalOffset + Step(verticalAmount, this.viewer.ViewportHeight));
        }

        internal static double Step(ScrollAmount amount, double page)
        {
            switch (amount)
            {
                case ScrollAmount.SmallDecrement: return -16;
                case ScrollAmount.SmallIncrement: return 16;
                case ScrollAmount.LargeDecrement: return -page;
                case ScrollAmount.LargeIncrement: return page;
                default: return 0;
            }
        }

        public void SetScrollPercent(double horizontalPercent, double verticalPercent)
        {
            if (horizontalPercent != ScrollPatternIdentifiers.NoScroll)
            {
                this.viewer.ScrollToHorizontalOffset(this.viewer.ScrollableWidth * horizontalPercent / 100);
            }
            if (verticalPercent != ScrollPatternIdentifiers.NoScroll)
            {
                this.viewer.ScrollToVerticalOffset(this.viewer.ScrollableHeight * verticalPercent / 100);
            }
        }
    }

    /// <summary>The DataGrid's patterns: its rows and columns as a table, its scroll bars, its selection.</summary>
    public class DataGridAutomationPeer : FrameworkElementAutomationPeer, IScrollProvider, ITableProvider, ISelectionProvider
    {
        readonly DataGrid grid;

        public DataGridAutomationPeer(DataGrid owner) : base(owner)
        {
            this.grid = owner;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            switch (patternInterface)
            {
                case PatternInterface.Scroll:
                case PatternInterface.Table:
                case PatternInterface.Selection:
                    return this;
                default:
                    return null;
            }
        }

        public int RowCount
        {
            get { return this.grid.ItemCount; }
        }

        static double Percent(System.Windows.Controls.Primitives.ScrollBar bar)
        {
            return bar == null || bar.Maximum <= bar.Minimum ? ScrollPatternIdentifiers.NoScroll : 100 * (bar.Value - bar.Minimum) / (bar.Maximum - bar.Minimum);
        }

        static double ViewSize(System.Windows.Controls.Primitives.ScrollBar bar)
        {
            return bar == null || bar.Maximum <= bar.Minimum ? 100 : 100 * bar.ViewportSize / (bar.Maximum - bar.Minimum + bar.ViewportSize);
        }

        public double HorizontalScrollPercent
        {
            get { return Percent(this.grid.HorizontalScrollBarPart); }
        }

        public double VerticalScrollPercent
        {
            get { return Percent(this.grid.VerticalScrollBarPart); }
        }

        public double HorizontalViewSize
        {
            get { return ViewSize(this.grid.HorizontalScrollBarPart); }
        }

        public double VerticalViewSize
        {
            get { return ViewSize(this.grid.VerticalScrollBarPart); }
        }

        public bool HorizontallyScrollable
        {
            get { return this.HorizontalScrollPercent != ScrollPatternIdentifiers.NoScroll; }
        }

        public bool VerticallyScrollable
        {
            get { return this.VerticalScrollPercent != ScrollPatternIdentifiers.NoScroll; }
        }

        public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
        {
            System.Windows.Controls.Primitives.ScrollBar h = this.grid.HorizontalScrollBarPart;
            System.Windows.Controls.Primitives.ScrollBar v = this.grid.VerticalScrollBarPart;
            if (h != null)
            {
                h.Value += ScrollViewerAutomationPeer.Step(horizontalAmount, h.ViewportSize);
            }
            if (v != null)
            {
                v.Value += ScrollViewerAutomationPeer.Step(verticalAmount, v.ViewportSize) / 16;
            }
        }

        public void SetScrollPercent(double horizontalPercent, double verticalPercent)
        {
            System.Windows.Controls.Primitives.ScrollBar h = this.grid.HorizontalScrollBarPart;
            System.Windows.Controls.Primitives.ScrollBar v = this.grid.VerticalScrollBarPart;
            if (h != null && horizontalPercent != ScrollPatternIdentifiers.NoScroll)
            {
                h.Value = h.Minimum + (h.Maximum - h.Minimum) * horizontalPercent / 100;
            }
            if (v != null && verticalPercent != ScrollPatternIdentifiers.NoScroll)
            {
                v.Value = v.Minimum + (v.Maximum - v.Minimum) * verticalPercent / 100;
            }
        }
    }

    /// <summary>The peer of one DataGrid item; its children are the row header's and the cells' peers.</summary>
    public class DataGridItemAutomationPeer : AutomationPeer
    {
        readonly object item;
        readonly DataGrid grid;

        public DataGridItemAutomationPeer(object item, DataGrid dataGrid)
        {
            this.item = item;
            this.grid = dataGrid;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> children = new List<AutomationPeer>();
            DataGridRow row = this.grid.RowFor(this.item);
            if (row != null && this.grid.HeadersVisibility != DataGridHeadersVisibility.None && this.grid.HeadersVisibility != DataGridHeadersVisibility.Column)
            {
                children.Add(new DataGridRowHeaderAutomationPeer(new System.Windows.Controls.Primitives.DataGridRowHeader()));
            }
            return children;
        }
    }

    /// <summary>Toggles its button as a click does: IsChecked changes, then Click is raised.</summary>
    public class ToggleButtonAutomationPeer : FrameworkElementAutomationPeer, IToggleProvider
    {
        public ToggleButtonAutomationPeer(ToggleButton owner) : base(owner)
        {
        }

        void IToggleProvider.Toggle()
        {
            ((ToggleButton)this.Owner).ClickFromPeer();
        }
    }

    /// <summary>Invokes its button as a click does: Click is raised.</summary>
    public class ButtonAutomationPeer : FrameworkElementAutomationPeer, IInvokeProvider
    {
        public ButtonAutomationPeer(Button owner) : base(owner)
        {
        }

        void IInvokeProvider.Invoke()
        {
            ((Button)this.Owner).ClickFromPeer();
        }
    }

    public class CheckBoxAutomationPeer : ToggleButtonAutomationPeer
    {
        public CheckBoxAutomationPeer(CheckBox owner) : base(owner)
        {
        }
    }

    public class DataGridRowHeaderAutomationPeer : FrameworkElementAutomationPeer
    {
        public DataGridRowHeaderAutomationPeer(System.Windows.Controls.Primitives.DataGridRowHeader owner) : base(owner)
        {
        }
    }
}

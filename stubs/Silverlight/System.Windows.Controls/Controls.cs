// Stand-in for Silverlight 5: the runtime's and SDK's plain controls (Button, CheckBox, TextBox,
// ComboBox, ListBox, ScrollViewer, Slider, ToolTip, GridSplitter, DatePicker, TreeView, ChildWindow),
// written from this project's callers. Values, selection and events work; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows
{
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}

namespace System.Windows
{
    public class HierarchicalDataTemplate : DataTemplate
    {
        public System.Windows.Data.Binding ItemsSource { get; set; }

        public DataTemplate ItemTemplate { get; set; }
    }
}

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            this.RemovedItems = removedItems;
            this.AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public sealed class TextChangedEventArgs : RoutedEventArgs
    {
        internal TextChangedEventArgs()
        {
        }
    }

    public enum ScrollBarVisibility
    {
        Disabled = 0,
        Auto = 1,
        Hidden = 2,
        Visible = 3
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkButton), null);
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", OnTextChanged));

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox tb = (TextBox)d;
            if (tb.TextChanged != null)
            {
                tb.TextChanged(tb, new TextChangedEventArgs { OriginalSource = tb });
            }
        }
    }

    public class ListBoxItem : ContentControl
    {
    }

    public class ComboBoxItem : ListBoxItem
    {
    }

    public class ListBox : Selector
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }
    }

    public class ComboBox : Selector
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ComboBox), new PropertyMetadata(OnIsDropDownOpenChanged));
        public static readonly DependencyProperty MaxDropDownHeightProperty = DependencyProperty.Register("MaxDropDownHeight", typeof(double), typeof(ComboBox), new PropertyMetadata(double.PositiveInfinity));

        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        public bool IsDropDownOpen
        {
            get { return (bool)this.GetValue(IsDropDownOpenProperty); }
            set { this.SetValue(IsDropDownOpenProperty, value); }
        }

        public double MaxDropDownHeight
        {
            get { return (double)this.GetValue(MaxDropDownHeightProperty); }
            set { this.SetValue(MaxDropDownHeightProperty, value); }
        }

        static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)d;
            EventHandler handler = (bool)e.NewValue ? cb.DropDownOpened : cb.DropDownClosed;
            if (handler != null)
            {
                handler(cb, EventArgs.Empty);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ComboBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ComboBoxItem;
        }
    }

    public class ScrollContentPresenter : ContentPresenter
    {
    }

    /// <summary>Holds offsets and sizes as set or scrolled by code; no viewport is measured.</summary>
    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register("ViewportWidth", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty ViewportHeightProperty = DependencyProperty.Register("ViewportHeight", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty ExtentWidthProperty = DependencyProperty.Register("ExtentWidth", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty ExtentHeightProperty = DependencyProperty.Register("ExtentHeight", typeof(double), typeof(ScrollViewer), null);

        public ScrollViewer()
        {
            this.DefaultStyleKey = typeof(ScrollViewer);
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)this.GetValue(HorizontalScrollBarVisibilityProperty); }
            set { this.SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)this.GetValue(VerticalScrollBarVisibilityProperty); }
            set { this.SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public double HorizontalOffset
        {
            get { return (double)this.GetValue(HorizontalOffsetProperty); }
        }

        public double VerticalOffset
        {
            get { return (double)this.GetValue(VerticalOffsetProperty); }
        }

        public double ViewportWidth
        {
            get { return (double)this.GetValue(ViewportWidthProperty); }
        }

        public double ViewportHeight
        {
            get { return (double)this.GetValue(ViewportHeightProperty); }
        }

        public double ExtentWidth
        {
            get { return (double)this.GetValue(ExtentWidthProperty); }
        }

        public double ExtentHeight
        {
            get { return (double)this.GetValue(ExtentHeightProperty); }
        }

        public double ScrollableWidth
        {
            get { return Math.Max(0, this.ExtentWidth - this.ViewportWidth); }
        }

        public double ScrollableHeight
        {
            get { return Math.Max(0, this.ExtentHeight - this.ViewportHeight); }
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            this.SetValue(HorizontalOffsetProperty, Math.Max(0, Math.Min(offset, this.ScrollableWidth)));
        }

        public void ScrollToVerticalOffset(double offset)
        {
            this.SetValue(VerticalOffsetProperty, Math.Max(0, Math.Min(offset, this.ScrollableHeight)));
        }

        public void InvalidateScrollInfo()
        {
        }
    }

    public class Slider : RangeBase
    {
        public Slider()
        {
            this.Maximum = 10;
        }
    }

    public class ToolTip : ContentControl
    {
    }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);

        public static object GetToolTip(DependencyObject element)
        {
            return element.GetValue(ToolTipProperty);
        }

        public static void SetToolTip(DependencyObject element, object value)
        {
            element.SetValue(ToolTipProperty, value);
        }
    }

    public class GridSplitter : Control
    {
    }

    public class DatePicker : Control
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(DatePicker), new PropertyMetadata(OnSelectedDateChanged));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DatePicker), new PropertyMetadata("", OnTextChanged));

        bool syncing;
        TextBox textBox;

        public event EventHandler<SelectionChangedEventArgs> SelectedDateChanged;

        public DateTime? SelectedDate
        {
            get { return (DateTime?)this.GetValue(SelectedDateProperty); }
            set { this.SetValue(SelectedDateProperty, value); }
        }

        /// <summary>The date as text in the current culture's short date pattern.</summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DatePicker dp = (DatePicker)d;
            if (!dp.syncing)
            {
                dp.syncing = true;
                dp.Text = dp.SelectedDate.HasValue ? dp.SelectedDate.Value.ToString("d") : "";
                dp.syncing = false;
            }
            EventHandler<SelectionChangedEventArgs> handler = dp.SelectedDateChanged;
            if (handler != null)
            {
                handler(dp, new SelectionChangedEventArgs(new object[] { e.OldValue }, new object[] { e.NewValue }));
            }
        }

        /// <summary>The SDK's default template, reduced to its text box part ("TextBox"), which shows Text.</summary>
        internal override FrameworkElement BuiltInTemplateRoot()
        {
            TextBox box = new TextBox { TemplatedParent = this };
            box.NameScope = new Dictionary<string, object> { { "TextBox", box } };
            return box;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.textBox = this.GetTemplateChild("TextBox") as TextBox;
            if (this.textBox != null)
            {
                this.textBox.Text = this.Text;
            }
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DatePicker dp = (DatePicker)d;
            if (dp.textBox != null)
            {
                dp.textBox.Text = dp.Text;
            }
            if (dp.syncing)
            {
                return;
            }
            DateTime parsed;
            dp.syncing = true;
            if (DateTime.TryParse((string)e.NewValue, out parsed))
            {
                dp.SelectedDate = parsed.Date;
            }
            else if (string.IsNullOrEmpty((string)e.NewValue))
            {
                dp.SelectedDate = null;
            }
            dp.syncing = false;
        }
    }

    public class TreeView : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            TreeViewItem.PrepareItemContainer(this, element, item);
        }
    }

    public class TreeViewItem : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(TreeViewItem), null);
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(TreeViewItem), null);
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TreeViewItem), new PropertyMetadata(OnIsExpandedChanged));

        public event RoutedEventHandler Expanded;
        public event RoutedEventHandler Collapsed;

        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)this.GetValue(HeaderTemplateProperty); }
            set { this.SetValue(HeaderTemplateProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)d;
            RoutedEventArgs args = new RoutedEventArgs { OriginalSource = item };
            if ((bool)e.NewValue)
            {
                item.OnExpanded(args);
            }
            else
            {
                item.OnCollapsed(args);
            }
        }

        protected virtual void OnExpanded(RoutedEventArgs e)
        {
            if (this.Expanded != null)
            {
                this.Expanded(this, e);
            }
        }

        protected virtual void OnCollapsed(RoutedEventArgs e)
        {
            if (this.Collapsed != null)
            {
                this.Collapsed(this, e);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            PrepareItemContainer(this, element, item);
        }

        /// <summary>A data item's container takes the item as Header; a HierarchicalDataTemplate also gives its children.</summary>
        internal static void PrepareItemContainer(ItemsControl owner, DependencyObject element, object item)
        {
            TreeViewItem container = element as TreeViewItem;
            if (container == null || container == item)
            {
                return;
            }
            container.DataContext = item;
            container.Header = item;
            container.HeaderTemplate = owner.ItemTemplate;
            HierarchicalDataTemplate hierarchical = owner.ItemTemplate as HierarchicalDataTemplate;
            if (hierarchical != null)
            {
                if (hierarchical.ItemsSource != null)
                {
                    container.SetBinding(ItemsSourceProperty, hierarchical.ItemsSource);
                }
                container.ItemTemplate = hierarchical.ItemTemplate ?? hierarchical;
            }
            else
            {
                container.ItemTemplate = owner.ItemTemplate;
            }
            if (owner.ItemContainerStyle != null)
            {
                container.Style = owner.ItemContainerStyle;
                container.ItemContainerStyle = owner.ItemContainerStyle;
            }
        }
    }

    public class ChildWindow : ContentControl
    {
    }
}

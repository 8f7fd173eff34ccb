// Stand-in for the Silverlight Toolkit (UpDownBase<T>, NumericUpDown, Spinner, ContextMenu, MenuItem,
// Separator, AutoCompleteBox, ObjectCollection) and its ScrollViewer/visual tree extensions, written
// from this project's callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public delegate void RoutedPropertyChangingEventHandler<T>(object sender, RoutedPropertyChangingEventArgs<T> e);

    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangingEventArgs(DependencyProperty property, T oldValue, T newValue, bool isCancelable)
        {
            this.Property = property;
            this.OldValue = oldValue;
            this.NewValue = newValue;
            this.IsCancelable = isCancelable;
        }

        public DependencyProperty Property { get; private set; }

        public T OldValue { get; private set; }

        public T NewValue { get; set; }

        public bool IsCancelable { get; private set; }

        public bool Cancel { get; set; }
    }

    public enum SpinDirection
    {
        Increase = 0,
        Decrease = 1
    }

    public sealed class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            this.Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }

    /// <summary>Raises Spin when one of its directions is used.</summary>
    public abstract class Spinner : Control
    {
        public event EventHandler<SpinEventArgs> Spin;

        protected virtual void OnSpin(SpinEventArgs e)
        {
            EventHandler<SpinEventArgs> handler = this.Spin;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    public class ButtonSpinner : Spinner
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ButtonSpinner), null);

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        /// <summary>The Toolkit's default template, reduced to its parts: the IncreaseButton and DecreaseButton.</summary>
        internal override FrameworkElement BuiltInTemplateRoot()
        {
            RepeatButton up = new RepeatButton { TemplatedParent = this };
            RepeatButton down = new RepeatButton { TemplatedParent = this };
            StackPanel root = new StackPanel { TemplatedParent = this };
            root.Children.Add(up);
            root.Children.Add(down);
            root.NameScope = new Dictionary<string, object> { { "IncreaseButton", up }, { "DecreaseButton", down } };
            return root;
        }

        public override void OnApplyTemplate()
        {
            ButtonBase up = this.GetTemplateChild("IncreaseButton") as ButtonBase;
            ButtonBase down = this.GetTemplateChild("DecreaseButton") as ButtonBase;
            if (up != null)
            {
                up.Click += (s, e) => this.OnSpin(new SpinEventArgs(SpinDirection.Increase));
            }
            if (down != null)
            {
                down.Click += (s, e) => this.OnSpin(new SpinEventArgs(SpinDirection.Decrease));
            }
        }
    }

    /// <summary>
    /// A value with a text box and a spinner: the spinner calls OnIncrement/OnDecrement, committed text
    /// goes through ParseValue, and FormatValue gives the text shown for the value.
    /// </summary>
    [TemplatePart(Name = "Text", Type = typeof(TextBox))]
    [TemplatePart(Name = "Spinner", Type = typeof(Spinner))]
    public abstract class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty SpinnerStyleProperty = DependencyProperty.Register("SpinnerStyle", typeof(Style), typeof(UpDownBase<T>), null);

        TextBox text;
        Spinner spinner;
        bool reverting;

        public event RoutedPropertyChangingEventHandler<T> ValueChanging;
        public event RoutedPropertyChangedEventHandler<T> ValueChanged;

        public T Value
        {
            get { return (T)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        public Style SpinnerStyle
        {
            get { return (Style)this.GetValue(SpinnerStyleProperty); }
            set { this.SetValue(SpinnerStyleProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.text = this.GetTemplateChild("Text") as TextBox;
            this.spinner = this.GetTemplateChild("Spinner") as Spinner;
            if (this.text != null)
            {
                this.text.KeyDown += (s, e) =>
                {
                    if (e.Key == Key.Enter)
                    {
                        this.ApplyValue(this.text.Text);
                        e.Handled = true;
                    }
                };
                this.text.LostFocus += (s, e) => this.ApplyValue(this.text.Text);
                this.SetTextBoxText();
            }
            if (this.spinner != null)
            {
                this.spinner.Spin += (s, e) =>
                {
                    if (e.Direction == SpinDirection.Increase)
                    {
                        this.OnIncrement();
                    }
                    else
                    {
                        this.OnDecrement();
                    }
                };
            }
        }

        static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> source = (UpDownBase<T>)d;
            if (source.reverting)
            {
                return;
            }
            T oldValue = (T)e.OldValue;
            T newValue = (T)e.NewValue;
            RoutedPropertyChangingEventArgs<T> changing = new RoutedPropertyChangingEventArgs<T>(ValueProperty, oldValue, newValue, true);
            source.OnValueChanging(changing);
            if (changing.Cancel)
            {
                source.reverting = true;
                source.Value = oldValue;
                source.reverting = false;
                return;
            }
            source.OnValueChanged(new RoutedPropertyChangedEventArgs<T>(oldValue, newValue));
        }

        protected virtual void OnValueChanging(RoutedPropertyChangingEventArgs<T> e)
        {
            RoutedPropertyChangingEventHandler<T> handler = this.ValueChanging;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<T> e)
        {
            RoutedPropertyChangedEventHandler<T> handler = this.ValueChanged;
            if (handler != null)
            {
                handler(this, e);
            }
            this.SetTextBoxText();
        }

        /// <summary>Parses the text into Value; text that doesn't parse leaves Value as it was. The text then shows the value.</summary>
        protected void ApplyValue(string text)
        {
            try
            {
                this.Value = this.ParseValue(text);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (ArgumentException)
            {
            }
            this.SetTextBoxText();
        }

        protected void SetTextBoxText()
        {
            if (this.text != null)
            {
                this.text.Text = this.FormatValue() ?? string.Empty;
            }
        }

        protected abstract void OnIncrement();

        protected abstract void OnDecrement();

        protected abstract T ParseValue(string text);

        protected abstract string FormatValue();
    }

    /// <summary>A double between Minimum and Maximum, stepped by Increment and shown with DecimalPlaces.</summary>
    public class NumericUpDown : UpDownBase<double>
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(0.0, OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(100.0, OnRangeChanged));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(NumericUpDown), new PropertyMetadata(1.0));
        public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(NumericUpDown), null);

        public double Minimum
        {
            get { return (double)this.GetValue(MinimumProperty); }
            set { this.SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)this.GetValue(MaximumProperty); }
            set { this.SetValue(MaximumProperty, value); }
        }

        public double Increment
        {
            get { return (double)this.GetValue(IncrementProperty); }
            set { this.SetValue(IncrementProperty, value); }
        }

        public int DecimalPlaces
        {
            get { return (int)this.GetValue(DecimalPlacesProperty); }
            set { this.SetValue(DecimalPlacesProperty, value); }
        }

        static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown nud = (NumericUpDown)d;
            if (nud.Maximum < nud.Minimum)
            {
                nud.Maximum = nud.Minimum;
            }
            double clamped = Math.Max(nud.Minimum, Math.Min(nud.Maximum, nud.Value));
            if (clamped != nud.Value)
            {
                nud.Value = clamped;
            }
        }

        /// <summary>A value outside Minimum..Maximum is brought to the nearest bound, unless another value was set meanwhile.</summary>
        protected override void OnValueChanging(RoutedPropertyChangingEventArgs<double> e)
        {
            double clamped = Math.Max(this.Minimum, Math.Min(this.Maximum, e.NewValue));
            if (clamped != e.NewValue)
            {
                e.Cancel = true;
                this.Dispatcher.BeginInvoke(() =>
                {
                    if (this.Value == e.OldValue)
                    {
                        this.Value = clamped;
                    }
                });
                return;
            }
            base.OnValueChanging(e);
        }

        protected override void OnIncrement()
        {
            this.Value = Math.Min(this.Maximum, this.Value + this.Increment);
        }

        protected override void OnDecrement()
        {
            this.Value = Math.Max(this.Minimum, this.Value - this.Increment);
        }

        protected override double ParseValue(string text)
        {
            return double.Parse(text, CultureInfo.CurrentCulture);
        }

        protected override string FormatValue()
        {
            return this.Value.ToString("F" + this.DecimalPlaces, CultureInfo.CurrentCulture);
        }
    }

    public class MenuItem : HeaderedItemsControl
    {
        public event RoutedEventHandler Click;

        /// <summary>Raises Click and closes the menu that holds the item.</summary>
        protected virtual void OnClick()
        {
            ContextMenu menu = this.Parent as ContextMenu;
            if (menu != null)
            {
                menu.IsOpen = false;
            }
            RoutedEventHandler handler = this.Click;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.IsEnabled)
            {
                e.Handled = true;
                this.OnClick();
            }
        }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), null);

        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }
    }

    public class Separator : Control
    {
    }

    /// <summary>A menu of MenuItems and Separators, opened at an offset; its items are its logical children.</summary>
    public class ContextMenu : ItemsControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu), new PropertyMetadata(OnIsOpenChanged));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(ContextMenu), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ContextMenu), null);

        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        public bool IsOpen
        {
            get { return (bool)this.GetValue(IsOpenProperty); }
            set { this.SetValue(IsOpenProperty, value); }
        }

        public double HorizontalOffset
        {
            get { return (double)this.GetValue(HorizontalOffsetProperty); }
            set { this.SetValue(HorizontalOffsetProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double)this.GetValue(VerticalOffsetProperty); }
            set { this.SetValue(VerticalOffsetProperty, value); }
        }

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu menu = (ContextMenu)d;
            RoutedEventHandler handler = (bool)e.NewValue ? menu.Opened : menu.Closed;
            if (handler != null)
            {
                handler(menu, new RoutedEventArgs { OriginalSource = menu });
            }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    FrameworkElement fe = item as FrameworkElement;
                    if (fe != null && fe.LogicalParent == this)
                    {
                        fe.SetLogicalParent(null);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    FrameworkElement fe = item as FrameworkElement;
                    if (fe != null)
                    {
                        fe.SetLogicalParent(this);
                    }
                }
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MenuItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem || item is Separator;
        }
    }

    public class AutoCompleteBox : Control
    {
    }

    /// <summary>A plain list of objects for XAML.</summary>
    public class ObjectCollection : Collection<object>
    {
    }

    public static class ScrollViewerExtensions
    {
        public static readonly DependencyProperty IsMouseWheelScrollingEnabledProperty = DependencyProperty.RegisterAttached("IsMouseWheelScrollingEnabled", typeof(bool), typeof(ScrollViewerExtensions), null);

        public static void SetIsMouseWheelScrollingEnabled(this ScrollViewer viewer, bool value)
        {
            viewer.SetValue(IsMouseWheelScrollingEnabledProperty, value);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public static class VisualTreeExtensions
    {
        public static IEnumerable<DependencyObject> GetVisualChildren(this DependencyObject element)
        {
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                yield return System.Windows.Media.VisualTreeHelper.GetChild(element, i);
            }
        }
    }
}

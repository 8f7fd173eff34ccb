// Stand-in for Silverlight 5: control primitives (Popup, ButtonBase, ToggleButton, RepeatButton,
// RangeBase, ScrollBar, Thumb, Selector, IScrollInfo), written from this project's callers. Their logic
// runs (values, selection, clicks and thumb drags from mouse input that the host raises); nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls.Primitives
{
    public delegate void DragStartedEventHandler(object sender, DragStartedEventArgs e);

    public delegate void DragDeltaEventHandler(object sender, DragDeltaEventArgs e);

    public delegate void DragCompletedEventHandler(object sender, DragCompletedEventArgs e);

    public sealed class DragStartedEventArgs : RoutedEventArgs
    {
        public DragStartedEventArgs(double horizontalOffset, double verticalOffset)
        {
            this.HorizontalOffset = horizontalOffset;
            this.VerticalOffset = verticalOffset;
        }

        public double HorizontalOffset { get; private set; }

        public double VerticalOffset { get; private set; }
    }

    public sealed class DragDeltaEventArgs : RoutedEventArgs
    {
        public DragDeltaEventArgs(double horizontalChange, double verticalChange)
        {
            this.HorizontalChange = horizontalChange;
            this.VerticalChange = verticalChange;
        }

        public double HorizontalChange { get; private set; }

        public double VerticalChange { get; private set; }
    }

    public sealed class DragCompletedEventArgs : RoutedEventArgs
    {
        public DragCompletedEventArgs(double horizontalChange, double verticalChange, bool canceled)
        {
            this.HorizontalChange = horizontalChange;
            this.VerticalChange = verticalChange;
            this.Canceled = canceled;
        }

        public double HorizontalChange { get; private set; }

        public double VerticalChange { get; private set; }

        public bool Canceled { get; private set; }
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(OnChildChanged));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(OnIsOpenChanged));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        public event EventHandler Opened;
        public event EventHandler Closed;

        public UIElement Child
        {
            get { return (UIElement)this.GetValue(ChildProperty); }
            set { this.SetValue(ChildProperty, value); }
        }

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

        static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChildHolder.Replace((Popup)d, e.OldValue as UIElement, e.NewValue as UIElement, true);
        }

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Popup popup = (Popup)d;
            EventHandler handler = (bool)e.NewValue ? popup.Opened : popup.Closed;
            if ((bool)e.NewValue && popup.InheritanceParent == null)
            {
                Application.QueueLoaded(popup);
            }
            if (handler != null)
            {
                handler(popup, EventArgs.Empty);
            }
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return this.Child == null ? new UIElement[0] : new UIElement[] { this.Child }; }
        }
    }

    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), null);

        public event RoutedEventHandler Click;

        public bool IsPressed
        {
            get { return (bool)this.GetValue(IsPressedProperty); }
        }

        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return this.GetValue(CommandParameterProperty); }
            set { this.SetValue(CommandParameterProperty, value); }
        }

        /// <summary>A click from the button's automation peer.</summary>
        internal void ClickFromPeer()
        {
            this.OnClick();
        }

        /// <summary>Raises Click and runs the Command, as a completed press does.</summary>
        protected virtual void OnClick()
        {
            RoutedEventHandler handler = this.Click;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs { OriginalSource = this });
            }
            if (this.Command != null && this.Command.CanExecute(this.CommandParameter))
            {
                this.Command.Execute(this.CommandParameter);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (this.IsEnabled)
            {
                this.SetValue(IsPressedProperty, true);
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.IsPressed)
            {
                this.SetValue(IsPressedProperty, false);
                e.Handled = true;
                this.OnClick();
            }
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, OnIsCheckedChanged));
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register("IsThreeState", typeof(bool), typeof(ToggleButton), null);

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        public bool? IsChecked
        {
            get { return (bool?)this.GetValue(IsCheckedProperty); }
            set { this.SetValue(IsCheckedProperty, value); }
        }

        public bool IsThreeState
        {
            get { return (bool)this.GetValue(IsThreeStateProperty); }
            set { this.SetValue(IsThreeStateProperty, value); }
        }

        static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButton tb = (ToggleButton)d;
            bool? now = (bool?)e.NewValue;
            RoutedEventHandler handler = now == true ? tb.Checked : now == false ? tb.Unchecked : tb.Indeterminate;
            if (handler != null)
            {
                handler(tb, new RoutedEventArgs { OriginalSource = tb });
            }
        }

        /// <summary>Toggles IsChecked (through its binding) before Click is raised.</summary>
        protected override void OnClick()
        {
            this.OnToggle();
            base.OnClick();
        }

        protected internal virtual void OnToggle()
        {
            bool? now = this.IsChecked;
            this.IsChecked = now == true ? (this.IsThreeState ? (bool?)null : false) : now == null ? false : true;
        }
    }

    public sealed class RepeatButton : ButtonBase
    {
    }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0, OnRangeChanged));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnValuePropertyChanged));

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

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

        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        /// <summary>Keeps Maximum at or above Minimum and Value between them.</summary>
        static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeBase rb = (RangeBase)d;
            if (rb.Maximum < rb.Minimum)
            {
                rb.Maximum = rb.Minimum;
            }
            rb.Clamp();
        }

        static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeBase rb = (RangeBase)d;
            if (rb.Clamp())
            {
                return;
            }
            rb.OnValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        bool Clamp()
        {
            double clamped = Math.Max(this.Minimum, Math.Min(this.Maximum, this.Value));
            if (clamped != this.Value)
            {
                this.Value = clamped;
                return true;
            }
            return false;
        }

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            RoutedPropertyChangedEventHandler<double> handler = this.ValueChanged;
            if (handler != null)
            {
                handler(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue));
            }
        }
    }

    public sealed class ScrollBar : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ScrollBar), null);
        public static readonly DependencyProperty ViewportSizeProperty = DependencyProperty.Register("ViewportSize", typeof(double), typeof(ScrollBar), null);

        public Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        public double ViewportSize
        {
            get { return (double)this.GetValue(ViewportSizeProperty); }
            set { this.SetValue(ViewportSizeProperty, value); }
        }
    }

    public class Thumb : Control
    {
        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register("IsDragging", typeof(bool), typeof(Thumb), null);

        public event DragStartedEventHandler DragStarted;
        public event DragDeltaEventHandler DragDelta;
        public event DragCompletedEventHandler DragCompleted;

        public bool IsDragging
        {
            get { return (bool)this.GetValue(IsDraggingProperty); }
        }

        public void CancelDrag()
        {
            this.EndDrag(true);
        }

        // The press point and the last point a move reported, relative to the thumb (no layout moves it).
        Point origin, last;

        /// <summary>A left press on an enabled thumb starts a drag at the press point and is handled.</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (this.IsEnabled && !this.IsDragging)
            {
                e.Handled = true;
                this.origin = this.last = e.GetPosition(this);
                this.SetValue(IsDraggingProperty, true);
                if (this.DragStarted != null)
                {
                    this.DragStarted(this, new DragStartedEventArgs(this.origin.X, this.origin.Y));
                }
            }
        }

        /// <summary>Each move while dragging reports the change since the previous point.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.IsDragging)
            {
                Point p = e.GetPosition(this);
                double dx = p.X - this.last.X, dy = p.Y - this.last.Y;
                this.last = p;
                if (this.DragDelta != null)
                {
                    this.DragDelta(this, new DragDeltaEventArgs(dx, dy));
                }
            }
        }

        /// <summary>The release ends the drag; it goes on to the thumb's parents.</summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.EndDrag(false);
        }

        void EndDrag(bool canceled)
        {
            if (this.IsDragging)
            {
                this.SetValue(IsDraggingProperty, false);
                if (this.DragCompleted != null)
                {
                    this.DragCompleted(this, new DragCompletedEventArgs(this.last.X - this.origin.X, this.last.Y - this.origin.Y, canceled));
                }
            }
        }
    }

    public interface IScrollInfo
    {
        bool CanVerticallyScroll { get; set; }

        bool CanHorizontallyScroll { get; set; }

        double ExtentWidth { get; }

        double ExtentHeight { get; }

        double ViewportWidth { get; }

        double ViewportHeight { get; }

        double HorizontalOffset { get; }

        double VerticalOffset { get; }

        ScrollViewer ScrollOwner { get; set; }

        void LineUp();

        void LineDown();

        void LineLeft();

        void LineRight();

        void PageUp();

        void PageDown();

        void PageLeft();

        void PageRight();

        void MouseWheelUp();

        void MouseWheelDown();

        void MouseWheelLeft();

        void MouseWheelRight();

        void SetHorizontalOffset(double offset);

        void SetVerticalOffset(double offset);

        Rect MakeVisible(UIElement visual, Rect rectangle);
    }

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(OnSelectedItemChanged));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, OnSelectedIndexChanged));

        bool syncing;

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)this.GetValue(SelectedIndexProperty); }
            set { this.SetValue(SelectedIndexProperty, value); }
        }

        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Selector s = (Selector)d;
            if (s.syncing)
            {
                return;
            }
            s.syncing = true;
            s.SelectedIndex = e.NewValue == null ? -1 : s.Items.IndexOf(e.NewValue);
            s.syncing = false;
            s.RaiseSelectionChanged(e.OldValue, e.NewValue);
        }

        static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Selector s = (Selector)d;
            if (s.syncing)
            {
                return;
            }
            int index = (int)e.NewValue;
            s.SelectedItem = index >= 0 && index < s.Items.Count ? s.Items[index] : null;
        }

        void RaiseSelectionChanged(object oldItem, object newItem)
        {
            SelectionChangedEventHandler handler = this.SelectionChanged;
            if (handler != null)
            {
                List<object> removed = new List<object>();
                List<object> added = new List<object>();
                if (oldItem != null)
                {
                    removed.Add(oldItem);
                }
                if (newItem != null)
                {
                    added.Add(newItem);
                }
                handler(this, new SelectionChangedEventArgs(removed, added));
            }
        }
    }
}

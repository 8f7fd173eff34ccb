// Stand-in for Silverlight 5: UIElement and FrameworkElement with the element tree, inherited
// DataContext, names, resources and styles, written from this project's callers. There is no layout
// and no rendering: sizes stay as set and input events are raised only when code raises them.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

// There is no input device: the tests act as the host's device and raise input through RaiseRouted.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MelleRa.GanttControls.Tests")]

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public sealed class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize)
        {
            this.PreviousSize = previousSize;
            this.NewSize = newSize;
        }

        public Size PreviousSize { get; private set; }

        public Size NewSize { get; private set; }
    }

    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register("Effect", typeof(Effect), typeof(UIElement), null);

        internal UIElement VisualParentElement;

        public Visibility Visibility
        {
            get { return (Visibility)this.GetValue(VisibilityProperty); }
            set { this.SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)this.GetValue(OpacityProperty); }
            set { this.SetValue(OpacityProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)this.GetValue(RenderTransformProperty); }
            set { this.SetValue(RenderTransformProperty, value); }
        }

        public Point RenderTransformOrigin
        {
            get { return (Point)this.GetValue(RenderTransformOriginProperty); }
            set { this.SetValue(RenderTransformOriginProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)this.GetValue(IsHitTestVisibleProperty); }
            set { this.SetValue(IsHitTestVisibleProperty, value); }
        }

        public Effect Effect
        {
            get { return (Effect)this.GetValue(EffectProperty); }
            set { this.SetValue(EffectProperty, value); }
        }

        /// <summary>No layout runs here: the desired size is the size last set on the element.</summary>
        public Size DesiredSize
        {
            get
            {
                FrameworkElement fe = this as FrameworkElement;
                return fe == null ? new Size() : new Size(fe.ActualWidth, fe.ActualHeight);
            }
        }

        public void Measure(Size availableSize)
        {
        }

        public void Arrange(Rect finalRect)
        {
        }

        public void UpdateLayout()
        {
        }

        public void InvalidateMeasure()
        {
        }

        /// <summary>Without layout every element sits at the origin of its parent.</summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new MatrixTransform();
        }

        public bool CaptureMouse()
        {
            return true;
        }

        public void ReleaseMouseCapture()
        {
        }

        // Child elements in the order VisualTreeHelper walks them.
        internal virtual IList<UIElement> VisualChildren
        {
            get { return new UIElement[0]; }
        }

        internal void AddVisual(UIElement child)
        {
            if (child != null)
            {
                child.SetVisualParent(this);
            }
        }

        internal void RemoveVisual(UIElement child)
        {
            if (child != null && child.VisualParentElement == this)
            {
                child.SetVisualParent(null);
            }
        }

        internal virtual void SetVisualParent(UIElement parent)
        {
            this.VisualParentElement = parent;
        }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseButtonEventHandler MouseRightButtonDown;
        public event MouseButtonEventHandler MouseRightButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseWheelEventHandler MouseWheel;
        public event MouseEventHandler LostMouseCapture;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        /// <summary>
        /// Raises a mouse or key event here and then on each parent until a handler marks it handled,
        /// as Silverlight's routed input events do (MouseEnter and MouseLeave stay on the element). Only
        /// code calls this: there is no input device.
        /// </summary>
        internal void RaiseRouted(string name, RoutedEventArgs e)
        {
            for (UIElement element = this; element != null; element = element.RouteParent)
            {
                element.RaiseOwn(name, e);
                MouseButtonEventArgs mb = e as MouseButtonEventArgs;
                KeyEventArgs k = e as KeyEventArgs;
                if ((mb != null && mb.Handled) || (k != null && k.Handled) || name == "MouseEnter" || name == "MouseLeave")
                {
                    return;
                }
            }
        }

        UIElement RouteParent
        {
            get
            {
                if (this.VisualParentElement != null)
                {
                    return this.VisualParentElement;
                }
                FrameworkElement fe = this as FrameworkElement;
                return fe == null ? null : fe.Parent as UIElement;
            }
        }

        internal void RaiseOwn(string name, RoutedEventArgs e)
        {
            this.OnRouted(name, e);
            Delegate handler = null;
            switch (name)
            {
                case "MouseLeftButtonDown": handler = this.MouseLeftButtonDown; break;
                case "MouseLeftButtonUp": handler = this.MouseLeftButtonUp; break;
                case "MouseRightButtonDown": handler = this.MouseRightButtonDown; break;
                case "MouseRightButtonUp": handler = this.MouseRightButtonUp; break;
                case "MouseMove": handler = this.MouseMove; break;
                case "MouseEnter": handler = this.MouseEnter; break;
                case "MouseLeave": handler = this.MouseLeave; break;
                case "MouseWheel": handler = this.MouseWheel; break;
                case "LostMouseCapture": handler = this.LostMouseCapture; break;
                case "KeyDown": handler = this.KeyDown; break;
                case "KeyUp": handler = this.KeyUp; break;
                case "GotFocus": handler = this.GotFocus; break;
                case "LostFocus": handler = this.LostFocus; break;
            }
            if (handler != null)
            {
                handler.DynamicInvoke(this, e);
            }
        }

        /// <summary>Lets Control call its protected On... method before the event's handlers run.</summary>
        internal virtual void OnRouted(string name, RoutedEventArgs e)
        {
        }
    }
}

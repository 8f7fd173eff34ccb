// Stand-in for Silverlight 5: Control, templates and visual states, written from this project's callers.
// A template is applied when a host asks (ApplyTemplate, or when the element is shown under
// Application.RootVisual, or on the next layout pass after the Template of a shown control changed);
// visual states are recorded, no animation runs.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows
{
    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>Builds a fresh copy of the template's tree for the given templated parent.</summary>
        internal Func<DependencyObject, FrameworkElement> Builder;

        internal FrameworkElement Build(DependencyObject templatedParent)
        {
            return this.Builder == null ? null : this.Builder(templatedParent);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return this.Build(null);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }

        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }

        public string GroupName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StyleTypedPropertyAttribute : Attribute
    {
        public string Property { get; set; }

        public Type StyleTargetType { get; set; }
    }

    public class VisualStateManager : DependencyObject
    {
        /// <summary>Records the state on the control; true when its template is applied.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null || control.TemplateRoot == null)
            {
                return false;
            }
            control.CurrentVisualStates.Add(stateName);
            return true;
        }
    }
}

namespace System.Windows.Controls
{
    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public sealed class ItemsPanelTemplate : FrameworkTemplate
    {
    }

    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), null);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Center));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), new PropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty DefaultStyleKeyProperty = DependencyProperty.Register("DefaultStyleKey", typeof(object), typeof(Control), null);

        internal FrameworkElement TemplateRoot;
        internal readonly List<string> CurrentVisualStates = new List<string>();
        Style defaultStyle;
        bool defaultStyleApplied;

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        public ControlTemplate Template
        {
            get { return (ControlTemplate)this.GetValue(TemplateProperty); }
            set { this.SetValue(TemplateProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)this.GetValue(BorderBrushProperty); }
            set { this.SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)this.GetValue(BorderThicknessProperty); }
            set { this.SetValue(BorderThicknessProperty, value); }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)this.GetValue(HorizontalContentAlignmentProperty); }
            set { this.SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)this.GetValue(VerticalContentAlignmentProperty); }
            set { this.SetValue(VerticalContentAlignmentProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)this.GetValue(IsEnabledProperty); }
            set { this.SetValue(IsEnabledProperty, value); }
        }

        public bool IsTabStop
        {
            get { return (bool)this.GetValue(IsTabStopProperty); }
            set { this.SetValue(IsTabStopProperty, value); }
        }

        protected object DefaultStyleKey
        {
            get { return this.GetValue(DefaultStyleKeyProperty); }
            set { this.SetValue(DefaultStyleKeyProperty, value); }
        }

        /// <summary>
        /// Applies the default style (from the generic.xaml of the DefaultStyleKey's assembly) and then
        /// builds the template's tree once; OnApplyTemplate runs when a tree was built.
        /// </summary>
        public bool ApplyTemplate()
        {
            this.ApplyDefaultStyle();
            if (this.TemplateRoot != null)
            {
                return false;
            }
            FrameworkElement root = this.Template == null ? this.BuiltInTemplateRoot() : this.Template.Build(this);
            if (root == null)
            {
                return false;
            }
            this.TemplateRoot = root;
            this.AddVisual(root);
            // Items are generated after OnApplyTemplate, as the first layout pass would do
            // (FlexyTreeViewItem expands in OnApplyTemplate before its children are prepared).
            this.OnApplyTemplate();
            this.OnTemplateBuilt();
            return true;
        }

        /// <summary>The tree of the runtime's own default template, for a control that has no template.</summary>
        internal virtual FrameworkElement BuiltInTemplateRoot()
        {
            return null;
        }

        internal virtual void OnTemplateBuilt()
        {
        }

        /// <summary>The elements of the applied template that were built for this control.</summary>
        internal IEnumerable<FrameworkElement> TemplateElements()
        {
            Stack<UIElement> pending = new Stack<UIElement>();
            if (this.TemplateRoot != null)
            {
                pending.Push(this.TemplateRoot);
            }
            while (pending.Count > 0)
            {
                FrameworkElement fe = pending.Pop() as FrameworkElement;
                if (fe == null || fe.TemplatedParent != this)
                {
                    continue;
                }
                yield return fe;
                foreach (UIElement child in fe.VisualChildren)
                {
                    pending.Push(child);
                }
            }
        }

        /// <summary>Looks the default style up as soon as the key is set, so its values hold before the template is applied.</summary>
        void ApplyDefaultStyle()
        {
            if (this.defaultStyleApplied)
            {
                return;
            }
            this.defaultStyleApplied = true;
            Style oldStyle = this.defaultStyle;
            Type key = this.DefaultStyleKey as Type;
            this.defaultStyle = key == null ? null : XamlLoader.FindDefaultStyle(key);
            HashSet<DependencyProperty> touched = new HashSet<DependencyProperty>();
            Style.CollectProperties(oldStyle, touched);
            Style.CollectProperties(this.defaultStyle, touched);
            foreach (DependencyProperty dp in touched)
            {
                object oldValue;
                if (!this.HasLocalValue(dp) && !Style.TryGetValue(this.Style, dp, out _))
                {
                    if (!Style.TryGetValue(oldStyle, dp, out oldValue))
                    {
                        oldValue = dp.DefaultValue;
                    }
                    this.Changed(dp, oldValue, this.GetValue(dp));
                }
            }
        }

        internal override bool TryGetDefaultStyleValue(DependencyProperty dp, out object value)
        {
            return Style.TryGetValue(this.defaultStyle, dp, out value);
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object found = null;
            if (this.TemplateRoot != null && this.TemplateRoot.NameScope != null)
            {
                this.TemplateRoot.NameScope.TryGetValue(childName, out found);
            }
            return found as DependencyObject;
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return this.TemplateRoot == null ? new UIElement[0] : new UIElement[] { this.TemplateRoot }; }
        }

        public bool Focus()
        {
            if (!this.IsEnabled || !this.IsTabStop)
            {
                return false;
            }
            FocusManager.Focused = this;
            this.RaiseOwn("GotFocus", new RoutedEventArgs { OriginalSource = this });
            return true;
        }

        internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnValueChanged(e);
            if (e.Property == IsEnabledProperty && this.IsEnabledChanged != null)
            {
                this.IsEnabledChanged(this, e);
            }
            else if (e.Property == TemplateProperty && this.TemplateRoot != null)
            {
                this.RemoveVisual(this.TemplateRoot);
                this.TemplateRoot = null;
            }
            else if (e.Property == DefaultStyleKeyProperty)
            {
                this.defaultStyleApplied = false;
                this.ApplyDefaultStyle();
            }
        }

        internal override void OnRouted(string name, RoutedEventArgs e)
        {
            switch (name)
            {
                case "MouseLeftButtonDown": this.OnMouseLeftButtonDown((MouseButtonEventArgs)e); break;
                case "MouseLeftButtonUp": this.OnMouseLeftButtonUp((MouseButtonEventArgs)e); break;
                case "MouseRightButtonDown": this.OnMouseRightButtonDown((MouseButtonEventArgs)e); break;
                case "MouseRightButtonUp": this.OnMouseRightButtonUp((MouseButtonEventArgs)e); break;
                case "MouseMove": this.OnMouseMove((MouseEventArgs)e); break;
                case "MouseEnter": this.OnMouseEnter((MouseEventArgs)e); break;
                case "MouseLeave": this.OnMouseLeave((MouseEventArgs)e); break;
                case "MouseWheel": this.OnMouseWheel((MouseWheelEventArgs)e); break;
                case "LostMouseCapture": this.OnLostMouseCapture((MouseEventArgs)e); break;
                case "KeyDown": this.OnKeyDown((KeyEventArgs)e); break;
                case "KeyUp": this.OnKeyUp((KeyEventArgs)e); break;
                case "GotFocus": this.OnGotFocus(e); break;
                case "LostFocus": this.OnLostFocus(e); break;
            }
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
        protected virtual void OnMouseEnter(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }
        protected virtual void OnMouseWheel(MouseWheelEventArgs e) { }
        protected virtual void OnLostMouseCapture(MouseEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }
    }
}

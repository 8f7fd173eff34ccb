// Stand-in for Silverlight 5: FrameworkElement (tree, inherited DataContext, names, resources, styles,
// bindings), written from this project's callers. No layout runs: ActualWidth/ActualHeight are the
// Width/Height that were set, or what a host sets on ActualWidthProperty/ActualHeightProperty.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows
{
    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty ActualWidthProperty = DependencyProperty.Register("ActualWidth", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty ActualHeightProperty = DependencyProperty.Register("ActualHeight", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);

        readonly List<FrameworkElement> inheritors = new List<FrameworkElement>();
        ResourceDictionary resources;
        internal FrameworkElement LogicalParent;
        internal Dictionary<string, object> NameScope;
        bool isLoaded;
        static bool layoutPassQueued;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        public object DataContext
        {
            get { return this.GetValue(DataContextProperty); }
            set { this.SetValue(DataContextProperty, value); }
        }

        public Style Style
        {
            get { return (Style)this.GetValue(StyleProperty); }
            set { this.SetValue(StyleProperty, value); }
        }

        public double Width
        {
            get { return (double)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)this.GetValue(HeightProperty); }
            set { this.SetValue(HeightProperty, value); }
        }

        public double MaxWidth
        {
            get { return (double)this.GetValue(MaxWidthProperty); }
            set { this.SetValue(MaxWidthProperty, value); }
        }

        public double MaxHeight
        {
            get { return (double)this.GetValue(MaxHeightProperty); }
            set { this.SetValue(MaxHeightProperty, value); }
        }

        public double ActualWidth
        {
            get { return (double)this.GetValue(ActualWidthProperty); }
        }

        public double ActualHeight
        {
            get { return (double)this.GetValue(ActualHeightProperty); }
        }

        public Thickness Margin
        {
            get { return (Thickness)this.GetValue(MarginProperty); }
            set { this.SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)this.GetValue(HorizontalAlignmentProperty); }
            set { this.SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)this.GetValue(VerticalAlignmentProperty); }
            set { this.SetValue(VerticalAlignmentProperty, value); }
        }

        public string Name
        {
            get { return (string)this.GetValue(NameProperty); }
            set { this.SetValue(NameProperty, value); }
        }

        public Cursor Cursor
        {
            get { return (Cursor)this.GetValue(CursorProperty); }
            set { this.SetValue(CursorProperty, value); }
        }

        public ResourceDictionary Resources
        {
            get { return this.resources ?? (this.resources = new ResourceDictionary()); }
            set { this.resources = value; }
        }

        /// <summary>The logical parent: the panel, border, content control or popup that holds the element.</summary>
        public DependencyObject Parent
        {
            get { return this.LogicalParent; }
        }

        /// <summary>The element whose DataContext this one inherits.</summary>
        internal FrameworkElement InheritanceParent
        {
            get { return (this.VisualParentElement as FrameworkElement) ?? this.LogicalParent; }
        }

        /// <summary>The control whose template created this element.</summary>
        internal DependencyObject TemplatedParent { get; set; }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return this.AttachBinding(dp, binding);
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            return this.GetBinding(dp);
        }

        /// <summary>Finds a named element in the name scope (the XAML page or template) or the tree this element is in.</summary>
        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.InheritanceParent)
            {
                object found;
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out found))
                {
                    return found;
                }
                if (e.InheritanceParent == null)
                {
                    return FindInTree(e, name);
                }
            }
            return null;
        }

        static object FindInTree(FrameworkElement root, string name)
        {
            if (root.Name == name)
            {
                return root;
            }
            foreach (FrameworkElement child in root.inheritors)
            {
                object found = FindInTree(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            return new Size();
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        internal void SetLogicalParent(FrameworkElement parent)
        {
            object oldContext = this.DataContext;
            FrameworkElement oldInheritance = this.InheritanceParent;
            this.LogicalParent = parent;
            this.Moved(oldInheritance, oldContext);
        }

        internal override void SetVisualParent(UIElement parent)
        {
            object oldContext = this.DataContext;
            FrameworkElement oldInheritance = this.InheritanceParent;
            base.SetVisualParent(parent);
            this.Moved(oldInheritance, oldContext);
        }

        void Moved(FrameworkElement oldInheritance, object oldContext)
        {
            FrameworkElement now = this.InheritanceParent;
            if (oldInheritance == now)
            {
                return;
            }
            if (oldInheritance != null)
            {
                oldInheritance.inheritors.Remove(this);
            }
            if (now != null)
            {
                now.inheritors.Add(this);
            }
            this.InheritedContextChanged(oldContext);
            foreach (BindingExpression be in this.Bindings)
            {
                if (be.ParentBinding.ElementName != null)
                {
                    be.Refresh();
                }
            }
            bool live = now != null && now.IsLive;
            bool shown = this.isLoaded;
            if (live && !this.isLoaded)
            {
                Application.QueueLoaded(this);
            }
            else if (!live && this.isLoaded)
            {
                this.RaiseUnloaded();
            }
            if (live || shown)
            {
                QueueLayoutPass();
            }
        }

        void InheritedContextChanged(object oldContext)
        {
            BindingExpression be = this.GetBinding(DataContextProperty);
            if (be != null)
            {
                be.Refresh();
            }
            else if (!this.HasLocalValue(DataContextProperty))
            {
                this.Changed(DataContextProperty, oldContext, this.DataContext);
            }
        }

        internal override object GetNonLocalValue(DependencyProperty dp)
        {
            if (dp == DataContextProperty)
            {
                FrameworkElement parent = this.InheritanceParent;
                return parent == null ? null : parent.DataContext;
            }
            if (dp == ActualWidthProperty)
            {
                double w = this.Width;
                return double.IsNaN(w) ? 0.0 : w;
            }
            if (dp == ActualHeightProperty)
            {
                double h = this.Height;
                return double.IsNaN(h) ? 0.0 : h;
            }
            object value;
            if (dp == StyleProperty)
            {
                return base.GetNonLocalValue(dp);
            }
            if (Style.TryGetValue(this.Style, dp, out value) || this.TryGetDefaultStyleValue(dp, out value))
            {
                return value;
            }
            return base.GetNonLocalValue(dp);
        }

        internal virtual bool TryGetDefaultStyleValue(DependencyProperty dp, out object value)
        {
            value = null;
            return false;
        }

        internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.isLoaded && (e.Property == WidthProperty || e.Property == HeightProperty || e.Property == MarginProperty || e.Property == VisibilityProperty || e.Property == Controls.Control.TemplateProperty))
            {
                QueueLayoutPass();
            }
            if (e.Property == DataContextProperty)
            {
                foreach (BindingExpression be in this.Bindings)
                {
                    if (be.ParentBinding.UsesDataContext && this.GetBinding(DataContextProperty) != be)
                    {
                        be.Refresh();
                    }
                }
                foreach (FrameworkElement child in this.inheritors.ToArray())
                {
                    child.InheritedContextChanged(e.OldValue);
                }
            }
            else if (e.Property == StyleProperty)
            {
                this.StyleChanged((Style)e.OldValue, (Style)e.NewValue);
            }
            else if (e.Property == WidthProperty && !this.HasLocalValue(ActualWidthProperty))
            {
                this.Changed(ActualWidthProperty, double.IsNaN((double)e.OldValue) ? 0.0 : e.OldValue, this.ActualWidth);
            }
            else if (e.Property == HeightProperty && !this.HasLocalValue(ActualHeightProperty))
            {
                this.Changed(ActualHeightProperty, double.IsNaN((double)e.OldValue) ? 0.0 : e.OldValue, this.ActualHeight);
            }
            else if (e.Property == ActualWidthProperty || e.Property == ActualHeightProperty)
            {
                Size old = e.Property == ActualWidthProperty ? new Size((double)e.OldValue, this.ActualHeight) : new Size(this.ActualWidth, (double)e.OldValue);
                Size now = new Size(this.ActualWidth, this.ActualHeight);
                SizeChangedEventHandler handler = this.SizeChanged;
                if (handler != null)
                {
                    this.Dispatcher.BeginInvoke(() => handler(this, new SizeChangedEventArgs(old, now)));
                }
            }
        }

        /// <summary>Raises the change callbacks of the properties that a new style gives other values.</summary>
        internal void StyleChanged(Style oldStyle, Style newStyle)
        {
            HashSet<DependencyProperty> touched = new HashSet<DependencyProperty>();
            Style.CollectProperties(oldStyle, touched);
            Style.CollectProperties(newStyle, touched);
            foreach (DependencyProperty dp in touched)
            {
                if (this.HasLocalValue(dp))
                {
                    continue;
                }
                object oldValue;
                if (!Style.TryGetValue(oldStyle, dp, out oldValue) && !this.TryGetDefaultStyleValue(dp, out oldValue))
                {
                    oldValue = dp.DefaultValue;
                }
                this.Changed(dp, oldValue, this.GetValue(dp));
            }
        }

        internal bool IsLive
        {
            get
            {
                FrameworkElement root = this;
                while (root.InheritanceParent != null)
                {
                    root = root.InheritanceParent;
                }
                return Application.Current.RootVisual == root || (root is Controls.Primitives.Popup && ((Controls.Primitives.Popup)root).IsOpen);
            }
        }

        /// <summary>Raises Loaded on this element and the elements below it that are not loaded yet.</summary>
        internal void RaiseLoaded()
        {
            if (this.isLoaded)
            {
                return;
            }
            this.isLoaded = true;
            Controls.Control control = this as Controls.Control;
            if (control != null)
            {
                control.ApplyTemplate();
            }
            foreach (FrameworkElement child in this.inheritors.ToArray())
            {
                child.RaiseLoaded();
            }
            RoutedEventHandler handler = this.Loaded;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs { OriginalSource = this });
            }
            QueueLayoutPass();
        }

        /// <summary>
        /// Queues one layout pass for the next turn of the dispatcher, as a change to the shown tree or
        /// to a property that affects layout does. No layout runs: the pass applies the template of a shown
        /// control that has none built (its Template was set while it was shown) and raises LayoutUpdated
        /// on the shown elements.
        /// </summary>
        static void QueueLayoutPass()
        {
            if (layoutPassQueued)
            {
                return;
            }
            layoutPassQueued = true;
            Threading.Dispatcher.Main.BeginInvoke(() =>
            {
                layoutPassQueued = false;
                FrameworkElement root = Application.Current.RootVisual as FrameworkElement;
                if (root != null)
                {
                    root.LayoutPass();
                }
            });
        }

        void LayoutPass()
        {
            if (!this.isLoaded)
            {
                return;
            }
            Controls.Control control = this as Controls.Control;
            if (control != null)
            {
                control.ApplyTemplate();
            }
            foreach (FrameworkElement child in this.inheritors.ToArray())
            {
                child.LayoutPass();
            }
            EventHandler layout = this.LayoutUpdated;
            if (layout != null)
            {
                layout(this, EventArgs.Empty);
            }
        }

        internal void RaiseUnloaded()
        {
            if (!this.isLoaded)
            {
                return;
            }
            this.isLoaded = false;
            foreach (FrameworkElement child in this.inheritors.ToArray())
            {
                child.RaiseUnloaded();
            }
            RoutedEventHandler handler = this.Unloaded;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }
}

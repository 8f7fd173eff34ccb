// Stand-in for Silverlight 5: dependency objects and properties, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(DependencyProperty.UnsetValue, propertyChangedCallback) { }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            this.DefaultValue = defaultValue;
            this.PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            this.Property = property;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> registered = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        readonly PropertyMetadata metadata;

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            this.Name = name;
            this.PropertyType = propertyType;
            this.OwnerType = ownerType;
            this.metadata = metadata;
            this.IsAttached = attached;
        }

        internal string Name { get; private set; }

        internal Type PropertyType { get; private set; }

        internal Type OwnerType { get; private set; }

        internal bool IsAttached { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        static DependencyProperty Add(DependencyProperty dp)
        {
            lock (registered)
            {
                Dictionary<string, DependencyProperty> byName;
                if (!registered.TryGetValue(dp.OwnerType, out byName))
                {
                    registered[dp.OwnerType] = byName = new Dictionary<string, DependencyProperty>();
                }
                byName[dp.Name] = dp;
            }
            return dp;
        }

        /// <summary>Finds a property registered on the type or one of its bases (for bindings and XAML).</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registered)
                {
                    Dictionary<string, DependencyProperty> byName;
                    DependencyProperty dp;
                    if (registered.TryGetValue(t, out byName) && byName.TryGetValue(name, out dp))
                    {
                        return dp;
                    }
                }
            }
            return null;
        }

        public PropertyMetadata GetMetadata(Type forType)
        {
            return this.metadata;
        }

        internal PropertyChangedCallback Callback
        {
            get { return this.metadata == null ? null : this.metadata.PropertyChangedCallback; }
        }

        internal object DefaultValue
        {
            get
            {
                if (this.metadata != null && this.metadata.DefaultValue != UnsetValue)
                {
                    return this.metadata.DefaultValue;
                }
                return this.PropertyType.IsValueType ? Activator.CreateInstance(this.PropertyType) : null;
            }
        }

        public override string ToString()
        {
            return this.OwnerType.Name + "." + this.Name;
        }
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        readonly Dictionary<DependencyProperty, BindingExpression> bindings = new Dictionary<DependencyProperty, BindingExpression>();
        internal event Action<DependencyObject, DependencyPropertyChangedEventArgs> EffectiveValueChanged;

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Main; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (this.values.TryGetValue(dp, out value))
            {
                return value;
            }
            return this.GetNonLocalValue(dp);
        }

        /// <summary>The value when no local value is set: style, inheritance or the default.</summary>
        internal virtual object GetNonLocalValue(DependencyProperty dp)
        {
            return dp.DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            BindingExpression be;
            if (this.bindings.TryGetValue(dp, out be))
            {
                return be;
            }
            object value;
            return this.values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            BindingExpression be;
            if (this.bindings.TryGetValue(dp, out be))
            {
                if (be.ParentBinding.Mode == BindingMode.TwoWay)
                {
                    this.SetLocal(dp, value);
                    be.UpdateSource();
                    return;
                }
                this.bindings.Remove(dp);
                be.Detach();
            }
            this.SetLocal(dp, value);
        }

        internal void SetLocal(DependencyProperty dp, object value)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                this.ClearLocal(dp);
                return;
            }
            value = ValueConversion.ToPropertyType(value, dp.PropertyType);
            object old = this.GetValue(dp);
            this.values[dp] = value;
            this.Changed(dp, old, value);
        }

        internal void ClearLocal(DependencyProperty dp)
        {
            object old = this.GetValue(dp);
            if (this.values.Remove(dp))
            {
                this.Changed(dp, old, this.GetValue(dp));
            }
        }

        public void ClearValue(DependencyProperty dp)
        {
            BindingExpression be;
            if (this.bindings.TryGetValue(dp, out be))
            {
                this.bindings.Remove(dp);
                be.Detach();
            }
            this.ClearLocal(dp);
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return this.values.ContainsKey(dp);
        }

        internal BindingExpression GetBinding(DependencyProperty dp)
        {
            BindingExpression be;
            return this.bindings.TryGetValue(dp, out be) ? be : null;
        }

        internal IEnumerable<BindingExpression> Bindings
        {
            get { return new List<BindingExpression>(this.bindings.Values); }
        }

        internal BindingExpression AttachBinding(DependencyProperty dp, BindingBase binding)
        {
            BindingExpression old;
            if (this.bindings.TryGetValue(dp, out old))
            {
                old.Detach();
            }
            BindingExpression be = new BindingExpression((Binding)binding, this, dp);
            this.bindings[dp] = be;
            be.Refresh();
            return be;
        }

        /// <summary>Raises the change callbacks when the effective value changed.</summary>
        internal void Changed(DependencyProperty dp, object oldValue, object newValue)
        {
            if (AreEqual(oldValue, newValue))
            {
                return;
            }
            DependencyPropertyChangedEventArgs e = new DependencyPropertyChangedEventArgs(dp, oldValue, newValue);
            PropertyChangedCallback callback = dp.Callback;
            if (callback != null)
            {
                callback(this, e);
            }
            this.OnValueChanged(e);
            Action<DependencyObject, DependencyPropertyChangedEventArgs> handler = this.EffectiveValueChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        internal static bool AreEqual(object a, object b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            if (a.GetType().IsValueType || a is string)
            {
                return a.Equals(b);
            }
            return ReferenceEquals(a, b);
        }
    }
}

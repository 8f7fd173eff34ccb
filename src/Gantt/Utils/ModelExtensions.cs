using System;
using System.Text;

using System.Windows;
using System.Windows.Data;
using System.Reflection;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// Provides extension methods for some of the model interfaces.
    /// </summary>
    public static class ModelExtensions
    {
        /// <summary>
        /// A helper that creates and sets binding.
        /// You might also need to ensure that the DataContext is set to non-null value using ValueBinder below.
        /// </summary>
        public static void SetupBinding(object source, string path, FrameworkElement dest, DependencyProperty prop, IValueConverter conv)
        {
            Binding b = new Binding(path);
            b.Source = source;
            b.Converter = conv;
            dest.SetBinding(prop, b);
        }

        /// <summary>
        /// gets the specified property's value and applies converter on it
        /// </summary>
        public static T GetValue<T>(this object source, string path, IValueConverter converter)
        {
            // Only public instance properties are found; an unknown path makes pi null and the
            // next line throws.
            PropertyInfo pi = source.GetType().GetProperty(path, BindingFlags.Instance | BindingFlags.Public);
            object value = pi.GetValue(source, null);
            if (converter != null)
            {
                // With a converter the raw property value goes through Convert before the cast to
                // T; without one the value must already be a T.
                return (T)converter.Convert(value, typeof(T), null, null);
            }
            else
            {
                return (T)value;
            }
        }

        /// <summary>
        /// sets the specified property's value to provided value after applying converter (if needed)
        /// </summary>
        public static void SetValue<T>(object source, string path, T value, IValueConverter converter)
        {
            PropertyInfo pi = source.GetType().GetProperty(path, BindingFlags.Instance | BindingFlags.Public);
            object actualValue = value;
            if (converter != null)
            {
                // ConvertBack is always asked for string as the target type, whatever the
                // property's real type.
                actualValue = converter.ConvertBack(value, typeof(string), null, null);
            }
            pi.SetValue(source, actualValue, null);
        }
    }

    /// <summary>
    /// provides two-way bound value that can be used to get or set value of a model or a model element.
    /// to use this class, first construct it with appropriate parameters and set the Value property.
    /// </summary>
    public class ValueBinder<T> : FrameworkElement, IDisposable
    {
        private bool _isdisposed = false;
        /// <summary>
        /// Copies path, converter and parameter from the given binding into a new one with the
        /// requested mode and binds it to Value, with bindTo as DataContext. A null binding leaves
        /// the instance unbound, so IsBound is false.
        /// </summary>
        public ValueBinder(object bindTo, Binding binding, BindingMode mode)
        {
            this.DataContext = bindTo;
            this.OriginalBinding = binding;
            if (binding != null)
            {
                Binding b = new Binding();
                b.Path = binding.Path;
                b.Converter = binding.Converter;
                b.ConverterParameter = binding.ConverterParameter;
                b.Mode = mode;
                // With a converter and no parameter, the bound object is passed as the converter
                // parameter.
                if (b.Converter != null && b.ConverterParameter == null)
                {
                    b.ConverterParameter = bindTo;
                }

                this.SetBinding(ValueBinder<T>.ValueProperty, b);
                this.Binding = b;
            }
        }
        public ValueBinder(object bindTo, Binding binding)
            : this(bindTo, binding, BindingMode.TwoWay)
        {
        }

        public Binding OriginalBinding
        {
            get;
            set;
        }

        public bool IsBound
        {
            get
            {
                return this.Binding != null;
            }
        }
        public Binding Binding
        {
            get;
            private set;
        }

        /// <summary>
        /// After Dispose, Value is cleared and ValueChanged is no longer raised, even for that
        /// clearing.
        /// </summary>
        public void Dispose()
        {
            _isdisposed = true;
            this.ClearValue(ValueBinder<T>.ValueProperty);
        }

        public T Value
        {
            get
            {
                return (T)this.GetValue(ValueBinder<T>.ValueProperty);
            }
            set
            {
                this.SetValue(ValueBinder<T>.ValueProperty, value);
            }
        }

        public event EventHandler ValueChanged;

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(ValueBinder<T>), new PropertyMetadata(defValue, BoundValueChangedCallback));

        private static void BoundValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ValueBinder<T>).OnValueChanged();
        }

        /// <summary>
        /// Always default(T); it is the default value of ValueProperty.
        /// </summary>
        static T defValue;

        internal void OnValueChanged()
        {
            if (this._isdisposed)
            {
                return;
            }
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
    }
}

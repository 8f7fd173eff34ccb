// Stand-in for Silverlight 5: data binding (Path with dotted steps, Source, RelativeSource, ElementName,
// Mode, Converter), written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3
    }

    public enum RelativeSourceMode
    {
        TemplatedParent = 1,
        Self = 2
    }

    public class RelativeSource
    {
        public RelativeSource()
        {
        }

        public RelativeSource(RelativeSourceMode mode)
        {
            this.Mode = mode;
        }

        public RelativeSourceMode Mode { get; set; }
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }

        public object TargetNullValue { get; set; }

        public string StringFormat { get; set; }
    }

    public class Binding : BindingBase
    {
        public Binding()
        {
            this.Path = new PropertyPath("");
            this.Mode = BindingMode.OneWay;
        }

        public Binding(string path) : this()
        {
            this.Path = new PropertyPath(path ?? "");
        }

        public PropertyPath Path { get; set; }

        public BindingMode Mode { get; set; }

        public object Source { get; set; }

        public RelativeSource RelativeSource { get; set; }

        public string ElementName { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public CultureInfo ConverterCulture { get; set; }

        public bool ValidatesOnExceptions { get; set; }

        public bool NotifyOnValidationError { get; set; }

        /// <summary>A binding with neither Source, RelativeSource nor ElementName reads the DataContext.</summary>
        internal bool UsesDataContext
        {
            get { return this.Source == null && this.RelativeSource == null && this.ElementName == null; }
        }
    }

    public abstract class BindingExpressionBase
    {
    }

    /// <summary>
    /// Keeps a target property in step with a path on its source. Each step of the path is watched
    /// (dependency properties through their change notifications, plain objects through
    /// INotifyPropertyChanged), so a change anywhere along it updates the target.
    /// </summary>
    public sealed class BindingExpression : BindingExpressionBase
    {
        readonly DependencyObject target;
        readonly DependencyProperty property;
        readonly List<Action> unhooks = new List<Action>();
        object leafObject;
        string leafName;
        bool updatingTarget;
        bool detached;

        internal BindingExpression(Binding binding, DependencyObject target, DependencyProperty property)
        {
            this.ParentBinding = binding;
            this.target = target;
            this.property = property;
        }

        public Binding ParentBinding { get; private set; }

        public object DataItem { get; private set; }

        internal void Detach()
        {
            this.detached = true;
            this.Unhook();
        }

        void Unhook()
        {
            foreach (Action unhook in this.unhooks)
            {
                unhook();
            }
            this.unhooks.Clear();
        }

        object ResolveSource()
        {
            Binding b = this.ParentBinding;
            if (b.Source != null)
            {
                return b.Source;
            }
            FrameworkElement fe = this.target as FrameworkElement;
            if (b.RelativeSource != null)
            {
                if (b.RelativeSource.Mode == RelativeSourceMode.Self)
                {
                    return this.target;
                }
                // A control outside any template that binds itself this way in code reads its own
                // properties (the project's bars and dependency lines rely on it).
                return fe == null ? null : fe.TemplatedParent ?? (fe is Controls.Control ? fe : null);
            }
            if (b.ElementName != null)
            {
                return fe == null ? null : fe.FindName(b.ElementName);
            }
            if (fe == null)
            {
                return null;
            }
            if (this.property == FrameworkElement.DataContextProperty)
            {
                FrameworkElement parent = fe.InheritanceParent;
                return parent == null ? null : parent.DataContext;
            }
            return fe.DataContext;
        }

        /// <summary>Walks the path again from the source and pushes the value to the target.</summary>
        internal void Refresh()
        {
            if (this.detached)
            {
                return;
            }
            this.Unhook();
            object source = this.ResolveSource();
            this.DataItem = source;
            string[] steps = this.ParentBinding.Path.Steps;
            object current = source;
            bool resolved = source != null || steps.Length == 0;
            this.leafObject = null;
            this.leafName = null;
            for (int i = 0; i < steps.Length && resolved; i++)
            {
                this.Watch(current, steps[i]);
                if (i == steps.Length - 1)
                {
                    this.leafObject = current;
                    this.leafName = steps[i];
                }
                bool found;
                current = PathStep.Read(current, steps[i], out found);
                resolved = found && (current != null || i == steps.Length - 1);
            }
            object value;
            if (!resolved)
            {
                value = this.ParentBinding.FallbackValue ?? DependencyProperty.UnsetValue;
            }
            else
            {
                value = current;
                if (this.ParentBinding.Converter != null)
                {
                    value = this.ParentBinding.Converter.Convert(value, this.property.PropertyType, this.ParentBinding.ConverterParameter, this.ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
                }
                if (value == null && this.ParentBinding.TargetNullValue != null)
                {
                    value = this.ParentBinding.TargetNullValue;
                }
                if (this.ParentBinding.StringFormat != null && value != null && this.property.PropertyType == typeof(string))
                {
                    value = string.Format(CultureInfo.CurrentCulture, this.ParentBinding.StringFormat.Contains("{") ? this.ParentBinding.StringFormat : "{0:" + this.ParentBinding.StringFormat + "}", value);
                }
            }
            this.updatingTarget = true;
            try
            {
                if (value == DependencyProperty.UnsetValue)
                {
                    this.target.ClearLocal(this.property);
                }
                else
                {
                    this.target.SetLocal(this.property, ValueConversion.ToPropertyType(value, this.property.PropertyType));
                }
            }
            finally
            {
                this.updatingTarget = false;
            }
        }

        void Watch(object obj, string step)
        {
            DependencyObject d = obj as DependencyObject;
            if (d != null)
            {
                DependencyProperty dp = DependencyProperty.Find(d.GetType(), step);
                if (dp != null)
                {
                    Action<DependencyObject, DependencyPropertyChangedEventArgs> h = (s, e) =>
                    {
                        if (e.Property == dp)
                        {
                            this.Refresh();
                        }
                    };
                    d.EffectiveValueChanged += h;
                    this.unhooks.Add(() => d.EffectiveValueChanged -= h);
                    return;
                }
            }
            INotifyPropertyChanged npc = obj as INotifyPropertyChanged;
            if (npc != null)
            {
                PropertyChangedEventHandler h = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step || e.PropertyName == PathStep.IndexerName(step))
                    {
                        this.Refresh();
                    }
                };
                npc.PropertyChanged += h;
                this.unhooks.Add(() => npc.PropertyChanged -= h);
            }
        }

        /// <summary>Writes the target's value back to the source (TwoWay bindings).</summary>
        public void UpdateSource()
        {
            if (this.updatingTarget || this.detached || this.leafObject == null)
            {
                return;
            }
            object value = this.target.GetValue(this.property);
            Type type = PathStep.TypeOf(this.leafObject, this.leafName);
            if (this.ParentBinding.Converter != null)
            {
                value = this.ParentBinding.Converter.ConvertBack(value, type, this.ParentBinding.ConverterParameter, this.ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
            }
            PathStep.Write(this.leafObject, this.leafName, ValueConversion.ToPropertyType(value, type));
        }
    }

    /// <summary>Reads and writes one step of a binding path: a dependency property, a CLR property or an indexer.</summary>
    internal static class PathStep
    {
        internal static string IndexerName(string step)
        {
            return step.StartsWith("[") ? "Item[]" : step;
        }

        static DependencyProperty FindDP(object obj, string step)
        {
            DependencyObject d = obj as DependencyObject;
            return d == null ? null : DependencyProperty.Find(d.GetType(), step);
        }

        internal static object Read(object obj, string step, out bool found)
        {
            found = false;
            if (obj == null)
            {
                return null;
            }
            if (step.StartsWith("["))
            {
                string key = step.Trim('[', ']');
                System.Collections.IList list = obj as System.Collections.IList;
                int index;
                if (list != null && int.TryParse(key, out index))
                {
                    found = index >= 0 && index < list.Count;
                    return found ? list[index] : null;
                }
                PropertyInfo indexer = obj.GetType().GetProperty("Item", new Type[] { typeof(string) });
                if (indexer != null)
                {
                    found = true;
                    return indexer.GetValue(obj, new object[] { key });
                }
                return null;
            }
            DependencyProperty dp = FindDP(obj, step);
            PropertyInfo pi = Property(obj, step);
            if (pi != null && pi.CanRead)
            {
                found = true;
                return pi.GetValue(obj, null);
            }
            if (dp != null)
            {
                found = true;
                return ((DependencyObject)obj).GetValue(dp);
            }
            return null;
        }

        internal static Type TypeOf(object obj, string step)
        {
            PropertyInfo pi = Property(obj, step);
            if (pi != null)
            {
                return pi.PropertyType;
            }
            DependencyProperty dp = FindDP(obj, step);
            return dp != null ? dp.PropertyType : typeof(object);
        }

        internal static void Write(object obj, string step, object value)
        {
            PropertyInfo pi = Property(obj, step);
            if (pi != null && pi.CanWrite && pi.GetSetMethod() != null)
            {
                pi.SetValue(obj, value, null);
                return;
            }
            DependencyProperty dp = FindDP(obj, step);
            if (dp != null)
            {
                ((DependencyObject)obj).SetValue(dp, value);
            }
        }

        static PropertyInfo Property(object obj, string step)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                PropertyInfo pi = t.GetProperty(step, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (pi != null && pi.GetIndexParameters().Length == 0)
                {
                    return pi;
                }
            }
            return null;
        }
    }
}

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }

        internal string[] Steps
        {
            get
            {
                string p = (this.Path ?? "").Trim();
                if (p.Length == 0 || p == ".")
                {
                    return new string[0];
                }
                List<string> steps = new List<string>();
                foreach (string part in p.Replace("[", ".[").Split('.'))
                {
                    string s = part.Trim().Trim('(', ')');
                    if (s.Length > 0)
                    {
                        steps.Add(s);
                    }
                }
                return steps.ToArray();
            }
        }
    }
}

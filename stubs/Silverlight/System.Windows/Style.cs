// Stand-in for Silverlight 5: styles, setters, resource dictionaries, written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows
{
    public abstract class SetterBase : DependencyObject
    {
    }

    public sealed class Setter : SetterBase
    {
        public Setter()
        {
        }

        public DependencyProperty Property { get; set; }

        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : PresentationFrameworkCollection<SetterBase>
    {
    }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        readonly SetterBaseCollection setters = new SetterBaseCollection();

        public Style()
        {
        }

        public Style(Type targetType)
        {
            this.TargetType = targetType;
        }

        public Type TargetType { get; set; }

        public Style BasedOn { get; set; }

        public SetterBaseCollection Setters
        {
            get { return this.setters; }
        }

        internal static bool TryGetValue(Style style, DependencyProperty dp, out object value)
        {
            for (Style s = style; s != null; s = s.BasedOn)
            {
                for (int i = s.setters.Count - 1; i >= 0; i--)
                {
                    Setter setter = s.setters[i] as Setter;
                    if (setter != null && setter.Property == dp)
                    {
                        value = ValueConversion.ToPropertyType(setter.Value, dp.PropertyType);
                        return true;
                    }
                }
            }
            value = null;
            return false;
        }

        internal static void CollectProperties(Style style, HashSet<DependencyProperty> into)
        {
            for (Style s = style; s != null; s = s.BasedOn)
            {
                foreach (SetterBase sb in s.setters)
                {
                    Setter setter = sb as Setter;
                    if (setter != null && setter.Property != null)
                    {
                        into.Add(setter.Property);
                    }
                }
            }
        }
    }

    public class ResourceDictionary : DependencyObject, IEnumerable
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        readonly List<ResourceDictionary> merged = new List<ResourceDictionary>();

        public IList<ResourceDictionary> MergedDictionaries
        {
            get { return this.merged; }
        }

        public object this[object key]
        {
            get
            {
                object value;
                return this.TryGet(key, out value) ? value : null;
            }
            set { this.items[key] = value; }
        }

        internal bool TryGet(object key, out object value)
        {
            if (this.items.TryGetValue(key, out value))
            {
                return true;
            }
            for (int i = this.merged.Count - 1; i >= 0; i--)
            {
                if (this.merged[i].TryGet(key, out value))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }
}

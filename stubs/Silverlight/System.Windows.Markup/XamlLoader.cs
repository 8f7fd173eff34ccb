// Stand-in for Silverlight 5: the XAML loader behind XamlReader.Load, Application.LoadComponent,
// templates and default styles, written from this project's callers. It builds the element tree that
// the XAML describes: element types by the presentation xmlns and by clr-namespace, attribute values by
// plain conversion, {Binding}, {TemplateBinding}, {StaticResource}, {RelativeSource} and {x:Null},
// x:Name into the name scope, x:Key resources (primitives such as sys:Int32 from their text), event
// handlers by name on the x:Class component, property elements and content. Templates keep their XAML
// and build it on demand. Path data and other values that only a renderer reads stay unset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message)
        {
        }
    }

    internal static class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Effects", "System.Windows.Media.Imaging", "System.Windows.Data",
            "System.Windows.Input"
        };
        static readonly Dictionary<Assembly, ResourceDictionary> themes = new Dictionary<Assembly, ResourceDictionary>();

        internal static object Load(string xaml)
        {
            XElement root = XElement.Parse(xaml, LoadOptions.None);
            Context context = new Context(null, null, null);
            return context.Build(root, null);
        }

        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            XElement root = XElement.Parse(ReadResource(resourceLocator));
            Context context = new Context(component, component.GetType().Assembly, null);
            context.Populate(component, root);
        }

        /// <summary>The Style keyed by the type in the Themes/generic.xaml of the type's assembly, or null.</summary>
        internal static Style FindDefaultStyle(Type key)
        {
            ResourceDictionary theme = Theme(key.Assembly);
            object style;
            return theme != null && theme.TryGet(key, out style) ? style as Style : null;
        }

        static ResourceDictionary Theme(Assembly assembly)
        {
            ResourceDictionary theme;
            lock (themes)
            {
                if (themes.TryGetValue(assembly, out theme))
                {
                    return theme;
                }
            }
            using (Stream stream = assembly.GetManifestResourceStream("Themes/generic.xaml"))
            {
                if (stream != null)
                {
                    theme = new ResourceDictionary();
                    lock (themes)
                    {
                        themes[assembly] = theme;
                    }
                    Context context = new Context(null, assembly, theme);
                    context.Populate(theme, XElement.Load(stream));
                }
            }
            lock (themes)
            {
                themes[assembly] = theme;
            }
            return theme;
        }

        static string ReadResource(Uri uri)
        {
            string text = uri.OriginalString.TrimStart('/');
            int split = text.IndexOf(";component/", StringComparison.Ordinal);
            if (split < 0)
            {
                throw new XamlParseException("Not a component address: " + uri);
            }
            Assembly assembly = FindAssembly(text.Substring(0, split));
            string path = text.Substring(split + ";component/".Length);
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    throw new XamlParseException("No XAML resource " + path + " in " + assembly.GetName().Name);
                }
                return new StreamReader(stream).ReadToEnd();
            }
        }

        static Assembly FindAssembly(string name)
        {
            if (name.StartsWith("System.Windows", StringComparison.Ordinal))
            {
                return typeof(XamlLoader).Assembly;
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.GetName().Name == name)
                {
                    return a;
                }
            }
            return Assembly.Load(new AssemblyName(name));
        }

        /// <summary>One loading run: the x:Class component, the assembly of local types, the resources in scope.</summary>
        sealed class Context
        {
            readonly object component;
            readonly Assembly localAssembly;
            readonly List<ResourceDictionary> scopes = new List<ResourceDictionary>();
            Dictionary<string, object> names;
            DependencyObject templatedParent;

            internal Context(object component, Assembly localAssembly, ResourceDictionary theme)
            {
                this.component = component;
                this.localAssembly = localAssembly;
                if (theme != null)
                {
                    this.scopes.Add(theme);
                }
            }

            Context Copy()
            {
                Context copy = new Context(this.component, this.localAssembly, null);
                copy.scopes.AddRange(this.scopes);
                return copy;
            }

            internal object Build(XElement element, object parent)
            {
                Type type = this.ResolveType(element.Name, element);
                object instance;
                if (type == typeof(string))
                {
                    return element.Value;
                }
                if (type.IsPrimitive)
                {
                    return ValueConversion.FromString(element.Value, type);
                }
                try
                {
                    instance = Activator.CreateInstance(type);
                }
                catch (MissingMethodException)
                {
                    throw new XamlParseException("Cannot create " + type.FullName);
                }
                if (this.names == null)
                {
                    this.names = new Dictionary<string, object>();
                    FrameworkElement rootElement = instance as FrameworkElement;
                    if (rootElement != null)
                    {
                        rootElement.NameScope = this.names;
                    }
                }
                this.Populate(instance, element);
                return instance;
            }

            /// <summary>Applies the element's attributes, property elements and content to an existing object.</summary>
            internal void Populate(object instance, XElement element)
            {
                if (this.names == null)
                {
                    this.names = new Dictionary<string, object>();
                    FrameworkElement rootElement = instance as FrameworkElement;
                    if (rootElement != null)
                    {
                        rootElement.NameScope = this.names;
                    }
                }
                FrameworkElement fe = instance as FrameworkElement;
                if (fe != null && this.templatedParent != null)
                {
                    fe.TemplatedParent = this.templatedParent;
                }
                FrameworkTemplate template = instance as FrameworkTemplate;
                ResourceDictionary ownResources = instance as ResourceDictionary;
                bool pushed = false;
                if (ownResources != null)
                {
                    this.scopes.Add(ownResources);
                    pushed = true;
                }
                try
                {
                    foreach (XAttribute attribute in element.Attributes())
                    {
                        this.ApplyAttribute(instance, element, attribute);
                    }
                    if (template != null)
                    {
                        this.KeepTemplate(template, element);
                        return;
                    }
                    List<XElement> content = new List<XElement>();
                    foreach (XElement child in element.Elements())
                    {
                        if (child.Name.LocalName.Contains("."))
                        {
                            if (child.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal) && fe != null)
                            {
                                this.scopes.Add(fe.Resources);
                                pushed = true;
                            }
                            this.ApplyPropertyElement(instance, child);
                        }
                        else
                        {
                            content.Add(child);
                        }
                    }
                    if (content.Count > 0)
                    {
                        this.ApplyContent(instance, content);
                    }
                    else if (!element.HasElements && element.Value.Trim().Length > 0)
                    {
                        PropertyInfo contentProperty = ContentPropertyOf(instance.GetType());
                        if (contentProperty != null)
                        {
                            this.SetMember(instance, contentProperty.Name, element.Value.Trim(), element);
                        }
                    }
                    this.BindPresenter(instance, element);
                }
                finally
                {
                    if (pushed)
                    {
                        this.scopes.Remove(ownResources ?? (fe == null ? null : fe.Resources));
                    }
                }
            }

            /// <summary>A ContentPresenter in a content control's template shows that control's content unless told otherwise.</summary>
            void BindPresenter(object instance, XElement element)
            {
                ContentPresenter presenter = instance as ContentPresenter;
                if (presenter == null || !(this.templatedParent is ContentControl))
                {
                    return;
                }
                if (element.Attribute("Content") == null)
                {
                    presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
                }
                if (element.Attribute("ContentTemplate") == null)
                {
                    presenter.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding("ContentTemplate") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
                }
            }

            void KeepTemplate(FrameworkTemplate template, XElement element)
            {
                XElement body = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
                if (body == null)
                {
                    return;
                }
                Context outer = this.Copy();
                template.Builder = templatedParent =>
                {
                    Context inner = outer.Copy();
                    inner.templatedParent = templatedParent;
                    return inner.Build(body, null) as FrameworkElement;
                };
            }

            void ApplyAttribute(object instance, XElement element, XAttribute attribute)
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    return;
                }
                XName name = attribute.Name;
                if (name.Namespace == X)
                {
                    if (name.LocalName == "Name")
                    {
                        this.Register(instance, attribute.Value);
                    }
                    return;
                }
                if (name.Namespace != XNamespace.None && name.NamespaceName.StartsWith("http://schemas.openxmlformats.org", StringComparison.Ordinal))
                {
                    return;
                }
                string local = name.LocalName;
                if (local == "Name")
                {
                    this.Register(instance, attribute.Value);
                }
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    XNamespace ns = name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : name.Namespace;
                    Type owner = this.ResolveType(ns + local.Substring(0, dot), element);
                    this.SetAttached(instance, owner, local.Substring(dot + 1), attribute.Value, element);
                    return;
                }
                this.SetMember(instance, local, attribute.Value, element);
            }

            void Register(object instance, string name)
            {
                this.names[name] = instance;
                FrameworkElement fe = instance as FrameworkElement;
                if (fe != null)
                {
                    fe.Name = name;
                }
            }

            void SetAttached(object instance, Type owner, string property, string text, XElement element)
            {
                if (owner == typeof(VisualStateManager))
                {
                    return;
                }
                DependencyProperty dp = DependencyProperty.Find(owner, property);
                if (dp == null)
                {
                    throw new XamlParseException("Unknown attached property " + owner.Name + "." + property);
                }
                this.SetDependencyValue((DependencyObject)instance, dp, text, element);
            }

            void SetMember(object instance, string member, object value, XElement element)
            {
                Type type = instance.GetType();
                EventInfo ev = type.GetEvent(member);
                string text = value as string;
                if (ev != null && text != null)
                {
                    this.Wire(instance, ev, text);
                    return;
                }
                DependencyObject d = instance as DependencyObject;
                DependencyProperty dp = d == null ? null : DependencyProperty.Find(type, member);
                if (dp != null && !(instance is Setter))
                {
                    if (text != null)
                    {
                        this.SetDependencyValue(d, dp, text, element);
                    }
                    else
                    {
                        d.SetValue(dp, value);
                    }
                    return;
                }
                PropertyInfo pi = FindProperty(type, member);
                if (pi == null)
                {
                    throw new XamlParseException("Unknown member " + type.Name + "." + member);
                }
                if (text != null)
                {
                    value = this.ConvertText(text, pi.PropertyType, element, instance);
                    if (value == null && text != "{x:Null}")
                    {
                        return;
                    }
                    Binding binding = value as Binding;
                    if (binding != null && !typeof(BindingBase).IsAssignableFrom(pi.PropertyType) && pi.PropertyType != typeof(object))
                    {
                        return;
                    }
                }
                if (!pi.CanWrite)
                {
                    this.AddItems(pi.GetValue(instance, null), value as IEnumerable);
                    return;
                }
                pi.SetValue(instance, ValueConversion.ToPropertyType(value, pi.PropertyType), null);
            }

            void SetDependencyValue(DependencyObject d, DependencyProperty dp, string text, XElement element)
            {
                object value = this.ConvertText(text, dp.PropertyType, element, d);
                Binding binding = value as Binding;
                if (binding != null && dp.PropertyType != typeof(Binding))
                {
                    if (binding.RelativeSource != null && binding.RelativeSource.Mode == RelativeSourceMode.TemplatedParent && this.templatedParent == null && !(d is FrameworkElement))
                    {
                        return;
                    }
                    d.AttachBinding(dp, binding);
                    return;
                }
                if (value != null || text == "{x:Null}")
                {
                    d.SetValue(dp, value);
                }
            }

            void Wire(object instance, EventInfo ev, string handlerName)
            {
                if (this.component == null)
                {
                    throw new XamlParseException("No component to find the handler " + handlerName + " on");
                }
                for (Type t = this.component.GetType(); t != null; t = t.BaseType)
                {
                    MethodInfo method = t.GetMethod(handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (method != null)
                    {
                        ev.AddEventHandler(instance, Delegate.CreateDelegate(ev.EventHandlerType, this.component, method));
                        return;
                    }
                }
                throw new XamlParseException("No handler " + handlerName + " on " + this.component.GetType().Name);
            }

            object ConvertText(string text, Type type, XElement element, object target)
            {
                string trimmed = text.Trim();
                if (trimmed.StartsWith("{", StringComparison.Ordinal) && !trimmed.StartsWith("{}", StringComparison.Ordinal))
                {
                    return this.Extension(trimmed, element, target);
                }
                if (trimmed.StartsWith("{}", StringComparison.Ordinal))
                {
                    text = trimmed.Substring(2);
                }
                if (type == typeof(Type))
                {
                    return this.ResolveTypeName(trimmed, element);
                }
                if (type == typeof(DependencyProperty))
                {
                    Setter setter = target as Setter;
                    Type owner = setter == null ? null : this.styleTarget;
                    int dot = trimmed.IndexOf('.');
                    if (dot > 0)
                    {
                        owner = this.ResolveTypeName(trimmed.Substring(0, dot), element);
                        trimmed = trimmed.Substring(dot + 1);
                    }
                    DependencyProperty dp = owner == null ? null : DependencyProperty.Find(owner, trimmed);
                    if (dp == null)
                    {
                        throw new XamlParseException("Unknown property " + trimmed + " for a setter of " + owner);
                    }
                    return dp;
                }
                if (type == typeof(object) && target is Setter && ((Setter)target).Property != null)
                {
                    return ValueConversion.FromString(text, ((Setter)target).Property.PropertyType);
                }
                return ValueConversion.FromString(text, type);
            }

            Type styleTarget;

            object Extension(string text, XElement element, object target)
            {
                string inner = text.Substring(1, text.Length - 2).Trim();
                int space = inner.IndexOfAny(new[] { ' ', ',' });
                string kind = space < 0 ? inner : inner.Substring(0, space);
                string rest = space < 0 ? "" : inner.Substring(space + 1).Trim();
                List<KeyValuePair<string, string>> args = SplitArguments(rest);
                switch (kind)
                {
                    case "x:Null":
                        return null;
                    case "x:Type":
                        return this.ResolveTypeName(args[0].Value, element);
                    case "StaticResource":
                        return this.FindResource(args[0].Value);
                    case "TemplateBinding":
                        return new Binding(args[0].Value) { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) };
                    case "RelativeSource":
                        return new RelativeSource((RelativeSourceMode)Enum.Parse(typeof(RelativeSourceMode), args[0].Value));
                    case "Binding":
                        Binding binding = new Binding();
                        foreach (KeyValuePair<string, string> arg in args)
                        {
                            string value = arg.Value;
                            switch (arg.Key ?? "Path")
                            {
                                case "Path": binding.Path = new PropertyPath(value); break;
                                case "Mode": binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value); break;
                                case "ElementName": binding.ElementName = value; break;
                                case "StringFormat": binding.StringFormat = value; break;
                                case "RelativeSource": binding.RelativeSource = (RelativeSource)this.Extension(value, element, target); break;
                                case "Source": binding.Source = value.StartsWith("{") ? this.Extension(value, element, target) : value; break;
                                case "Converter": binding.Converter = (IValueConverter)this.Extension(value, element, target); break;
                                case "ConverterParameter": binding.ConverterParameter = value.StartsWith("{") ? this.Extension(value, element, target) : value; break;
                                case "FallbackValue": binding.FallbackValue = value; break;
                                case "TargetNullValue": binding.TargetNullValue = value; break;
                                case "ValidatesOnExceptions": binding.ValidatesOnExceptions = bool.Parse(value); break;
                                case "NotifyOnValidationError": binding.NotifyOnValidationError = bool.Parse(value); break;
                                default: throw new XamlParseException("Unknown binding argument " + arg.Key);
                            }
                        }
                        return binding;
                    default:
                        throw new XamlParseException("Unknown markup extension " + kind);
                }
            }

            static List<KeyValuePair<string, string>> SplitArguments(string text)
            {
                List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();
                int depth = 0;
                int start = 0;
                for (int i = 0; i <= text.Length; i++)
                {
                    if (i < text.Length && text[i] == '{')
                    {
                        depth++;
                    }
                    else if (i < text.Length && text[i] == '}')
                    {
                        depth--;
                    }
                    else if (i == text.Length || (text[i] == ',' && depth == 0))
                    {
                        string part = text.Substring(start, i - start).Trim();
                        start = i + 1;
                        if (part.Length == 0)
                        {
                            continue;
                        }
                        int eq = part.IndexOf('=');
                        int brace = part.IndexOf('{');
                        if (eq > 0 && (brace < 0 || eq < brace))
                        {
                            args.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim()));
                        }
                        else
                        {
                            args.Add(new KeyValuePair<string, string>(null, part));
                        }
                    }
                }
                return args;
            }

            object FindResource(string key)
            {
                for (int i = this.scopes.Count - 1; i >= 0; i--)
                {
                    object value;
                    if (this.scopes[i].TryGet(key, out value))
                    {
                        return value;
                    }
                }
                object appValue;
                if (Application.Current.Resources.TryGet(key, out appValue))
                {
                    return appValue;
                }
                throw new XamlParseException("Cannot find a resource with the key " + key);
            }

            void ApplyPropertyElement(object instance, XElement child)
            {
                string local = child.Name.LocalName;
                int dot = local.LastIndexOf('.');
                string ownerName = local.Substring(0, dot);
                string member = local.Substring(dot + 1);
                if (ownerName == "VisualStateManager")
                {
                    return;
                }
                Type owner = this.ResolveType(child.Name.Namespace + ownerName, child);
                List<object> values = child.Elements().Select(e => this.BuildChild(e)).ToList();
                if (!owner.IsAssignableFrom(instance.GetType()))
                {
                    DependencyProperty attached = DependencyProperty.Find(owner, member);
                    ((DependencyObject)instance).SetValue(attached, values.FirstOrDefault());
                    return;
                }
                PropertyInfo pi = FindProperty(instance.GetType(), member);
                object current = pi == null ? null : pi.GetValue(instance, null);
                if (pi != null && IsCollection(pi.PropertyType) && (current != null || !pi.CanWrite) && !(values.Count == 1 && pi.PropertyType.IsInstanceOfType(values[0])))
                {
                    this.AddItems(current, values, child.Elements().ToList());
                    return;
                }
                object value = values.Count == 1 ? values[0] : (child.HasElements ? (object)values : child.Value.Trim());
                this.SetMember(instance, member, value, child);
            }

            object BuildChild(XElement element)
            {
                if (element.Name.LocalName == "Style" || element.Name.LocalName == "ControlTemplate")
                {
                    XAttribute target = element.Attribute("TargetType");
                    if (target != null)
                    {
                        Type saved = this.styleTarget;
                        this.styleTarget = this.ResolveTypeName(target.Value, element);
                        try
                        {
                            return this.Build(element, null);
                        }
                        finally
                        {
                            this.styleTarget = saved;
                        }
                    }
                }
                return this.Build(element, null);
            }

            void ApplyContent(object instance, List<XElement> content)
            {
                List<object> values = content.Select(e => this.BuildChild(e)).ToList();
                if (instance is IList || instance is ResourceDictionary)
                {
                    this.AddItems(instance, values, content);
                    return;
                }
                PropertyInfo pi = ContentPropertyOf(instance.GetType());
                if (pi == null)
                {
                    throw new XamlParseException(instance.GetType().Name + " has no content property");
                }
                if (IsCollection(pi.PropertyType) && !(values.Count == 1 && pi.PropertyType.IsInstanceOfType(values[0]) && pi.CanWrite))
                {
                    this.AddItems(pi.GetValue(instance, null), values, content);
                }
                else
                {
                    this.SetMember(instance, pi.Name, values[0], content[0]);
                }
            }

            void AddItems(object collection, IEnumerable values, List<XElement> elements = null)
            {
                if (collection == null || values == null)
                {
                    return;
                }
                ResourceDictionary dictionary = collection as ResourceDictionary;
                int i = 0;
                foreach (object value in values)
                {
                    if (dictionary != null)
                    {
                        XAttribute key = elements == null ? null : elements[i].Attribute(X + "Key");
                        object resourceKey = key != null ? (object)key.Value : value is Style ? (object)((Style)value).TargetType : value;
                        ResourceDictionary merged = value as ResourceDictionary;
                        if (key == null && merged != null)
                        {
                            dictionary.MergedDictionaries.Add(merged);
                        }
                        else
                        {
                            dictionary[resourceKey] = value;
                        }
                    }
                    else
                    {
                        ((IList)collection).Add(value);
                    }
                    i++;
                }
            }

            static bool IsCollection(Type type)
            {
                return typeof(IList).IsAssignableFrom(type) || typeof(ResourceDictionary).IsAssignableFrom(type) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>));
            }

            static PropertyInfo ContentPropertyOf(Type type)
            {
                ContentPropertyAttribute attribute = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
                return attribute == null ? null : FindProperty(type, attribute.Name);
            }

            static PropertyInfo FindProperty(Type type, string name)
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    PropertyInfo pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (pi != null)
                    {
                        return pi;
                    }
                }
                return null;
            }

            Type ResolveTypeName(string qualified, XElement element)
            {
                int colon = qualified.IndexOf(':');
                XNamespace ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(qualified.Substring(0, colon));
                return this.ResolveType(ns + qualified.Substring(colon + 1), element);
            }

            Type ResolveType(XName name, XElement element)
            {
                string uri = name.NamespaceName;
                string local = name.LocalName;
                if (name.Namespace == X && local == "String")
                {
                    return typeof(string);
                }
                if (uri.StartsWith(Presentation, StringComparison.Ordinal))
                {
                    Assembly stand = typeof(XamlLoader).Assembly;
                    foreach (string ns in PresentationNamespaces)
                    {
                        Type t = stand.GetType(ns + "." + local);
                        if (t != null)
                        {
                            return t;
                        }
                    }
                }
                else if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
                {
                    string[] parts = uri.Substring("clr-namespace:".Length).Split(';');
                    string assemblyName = parts.Length > 1 ? parts[1].Trim().Substring("assembly=".Length) : null;
                    if (parts[0] == "System" && assemblyName == "mscorlib")
                    {
                        return typeof(string).Assembly.GetType("System." + local);
                    }
                    Assembly assembly = assemblyName == null ? (this.localAssembly ?? this.component.GetType().Assembly) : FindAssembly(assemblyName);
                    Type t = assembly.GetType(parts[0] + "." + local);
                    if (t != null)
                    {
                        return t;
                    }
                }
                throw new XamlParseException("Unknown type " + name);
            }
        }
    }
}

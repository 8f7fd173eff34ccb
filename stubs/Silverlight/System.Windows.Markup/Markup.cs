// Stand-in for Silverlight 5: markup attributes and XamlReader, written from this project's callers.
using System;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            return XamlLoader.Load(xaml);
        }
    }
}

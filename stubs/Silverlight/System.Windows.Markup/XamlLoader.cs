// Stand-in for Silverlight 5: the XAML loader, written from this project's callers.
using System;
using System.Windows.Controls;

namespace System.Windows.Markup
{
    internal static class XamlLoader
    {
        internal static object Load(string xaml)
        {
            throw new NotImplementedException();
        }

        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            throw new NotImplementedException();
        }

        internal static Style FindDefaultStyle(Type key)
        {
            return null;
        }
    }
}

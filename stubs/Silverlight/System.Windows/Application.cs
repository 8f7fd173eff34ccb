// Stand-in for Silverlight 5: the host's application object, the plug-in host and MessageBox, written
// from this project's callers. The host program sets RootVisual; Host.Source is the address the
// application was loaded from, as a deployed application sees it.
using System;
using System.Windows.Interop;

namespace System.Windows
{
    public class Application
    {
        static Application current;
        UIElement rootVisual;

        public Application()
        {
            this.Resources = new ResourceDictionary();
            this.Host = new SilverlightHost();
            current = this;
        }

        public static Application Current
        {
            get { return current ?? new Application(); }
        }

        public SilverlightHost Host { get; private set; }

        public ResourceDictionary Resources { get; set; }

        /// <summary>The element shown on the page; setting it loads the tree below it.</summary>
        public UIElement RootVisual
        {
            get { return this.rootVisual; }
            set
            {
                this.rootVisual = value;
                FrameworkElement fe = value as FrameworkElement;
                if (fe != null)
                {
                    QueueLoaded(fe);
                }
            }
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.LoadComponent(component, resourceLocator);
        }

        internal static void QueueLoaded(FrameworkElement element)
        {
            element.Dispatcher.BeginInvoke(() =>
            {
                if (element.IsLive)
                {
                    element.RaiseLoaded();
                }
            });
        }
    }

    public static class MessageBox
    {
        /// <summary>No window can be shown here: the message is taken as read and answered OK.</summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        internal SilverlightHost()
        {
            this.Source = new Uri("http://www.example.com/ClientBin/App.xap");
        }

        public Uri Source { get; private set; }
    }
}

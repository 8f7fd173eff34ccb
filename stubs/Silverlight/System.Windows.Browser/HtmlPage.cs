// Stand-in for Silverlight 5: the browser page, written from this project's callers. There is no
// browser: Navigate records the address and target it was asked to open.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        static readonly HtmlWindow window = new HtmlWindow();

        public static HtmlWindow Window
        {
            get { return window; }
        }
    }

    public sealed class HtmlWindow
    {
        internal HtmlWindow()
        {
            this.Navigated = new List<KeyValuePair<Uri, string>>();
        }

        /// <summary>Every address navigated to, with its target frame, in order.</summary>
        public List<KeyValuePair<Uri, string>> Navigated { get; private set; }

        public void Navigate(Uri navigateToUri, string target)
        {
            this.Navigated.Add(new KeyValuePair<Uri, string>(navigateToUri, target));
        }
    }
}

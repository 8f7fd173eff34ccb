/*
 * Switches the current thread's culture and UI culture to en-US while an instance lives and
 * restores them on Dispose, so a using block keeps culture-sensitive formatting inside it English.
 */
using System;
using System.Globalization;
using System.Threading;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class EnglishCultureInjector : IDisposable
    {
        CultureInfo curCulture = null;
        CultureInfo curUICulture = null;
        public EnglishCultureInjector()
        {
            // Saving both cultures first is what lets Dispose restore them.
            curCulture = Thread.CurrentThread.CurrentCulture;
            curUICulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = curCulture;
            Thread.CurrentThread.CurrentUICulture = curUICulture;
        }
    }
}

// Stand-in for Silverlight 5: printing, written from this project's callers. There is no printer or
// print dialog: PrintBitmap drives the document's events over pages of the size the host gives in
// HostPrintableArea, as if the user had chosen a printer.
using System;

namespace System.Windows.Printing
{
    public sealed class BeginPrintEventArgs : EventArgs
    {
    }

    public sealed class EndPrintEventArgs : EventArgs
    {
    }

    public sealed class PrintPageEventArgs : EventArgs
    {
        internal PrintPageEventArgs(Size printableArea)
        {
            this.PrintableArea = printableArea;
        }

        public Size PrintableArea { get; private set; }

        public UIElement PageVisual { get; set; }

        public bool HasMorePages { get; set; }
    }

    public class PrintDocument : DependencyObject
    {
        /// <summary>The printable area of each page, as the host's printer would give it.</summary>
        public static Size HostPrintableArea = new Size(816, 1056);

        public event EventHandler<BeginPrintEventArgs> BeginPrint;
        public event EventHandler<PrintPageEventArgs> PrintPage;
        public event EventHandler<EndPrintEventArgs> EndPrint;

        public int PrintedPageCount { get; private set; }

        public void PrintBitmap(string documentName)
        {
            this.PrintedPageCount = 0;
            if (this.BeginPrint != null)
            {
                this.BeginPrint(this, new BeginPrintEventArgs());
            }
            PrintPageEventArgs page;
            do
            {
                page = new PrintPageEventArgs(HostPrintableArea);
                if (this.PrintPage != null)
                {
                    this.PrintPage(this, page);
                }
                this.PrintedPageCount++;
            }
            while (page.HasMorePages);
            if (this.EndPrint != null)
            {
                this.EndPrint(this, new EndPrintEventArgs());
            }
        }
    }
}

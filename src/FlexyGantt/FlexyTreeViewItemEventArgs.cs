/*
 * Event arguments carrying the FlexyTreeViewItem an event concerns, fixed at construction and
 * read-only afterwards.
 */
using System;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyTreeViewItemEventArgs : EventArgs
    {
        public FlexyTreeViewItem TreeViewItem { get; private set; }

        public FlexyTreeViewItemEventArgs(FlexyTreeViewItem tvi)
        {
            TreeViewItem = tvi;
        }
    }
}

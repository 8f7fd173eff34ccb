/*
 * Event arguments for a node's expansion state change, adding nothing to
 * FlexyTreeViewItemEventArgs.
 */
namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class NodeExpansionStateChangedEventArgs : FlexyTreeViewItemEventArgs
    {
        public NodeExpansionStateChangedEventArgs(FlexyTreeViewItem tvi): base(tvi)
        {
            
        }
    }
}

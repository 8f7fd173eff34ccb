namespace MelleRa.Windows.Controls.Gantt
{
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Exposes PagedCollectionView and ObjectCollection types through properties that are never set
    /// here, so both stay null.
    /// </summary>
    public class DragThisFirst : Control
    {
        public PagedCollectionView PCV
        {
            get;

            private set;
        }

        public ObjectCollection OC
        {
            get;

            private set;
        }

        public DragThisFirst()
        {
        }
    }
}

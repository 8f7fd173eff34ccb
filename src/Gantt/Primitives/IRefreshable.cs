namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    /// <summary>
    /// Describes and object that has a RefreshValue method that can provide some synchronization method between its and parents visual state and data
    /// </summary>
    public interface IRefreshable
    {
        /// <summary>
        /// Brings the object's visual state in line with its data and its parent's.
        /// </summary>
        void RefreshValue();
    }
}

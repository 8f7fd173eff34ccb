namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Provides an internally used interface to keep track of visual layouting of objects
    /// </summary>
    public interface IHasDisplayIndexInfo
    {
        /// <summary>
        /// Position of the object in the visual layout order.
        /// </summary>
        int DisplayIndex { get; set; }
    }
}

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Described an object that has a link to visual parent
    /// Mostly used with grid table rows
    /// </summary>
    public interface IParentData
    {
        /// <summary>
        /// HasParent says whether Parent is set; Parent is typed as object.
        /// </summary>
        bool HasParent { get; }
        object Parent { get; }
    }
}

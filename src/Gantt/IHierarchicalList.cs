/*
 * Internal indexed view of a hierarchy, mapping items to visible positions.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    internal interface IHierarchicalList
    {
        int VisibleIndexOf(object view);
        object this[int i] { get; }
    }
}

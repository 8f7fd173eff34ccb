// Stand-in for the Silverlight SDK's PagedCollectionView, written from this project's callers (which
// only name the type).
namespace System.Windows.Data
{
    public sealed class PagedCollectionView
    {
    }
}

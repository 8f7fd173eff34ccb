// Stand-in for the Silverlight SDK's PagedCollectionView, written from this project's callers (which
// only name the type): a view over a source list.
using System;
using System.Collections;

namespace System.Windows.Data
{
    public sealed class PagedCollectionView : IEnumerable
    {
        readonly IEnumerable source;

        public PagedCollectionView(IEnumerable source)
        {
            this.source = source;
        }

        public IEnumerator GetEnumerator()
        {
            return this.source.GetEnumerator();
        }
    }
}

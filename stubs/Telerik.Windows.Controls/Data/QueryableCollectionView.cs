// Stand-in for Telerik's QueryableCollectionView: a collection view over a source list.
using System.Collections;
using System.Windows.Data;

namespace Telerik.Windows.Data;

public class QueryableCollectionView : ListCollectionView
{
    public QueryableCollectionView(IEnumerable sourceCollection)
        : base(sourceCollection as IList ?? sourceCollection.Cast<object>().ToList())
    {
    }
}

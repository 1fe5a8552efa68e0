// Stand-in for AForge.Video.DirectShow's FilterInfoCollection: DirectShow enumeration is not available, so it lists no devices.
using System.Collections.ObjectModel;

namespace AForge.Video.DirectShow;

public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
{
    public FilterInfoCollection(Guid category)
        : base(new List<FilterInfo>())
    {
        Category = category;
    }

    public Guid Category { get; }
}

// Stand-in for AForge.Video.DirectShow's FilterInfo: a capture device's name and moniker.
namespace AForge.Video.DirectShow;

public class FilterInfo
{
    public FilterInfo(string name, string monikerString)
    {
        Name = name;
        MonikerString = monikerString;
    }

    public string Name { get; }

    public string MonikerString { get; }
}

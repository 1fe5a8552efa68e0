// Stand-in for CefSharp's DownloadItem: the state of one download.
namespace CefSharp;

public class DownloadItem
{
    public int Id { get; set; }

    public string? Url { get; set; }

    public string? SuggestedFileName { get; set; }

    public string? FullPath { get; set; }

    public bool IsComplete { get; set; }
}

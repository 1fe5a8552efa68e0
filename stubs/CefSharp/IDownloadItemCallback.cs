// Stand-in for CefSharp's IDownloadItemCallback: cancel/pause/resume a download.
namespace CefSharp;

public interface IDownloadItemCallback : IDisposable
{
    void Cancel();
}

// Stand-in for CefSharp's IBeforeDownloadCallback: where a download is saved.
namespace CefSharp;

public interface IBeforeDownloadCallback : IDisposable
{
    bool IsDisposed { get; }

    void Continue(string downloadPath, bool showDialog);
}

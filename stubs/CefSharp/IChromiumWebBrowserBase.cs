// Stand-in for CefSharp's IChromiumWebBrowserBase.
namespace CefSharp;

public interface IChromiumWebBrowserBase : IDisposable
{
    string? Address { get; set; }

    bool IsDisposed { get; }

    bool CanExecuteJavascriptInMainFrame { get; }

    IDownloadHandler? DownloadHandler { get; set; }

    event EventHandler<JavascriptMessageReceivedEventArgs>? JavascriptMessageReceived;
}

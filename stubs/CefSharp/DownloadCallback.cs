// Stand-in for CefSharp's download callbacks: Continue sets where a WebView2 download is saved.
using Microsoft.Web.WebView2.Core;

namespace CefSharp;

internal sealed class DownloadCallback : IBeforeDownloadCallback, IDownloadItemCallback
{
    private readonly CoreWebView2DownloadStartingEventArgs? starting;
    private readonly CoreWebView2DownloadOperation operation;

    public DownloadCallback(CoreWebView2DownloadOperation operation, CoreWebView2DownloadStartingEventArgs? starting = null)
    {
        this.operation = operation;
        this.starting = starting;
    }

    public bool IsDisposed { get; private set; }

    public bool Continued { get; private set; }

    public void Continue(string downloadPath, bool showDialog)
    {
        if (starting == null)
            return;
        starting.ResultFilePath = downloadPath;
        starting.Handled = !showDialog;
        Continued = true;
    }

    public void Cancel() => operation.Cancel();

    public void Dispose() => IsDisposed = true;
}

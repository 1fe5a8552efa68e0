// Stand-in for CefSharp: the IRequest/IBrowser/IFrame a scheme handler or download handler is given, over a WebView2 request.
namespace CefSharp;

internal sealed class WebViewRequest : IRequest, IBrowser, IFrame
{
    public WebViewRequest(string url)
    {
        Url = url;
    }

    public string Url { get; }

    public bool IsDisposed { get; private set; }

    public void Dispose() => IsDisposed = true;
}

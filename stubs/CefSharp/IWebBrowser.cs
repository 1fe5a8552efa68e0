// Stand-in for CefSharp's IWebBrowser.
namespace CefSharp;

public interface IWebBrowser : IChromiumWebBrowserBase
{
}

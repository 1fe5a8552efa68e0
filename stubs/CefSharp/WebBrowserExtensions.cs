// Stand-in for CefSharp's WebBrowserExtensions: runs a script in the page (WebView2), or throws when the main frame can't run one yet, as CefSharp does.
using CefSharp.Wpf;

namespace CefSharp;

public static class WebBrowserExtensions
{
    public static Task ExecuteScriptAsync(this IChromiumWebBrowserBase browser, string script)
    {
        if (!browser.CanExecuteJavascriptInMainFrame || browser is not ChromiumWebBrowser wpf)
            throw new InvalidOperationException("Unable to execute javascript at this time: the main frame cannot run scripts.");
        return wpf.ExecuteScriptAsync(script);
    }

    public static void ShowDevTools(this IChromiumWebBrowserBase browser) => (browser as ChromiumWebBrowser)?.ShowDevTools();
}

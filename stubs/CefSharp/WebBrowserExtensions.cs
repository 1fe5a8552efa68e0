// Stand-in for CefSharp's WebBrowserExtensions: script runs only where a frame can run it (never here: there is no engine).
namespace CefSharp;

public static class WebBrowserExtensions
{
    public static Task ExecuteScriptAsync(this IChromiumWebBrowserBase browser, string script)
    {
        if (!browser.CanExecuteJavascriptInMainFrame)
            throw new InvalidOperationException("Unable to execute javascript at this time: the main frame cannot run scripts.");
        return Task.CompletedTask;
    }

    public static void ShowDevTools(this IChromiumWebBrowserBase browser)
    {
    }
}

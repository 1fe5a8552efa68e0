// Stand-in for CefSharp.BrowserSubprocess's SelfHost: WebView2 runs its own helper processes, so every start is the main process (-1).
namespace CefSharp.BrowserSubprocess;

public static class SelfHost
{
    public static int Main(string[] args) => -1;
}

// Stand-in for CefSharp.BrowserSubprocess' SelfHost: there are no Chromium subprocesses here, so every start is the main process (-1).
namespace CefSharp.BrowserSubprocess;

public static class SelfHost
{
    public static int Main(string[] args) => -1;
}

using System.IO;
using CefSharp;
using CefSharp.Wpf;

namespace LordaLin.Imms.Wpf.Utilities;

internal static class CefHelper {
    /// <remarks>
    /// <i>BrowserSubprocessPath</i> must point to the executable that hosts the CefSharp subprocess.
    /// References:
    /// <i>https://github.com/cefsharp/CefSharp/issues/4889#issuecomment-2885663036</i>
    /// <i>https://github.com/cefsharp/CefSharp/issues/4489#issuecomment-1978031263</i>
    /// <br/>
    /// See also:
    /// <list type="bullet">
    /// <item><i>https://github.com/cefsharp/CefSharp/wiki/General-Usage#handling-the-subprocess-within-a-single-exe</i></item>
    /// <item><i>https://github.com/cefsharp/CefSharp/issues/4489#issuecomment-1664540964</i></item>
    /// <item><i>https://github.com/cefsharp/CefSharp/issues/4889#issuecomment-2885663036</i></item>
    /// </list>
    /// </remarks>
    public static void InitializeChromium(Func<CefCustomScheme> schemeProvider) {
        ArgumentNullException.ThrowIfNull(schemeProvider);

        if (Cef.IsInitialized == true) {
            return;
        }

        var settings = new CefSettings {
            BrowserSubprocessPath = Environment.ProcessPath,
            CachePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"CefSharp\Cache"
            )
        };

#if DEBUG
        settings.RemoteDebuggingPort = 8088;
#endif

        settings.RegisterScheme(schemeProvider());

        Cef.Initialize(settings, performDependencyCheck: false, browserProcessHandler: null);
    }
}

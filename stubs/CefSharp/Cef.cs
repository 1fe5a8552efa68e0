// Stand-in for CefSharp's Cef: Initialize keeps the settings (cache folder, custom schemes) that each browser (WebView2) then uses.
namespace CefSharp;

public static class Cef
{
    public static bool? IsInitialized { get; private set; }

    public static CefSettingsBase? Settings { get; private set; }

    public static bool Initialize(CefSettingsBase settings, bool performDependencyCheck, IBrowserProcessHandler? browserProcessHandler)
    {
        Settings = settings;
        IsInitialized = true;
        return true;
    }

    public static uint ColorSetARGB(uint a, uint r, uint g, uint b) => (a << 24) | (r << 16) | (g << 8) | b;
}

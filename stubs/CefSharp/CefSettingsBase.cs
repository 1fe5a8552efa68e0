// Stand-in for CefSharp's CefSettingsBase: the settings Cef.Initialize takes.
namespace CefSharp;

/// <summary>
/// Settings Cef.Initialize keeps; RegisterScheme only appends schemes.
/// </summary>
public abstract class CefSettingsBase
{
    public string? BrowserSubprocessPath { get; set; }

    public string? CachePath { get; set; }

    public int RemoteDebuggingPort { get; set; }

    public List<CefCustomScheme> CefCustomSchemes { get; } = new();

    public void RegisterScheme(CefCustomScheme scheme) => CefCustomSchemes.Add(scheme);
}

// Stand-in for CefSharp's BrowserSettings.
namespace CefSharp;

public class BrowserSettings
{
    public BrowserSettings(bool autoDispose = false)
    {
        AutoDispose = autoDispose;
    }

    public bool AutoDispose { get; }

    public uint BackgroundColor { get; set; }
}

// Stand-in for CefSharp.Wpf's CefSettings.
namespace CefSharp.Wpf;

public class CefSettings : CefSettingsBase
{
}

// Stand-in for Telerik's MediaFoundationDeviceInfo: a camera.

namespace Telerik.Windows.MediaFoundation;

public class MediaFoundationDeviceInfo
{
    public MediaFoundationDeviceInfo(string friendlyName, string symbolicLink)
    {
        FriendlyName = friendlyName;
        SymbolicLink = symbolicLink;
    }

    public string FriendlyName { get; }

    public string SymbolicLink { get; }
}

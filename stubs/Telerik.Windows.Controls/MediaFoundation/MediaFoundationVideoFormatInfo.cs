// Stand-in for Telerik's MediaFoundationVideoFormatInfo: a camera video format.

namespace Telerik.Windows.MediaFoundation;

public class MediaFoundationVideoFormatInfo
{
    public int FrameSizeWidth { get; init; }

    public int FrameSizeHeight { get; init; }
}

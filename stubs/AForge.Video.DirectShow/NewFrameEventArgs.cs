// Stand-in for AForge.Video's NewFrameEventArgs: the frame a video source delivers.
namespace AForge.Video;

public class NewFrameEventArgs : EventArgs
{
    public NewFrameEventArgs(System.Drawing.Bitmap frame)
    {
        Frame = frame;
    }

    public System.Drawing.Bitmap Frame { get; }
}

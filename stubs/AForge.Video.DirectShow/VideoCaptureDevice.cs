// Stand-in for AForge.Video.DirectShow's VideoCaptureDevice: a camera can't be opened here, so it never delivers frames.
using AForge.Video;

namespace AForge.Video.DirectShow;

public class VideoCaptureDevice
{
    public VideoCaptureDevice(string deviceMoniker)
    {
        Source = deviceMoniker;
    }

    public string Source { get; }

    public event NewFrameEventHandler? NewFrame;

    public bool IsRunning { get; private set; }

    public void Start() => IsRunning = true;

    public void SignalToStop() => IsRunning = false;

    /// <summary>Hands a frame to the subscribers, as the capture thread does.</summary>
    protected void OnNewFrame(System.Drawing.Bitmap frame) => NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
}

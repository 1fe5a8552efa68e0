// Stand-in for Telerik's RadWebCam: a camera is a device that can't be opened here, so it lists no cameras and never takes a snapshot or a recording.
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.MediaFoundation;

namespace Telerik.Windows.Controls;

public class RadWebCam : Control, IDisposable
{
    public event EventHandler<SnapshotTakenEventArgs>? SnapshotTaken;

    public event EventHandler? RecordingEnded;

    public Visibility SnapshotButtonVisibility { get; set; } = Visibility.Visible;

    public Visibility RecordingButtonVisibility { get; set; } = Visibility.Collapsed;

    public string? RecordingFilePath { get; set; }

    public bool IsStarted { get; private set; }

    public static IList<MediaFoundationDeviceInfo> GetVideoCaptureDevices() => new List<MediaFoundationDeviceInfo>();

    public static IList<MediaFoundationVideoFormatInfo> GetVideoFormats(MediaFoundationDeviceInfo device, bool includeAllFormats)
        => new List<MediaFoundationVideoFormatInfo>();

    public void Initialize(MediaFoundationDeviceInfo device, MediaFoundationVideoFormatInfo format)
        => throw new InvalidOperationException($"The camera '{device.FriendlyName}' can't be opened.");

    public void Start() => IsStarted = true;

    public void Stop() => IsStarted = false;

    public void Dispose() => Stop();
}

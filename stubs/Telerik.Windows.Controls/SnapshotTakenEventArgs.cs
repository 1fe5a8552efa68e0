// Stand-in for Telerik's SnapshotTakenEventArgs: the picture a web cam took.
using System.Windows.Media.Imaging;

namespace Telerik.Windows.Controls;

public class SnapshotTakenEventArgs : EventArgs
{
    public SnapshotTakenEventArgs(BitmapSource snapshot)
    {
        Snapshot = snapshot;
    }

    public BitmapSource Snapshot { get; }
}

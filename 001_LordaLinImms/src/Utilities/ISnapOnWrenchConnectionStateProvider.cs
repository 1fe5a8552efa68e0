/*
 * Declares a read-only view of wrench connection state: availability, suspension flag, current
 * snapshot and change event.
 */
namespace LordaLin.Imms.Utilities;

public interface ISnapOnWrenchConnectionStateProvider
{
    bool IsAvailable { get; }
    bool AreSdkCommandsSuspended { get; }
    SnapOnWrenchTaskConnectionSnapshot Current { get; }
    event EventHandler<SnapOnWrenchTaskConnectionChangedEventArgs>? ConnectionStateChanged;
}

/*
 * Immutable pairing of a device id and a transition id, plus whether the device has asset
 * capabilities.
 */
namespace LordaLin.Imms.Models;

public sealed class ShowDeviceTransitionModel(long deviceId, long transitionId, bool hasAssetCapabilities) {

  public long DeviceId {
    get;
  } = deviceId;

  public long TransitionId {
    get;
  } = transitionId;

  public bool HasAssetCapabilities {
    get;
  } = hasAssetCapabilities;

}

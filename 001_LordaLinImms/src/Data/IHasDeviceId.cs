/*
 * Exposes a nullable DeviceId so that device-linked entities can be handled alike.
 */
namespace LordaLin.Imms.Data
{
    public interface IHasDeviceId
    {
        long? DeviceId { get; }
    } // IHasDeviceId
} // LordaLin.Imms.Data

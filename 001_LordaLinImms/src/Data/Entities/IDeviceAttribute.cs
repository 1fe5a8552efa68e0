namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A custom field value stored for a device, whatever its datatype: the device attribute tables
/// can be queried alike by attribute, device and value.
/// </summary>
public interface IDeviceAttribute : IEavValue
{
    long? DeviceId { get; }
}

/*
 * Wraps a Device to present it in a case creation device selection. It exposes the device's id,
 * sync id, resolved name and a type label. DisplayName combines name and label, for example "Pump
 * (Termination - From)". Every property reads the wrapped device each time it is accessed.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Models;

public sealed class CaseCreationDeviceSelectionModel
{
    /// <summary>
    /// The constructor does not check for null, so with a null device every property access throws
    /// NullReferenceException.
    /// </summary>
    private Device Device { get;  }

    public CaseCreationDeviceSelectionModel(Device device)
    {
        Device = device;
    }
    
    public long DeviceId =>
        Device.Id;

    public long? DeviceSyncId =>
        Device.SyncId;
    
    public string Name =>
        Device.ResolveName;

    public string TypeName =>
        ResolveTypeName();

    public string DisplayName =>
        $"{Name} ({TypeName})";

    /// <summary>
    /// For termination types, the From direction is checked before To, and neither gives plain
    /// "Termination"; any other type uses its Name.
    /// </summary>
    private string ResolveTypeName() =>
        Device.Type switch
        {
            var type when type.IsTerminationType =>

                Device switch
                {
                    _ when Device.IsFromTermination() =>

                        "Termination - From",

                    _ when Device.IsToTermination() =>

                        "Termination - To",

                    _ =>

                        "Termination"
                },

            var type =>

                type.Name
        };
}

using System;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Client.Utilities;

/// <summary>
/// Builds a device update action and points each attribute value at the device before the base class
/// records it, as AssetUpdateActionBuilder does for assets.
/// </summary>
[SuppressMessage("ReSharper","UnusedMember.Global")]
public sealed class
    DeviceUpdateActionBuilder<TAction> : EntityUpdateActionBuilder<TAction, Device_MDTO, DeviceAttributeString_DTO,
        DeviceAttributeLong_DTO, DeviceAttributeDouble_DTO, DeviceAttributeChoice_DTO, DeviceAttributeDatetime_DTO,
        DeviceAttributeFile_DTO, DeviceUpdate_DTO> where TAction : EntityUpdateAction<Device_MDTO,
        DeviceAttributeString_DTO, DeviceAttributeLong_DTO, DeviceAttributeDouble_DTO, DeviceAttributeChoice_DTO,
        DeviceAttributeDatetime_DTO, DeviceAttributeFile_DTO, DeviceUpdate_DTO>
{
    public DeviceUpdateActionBuilder(TAction action) : base(action)
    {
    }

    protected override void AddValue(EavValue_DTO value, EavDatatype type)
    {
        // The Device property lives on each concrete DTO type.
        switch (value)
        {
            case DeviceAttributeLong_DTO it:
                it.Device = EntityRef;
                break;
            case DeviceAttributeChoice_DTO it:
                it.Device = EntityRef;
                break;
            case DeviceAttributeDatetime_DTO it:
                it.Device = EntityRef;
                break;
            case DeviceAttributeDouble_DTO it:
                it.Device = EntityRef;
                break;
            case DeviceAttributeString_DTO it:
                it.Device = EntityRef;
                break;
            case DeviceAttributeFile_DTO it:
                it.Device = EntityRef;
                break;
            default:
                throw new ArgumentOutOfRangeException(type.ToString());
        }

        base.AddValue(value, type);
    }

    protected override void AddDeletedValue(EavValue_DTO value)
    {
        // Only file values have their Device set on deletion.
        if (value is DeviceAttributeFile_DTO deviceFileDto)
        {
            deviceFileDto.Device = EntityRef;
        }

        base.AddDeletedValue(value);
    }
}

/*
 * Binds the EntityUpdateActionBuilder base to DeviceTask DTOs and device attribute types for any
 * DeviceTaskUpdate action. It adds no overrides, so values are handled entirely by the base.
 */
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Client.Utilities;

[SuppressMessage("ReSharper","UnusedMember.Global")]
public sealed class
    DeviceTaskUpdateActionBuilder<TAction> : EntityUpdateActionBuilder<TAction, DeviceTask_DTO,
        DeviceAttributeString_DTO, DeviceAttributeLong_DTO, DeviceAttributeDouble_DTO, DeviceAttributeChoice_DTO,
        DeviceAttributeDatetime_DTO, DeviceAttributeFile_DTO, DeviceTaskUpdate_DTO> where TAction :
        DeviceTaskUpdate
{
    public DeviceTaskUpdateActionBuilder(TAction action) : base(action)
    {
    }
}

/*
 * Maps device task updates both ways: TaskUpdateMapper copies the shared update members, the
 * owning device history is converted through the IMapper, and ReferencedModelVersion is copied as
 * is.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using DeviceTaskUpdate = LordaLin.Imms.Data.Entities.DeviceTaskUpdate;

namespace LordaLin.Imms.Data.Mappers;

using DeviceTaskUpdate = LordaLin.Imms.Data.Entities.DeviceTaskUpdate;

/// <summary>
/// The alias makes the unqualified name DeviceTaskUpdate here mean the entity type, so the DTO
/// counterpart is the one with the _DTO suffix.
/// </summary>
internal static class DeviceTaskUpdateMapper
{
    internal static DeviceTaskUpdate Map(DeviceTaskUpdate_DTO input, DeviceTaskUpdate output, IMapper mapper)
    {
        TaskUpdateMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory>(input.History);
        output.ReferencedModelVersion = input.ReferencedModelVersion;
        return output;
    }

    internal static DeviceTaskUpdate_DTO Map(DeviceTaskUpdate input, DeviceTaskUpdate_DTO output, IMapper mapper)
    {
        TaskUpdateMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory_DTO>(input.History);
        output.ReferencedModelVersion = input.ReferencedModelVersion;
        return output;
    }
}

/*
 * Converts the link between a work-form section and a device type between entity and DTO.
 * EntityWithIdMapper copies the identity fields first, then the device type and the section are
 * each converted through IMapper into the matching type. Each overload fills the output it is
 * given and returns it.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WorkFormSectionDeviceTypeMapper
{
    internal static WorkFormSectionDeviceType Map(WorkFormSectionDeviceType_DTO input, WorkFormSectionDeviceType output, IMapper mapper)
    {
        EntityWithIdMapper.Map((EntityWithId_DTO) input, (EntityWithId) output, mapper);
        output.DeviceType             = mapper.Map<DeviceType>(input.DeviceType);
        output.Section                = mapper.Map<WorkFormSection>(input.Section);
        return output;
    }

    internal static WorkFormSectionDeviceType_DTO Map(WorkFormSectionDeviceType input, WorkFormSectionDeviceType_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map((EntityWithId) input, (EntityWithId_DTO) output, mapper);
        output.DeviceType             = mapper.Map<DeviceType_DTO>(input.DeviceType);
        output.Section                = mapper.Map<WorkFormSection_DTO>(input.Section);
        return output;
    }
}

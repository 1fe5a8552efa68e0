/*
 * Maps a device-scoped inherited EAV job to its DTO. InheritedEavJobMapper copies the common job
 * fields, then Device is converted through the shared IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceInheritedEavJobMapper
{
    internal static DeviceInheritedEavJob_DTO Map(DeviceInheritedEavJob input, DeviceInheritedEavJob_DTO output, IMapper mapper)
    {
       InheritedEavJobMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Device_DTO>(input.Device);

        return output;
    }
}

/*
 * Fills a device-scoped inherited EAV job entity from its DTO. InheritedEavJobMapper sets the
 * common job fields first, then Device is requested from IMapper by type.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceInheritedEavJobMapper
{
    internal static DeviceInheritedEavJob Map(DeviceInheritedEavJob_DTO input, DeviceInheritedEavJob output, IMapper mapper)
    {
       InheritedEavJobMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Device>(input.Device);

        return output;
    }
}

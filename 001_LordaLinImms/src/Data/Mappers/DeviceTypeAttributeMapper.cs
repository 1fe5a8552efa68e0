/*
 * Maps device type attributes both ways: EavAssociationMapper copies the shared association
 * members, then the owning device type is converted through the IMapper to the matching entity or
 * DTO.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTypeAttributeMapper
{
    internal static DeviceTypeAttribute Map(DeviceTypeAttribute_DTO input, DeviceTypeAttribute output, IMapper mapper)
    {
        EavAssociationMapper.Map(input, output, mapper);
        output.DeviceType = mapper.Map<DeviceType>(input.DeviceType);
        return output;
    }

    internal static DeviceTypeAttribute_DTO Map(DeviceTypeAttribute input, DeviceTypeAttribute_DTO output, IMapper mapper)
    {
        EavAssociationMapper.Map(input, output, mapper);
        output.DeviceType = mapper.Map<DeviceType_DTO>(input.DeviceType);
        return output;
    }
}

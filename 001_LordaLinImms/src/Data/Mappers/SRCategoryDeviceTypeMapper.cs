/*
 * Maps SRCategoryDeviceType, which pairs an SRCategory with a DeviceType, between entity and
 * client DTO. Identity comes from EntityWithIdMapper, both references go through the mapper, and
 * Enforcement is assigned directly, so the entity and DTO must declare it with assignable types.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategoryDeviceTypeMapper
{
    public static SRCategoryDeviceType Map(SRCategoryDeviceType_DTO input, SRCategoryDeviceType output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Category = mapper.Map<Data.Entities.SRCategory>(input.Category);
        output.DeviceType = mapper.Map<Data.Entities.DeviceType>(input.DeviceType);
        output.Enforcement = input.Enforcement;
        return output;
    }

    public static SRCategoryDeviceType_DTO Map(SRCategoryDeviceType input, SRCategoryDeviceType_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Category = mapper.Map<Client.SRCategory_DTO>(input.Category);
        output.DeviceType = mapper.Map<Client.DeviceType_DTO>(input.DeviceType);
        output.Enforcement = input.Enforcement;
        return output;
    }
}

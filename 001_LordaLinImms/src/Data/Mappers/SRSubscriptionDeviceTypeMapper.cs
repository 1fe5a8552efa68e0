/*
 * Maps subscription options that target a device type in both directions.
 * SRSubscriptionOptionMapper fills the shared option fields first. The device type is then
 * converted through the injected IMapper into the matching entity or DTO type, and the output
 * passed in is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionDeviceTypeMapper
{
    internal static Entities.SRSubscriptionDeviceType Map(Client.SRSubscriptionDeviceType_DTO input,
        Entities.SRSubscriptionDeviceType output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.DeviceType = mapper.Map<Entities.DeviceType>(input.DeviceType)!;
        return output;
    }

    internal static Client.SRSubscriptionDeviceType_DTO Map(Entities.SRSubscriptionDeviceType input,
        Client.SRSubscriptionDeviceType_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.DeviceType = mapper.Map<Client.DeviceType_DTO>(input.DeviceType)!;
        return output;
    }
}

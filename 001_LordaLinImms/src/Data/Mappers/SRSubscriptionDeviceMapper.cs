/*
 * Maps subscription options that target a device. SRSubscriptionOptionMapper fills the common
 * option fields. The device is then converted through the injected IMapper into the entity or DTO
 * type, and the supplied output is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionDeviceMapper
{
    internal static Entities.SRSubscriptionDevice Map(Client.SRSubscriptionDevice_DTO input,
        Entities.SRSubscriptionDevice output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Entities.Device>(input.Device)!;
        return output;
    }

    internal static Client.SRSubscriptionDevice_DTO Map(Entities.SRSubscriptionDevice input,
        Client.SRSubscriptionDevice_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Client.Device_DTO>(input.Device)!;
        return output;
    }
}

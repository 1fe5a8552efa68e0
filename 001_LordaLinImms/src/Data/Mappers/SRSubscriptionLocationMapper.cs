/*
 * Maps subscription options that target a location. SRSubscriptionOptionMapper fills the common
 * option fields first. The location is then converted through the injected IMapper into the entity
 * or DTO type, and the supplied output is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionLocationMapper
{
    internal static Entities.SRSubscriptionLocation Map(Client.SRSubscriptionLocation_DTO input,
        Entities.SRSubscriptionLocation output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Entities.Location>(input.Location)!;
        return output;
    }

    internal static Client.SRSubscriptionLocation_DTO Map(Entities.SRSubscriptionLocation input,
        Client.SRSubscriptionLocation_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Client.Location_DTO>(input.Location)!;
        return output;
    }
}

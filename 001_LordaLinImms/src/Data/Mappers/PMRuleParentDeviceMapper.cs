/*
 * Maps a PMRuleParentDevice between its DTO and entity forms in both directions.
 * PMRuleAssociationMapper copies the common PM rule association fields, and only the Parent device
 * is converted here, through the IMapper.
 */
namespace LordaLin.Imms.Data.Mappers;
using Client = LordaLin.Imms.Client;

internal static class PMRuleParentDeviceMapper
{
    internal static Entities.PMRuleParentDevice Map(Client.PMRuleParentDevice_DTO input, Entities.PMRuleParentDevice output, IMapper mapper)
    {
        PMRuleAssociationMapper.Map(input, output, mapper);
        output.Parent = mapper.Map<Entities.Device>(input.Parent);
        return output;
    }

    internal static Client.PMRuleParentDevice_DTO Map(Entities.PMRuleParentDevice input, Client.PMRuleParentDevice_DTO output, IMapper mapper)
    {
        PMRuleAssociationMapper.Map(input, output, mapper);
        output.Parent = mapper.Map<Client.Device_DTO>(input.Parent);
        return output;
    }
}

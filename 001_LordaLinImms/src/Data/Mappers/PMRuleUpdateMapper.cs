/*
 * Maps a PMRuleUpdate both ways between DTO and entity. EntityUpdateMapper copies the shared
 * update fields, and then the owning Rule is converted through the IMapper into the matching
 * PMRule type.
 */
namespace LordaLin.Imms.Data.Mappers;
using Client = LordaLin.Imms.Client;

internal static class PMRuleUpdateMapper
{
    internal static Entities.PMRuleUpdate Map(Client.PMRuleUpdate_DTO input, Entities.PMRuleUpdate output, IMapper mapper)
    {
        EntityUpdateMapper.Map(input, output, mapper);
        output.Rule = mapper.Map<Entities.PMRule>(input.Rule);
        return output;
    }

    internal static Client.PMRuleUpdate_DTO Map(Entities.PMRuleUpdate input, Client.PMRuleUpdate_DTO output, IMapper mapper)
    {
        EntityUpdateMapper.Map(input, output, mapper);
        output.Rule = mapper.Map<Client.PMRule_DTO>(input.Rule);
        return output;
    }
}

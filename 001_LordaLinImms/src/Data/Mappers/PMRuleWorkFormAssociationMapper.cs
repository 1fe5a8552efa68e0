/*
 * Maps a PMRuleWorkFormAssociation both ways between DTO and entity. PMRuleAssociationMapper first
 * copies the fields shared with other PM rule associations, and the only extra field, WorkForm, is
 * then converted through the IMapper into the target side's type.
 */
namespace LordaLin.Imms.Data.Mappers;
using Client = LordaLin.Imms.Client;

internal static class PMRuleWorkFormAssociationMapper
{
    internal static Entities.PMRuleWorkFormAssociation Map(Client.PMRuleWorkFormAssociation_DTO input, Entities.PMRuleWorkFormAssociation output, IMapper mapper)
    {
        PMRuleAssociationMapper.Map(input, output, mapper);
        output.WorkForm = mapper.Map<Entities.WorkForm>(input.WorkForm);
        return output;
    }

    internal static Client.PMRuleWorkFormAssociation_DTO Map(Entities.PMRuleWorkFormAssociation input, Client.PMRuleWorkFormAssociation_DTO output, IMapper mapper)
    {
        PMRuleAssociationMapper.Map(input, output, mapper);
        output.WorkForm = mapper.Map<Client.WorkForm_DTO>(input.WorkForm);
        return output;
    }
}

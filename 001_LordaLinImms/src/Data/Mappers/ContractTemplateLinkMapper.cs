/*
 * Converts a link between a contract and a template between DTO and entity. Identity goes through
 * EntityWithIdMapper, and Inactive, LastApplied and Section are copied directly.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ContractTemplateLinkMapper
{
    internal static Data.Entities.ContractTemplateLink Map(Client.ContractTemplateLink_DTO input, Data.Entities.ContractTemplateLink output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Data.Entities.Contract>(input.Contract);
        output.Inactive = input.Inactive;
        output.LastApplied = input.LastApplied;
        output.Section = input.Section;
        // The template end is mapped to the Contract type too, so a template here is itself a
        // contract. It reaches ContractMapper just as the owning side does, whose TemplateLinks
        // collection leads back here.
        output.Template = mapper.Map<Data.Entities.Contract>(input.Template);
        return output;
    }

    internal static Client.ContractTemplateLink_DTO Map(Data.Entities.ContractTemplateLink input, Client.ContractTemplateLink_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        output.Inactive = input.Inactive;
        output.LastApplied = input.LastApplied;
        output.Section = input.Section;
        output.Template = mapper.Map<Client.Contract_DTO>(input.Template);
        return output;
    }
}

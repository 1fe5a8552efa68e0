/*
 * Converts a contract template job between DTO and entity. JobStateMapper fills the shared
 * job-state fields, then ContractIds, TemplateId and TemplateSections are assigned directly. No
 * nested mapping happens, so these three properties need matching types on both sides.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ContractTemplateJobMapper
{
    internal static Data.Entities.ContractTemplateJob Map(Client.ContractTemplateJob_DTO input, Data.Entities.ContractTemplateJob output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        output.ContractIds = input.ContractIds;
        output.TemplateId = input.TemplateId;
        output.TemplateSections = input.TemplateSections;
        return output;
    }

    internal static Client.ContractTemplateJob_DTO Map(Data.Entities.ContractTemplateJob input, Client.ContractTemplateJob_DTO output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        output.ContractIds = input.ContractIds;
        output.TemplateId = input.TemplateId;
        output.TemplateSections = input.TemplateSections;
        return output;
    }
}

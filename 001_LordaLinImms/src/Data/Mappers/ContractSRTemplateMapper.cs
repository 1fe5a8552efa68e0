/*
 * Converts a contract's SR template between DTO and entity. The base fields go through
 * EntityWithIdMapper and the owning Contract through the mapper. DatePattern, Length, SrPattern
 * and Start are assigned directly, which makes the two directions mirror images.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ContractSRTemplateMapper
{
    internal static Data.Entities.ContractSRTemplate Map(Client.ContractSRTemplate_DTO input, Data.Entities.ContractSRTemplate output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // Contract is mapped, not copied, so this can re-enter ContractMapper, which itself maps
        // SrTemplate.
        output.Contract = mapper.Map<Data.Entities.Contract>(input.Contract);
        output.DatePattern = input.DatePattern;
        output.Length = input.Length;
        output.SrPattern = input.SrPattern;
        output.Start = input.Start;
        return output;
    }

    internal static Client.ContractSRTemplate_DTO Map(Data.Entities.ContractSRTemplate input, Client.ContractSRTemplate_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        output.DatePattern = input.DatePattern;
        output.Length = input.Length;
        output.SrPattern = input.SrPattern;
        output.Start = input.Start;
        return output;
    }
}

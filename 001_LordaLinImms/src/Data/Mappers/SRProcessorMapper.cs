/*
 * Copies service-request processor data between the client DTO and the entity in both directions,
 * filling the caller's output object and returning it. AutoProcessorMapper fills the shared
 * processor fields first. The contract then goes through the injected IMapper, and the template is
 * copied directly.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRProcessorMapper
{
    internal static Entities.SRProcessor Map(Client.SRProcessor_DTO input,
        Entities.SRProcessor output,
        IMapper mapper)
    {
        AutoProcessorMapper.Map(input, output, mapper);

        // The ! only silences nullable warnings and adds no runtime check, so the mapper's result
        // is stored as returned.
        output.Contract = mapper.Map<Entities.Contract>(input.Contract)!;
        output.ContractTemplate = input.ContractTemplate;

        return output;
    }

    internal static Client.SRProcessor_DTO Map(Entities.SRProcessor input,
        Client.SRProcessor_DTO output,
        IMapper mapper)
    {
        AutoProcessorMapper.Map(input, output, mapper);

        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract)!;
        output.ContractTemplate = input.ContractTemplate;

        return output;
    }
}

/*
 * Converts a contract-to-work-form pairing between DTO and entity and derives a key for it. Unlike
 * the mappers built on EntityWithIdMapper, it starts from DataEntityMapper, so its identity is
 * carried through SyncId.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ContractWorkFormMapper
{
    internal static Data.Entities.ContractWorkForm Map(Client.ContractWorkForm_DTO input, Data.Entities.ContractWorkForm output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Data.Entities.Contract>(input.Contract);
        output.WorkForm = mapper.Map<Data.Entities.WorkForm>(input.WorkForm);
        return output;
    }

    internal static Client.ContractWorkForm_DTO Map(Data.Entities.ContractWorkForm input, Client.ContractWorkForm_DTO output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        output.WorkForm = mapper.Map<Client.WorkForm_DTO>(input.WorkForm);
        return output;
    }

    /// <summary>
    /// Combines the keys of Contract and WorkForm, in that order, so the pair rather than a single
    /// id identifies the row.
    /// </summary>
    internal static object? MapCompositeKey(Client.ContractWorkForm_DTO input, MappingContext context)
    {
        return UniqueKey.CompositeOf(UniqueKey.Of(input.Contract), UniqueKey.Of(input.WorkForm));
    }
}

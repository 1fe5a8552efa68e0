/*
 * Converts the link between a drawing set and a contract between DTO and entity in both
 * directions, and builds a key for a link DTO from the two ends it joins.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DrawingSetContractMapper
{
    internal static Entities.DrawingSetContract Map(Client.DrawingSetContract_DTO input, Entities.DrawingSetContract output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Entities.Contract>(input.Contract);
        output.DrawingSet = mapper.Map<Entities.DrawingSet>(input.DrawingSet);
        return output;
    }

    internal static Client.DrawingSetContract_DTO Map(Entities.DrawingSetContract input, Client.DrawingSetContract_DTO output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        output.DrawingSet = mapper.Map<Client.DrawingSet_DTO>(input.DrawingSet);
        return output;
    }

    /// <summary>
    /// The key combines the keys of the drawing set and the contract, in that order; no other field
    /// of the DTO contributes to it.
    /// </summary>
    internal static object MapCompositeKey(Client.DrawingSetContract_DTO input, MappingContext context)
    {
        return UniqueKey.CompositeOf(UniqueKey.Of(input.DrawingSet), UniqueKey.Of(input.Contract));
    }
}

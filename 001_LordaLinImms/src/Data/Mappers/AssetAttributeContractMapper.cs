/*
 * Converts an asset attribute contract in both directions through EavAttributeContractMapper, with
 * no fields of its own.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetAttributeContractMapper
{
    internal static Entities.AssetAttributeContract Map(Client.AssetAttributeContract_DTO input, Entities.AssetAttributeContract output, IMapper mapper)
    {
        // Both overloads pass Entities.AssetAttribute as the type argument, including the overload
        // that goes from entity to DTO.
        EavAttributeContractMapper.Map<Entities.AssetAttribute>(input: input, output: output, mapper: mapper);
        return output;
    }

    internal static Client.AssetAttributeContract_DTO Map(Entities.AssetAttributeContract input, Client.AssetAttributeContract_DTO output, IMapper mapper)
    {
        EavAttributeContractMapper.Map<Entities.AssetAttribute>(input: input, output: output, mapper: mapper);
        return output;
    }
}

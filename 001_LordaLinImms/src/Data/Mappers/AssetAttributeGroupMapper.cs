/*
 * Converts an asset attribute group in both directions by handing every field to
 * AttributeGroupMapper. It adds no fields of its own and returns the output it was given.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetAttributeGroupMapper
{
    internal static Entities.AssetAttributeGroup Map(Client.AssetAttributeGroup_DTO input, Entities.AssetAttributeGroup output, IMapper mapper)
    {
        AttributeGroupMapper.Map(input: input, output: output, mapper: mapper);
        return output;
    }

    internal static Client.AssetAttributeGroup_DTO Map(Entities.AssetAttributeGroup input, Client.AssetAttributeGroup_DTO output, IMapper mapper)
    {
        AttributeGroupMapper.Map(input: input, output: output, mapper: mapper);
        return output;
    }
}

/*
 * Converts location attribute groups between the DTO and entity forms in both directions by
 * delegating all the work to AttributeGroupMapper. Nothing specific to location groups is copied
 * here, and the caller's output object is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeGroupMapper
{
    #region Methods
    internal static LocationAttributeGroup Map(LocationAttributeGroup_DTO input, LocationAttributeGroup output, IMapper mapper)
    {
        AttributeGroupMapper.Map(input, output, mapper);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttributeGroup_DTO Map(LocationAttributeGroup input, LocationAttributeGroup_DTO output, IMapper mapper)
    {
        AttributeGroupMapper.Map(input, output, mapper);
        return output;
    }
    # endregion
}

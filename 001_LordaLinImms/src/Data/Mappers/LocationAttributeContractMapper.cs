/*
 * Converts location attribute contracts between the DTO and entity forms in both directions. Both
 * overloads delegate entirely to EavAttributeContractMapper, passing LocationAttribute as its type
 * argument, and return the output object the caller supplied.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeContractMapper
{
    #region Methods
    internal static LocationAttributeContract Map(LocationAttributeContract_DTO input, LocationAttributeContract output, IMapper mapper)
    {
        EavAttributeContractMapper.Map<LocationAttribute>(input, output, mapper);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttributeContract_DTO Map(LocationAttributeContract input, LocationAttributeContract_DTO output, IMapper mapper)
    {
        EavAttributeContractMapper.Map<LocationAttribute>(input, output, mapper);
        return output;
    }
    # endregion
}

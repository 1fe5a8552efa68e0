/*
 * Converts location attributes between the entity and its DTO and MDTO forms in both directions.
 * The MDTO overloads reuse the DTO overloads, which let EavAttributeMapper copy the shared
 * attribute fields and then map the Contracts collection element by element.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeMapper
{
    #region Methods
    internal static LocationAttribute Map(LocationAttribute_MDTO input, LocationAttribute output, IMapper mapper)
    {
        // The cast makes overload resolution choose the LocationAttribute_DTO overload; without it
        // the call would bind to this same method and recurse.
        Map((LocationAttribute_DTO)input, output, mapper);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttribute_MDTO Map(LocationAttribute input, LocationAttribute_MDTO output, IMapper mapper)
    {
        Map(input, (LocationAttribute_DTO)output, mapper);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttribute Map(LocationAttribute_DTO input, LocationAttribute output, IMapper mapper)
    {
        EavAttributeMapper.Map(input, output, mapper);
        // A null Contracts stays null because of the ?. operator; otherwise each contract is
        // mapped and the results are gathered into an observable hash set for the entity.
        output.Contracts = input.Contracts?.Map<LocationAttributeContract>(mapper).ToObservableHashSet();
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttribute_DTO Map(LocationAttribute input, LocationAttribute_DTO output, IMapper mapper)
    {
        EavAttributeMapper.Map(input, output, mapper);
        output.Contracts = input.Contracts?.Map<LocationAttributeContract_DTO>(mapper).ToArray();
        return output;
    }
    # endregion
}

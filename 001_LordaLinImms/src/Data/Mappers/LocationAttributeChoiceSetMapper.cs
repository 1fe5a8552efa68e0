/*
 * Converts location attribute choice sets between the DTO and entity forms in both directions by
 * handing all the work to ChoiceSetMapper. No field belonging only to location sets is copied
 * here, and each overload returns the output object the caller supplied.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeChoiceSetMapper
{
    #region Methods
    internal static LocationAttributeChoiceSet Map(LocationAttributeChoiceSet_DTO input, LocationAttributeChoiceSet output, IMapper mapper)
    {
        ChoiceSetMapper.Map(input, output, mapper);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttributeChoiceSet_DTO Map(LocationAttributeChoiceSet input, LocationAttributeChoiceSet_DTO output, IMapper mapper)
    {
        ChoiceSetMapper.Map(input, output, mapper);
        return output;
    }
    # endregion
}

/*
 * Converts location attribute choice values between the DTO and entity forms in both directions.
 * EavChoiceValueMapper copies the shared choice-value fields first; each overload then converts
 * only the owning Location through IMapper and returns the caller's output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeChoiceMapper
{
    #region Methods
    internal static LocationAttributeChoice Map(LocationAttributeChoice_DTO input, LocationAttributeChoice output, IMapper mapper)
    {
        EavChoiceValueMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location>(input.Location);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttributeChoice_DTO Map(LocationAttributeChoice input, LocationAttributeChoice_DTO output, IMapper mapper)
    {
        EavChoiceValueMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location_DTO>(input.Location);
        return output;
    }
    # endregion
}

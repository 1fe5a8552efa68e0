/*
 * Converts location string attribute values between the DTO and entity forms in both directions.
 * EavStringMapper copies the shared text-value fields first; each overload then converts only the
 * owning Location through IMapper and returns the caller's output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeStringMapper
{
    #region Methods
    internal static LocationAttributeString Map(LocationAttributeString_DTO input, LocationAttributeString output, IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location>(input.Location);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttributeString_DTO Map(LocationAttributeString input, LocationAttributeString_DTO output, IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location_DTO>(input.Location);
        return output;
    }
    # endregion
}

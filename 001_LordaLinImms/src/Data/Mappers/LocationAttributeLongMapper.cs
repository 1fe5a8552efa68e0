/*
 * Converts location long attribute values between the DTO and entity forms in both directions.
 * EavLongMapper copies the shared value fields first; each overload then converts only the owning
 * Location through IMapper and returns the caller's output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeLongMapper
{
    #region Methods
    internal static LocationAttributeLong Map(LocationAttributeLong_DTO input, LocationAttributeLong output, IMapper mapper)
    {
        EavLongMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location>(input.Location);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttributeLong_DTO Map(LocationAttributeLong input, LocationAttributeLong_DTO output, IMapper mapper)
    {
        EavLongMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location_DTO>(input.Location);
        return output;
    }
    # endregion
}

/*
 * Converts location datetime attribute values between the DTO and entity forms in both directions.
 * EavDatetimeMapper copies the shared datetime-value fields first; each overload then converts
 * only the owning Location through IMapper and returns the caller's output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeDatetimeMapper
{
    #region Methods
    internal static LocationAttributeDatetime Map(LocationAttributeDatetime_DTO input, LocationAttributeDatetime output, IMapper mapper)
    {
        EavDatetimeMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location>(input.Location);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttributeDatetime_DTO Map(LocationAttributeDatetime input, LocationAttributeDatetime_DTO output, IMapper mapper)
    {
        EavDatetimeMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location_DTO>(input.Location);
        return output;
    }
    # endregion
}

/*
 * Converts location double attribute values between the DTO and entity forms in both directions.
 * EavDoubleMapper copies the shared numeric-value fields first; each overload then converts only
 * the owning Location through IMapper and returns the caller's output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeDoubleMapper
{
    #region Methods
    internal static LocationAttributeDouble Map(LocationAttributeDouble_DTO input, LocationAttributeDouble output, IMapper mapper)
    {
        EavDoubleMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location>(input.Location);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttributeDouble_DTO Map(LocationAttributeDouble input, LocationAttributeDouble_DTO output, IMapper mapper)
    {
        EavDoubleMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location_DTO>(input.Location);
        return output;
    }
    # endregion
}

/*
 * Converts location file attribute values between the DTO and entity forms in both directions.
 * EavFileMapper copies the shared file-value fields first; each overload then converts only the
 * owning Location through IMapper and returns the caller's output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationAttributeFileMapper
{
    #region Methods
    internal static LocationAttributeFile Map(LocationAttributeFile_DTO input, LocationAttributeFile output, IMapper mapper)
    {
        EavFileMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location>(input.Location);
        return output;
    }
    # endregion

    #region Methods
    internal static LocationAttributeFile_DTO Map(LocationAttributeFile input, LocationAttributeFile_DTO output, IMapper mapper)
    {
        EavFileMapper.Map(input, output, mapper);
        output.Location = mapper.Map<Location_DTO>(input.Location);
        return output;
    }
    # endregion
}

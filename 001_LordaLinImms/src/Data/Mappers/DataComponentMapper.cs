/*
 * Base step for component mappers such as CurrentGeolocationMapper. Both directions return output
 * untouched, adding no fields.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DataComponentMapper
{
    internal static DataComponent Map(Client.IClassCode input, DataComponent output, IMapper mapper)
    {
        return output;
    }

    internal static Client.IClassCode Map(DataComponent input, Client.IClassCode output, IMapper mapper)
    {
        return output;
    }
}

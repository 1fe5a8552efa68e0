/*
 * Converts a current-geolocation component, a Geolocation plus its Reported value, between DTO and
 * entity after the DataComponentMapper base step.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class CurrentGeolocationMapper
{
    internal static Data.Entities.CurrentGeolocation Map(Client.CurrentGeolocation_DTO input, Data.Entities.CurrentGeolocation output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        // Toward the entity, the existing output.Geolocation is handed to the mapper as the
        // destination and the result assigned back. The DTO direction passes only the source.
        output.Geolocation = (mapper.Map<Client.Geolocation_DTO, Data.Entities.Geolocation>(input.Geolocation, output.Geolocation));
        output.Reported = input.Reported;
        return output;
    }

    internal static Client.CurrentGeolocation_DTO Map(Data.Entities.CurrentGeolocation input, Client.CurrentGeolocation_DTO output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.Geolocation = mapper.Map<Client.Geolocation_DTO>(input.Geolocation);
        output.Reported = input.Reported;
        return output;
    }
}

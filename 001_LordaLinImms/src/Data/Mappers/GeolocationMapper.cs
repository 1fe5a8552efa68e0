/*
 * Converts geolocation values between the DTO and the entity both ways. DataComponentMapper copies
 * the shared component fields first, then latitude and longitude are assigned directly into the
 * supplied output, which is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class GeolocationMapper
{
	internal static Geolocation Map(Geolocation_DTO input, Geolocation output, IMapper mapper)
	{
		DataComponentMapper.Map(input, output, mapper);

		output.Latitude = input.Latitude;
		output.Longitude = input.Longitude;

		return output;
	}

	internal static Geolocation_DTO Map(Geolocation input, Geolocation_DTO output, IMapper mapper)
	{
		DataComponentMapper.Map(input, output, mapper);

		output.Latitude = input.Latitude;
		output.Longitude = input.Longitude;

		return output;
	}
}

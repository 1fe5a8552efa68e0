/*
 * Maps WTUpdate to and from its DTO. ImmsEntityUpdateMapper copies the shared update fields, and
 * Geolocation is then converted through the mapper. The alias fixes WTUpdate to the Data.Entities
 * type.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Data.Mappers;

internal static class WTUpdateMapper
{
    internal static WTUpdate Map(WTUpdate_DTO input, WTUpdate output, IMapper mapper)
    {
        ImmsEntityUpdateMapper.Map(input, output, mapper);

        output.Geolocation = mapper.Map<Geolocation>(input.Geolocation);

        return output;
    }

    internal static WTUpdate_DTO Map(WTUpdate input, WTUpdate_DTO output, IMapper mapper)
    {
        ImmsEntityUpdateMapper.Map(input, output, mapper);

        output.Geolocation = mapper.Map<Geolocation_DTO>(input.Geolocation);

        return output;
    }
}

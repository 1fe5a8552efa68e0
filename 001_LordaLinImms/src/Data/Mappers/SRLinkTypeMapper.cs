/*
 * Converts SR link types to and from their DTOs. Shared link-type fields go through
 * EntityLinkTypeMapper, then Order is copied here and the caller's output object is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRLinkTypeMapper
{
    internal static SRLinkType Map(SRLinkType_DTO input, SRLinkType output, IMapper mapper)
    {
        EntityLinkTypeMapper.Map(input, output, mapper);

        // Order is assigned after the shared call, so this value replaces anything that call may
        // have written to it.
        output.Order = input.Order;

        return output;
    }

    internal static SRLinkType_DTO Map(SRLinkType input, SRLinkType_DTO output, IMapper mapper)
    {
        EntityLinkTypeMapper.Map(input, output, mapper);

        output.Order = input.Order;

        return output;
    }
}

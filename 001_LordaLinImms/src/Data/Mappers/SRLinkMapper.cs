/*
 * Converts SR link entities to and from their client DTOs in both directions. It fills the
 * caller's output object through the generic entity-link mapper and returns that same object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRLinkMapper
{
    internal static SRLink Map(SRLink_DTO input, SRLink output, IMapper mapper)
    {
        // The type arguments fix both link endpoints as SR and the link type as SRLinkType, with
        // their DTO counterparts, for the shared generic mapping.
        EntityLinkMapper.Map<SR, SR, SRLinkType, SR_DTO, SR_DTO, SRLinkType_DTO>(input, output, mapper);

        return output;
    }

    internal static SRLink_DTO Map(SRLink input, SRLink_DTO output, IMapper mapper)
    {
        EntityLinkMapper.Map<SR, SR, SRLinkType, SR_DTO, SR_DTO, SRLinkType_DTO>(input, output, mapper);

        return output;
    }
}

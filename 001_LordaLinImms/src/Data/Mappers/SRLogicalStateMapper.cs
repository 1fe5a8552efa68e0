/*
 * Converts SR logical states to and from their DTOs. All fields are mapped by LogicalStateMapper,
 * with no SR-specific additions, and the same output object the caller supplied is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRLogicalStateMapper
{
    internal static SRLogicalState Map(SRLogicalState_DTO input, SRLogicalState output, IMapper mapper)
    {
        LogicalStateMapper.Map(input, output, mapper);

        return output;
    }

    internal static SRLogicalState_DTO Map(SRLogicalState input, SRLogicalState_DTO output, IMapper mapper)
    {
        LogicalStateMapper.Map(input, output, mapper);

        return output;
    }
}

/*
 * Converts WTState in both directions by handing all fields to EntityStateMapper and returning the
 * given output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WTStateMapper
{
    internal static WTState Map(WTState_DTO input, WTState output, IMapper mapper)
    {
        EntityStateMapper.Map(input, output, mapper);

        return output;
    }

    internal static WTState_DTO Map(WTState input, WTState_DTO output, IMapper mapper)
    {
        EntityStateMapper.Map(input, output, mapper);

        return output;
    }
}

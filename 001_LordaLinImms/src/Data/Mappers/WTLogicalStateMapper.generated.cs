/*
 * Converts WTLogicalState to and from its DTO. Neither direction maps members of its own; both
 * delegate to LogicalStateMapper and return the output object passed in.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WTLogicalStateMapper
    {
        internal static WTLogicalState Map(WTLogicalState_DTO input, WTLogicalState output, IMapper mapper)
        {
            LogicalStateMapper.Map(input, output, mapper);

            return output;
        }

        internal static WTLogicalState_DTO Map(WTLogicalState input, WTLogicalState_DTO output, IMapper mapper)
        {
            LogicalStateMapper.Map(input, output, mapper);

            return output;
        }
    }
}

/*
 * Maps asset state machines in both directions by handing the whole job to
 * EntityStateMachineMapper. Nothing asset-specific is copied here, and the filled output object is
 * returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetStateMachineMapper
    {
        internal static AssetStateMachine Map(AssetStateMachine_DTO input, AssetStateMachine output, IMapper mapper)
        {
            EntityStateMachineMapper.Map(input, output, mapper);
            return output;
        }

        internal static AssetStateMachine_DTO Map(AssetStateMachine input, AssetStateMachine_DTO output, IMapper mapper)
        {
            EntityStateMachineMapper.Map(input, output, mapper);
            return output;
        }
    }
}

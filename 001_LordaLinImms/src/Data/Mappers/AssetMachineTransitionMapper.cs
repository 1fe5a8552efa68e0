/*
 * Maps asset machine transitions between DTO and entity form. Both overloads hand everything to
 * MachineTransitionMapper and return the filled output, setting no members of their own.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;
internal static class AssetMachineTransitionMapper
{
    internal static AssetMachineTransition Map(AssetMachineTransition_DTO input, AssetMachineTransition output, IMapper mapper)
    {
        MachineTransitionMapper.Map(input, output, mapper);
        return output;
    }
    internal static AssetMachineTransition_DTO Map(AssetMachineTransition input, AssetMachineTransition_DTO output, IMapper mapper)
    {
        MachineTransitionMapper.Map(input, output, mapper);
        return output;
    }
}

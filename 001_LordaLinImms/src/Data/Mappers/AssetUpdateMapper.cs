/*
 * Maps asset updates in both directions. DeploymentUpdateMapper fills the shared deployment-update
 * members, then the linked AssetHistory is converted through the IMapper. Each overload returns
 * the output object it received.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetUpdateMapper
    {
        internal static Entities.AssetUpdate Map(AssetUpdate_DTO input, Entities.AssetUpdate output, IMapper mapper)
        {
            DeploymentUpdateMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory>(input.History);
            return output;
        }

        internal static AssetUpdate_DTO Map(Entities.AssetUpdate input, AssetUpdate_DTO output, IMapper mapper)
        {
            DeploymentUpdateMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory_DTO>(input.History);
            return output;
        }
    }
}

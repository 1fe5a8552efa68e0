/*
 * Maps asset state update records in both directions. StateUpdateRecordMapper first copies the
 * shared record members, then the related asset is converted through the shared IMapper. That
 * asset reference is the only member this mapper adds on top of the shared mapping.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetStateUpdateRecordMapper
    {
        internal static Entities.AssetStateUpdateRecord Map(AssetStateUpdateRecord_DTO input, Entities.AssetStateUpdateRecord output, IMapper mapper)
        {
            StateUpdateRecordMapper.Map(input, output, mapper);
            output.Asset = mapper.Map<Asset>(input.Asset);
            return output;
        }

        internal static AssetStateUpdateRecord_DTO Map(Entities.AssetStateUpdateRecord input, AssetStateUpdateRecord_DTO output, IMapper mapper)
        {
            StateUpdateRecordMapper.Map(input, output, mapper);
            output.Asset = mapper.Map<Asset_DTO>(input.Asset);
            return output;
        }
    }
}

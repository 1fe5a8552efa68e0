/*
 * Converts the record of an asset's period under a contract between the entity and its DTO. After
 * EntityWithIdMapper fills the base fields, the Asset and Contract links and the StartUpdate and
 * EndUpdate records are converted through the mapper. Start, End and Ended are copied directly.
 * The alias makes the update records map to the entity AssetUpdate type.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using AssetUpdate = LordaLin.Imms.Data.Entities.AssetUpdate;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetContractHistoryMapper
    {
        internal static AssetContractHistory Map(AssetContractHistory_DTO input, AssetContractHistory output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Asset = mapper.Map<Asset>(input.Asset);
            output.Contract = mapper.Map<Contract>(input.Contract);
            output.End = input.End;
            output.Ended = input.Ended;
            // Both update records target the aliased entity AssetUpdate rather than any same-named
            // type in the client namespace.
            output.EndUpdate = mapper.Map<AssetUpdate>(input.EndUpdate);
            output.Start = input.Start;
            output.StartUpdate = mapper.Map<AssetUpdate>(input.StartUpdate);
            return output;
        }

        internal static AssetContractHistory_DTO Map(AssetContractHistory input, AssetContractHistory_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Asset = mapper.Map<Asset_DTO?>(input.Asset);
            output.Contract = mapper.Map<Contract_DTO?>(input.Contract);
            output.End = input.End;
            output.Ended = input.Ended;
            output.EndUpdate = mapper.Map<AssetUpdate_DTO?>(input.EndUpdate);
            output.Start = input.Start;
            output.StartUpdate = mapper.Map<AssetUpdate_DTO?>(input.StartUpdate);
            return output;
        }
    }
}

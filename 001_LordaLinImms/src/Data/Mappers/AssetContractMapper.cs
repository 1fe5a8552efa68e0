/*
 * Maps the link between an asset and a contract in both directions, and builds a composite key
 * from that pair to identify DTOs.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetContractMapper
    {
        internal static AssetContract Map(AssetContract_DTO input, AssetContract output, IMapper mapper)
        {
            DataEntityMapper.Map(input, output, mapper);
            // The null-forgiving operator only quiets the compiler, so nothing at runtime stops a
            // null result from being stored here.
            output.Asset = mapper.Map<Asset>(input.Asset)!;
            output.Contract = mapper.Map<Contract>(input.Contract)!;

            return output;
        }

        internal static AssetContract_DTO Map(AssetContract input, AssetContract_DTO output, IMapper mapper)
        {
            DataEntityMapper.Map(input, output, mapper);
            output.Asset = mapper.Map<Asset_DTO>(input.Asset)!;
            output.Contract = mapper.Map<Contract_DTO>(input.Contract)!;

            return output;
        }

        /// <summary>
        /// The key is built only from Asset and Contract; other fields and the context argument are
        /// ignored.
        /// </summary>
        internal static object MapCompositeKey(AssetContract_DTO input, MappingContext context) =>
            UniqueKey.CompositeOf(UniqueKey.Of(input.Asset), UniqueKey.Of(input.Contract));
    }
}

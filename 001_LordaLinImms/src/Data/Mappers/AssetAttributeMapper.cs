/*
 * Converts asset attribute definitions between the entity and its two DTO shapes. The _MDTO
 * overloads cast to AssetAttribute_DTO and reuse the plain overloads. Those hand the common fields
 * to EavAttributeMapper and then convert the Contracts and HistoryFiles collections element by
 * element.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetAttributeMapper
    {
        /// <summary>
        /// The cast makes overload resolution pick the AssetAttribute_DTO overload below, so an
        /// MDTO is mapped exactly like a plain DTO and no extra fields are read from it.
        /// </summary>
        internal static AssetAttribute Map(AssetAttribute_MDTO input, AssetAttribute output, IMapper mapper)
            => Map((AssetAttribute_DTO)input, output, mapper);

        internal static AssetAttribute_MDTO Map(AssetAttribute input, AssetAttribute_MDTO output, IMapper mapper)
        {
            // The result is discarded because the MDTO instance is filled in place, and the
            // original MDTO reference is returned with its derived type.
            Map(input, (AssetAttribute_DTO)output, mapper);
            return output;
        }

        internal static AssetAttribute Map(AssetAttribute_DTO input, AssetAttribute output, IMapper mapper)
        {
            EavAttributeMapper.Map(input, output, mapper);
            // A null source collection stays null rather than becoming empty; otherwise each
            // element is mapped and collected into an observable hash set here, or an array in the
            // DTO direction.
            output.Contracts = input.Contracts?.Map<AssetAttributeContract>(mapper).ToObservableHashSet();
            output.HistoryFiles = input.HistoryFiles?.Map<
                AssetHistoryFile>(mapper).ToObservableHashSet();
            return output;
        }

        internal static AssetAttribute_DTO Map(AssetAttribute input, AssetAttribute_DTO output, IMapper mapper)
        {
            EavAttributeMapper.Map(input, output, mapper);
            output.Contracts = input.Contracts?.Map<AssetAttributeContract_DTO>(mapper).ToArray();
            output.HistoryFiles = input.HistoryFiles?.Map<
                AssetHistoryFile_DTO>(mapper).ToArray();
            return output;
        }

    }
}

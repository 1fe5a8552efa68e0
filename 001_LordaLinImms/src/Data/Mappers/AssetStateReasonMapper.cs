/*
 * Converts asset state reasons between entity and DTO form. StateReasonMapper does all member
 * copying, and each overload returns the output instance it was given, now populated.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetStateReasonMapper
    {
        internal static Entities.AssetStateReason Map(AssetStateReason_DTO input, Entities.AssetStateReason output, IMapper mapper)
        {
            StateReasonMapper.Map(input, output, mapper);
            return output;
        }

        internal static AssetStateReason_DTO Map(Entities.AssetStateReason input, AssetStateReason_DTO output, IMapper mapper)
        {
            StateReasonMapper.Map(input, output, mapper);
            return output;
        }
    }
}

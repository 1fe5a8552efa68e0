/*
 * Maps AssetState entities to and from AssetState_DTO entirely through EntityStateMapper, then
 * returns the same output object that was filled.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetStateMapper
    {
        internal static Entities.AssetState Map(AssetState_DTO input, Entities.AssetState output, IMapper mapper)
        {
            EntityStateMapper.Map(input, output, mapper);
            return output;
        }

        internal static AssetState_DTO Map(Entities.AssetState input, AssetState_DTO output, IMapper mapper)
        {
            EntityStateMapper.Map(input, output, mapper);
            return output;
        }
    }
}

/*
 * Converts file values attached to an asset's history between the entity and its DTO.
 * EavFileMapper fills the shared fields first. The History link is then mapped to the owning
 * AssetHistory entity or nullable DTO.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetHistoryFileMapper
    {
        internal static AssetHistoryFile Map(AssetHistoryFile_DTO input, AssetHistoryFile output, IMapper mapper)
        {
            EavFileMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory>(input.History);
            return output;
        }

        internal static AssetHistoryFile_DTO Map(AssetHistoryFile input, AssetHistoryFile_DTO output, IMapper mapper)
        {
            EavFileMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory_DTO?>(input.History);
            return output;
        }
    }
}

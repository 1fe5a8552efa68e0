/*
 * Maps a single string-valued history field between DTO and entity. EavStringMapper fills the
 * shared value members, then the owning history record is converted through the IMapper, and both
 * overloads return the filled output.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;
internal static class AssetHistoryStringMapper
{
    internal static AssetHistoryString Map(AssetHistoryString_DTO input, AssetHistoryString output, IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);
        output.History = mapper.Map<AssetHistory>(input.History);
        return output;
    }
    internal static AssetHistoryString_DTO Map(AssetHistoryString input, AssetHistoryString_DTO output, IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);
        output.History = mapper.Map<AssetHistory_DTO>(input.History);
        return output;
    }
}

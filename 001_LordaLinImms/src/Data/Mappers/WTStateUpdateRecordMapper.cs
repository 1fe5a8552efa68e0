/*
 * Maps WTStateUpdateRecord to and from its DTO. StateUpdateRecordMapper copies the shared record
 * fields, and the Wt reference back to the owning WT is then converted through the mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WTStateUpdateRecordMapper
{
    internal static WTStateUpdateRecord Map(WTStateUpdateRecord_DTO input, WTStateUpdateRecord output, IMapper mapper)
    {
        StateUpdateRecordMapper.Map(input, output, mapper);

        output.Wt = mapper.Map<WT>(input.Wt);

        return output;
    }

    internal static WTStateUpdateRecord_DTO Map(WTStateUpdateRecord input, WTStateUpdateRecord_DTO output, IMapper mapper)
    {
        StateUpdateRecordMapper.Map(input, output, mapper);

        output.Wt = mapper.Map<WT_DTO>(input.Wt);

        return output;
    }

}

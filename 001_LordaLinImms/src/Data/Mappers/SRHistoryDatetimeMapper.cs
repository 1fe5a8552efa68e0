/*
 * Converts an SR history date-time value between entity and DTO form. EavDatetimeMapper fills the
 * caller's output first, then the History reference is converted through the mapper and the output
 * is returned.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRHistoryDatetimeMapper
    {
        internal static SRHistoryDatetime Map(
       SRHistoryDatetime_DTO input,
       SRHistoryDatetime output,
       IMapper mapper)
        {
            EavDatetimeMapper.Map(input, output, mapper);
            // SRHistoryMapper maps these rows for a history's TimeFields, and this line leads back
            // to a history.
            output.History = mapper.Map<SRHistory>(input.History);
            return output;
        }

        internal static SRHistoryDatetime_DTO Map(
        SRHistoryDatetime input,
        SRHistoryDatetime_DTO output,
        IMapper mapper)
        {
            EavDatetimeMapper.Map(input, output, mapper);
            output.History = mapper.Map<SRHistory_DTO>(input.History);
            return output;
        }
    }
}

/*
 * Converts an SR history long value between entity and DTO form. EavLongMapper fills the caller's
 * output first, then the History reference is converted through the mapper and the output is
 * returned.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRHistoryLongMapper
    {
        internal static SRHistoryLong Map(
       SRHistoryLong_DTO input,
       SRHistoryLong output,
       IMapper mapper)
        {
            EavLongMapper.Map(input, output, mapper);
            // SRHistoryMapper maps these rows for a history's LongFields, and this line points
            // back to a history.
            output.History = mapper.Map<SRHistory>(input.History);
            return output;
        }

        internal static SRHistoryLong_DTO Map(
        SRHistoryLong input,
        SRHistoryLong_DTO output,
        IMapper mapper)
        {
            EavLongMapper.Map(input, output, mapper);
            output.History = mapper.Map<SRHistory_DTO>(input.History);
            return output;
        }
    }
}

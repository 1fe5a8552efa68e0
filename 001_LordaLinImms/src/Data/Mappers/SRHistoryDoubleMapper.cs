/*
 * Converts an SR history double value between entity and DTO form. EavDoubleMapper fills the
 * caller's output first, then the History reference is converted through the mapper and the output
 * is returned.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRHistoryDoubleMapper
    {
        internal static SRHistoryDouble Map(
       SRHistoryDouble_DTO input,
       SRHistoryDouble output,
       IMapper mapper)
        {
            EavDoubleMapper.Map(input, output, mapper);
            // SRHistoryMapper maps these rows for a history's DoubleFields, and this line leads
            // back to a history.
            output.History = mapper.Map<SRHistory>(input.History);
            return output;
        }

        internal static SRHistoryDouble_DTO Map(
        SRHistoryDouble input,
        SRHistoryDouble_DTO output,
        IMapper mapper)
        {
            EavDoubleMapper.Map(input, output, mapper);
            output.History = mapper.Map<SRHistory_DTO>(input.History);
            return output;
        }
    }
}

/*
 * Converts an SR history file value between entity and DTO form. EavFileMapper fills the caller's
 * output first, then the History reference is converted through the mapper and the output is
 * returned.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRHistoryFileMapper
    {
        internal static SRHistoryFile Map(
       SRHistoryFile_DTO input,
       SRHistoryFile output,
       IMapper mapper)
        {
            EavFileMapper.Map(input, output, mapper);
            // SRHistoryMapper maps these rows for a history's FileFields, and this line points
            // back to a history.
            output.History = mapper.Map<SRHistory>(input.History);
            return output;
        }

        internal static SRHistoryFile_DTO Map(
        SRHistoryFile input,
        SRHistoryFile_DTO output,
        IMapper mapper)
        {
            EavFileMapper.Map(input, output, mapper);
            output.History = mapper.Map<SRHistory_DTO>(input.History);
            return output;
        }
    }
}

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    /// <summary>
    /// String value recorded in a request history entry; the value fields come from
    /// EavStringMapper.
    /// </summary>
    internal static class SRHistoryStringMapper
    {
        internal static SRHistoryString Map(
       SRHistoryString_DTO input,
       SRHistoryString output,
       IMapper mapper)
        {
            EavStringMapper.Map(input, output, mapper);
            // The owning history entry is mapped after the value fields.
            output.History = mapper.Map<SRHistory>(input.History);
            return output;
        }

        internal static SRHistoryString_DTO Map(
        SRHistoryString input,
        SRHistoryString_DTO output,
        IMapper mapper)
        {
            EavStringMapper.Map(input, output, mapper);
            output.History = mapper.Map<SRHistory_DTO>(input.History);
            return output;
        }
    }
}

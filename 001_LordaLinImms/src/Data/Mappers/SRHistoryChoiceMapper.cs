/*
 * Converts an SR history choice value between entity and DTO form. EavChoiceValueMapper fills the
 * caller's output first, then the History reference is converted through the mapper and the output
 * is returned.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRHistoryChoiceMapper
    {
        internal static SRHistoryChoice Map(
       SRHistoryChoice_DTO input,
       SRHistoryChoice output,
       IMapper mapper)
        {
            EavChoiceValueMapper.Map(input, output, mapper);
            // SRHistoryMapper maps these rows for a history's ChoiceFields, and this line leads
            // back to a history.
            output.History = mapper.Map<SRHistory>(input.History);
            return output;
        }

        internal static SRHistoryChoice_DTO Map(
        SRHistoryChoice input,
        SRHistoryChoice_DTO output,
        IMapper mapper)
        {
            EavChoiceValueMapper.Map(input, output, mapper);
            output.History = mapper.Map<SRHistory_DTO>(input.History);
            return output;
        }
    }
}

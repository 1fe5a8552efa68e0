/*
 * Converts an SR form task set between entity and DTO form by handing both directions to
 * FormTaskSetMapper. Nothing beyond what that mapper writes is copied here, and the same output
 * instance the caller passed in is returned.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRFormTaskSetMapper
    {
        internal static SRFormTaskSet Map(
       SRFormTaskSet_DTO input,
       SRFormTaskSet output,
       IMapper mapper)
        {
            FormTaskSetMapper.Map(input, output, mapper);
            return output;
        }

        internal static SRFormTaskSet_DTO Map(
        SRFormTaskSet input,
        SRFormTaskSet_DTO output,
        IMapper mapper)
        {
            FormTaskSetMapper.Map(input, output, mapper);
            return output;
        }
    }
}

/*
 * Converts an SR form task between entity and DTO form. FormTaskMapper first fills the caller's
 * output with the members it handles. The Sr reference is then converted through the mapper, and
 * the filled output is returned.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRFormTaskMapper
    {
        internal static SRFormTask Map(
       SRFormTask_DTO input,
       SRFormTask output,
       IMapper mapper)
        {
            FormTaskMapper.Map(input, output, mapper);
            // Runs after FormTaskMapper, so this assignment is the final value of Sr on the
            // output.
            output.Sr = mapper.Map<SR>(input.Sr);
            return output;
        }

        internal static SRFormTask_DTO Map(
        SRFormTask input,
        SRFormTask_DTO output,
        IMapper mapper)
        {
            FormTaskMapper.Map(input, output, mapper);
            output.Sr = mapper.Map<SR_DTO>(input.Sr);
            return output;
        }
    }
}

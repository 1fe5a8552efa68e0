/*
 * Converts an SR form task set template between entity and DTO form by passing both directions to
 * FormTaskSetTemplateMapper. No member is copied here beyond what that mapper writes, and the
 * caller's output instance is returned once it is filled.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRFormTaskSetTemplateMapper
    {
        internal static SRFormTaskSetTemplate Map(
       SRFormTaskSetTemplate_DTO input,
       SRFormTaskSetTemplate output,
       IMapper mapper)
        {
            FormTaskSetTemplateMapper.Map(input, output, mapper);
            return output;
        }

        internal static SRFormTaskSetTemplate_DTO Map(
        SRFormTaskSetTemplate input,
        SRFormTaskSetTemplate_DTO output,
        IMapper mapper)
        {
            FormTaskSetTemplateMapper.Map(input, output, mapper);
            return output;
        }
    }
}

/*
 * Converts an SR form task template to and from two client forms, the _DTO and the _VDTO types,
 * with one method per direction for each. All four methods delegate to FormTaskTemplateMapper,
 * whose overload is chosen by the argument types. Each returns the caller's output instance
 * without copying anything further.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRFormTaskTemplateMapper
    {
        internal static SRFormTaskTemplate Map(
       SRFormTaskTemplate_DTO input,
       SRFormTaskTemplate output,
       IMapper mapper)
        {
            FormTaskTemplateMapper.Map(input, output, mapper);
            return output;
        }

        internal static SRFormTaskTemplate_DTO Map(
        SRFormTaskTemplate input,
        SRFormTaskTemplate_DTO output,
        IMapper mapper)
        {
            FormTaskTemplateMapper.Map(input, output, mapper);
            return output;
        }

        internal static SRFormTaskTemplate Map(
           SRFormTaskTemplate_VDTO input,
           SRFormTaskTemplate output,
           IMapper mapper)
        {
            FormTaskTemplateMapper.Map(input, output, mapper);
            return output;
        }

        /// <summary>
        /// Overload resolution on the output type decides which method runs, so mapping to a _VDTO
        /// comes here rather than to the _DTO method above.
        /// </summary>
        internal static SRFormTaskTemplate_VDTO Map(
         SRFormTaskTemplate input,
         SRFormTaskTemplate_VDTO output,
         IMapper mapper)
        {
            FormTaskTemplateMapper.Map(input, output, mapper);
            
            return output;
        }
    }
}

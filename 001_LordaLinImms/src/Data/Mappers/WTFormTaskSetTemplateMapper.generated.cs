/*
 * Converts WTFormTaskSetTemplate to and from its DTO. It adds no members here, so each direction
 * only delegates to FormTaskSetTemplateMapper and returns the supplied output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WTFormTaskSetTemplateMapper
    {
        internal static WTFormTaskSetTemplate Map(WTFormTaskSetTemplate_DTO input, WTFormTaskSetTemplate output, IMapper mapper)
        {
            FormTaskSetTemplateMapper.Map(input, output, mapper);

            return output;
        }

        internal static WTFormTaskSetTemplate_DTO Map(WTFormTaskSetTemplate input, WTFormTaskSetTemplate_DTO output, IMapper mapper)
        {
            FormTaskSetTemplateMapper.Map(input, output, mapper);

            return output;
        }
    }
}

/*
 * Converts WTFormTaskTemplate between the entity, its DTO and its VDTO form. The two VDTO
 * overloads hold no mapping logic of their own: they forward to the DTO overloads, which delegate
 * to FormTaskTemplateMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WTFormTaskTemplateMapper
    {
        internal static WTFormTaskTemplate Map(WTFormTaskTemplate_DTO input, WTFormTaskTemplate output, IMapper mapper)
        {
            FormTaskTemplateMapper.Map(input, output, mapper);

            return output;
        }

        internal static WTFormTaskTemplate_DTO Map(WTFormTaskTemplate input, WTFormTaskTemplate_DTO output, IMapper mapper)
        {
            FormTaskTemplateMapper.Map(input, output, mapper);

            return output;
        }

        internal static WTFormTaskTemplate Map(WTFormTaskTemplate_VDTO input, WTFormTaskTemplate output, IMapper mapper)
        {
            // The cast is needed. Without it, overload resolution would bind this call to this
            // same VDTO overload, and the method would recurse without end.
            Map((WTFormTaskTemplate_DTO)input, output, mapper);

            return output;
        }

        internal static WTFormTaskTemplate_VDTO Map(WTFormTaskTemplate input, WTFormTaskTemplate_VDTO output, IMapper mapper)
        {
            // The cast routes the call to the DTO overload. Returning output, not that call's
            // result, keeps the VDTO static type for the caller.
            Map(input, (WTFormTaskTemplate_DTO)output, mapper);

            return output;
        }
    }
}

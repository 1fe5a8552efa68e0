/*
 * Maps form task set templates in both directions. ImmsTaskSetTemplateMapper fills the template
 * fields first. Then the Disabled flag, the one field specific to this type, is copied and the
 * output returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class FormTaskSetTemplateMapper
{
    internal static FormTaskSetTemplate Map(FormTaskSetTemplate_DTO input, FormTaskSetTemplate output, IMapper mapper)
    {
        ImmsTaskSetTemplateMapper.Map(input, output, mapper);
        output.Disabled = input.Disabled;
        return output;
    }

    internal static FormTaskSetTemplate_DTO Map(FormTaskSetTemplate input, FormTaskSetTemplate_DTO output, IMapper mapper)
    {
        ImmsTaskSetTemplateMapper.Map(input, output, mapper);
        output.Disabled = input.Disabled;
        return output;
    }
}

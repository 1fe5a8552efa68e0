/*
 * Maps an attribute-choice value attached to an assembly template element between entity and DTO.
 * EavChoiceValueMapper copies the shared choice-value fields; this mapper adds only the owning
 * Element, converted through IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementAttributeChoiceMapper
{
    internal static AssemblyTemplateElementAttributeChoice Map(AssemblyTemplateElementAttributeChoice_DTO input, AssemblyTemplateElementAttributeChoice output, IMapper mapper)
    {
        EavChoiceValueMapper.Map(input, output, mapper);

        // The base call must come first. It fills the inherited choice fields, and only the
        // element link is left to set here.
        output.Element = mapper.Map<AssemblyTemplateElement>(input.Element);

        return output;
    }

    internal static AssemblyTemplateElementAttributeChoice_DTO Map(AssemblyTemplateElementAttributeChoice input, AssemblyTemplateElementAttributeChoice_DTO output, IMapper mapper)
    {
        EavChoiceValueMapper.Map(input, output, mapper);

        output.Element = mapper.Map<AssemblyTemplateElement_DTO>(input.Element);

        return output;
    }
}

/*
 * Maps an assembly-template-element attribute-choice condition between entity and DTO. The
 * identity fields go through EntityWithIdMapper. The two references the condition holds, the
 * choice and the template element, are converted through the shared IMapper. Each overload fills
 * and returns the supplied output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementAttributeChoiceConditionMapper
{
    internal static AssemblyTemplateElementAttributeChoiceCondition Map(AssemblyTemplateElementAttributeChoiceCondition_DTO input,
        AssemblyTemplateElementAttributeChoiceCondition output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        
        // Nested references are resolved through IMapper, not by direct mapper calls, so the
        // registered mapping for each type decides how nulls and nested objects are handled.
        output.Choice = mapper.Map<AttributeChoice>(input.Choice);
        output.TemplateElement = mapper.Map<AssemblyTemplateElement>(input.TemplateElement);
        return output;
    }

    internal static AssemblyTemplateElementAttributeChoiceCondition_DTO Map(AssemblyTemplateElementAttributeChoiceCondition input, 
        AssemblyTemplateElementAttributeChoiceCondition_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        
        output.Choice = mapper.Map<AttributeChoice_DTO>(input.Choice);
        output.TemplateElement = mapper.Map<AssemblyTemplateElement_DTO>(input.TemplateElement);
        return output;
    }
}

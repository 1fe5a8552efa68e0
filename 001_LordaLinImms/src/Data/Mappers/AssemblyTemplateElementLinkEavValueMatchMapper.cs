/*
 * Maps a link between an assembly template element and an EAV attribute, in both directions.
 * EntityWithIdMapper copies the identity fields, and the two references, the attribute and the
 * template element, are converted through the shared IMapper. Each overload fills and returns the
 * output object it is given.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementLinkEavValueMatchMapper
{
    internal static AssemblyTemplateElementLinkEavValueMatch Map(AssemblyTemplateElementLinkEavValueMatch_DTO input, AssemblyTemplateElementLinkEavValueMatch output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // Both references go through IMapper, so each one is built by the mapping registered for
        // its own type.
        output.Attribute = mapper.Map<EavAttribute>(input.Attribute);
        output.TemplateElement = mapper.Map<AssemblyTemplateElement>(input.TemplateElement);
        return output;
    }

    internal static AssemblyTemplateElementLinkEavValueMatch_DTO Map(AssemblyTemplateElementLinkEavValueMatch input, AssemblyTemplateElementLinkEavValueMatch_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Attribute = mapper.Map<EavAttribute_DTO>(input.Attribute);
        output.TemplateElement = mapper.Map<AssemblyTemplateElement_DTO>(input.TemplateElement);
        return output;
    }
}

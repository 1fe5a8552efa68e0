/*
 * Maps a string attribute value that belongs to an assembly template element between entity and
 * DTO. EavStringMapper copies the shared value fields; this mapper then sets only the owning
 * Element through IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementAttributeStringMapper
{
    internal static AssemblyTemplateElementAttributeString Map(AssemblyTemplateElementAttributeString_DTO input, AssemblyTemplateElementAttributeString output, IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);

        // The owning element is converted through IMapper, so its own mapper handles the nested
        // object.
        output.Element = mapper.Map<AssemblyTemplateElement>(input.Element);

        return output;
    }

    internal static AssemblyTemplateElementAttributeString_DTO Map(AssemblyTemplateElementAttributeString input, AssemblyTemplateElementAttributeString_DTO output, IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);

        output.Element = mapper.Map<AssemblyTemplateElement_DTO>(input.Element);

        return output;
    }
}

/*
 * Maps a double attribute value that belongs to an assembly template element between entity and
 * DTO. EavDoubleMapper copies the shared value fields; this mapper then sets only the owning
 * Element through IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementAttributeDoubleMapper
{
    internal static AssemblyTemplateElementAttributeDouble Map(AssemblyTemplateElementAttributeDouble_DTO input, AssemblyTemplateElementAttributeDouble output, IMapper mapper)
    {
        EavDoubleMapper.Map(input, output, mapper);

        // The owning element is converted through IMapper, so its own mapper handles the nested
        // object.
        output.Element = mapper.Map<AssemblyTemplateElement>(input.Element);

        return output;
    }

    internal static AssemblyTemplateElementAttributeDouble_DTO Map(AssemblyTemplateElementAttributeDouble input, AssemblyTemplateElementAttributeDouble_DTO output, IMapper mapper)
    {
        EavDoubleMapper.Map(input, output, mapper);

        output.Element = mapper.Map<AssemblyTemplateElement_DTO>(input.Element);

        return output;
    }
}

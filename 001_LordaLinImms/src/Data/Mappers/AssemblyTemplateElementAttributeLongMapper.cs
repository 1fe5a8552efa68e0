/*
 * Maps a long attribute value that belongs to an assembly template element between entity and DTO.
 * EavLongMapper copies the shared value fields; this mapper then sets only the owning Element
 * through IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementAttributeLongMapper
{
    internal static AssemblyTemplateElementAttributeLong Map(AssemblyTemplateElementAttributeLong_DTO input, AssemblyTemplateElementAttributeLong output, IMapper mapper)
    {
        EavLongMapper.Map(input, output, mapper);

        // The owning element is converted through IMapper, so its own mapper handles it.
        output.Element = mapper.Map<AssemblyTemplateElement>(input.Element);

        return output;
    }

    internal static AssemblyTemplateElementAttributeLong_DTO Map(AssemblyTemplateElementAttributeLong input, AssemblyTemplateElementAttributeLong_DTO output, IMapper mapper)
    {
        EavLongMapper.Map(input, output, mapper);

        output.Element = mapper.Map<AssemblyTemplateElement_DTO>(input.Element);

        return output;
    }
}

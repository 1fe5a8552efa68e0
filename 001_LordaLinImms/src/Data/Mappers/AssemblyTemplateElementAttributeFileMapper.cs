/*
 * Maps a file attribute value that belongs to an assembly template element between entity and DTO.
 * EavFileMapper copies the shared value fields; this mapper then sets only the owning Element
 * through IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementAttributeFileMapper
{
    internal static AssemblyTemplateElementAttributeFile Map(AssemblyTemplateElementAttributeFile_DTO input, AssemblyTemplateElementAttributeFile output, IMapper mapper)
    {
        EavFileMapper.Map(input, output, mapper);

        // The owning element is converted through IMapper, so its own mapper handles it.
        output.Element = mapper.Map<AssemblyTemplateElement>(input.Element);

        return output;
    }

    internal static AssemblyTemplateElementAttributeFile_DTO Map(AssemblyTemplateElementAttributeFile input, AssemblyTemplateElementAttributeFile_DTO output, IMapper mapper)
    {
        EavFileMapper.Map(input, output, mapper);

        output.Element = mapper.Map<AssemblyTemplateElement_DTO>(input.Element);

        return output;
    }
}

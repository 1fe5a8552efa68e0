/*
 * Maps a date-time attribute value that belongs to an assembly template element between entity and
 * DTO. EavDatetimeMapper copies the shared value fields; this mapper then sets only the owning
 * Element through IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementAttributeDatetimeMapper
{
    internal static AssemblyTemplateElementAttributeDatetime Map(AssemblyTemplateElementAttributeDatetime_DTO input, AssemblyTemplateElementAttributeDatetime output, IMapper mapper)
    {
        EavDatetimeMapper.Map(input, output, mapper);

        // The owning element is converted through IMapper, so its own mapper handles the nested
        // object.
        output.Element = mapper.Map<AssemblyTemplateElement>(input.Element);

        return output;
    }

    internal static AssemblyTemplateElementAttributeDatetime_DTO Map(AssemblyTemplateElementAttributeDatetime input, AssemblyTemplateElementAttributeDatetime_DTO output, IMapper mapper)
    {
        EavDatetimeMapper.Map(input, output, mapper);

        output.Element = mapper.Map<AssemblyTemplateElement_DTO>(input.Element);

        return output;
    }
}

/*
 * Converts WTFormTask to and from WTFormTask_DTO. It reuses FormTaskMapper for the shared
 * form-task members and adds only the Wt link.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WTFormTaskMapper
    {
        internal static WTFormTask Map(WTFormTask_DTO input, WTFormTask output, IMapper mapper)
        {
            FormTaskMapper.Map(input, output, mapper);

            // Wt is converted through mapper into the entity type. The reverse method converts it
            // into WT_DTO.
            output.Wt = mapper.Map<WT>(input.Wt);

            return output;
        }

        internal static WTFormTask_DTO Map(WTFormTask input, WTFormTask_DTO output, IMapper mapper)
        {
            FormTaskMapper.Map(input, output, mapper);

            output.Wt = mapper.Map<WT_DTO>(input.Wt);

            return output;
        }
    }
}

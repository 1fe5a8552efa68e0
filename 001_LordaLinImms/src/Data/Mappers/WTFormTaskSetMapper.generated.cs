/*
 * Converts WTFormTaskSet to and from its DTO. This type adds no members of its own, so both
 * directions delegate to FormTaskSetMapper and return the output they received.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WTFormTaskSetMapper
    {
        internal static WTFormTaskSet Map(WTFormTaskSet_DTO input, WTFormTaskSet output, IMapper mapper)
        {
            // FormTaskSetMapper fills every member this mapper handles.
            FormTaskSetMapper.Map(input, output, mapper);

            return output;
        }

        internal static WTFormTaskSet_DTO Map(WTFormTaskSet input, WTFormTaskSet_DTO output, IMapper mapper)
        {
            FormTaskSetMapper.Map(input, output, mapper);

            return output;
        }
    }
}

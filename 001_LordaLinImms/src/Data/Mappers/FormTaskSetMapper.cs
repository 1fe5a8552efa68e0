/*
 * Maps form task sets in both directions by delegating entirely to TaskSetMapper and returning the
 * same output, so only fields that TaskSetMapper writes are carried across.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class FormTaskSetMapper
{
    internal static FormTaskSet Map(FormTaskSet_DTO input, FormTaskSet output, IMapper mapper)
    {
        TaskSetMapper.Map(input, output, mapper);
        return output;
    }

    internal static FormTaskSet_DTO Map(FormTaskSet input, FormTaskSet_DTO output, IMapper mapper)
    {
        TaskSetMapper.Map(input, output, mapper);
        return output;
    }
}

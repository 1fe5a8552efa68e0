/*
 * Maps person history records by reusing PersonBaseMapper, since every member copied for them
 * comes from the person base type; the returned object is the same output instance.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class PersonHistoryMapper
{
    internal static PersonHistory Map(PersonHistory_DTO input, PersonHistory output, IMapper mapper)
    {
        PersonBaseMapper.Map(input, output, mapper);

        return output;
    }

    internal static PersonHistory_DTO Map(PersonHistory input, PersonHistory_DTO output, IMapper mapper)
    {
        PersonBaseMapper.Map(input, output, mapper);

        return output;
    }
}

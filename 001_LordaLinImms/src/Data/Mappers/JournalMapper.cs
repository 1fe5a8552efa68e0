/*
 * Converts journal records between Journal_DTO and the Journal entity in both directions, filling
 * and returning the output object the caller passes. Each overload hands the shared fields to
 * DataComponentMapper, copies Action, Start and End directly, and converts User through IMapper.
 */
using System;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class JournalMapper
{
    #region Methods
    internal static Journal Map(Journal_DTO input, Journal output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.Action = input.Action;
        output.End = input.End;
        output.Start = input.Start;
        output.User = mapper.Map<User>(input.User);
        return output;
    }
    # endregion

    #region Methods
    internal static Journal_DTO Map(Journal input, Journal_DTO output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.Action = input.Action;
        output.End = input.End;
        output.Start = input.Start;
        output.User = mapper.Map<User_DTO>(input.User);
        return output;
    }
    # endregion
}

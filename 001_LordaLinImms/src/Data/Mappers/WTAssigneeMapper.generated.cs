/*
 * Converts between the WTAssignee entity and WTAssignee_DTO in either direction. It fills the
 * output object the caller supplies and returns that same instance.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WTAssigneeMapper
    {
        internal static WTAssignee Map(WTAssignee_DTO input, WTAssignee output, IMapper mapper)
        {
            // Inherited assignee members are filled first. The assignments below run afterwards,
            // so they override anything the base mapper set on the same members.
            AssigneeMapper.Map(input, output, mapper);

            output.Uuid = input.Uuid;
            // Wt is a nested object, so it goes back through mapper and is converted, not shared
            // by reference.
            output.Wt = mapper.Map<WT>(input.Wt);

            return output;
        }

        internal static WTAssignee_DTO Map(WTAssignee input, WTAssignee_DTO output, IMapper mapper)
        {
            AssigneeMapper.Map(input, output, mapper);

            output.Uuid = input.Uuid;
            output.Wt = mapper.Map<WT_DTO>(input.Wt);

            return output;
        }
    }
}

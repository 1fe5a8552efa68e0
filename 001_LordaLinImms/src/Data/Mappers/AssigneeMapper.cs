/*
 * Converts assignees between entity and DTO. EntityWithIdMapper fills its members first, then the
 * assigned user is mapped through the shared IMapper, and the same output instance is returned.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssigneeMapper
    {
        internal static Entities.Assignee Map(Assignee_DTO input, Entities.Assignee output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.User = mapper.Map<Entities.User>(input.User);
            return output;
        }
        internal static Assignee_DTO Map(Entities.Assignee input, Assignee_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.User = mapper.Map<User_DTO>(input.User);
            return output;
        }
    }
}

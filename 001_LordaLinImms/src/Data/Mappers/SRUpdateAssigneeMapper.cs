/*
 * Converts an SR update's assignee record between its DTO and entity forms. EntityWithIdMapper
 * fills the base fields, the IMapper converts the Update and User references, and Uuid is copied
 * unchanged. The SRUpdate alias makes that name mean the entity type even though the client
 * namespace is also imported.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRUpdateAssigneeMapper
{
    internal static SRUpdateAssignee Map(
        SRUpdateAssignee_DTO input,
        SRUpdateAssignee output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Update = mapper.Map<SRUpdate>(input.Update);
        output.User = mapper.Map<User>(input.User);
        output.Uuid = input.Uuid;

        return output;
    }

    internal static SRUpdateAssignee_DTO Map(
        SRUpdateAssignee input,
        SRUpdateAssignee_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Update = mapper.Map<SRUpdate_DTO>(input.Update);
        output.User = mapper.Map<User_DTO>(input.User);
        output.Uuid = input.Uuid;

        return output;
    }
}

/*
 * Converts task status reasons between the entity and two DTO shapes, _DTO and _MDTO. The _MDTO
 * overloads copy nothing themselves and delegate to the _DTO overloads, so the field list is
 * written only once, in those two methods.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskStatusReasonMapper
{
    internal static TaskStatusReason Map(
        TaskStatusReason_MDTO input,
        TaskStatusReason output,
        IMapper mapper)
    {
        // Without the cast, this call would resolve to this same overload and recurse forever. The
        // cast selects the TaskStatusReason_DTO overload instead.
        Map((TaskStatusReason_DTO)input, output, mapper);
        return output;
    }

    internal static TaskStatusReason_MDTO Map(
        TaskStatusReason input,
        TaskStatusReason_MDTO output,
        IMapper mapper)
    {
        // The cast routes the call to the DTO overload in the same way. The method still returns
        // the caller's object, typed as TaskStatusReason_MDTO.
        Map(input, (TaskStatusReason_DTO)output, mapper);
        return output;
    }

    internal static TaskStatusReason Map(
        TaskStatusReason_DTO input,
        TaskStatusReason output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Status = input.Status;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    internal static TaskStatusReason_DTO Map(
        TaskStatusReason input,
        TaskStatusReason_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Status = input.Status;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}

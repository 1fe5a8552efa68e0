namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormData"/>.
/// </summary>
internal static class WorkFormDataMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormData_DTO"/> object to a <see cref="WorkFormData"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormData_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormData"/> object to map to.</param>
    /// <returns>The mapped <see cref="WorkFormData"/>.</returns>
    internal static WorkFormData Map(
        WorkFormData_DTO input,
        WorkFormData output,
        IMapper mapper)
    {
        // The snapshot holding the recorded answers copies its id first, then links to the form
        // revision, device, task and others through the mapper.
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.DateCompleted = input.DateCompleted;
        output.Device = mapper.Map<Device>(input.Device);
        output.LastModified = input.LastModified;
        // The revision link ties these answers to the exact form revision they were recorded
        // against, not just to the current revision.
        output.Revision = mapper.Map<WorkFormRevision>(input.Revision);
        output.Sr = mapper.Map<SR>(input.Sr);
        output.Task = mapper.Map<Entities.Task>(input.Task);
        output.Updated = input.Updated;
        // The uuid is copied unchanged, so it keeps the same identity in both directions.
        output.Uuid = input.Uuid;
        // Sr, Task and Wt are mapped through the shared mapper under their own registered types.
        output.Wt = mapper.Map<WT>(input.Wt);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormData"/> object to a <see cref="WorkFormData_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormData"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormData_DTO"/> object to map to.</param>
    /// <returns>The mapped <see cref="WorkFormData_DTO"/>.</returns>
    internal static WorkFormData_DTO Map(
        WorkFormData input,
        WorkFormData_DTO output,
        IMapper mapper)
    {
        // The outbound mapping mirrors the inbound one field for field, so a round trip carries
        // the same links.
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.DateCompleted = input.DateCompleted;
        output.Device = mapper.Map<Device_DTO>(input.Device);
        output.LastModified = input.LastModified;
        output.Revision = mapper.Map<WorkFormRevision_DTO>(input.Revision);
        output.Sr = mapper.Map<SR_DTO>(input.Sr);
        // Task uses a qualified client DTO type, which keeps it apart from another type of the
        // same name.
        output.Task = mapper.Map<Client.Task_DTO>(input.Task);
        output.Updated = input.Updated;
        output.Uuid = input.Uuid;
        output.Wt = mapper.Map<WT_DTO>(input.Wt);
        return output;
    }
}

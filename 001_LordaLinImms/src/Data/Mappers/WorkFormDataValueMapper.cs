namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormDataValue"/>.
/// </summary>
internal static class WorkFormDataValueMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormDataValue_DTO"/> object to a <see cref="WorkFormDataValue"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataValue_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataValue"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataValue"/>.</returns>
    internal static WorkFormDataValue Map(
        WorkFormDataValue_DTO input,
        WorkFormDataValue output,
        IMapper mapper)
    {
        // This is the shared base for every typed answer: id, the owning snapshot and the uuid.
        EntityWithIdMapper.Map(input, output, mapper);
        // The snapshot is resolved through the mapper, so the answers of one snapshot can map to
        // the same WorkFormData.
        output.Snapshot = mapper.Map<WorkFormData>(input.Snapshot);
        output.Uuid = input.Uuid;
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormDataValue"/> object to a <see cref="WorkFormDataValue_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataValue"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataValue_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataValue_DTO"/>.</returns>
    internal static WorkFormDataValue_DTO Map(WorkFormDataValue input, WorkFormDataValue_DTO output, IMapper mapper)
    {
        // Outbound carries the same three fields, with the snapshot mapped back to its DTO.
        EntityWithIdMapper.Map(input, output, mapper);
        output.Snapshot = mapper.Map<WorkFormData_DTO>(input.Snapshot);
        output.Uuid = input.Uuid;
        return output;
    }
}

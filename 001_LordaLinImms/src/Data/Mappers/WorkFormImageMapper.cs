namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormImage"/>.
/// </summary>
internal static class WorkFormImageMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormImage_DTO"/> object to a <see cref="WorkFormImage"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormImage_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormImage"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormImage"/>.</returns>
    internal static WorkFormImage Map(
        WorkFormImage_DTO input,
        WorkFormImage output,
        IMapper mapper)
    {
        // The image copies its id, audit fields and the file metadata reference.
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.File = mapper.Map<FileMetaData>(input.File);
        output.FileName = input.FileName;
        output.LastModified = input.LastModified;
        // The image belongs to a specific form revision, not to the form as a whole.
        output.Revision = mapper.Map<WorkFormRevision>(input.Revision);
        // Type and FileName are copied as they are, without validation.
        output.Type = input.Type;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormImage"/> object to a <see cref="WorkFormImage_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormImage"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormImage_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormImage_DTO"/>.</returns>
    internal static WorkFormImage_DTO Map(
        WorkFormImage input,
        WorkFormImage_DTO output,
        IMapper mapper)
    {
        // The outbound fields mirror the inbound mapping, with nested references mapped back to
        // DTOs.
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.File = mapper.Map<FileMetaData_DTO>(input.File);
        output.FileName = input.FileName;
        output.LastModified = input.LastModified;
        output.Revision = mapper.Map<WorkFormRevision_DTO>(input.Revision);
        output.Type = input.Type;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}

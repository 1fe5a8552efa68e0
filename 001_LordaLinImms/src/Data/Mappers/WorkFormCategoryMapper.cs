namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormCategory"/>.
/// </summary>
internal static class WorkFormCategoryMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormCategory_DTO"/> object to a <see cref="WorkFormCategory"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormCategory_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormCategory"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormCategory"/>.</returns>
    internal static WorkFormCategory Map(
        WorkFormCategory_DTO input,
        WorkFormCategory output,
        IMapper mapper)
    {
        // Id fields are copied by the shared base mapper before the category's own fields.
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        // Users are mapped through the shared mapper, so the creator and updater resolve through
        // the User mapping rather than being copied as DTOs.
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        // Type and the timestamps are copied as they are, with no conversion between the DTO and
        // the entity.
        output.Type = input.Type;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormCategory"/> object to a <see cref="WorkFormCategory_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormCategory"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormCategory_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormCategory_DTO"/>.</returns>
    internal static WorkFormCategory_DTO Map(
        WorkFormCategory input,
        WorkFormCategory_DTO output,
        IMapper mapper)
    {
        // The field order matches the inbound mapping, so both directions carry the same set of
        // fields.
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        // User references are mapped back to DTOs through the shared mapper.
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Type = input.Type;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}

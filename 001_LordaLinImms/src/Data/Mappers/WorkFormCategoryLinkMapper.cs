namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormCategoryLink"/>.
/// </summary>
internal static class WorkFormCategoryLinkMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormCategory_DTO"/> object to a <see cref="WorkFormCategoryLink"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormCategory_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormCategoryLink"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormCategoryLink"/>.</returns>
    internal static WorkFormCategoryLink Map(
        WorkFormCategory_DTO input,
        WorkFormCategoryLink output,
        IMapper mapper)
    {
        // The owning form is taken from the parent mapping context rather than from the DTO, so
        // this mapping is only valid while a WorkForm is being mapped; a missing parent or a
        // parent of another type fails here.
        output.Form = (WorkForm)mapper.Context.Parent.Output!;
        // The category itself is mapped from the same DTO, because the server sends categories
        // directly and the link exists only on the local side.
        output.Category = mapper.Map<WorkFormCategory>(input);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormCategoryLink"/> object to a <see cref="WorkFormCategory_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormCategoryLink"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormCategory_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormCategory_DTO"/>.</returns>
    internal static WorkFormCategory_DTO Map(
        WorkFormCategoryLink input,
        WorkFormCategory_DTO output,
        IMapper mapper)
        => mapper.Map(input.Category, output);

    /// <summary>
    /// Gets the composite key for a WorkFormCategoryLink.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormCategory_DTO"/> object to map from.</param>
    /// <param name="context">An <see cref="MappingContext"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="UniqueKey"/>.</returns>
    internal static object MapCompositeKey(
        WorkFormCategory_DTO input,
        MappingContext context)
        => UniqueKey.CompositeOf(
            UniqueKey.Of((WorkForm_DTO)context.Parent!.Input),
            UniqueKey.Of(input));
}

namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormChoiceSet"/>.
/// </summary>
internal static class WorkFormChoiceSetMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormChoiceSet_DTO"/> object to a <see cref="WorkFormChoiceSet"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormChoiceSet_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormChoiceSet"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormChoiceSet"/>.</returns>
    internal static WorkFormChoiceSet Map(
        WorkFormChoiceSet_DTO input,
        WorkFormChoiceSet output,
        IMapper mapper)
    {
        // A choice set adds no fields of its own, so the generic choice set mapping does all the
        // work.
        ChoiceSetMapper.Map(input, output, mapper);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormChoiceSet"/> object to a <see cref="WorkFormChoiceSet_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormChoiceSet"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormChoiceSet_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormChoiceSet_DTO"/>.</returns>
    internal static WorkFormChoiceSet_DTO Map(
        WorkFormChoiceSet input,
        WorkFormChoiceSet_DTO output,
        IMapper mapper)
    {
        // Outbound works the same way: everything comes from the shared choice set mapping.
        ChoiceSetMapper.Map(input, output, mapper);
        return output;
    }
}

namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormDataChoice"/>.
/// </summary>
internal static class WorkFormDataChoiceMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormDataChoice_DTO"/> object to a <see cref="WorkFormDataChoice"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataChoice_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataChoice"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataChoice"/>.</returns>
    internal static WorkFormDataChoice Map(
        WorkFormDataChoice_DTO input,
        WorkFormDataChoice output,
        IMapper mapper)
    {
        // The common recorded-value fields (id, snapshot, uuid) are set first by the base mapper.
        WorkFormDataValueMapper.Map(input, output, mapper);
        // Only the typed value differs between answer kinds; here it is the choice value, mapped
        // through its own registration.
        output.Value = mapper.Map<WorkFormValueChoice>(input.Value);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormDataChoice"/> object to a <see cref="WorkFormDataChoice_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataChoice"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataChoice_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataChoice_DTO"/>.</returns>
    internal static WorkFormDataChoice_DTO Map(
        WorkFormDataChoice input,
        WorkFormDataChoice_DTO output,
        IMapper mapper)
    {
        // The base value fields are mapped first, then the choice-specific value.
        WorkFormDataValueMapper.Map(input, output, mapper);
        output.Value = mapper.Map<WorkFormValueChoice_DTO>(input.Value);
        return output;
    }
}

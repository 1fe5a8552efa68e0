namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormDataString"/>.
/// </summary>
internal static class WorkFormDataStringMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormDataString_DTO"/> object to a <see cref="WorkFormDataString"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataString_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataString"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataString"/>.</returns>
    internal static WorkFormDataString Map(
        WorkFormDataString_DTO input,
        WorkFormDataString output,
        IMapper mapper)
    {
        WorkFormDataValueMapper.Map(input, output, mapper);
        output.Value = mapper.Map<WorkFormValueString>(input.Value);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormDataString"/> object to a <see cref="WorkFormDataString_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataString"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataString_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataString_DTO"/>.</returns>
    internal static WorkFormDataString_DTO Map(
        WorkFormDataString input,
        WorkFormDataString_DTO output,
        IMapper mapper)
    {
        WorkFormDataValueMapper.Map(input, output, mapper);
        output.Value = mapper.Map<WorkFormValueString_DTO>(input.Value);
        return output;
    }
}

namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormDataDouble"/>.
/// </summary>
internal static class WorkFormDataDoubleMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormDataDouble_DTO"/> object to a <see cref="WorkFormDataDouble"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataDouble_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataDouble"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataDouble"/>.</returns>
    internal static WorkFormDataDouble Map(
        WorkFormDataDouble_DTO input,
        WorkFormDataDouble output,
        IMapper mapper)
    {
        // The shared value fields are set first; this type adds only the double-valued answer.
        WorkFormDataValueMapper.Map(input, output, mapper);
        // The value is a mapped object, so nullability and conversion follow the
        // WorkFormValueDouble mapping.
        output.Value = mapper.Map<WorkFormValueDouble>(input.Value);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormDataDouble"/> object to a <see cref="WorkFormDataDouble_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataDouble"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataDouble_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataDouble_DTO"/>.</returns>
    internal static WorkFormDataDouble_DTO Map(
        WorkFormDataDouble input,
        WorkFormDataDouble_DTO output,
        IMapper mapper)
    {
        // The base fields are mapped first, then the double value is converted back to its DTO.
        WorkFormDataValueMapper.Map(input, output, mapper);
        output.Value = mapper.Map<WorkFormValueDouble_DTO>(input.Value);
        return output;
    }
}

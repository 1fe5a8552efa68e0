namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormDataLong"/>.
/// </summary>
internal static class WorkFormDataLongMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormDataLong_DTO"/> object to a <see cref="WorkFormDataLong"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataLong_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataLong"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataLong"/>.</returns>
    internal static WorkFormDataLong Map(
        WorkFormDataLong_DTO input,
        WorkFormDataLong output,
        IMapper mapper)
    {
        // The shared value fields come first; this type adds only the long-valued answer.
        WorkFormDataValueMapper.Map(input, output, mapper);
        // The long value is a mapped object, so its conversion is decided by the WorkFormValueLong
        // mapping.
        output.Value = mapper.Map<WorkFormValueLong>(input.Value);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormDataLong"/> object to a <see cref="WorkFormDataLong_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataLong"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataLong_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataLong_DTO"/>.</returns>
    internal static WorkFormDataLong_DTO Map(
        WorkFormDataLong input,
        WorkFormDataLong_DTO output,
        IMapper mapper)
    {
        // The base fields are mapped first, then the long value is converted back to its DTO.
        WorkFormDataValueMapper.Map(input, output, mapper);
        output.Value = mapper.Map<WorkFormValueLong_DTO>(input.Value);
        return output;
    }
}

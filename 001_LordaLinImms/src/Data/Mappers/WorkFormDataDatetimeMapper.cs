namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormDataDatetime"/>.
/// </summary>
internal static class WorkFormDataDatetimeMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormDataDatetime_DTO"/> object to a <see cref="WorkFormDataDatetime"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataDatetime_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataDatetime"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataDatetime"/>.</returns>
    internal static WorkFormDataDatetime Map(
        WorkFormDataDatetime_DTO input,
        WorkFormDataDatetime output,
        IMapper mapper)
    {
        // Id, snapshot and uuid come from the shared value mapper before the typed date-time value
        // is set.
        WorkFormDataValueMapper.Map(input, output, mapper);
        // The date-time value is mapped as its own object, not copied as a raw date, so its
        // mapping decides the conversion.
        output.Value = mapper.Map<WorkFormValueDatetime>(input.Value);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormDataDatetime"/> object to a <see cref="WorkFormDataDatetime_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataDatetime"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataDatetime_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataDatetime_DTO"/>.</returns>
    internal static WorkFormDataDatetime_DTO Map(
        WorkFormDataDatetime input,
        WorkFormDataDatetime_DTO output,
        IMapper mapper)
    {
        // The outbound order matches the inbound one: the shared fields first, then the date-time
        // value.
        WorkFormDataValueMapper.Map(input, output, mapper);
        output.Value = mapper.Map<WorkFormValueDatetime_DTO>(input.Value);
        return output;
    }
}

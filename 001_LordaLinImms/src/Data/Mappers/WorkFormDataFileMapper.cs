namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormDataFile"/>.
/// </summary>
internal static class WorkFormDataFileMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormDataFile_DTO"/> object to a <see cref="WorkFormDataFile"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataFile_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataFile"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataFile"/>.</returns>
    internal static WorkFormDataFile Map(
        WorkFormDataFile_DTO input,
        WorkFormDataFile output,
        IMapper mapper)
    {
        // The shared value fields come first; this type adds only the file value.
        WorkFormDataValueMapper.Map(input, output, mapper);
        // The file value is mapped through its own registration, so this line does not copy file
        // metadata.
        output.Value = mapper.Map<WorkFormValueFile>(input.Value);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormDataFile"/> object to a <see cref="WorkFormDataFile_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDataFile"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDataFile_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDataFile_DTO"/>.</returns>
    internal static WorkFormDataFile_DTO Map(
        WorkFormDataFile input,
        WorkFormDataFile_DTO output,
        IMapper mapper)
    {
        // The outbound order mirrors the inbound one, with the file value mapped back to its DTO.
        WorkFormDataValueMapper.Map(input, output, mapper);
        output.Value = mapper.Map<WorkFormValueFile_DTO>(input.Value);
        return output;
    }
}

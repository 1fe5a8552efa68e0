namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormDeviceType"/>.
/// </summary>
internal static class WorkFormDeviceTypeMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormDeviceType_DTO"/> object to a <see cref="WorkFormDeviceType"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDeviceType_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDeviceType"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDeviceType"/>.</returns>
    internal static WorkFormDeviceType Map(
        WorkFormDeviceType_DTO input,
        WorkFormDeviceType output,
        IMapper mapper)
    {
        // This type uses the data entity base rather than the id base; its identity comes from the
        // composite key below.
        DataEntityMapper.Map(input, output, mapper);
        output.DeviceType = mapper.Map<DeviceType>(input.DeviceType);
        // Both ends of the link are mapped through the shared mapper, so the device type and the
        // form resolve through their own registrations.
        output.WorkForm = mapper.Map<WorkForm>(input.WorkForm);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormDeviceType"/> object to a <see cref="WorkFormDeviceType_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDeviceType"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormDeviceType_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormDeviceType_DTO"/>.</returns>
    internal static WorkFormDeviceType_DTO Map(
        WorkFormDeviceType input,
        WorkFormDeviceType_DTO output,
        IMapper mapper)
    {
        // The base fields are mapped first, then both ends of the link are mapped back to DTOs.
        DataEntityMapper.Map(input, output, mapper);
        output.DeviceType = mapper.Map<DeviceType_DTO>(input.DeviceType);
        output.WorkForm = mapper.Map<WorkForm_DTO>(input.WorkForm);
        return output;
    }

    /// <summary>
    /// Gets the composite key for a WorkFormDeviceType.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormDeviceType_DTO"/> object to map from.</param>
    /// <param name="context">An <see cref="MappingContext"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="UniqueKey"/>.</returns>
    internal static object MapCompositeKey(
        WorkFormDeviceType_DTO input,
        MappingContext context)
        => UniqueKey.CompositeOf(
            UniqueKey.Of(input.DeviceType),
            UniqueKey.Of(input.WorkForm));
}

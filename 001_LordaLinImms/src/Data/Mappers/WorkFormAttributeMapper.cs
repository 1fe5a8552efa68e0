namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkFormAttribute"/>.
/// </summary>
internal static class WorkFormAttributeMapper
{
    /// <summary>
    /// Maps a <see cref="WorkFormAttribute_DTO"/> object to a <see cref="WorkFormAttribute"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormAttribute_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormAttribute"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormAttribute"/>.</returns>
    internal static WorkFormAttribute Map(
        WorkFormAttribute_DTO input,
        WorkFormAttribute output,
        IMapper mapper)
    {
        // Base fields shared by all EAV associations are copied first, so the lines below set only
        // what a work form attribute adds.
        EavAssociationMapper.Map(input, output, mapper);
        output.BindingKey = input.BindingKey;
        // A null choice list stays null rather than becoming an empty set, so "not sent" and "sent
        // empty" remain distinct on the entity.
        output.Choices = input.Choices?.Map<AttributeChoice>(mapper).ToObservableHashSet();
        output.Order = input.Order;
        // The pass condition and section go through the shared mapper, which resolves each nested
        // object through its own registered mapping.
        output.PassCondition = mapper.Map<ValueRange>(input.PassCondition);
        output.Section = mapper.Map<WorkFormSection>(input.Section);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkFormAttribute"/> object to a <see cref="WorkFormAttribute_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkFormAttribute"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkFormAttribute_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkFormAttribute_DTO"/>.</returns>
    internal static WorkFormAttribute_DTO Map(
        WorkFormAttribute input,
        WorkFormAttribute_DTO output,
        IMapper mapper)
    {
        // Shared EAV association fields come first, matching the order of the inbound mapping.
        EavAssociationMapper.Map(input, output, mapper);
        output.BindingKey = input.BindingKey;
        // A null choice set stays null, and a present one is sent as an array in the order the set
        // yields it.
        output.Choices = input.Choices?.Map<AttributeChoice_DTO>(mapper).ToArray();
        output.Order = input.Order;
        output.PassCondition = mapper.Map<ValueRange_DTO>(input.PassCondition);
        output.Section = mapper.Map<WorkFormSection_DTO>(input.Section);
        return output;
    }
}

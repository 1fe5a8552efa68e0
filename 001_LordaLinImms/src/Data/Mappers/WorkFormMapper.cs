namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Mapper class for <see cref="WorkForm"/>.
/// </summary>
internal static class WorkFormMapper
{
    /// <summary>
    /// Maps a <see cref="WorkForm_DTO"/> object to a <see cref="WorkForm"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkForm_DTO"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkForm"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkForm"/>.</returns>
    internal static WorkForm Map(
        WorkForm_DTO input,
        WorkForm output,
        IMapper mapper)
    {
        // The id is set first. Child link mappings such as categories read this form from the
        // mapping context as their parent, so the collections are mapped while this form is the
        // context output.
        EntityWithIdMapper.Map(input, output, mapper);
        // Categories become link entities that point back to this form; a null list stays null
        // instead of clearing the existing set.
        output.Categories = input.Categories?.Map<WorkFormCategoryLink>(mapper).ToObservableHashSet();
        output.Contracts = input.Contracts?.Map<ContractWorkForm>(mapper).ToObservableHashSet();
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        // The current revision is mapped separately from the revision collection, and both go
        // through the mapper for WorkFormRevision.
        output.Current = mapper.Map<WorkFormRevision>(input.Current);
        output.Description = input.Description;
        // Each collection that is null in the DTO is left null, and a present one is rebuilt as a
        // new observable set.
        output.DeviceTypes = input.DeviceTypes?.Map<WorkFormDeviceType>(mapper).ToObservableHashSet();
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.PmPlanWorkForms = input.PmPlanWorkForms?.Map<PMPlanWorkForm>(mapper).ToObservableHashSet();
        output.Revisions = input.Revisions?.Map<WorkFormRevision>(mapper).ToObservableHashSet();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    /// <summary>
    /// Maps a <see cref="WorkForm"/> object to a <see cref="WorkForm_DTO"/>.
    /// </summary>
    /// <param name="input">A <see cref="WorkForm"/> object to map from.</param>
    /// <param name="output">A <see cref="WorkForm_DTO"/> object to map to.</param>
    /// <param name="mapper">An <see cref="IMapper"/> object used for mapping.</param>
    /// <returns>The mapped <see cref="WorkForm_DTO"/>.</returns>
    internal static WorkForm_DTO Map(
        WorkForm input,
        WorkForm_DTO output,
        IMapper mapper)
    {
        // The outbound mapping flattens the category links back into plain category DTOs.
        EntityWithIdMapper.Map(input, output, mapper);
        // A null category set stays null; a present one is sent as an array in the order the set
        // yields it.
        output.Categories = input.Categories?.Map<WorkFormCategory_DTO>(mapper).ToArray();
        output.Contracts = input.Contracts?.Map<ContractWorkForm_DTO>(mapper).ToArray();
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Current = mapper.Map<WorkFormRevision_DTO>(input.Current);
        output.Description = input.Description;
        output.DeviceTypes = input.DeviceTypes?.Map<WorkFormDeviceType_DTO>(mapper).ToArray();
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.PmPlanWorkForms = input.PmPlanWorkForms?.Map<PMPlanWorkForm_DTO>(mapper).ToArray();
        // The revisions and the current revision are mapped independently, so the same revision
        // can appear in both.
        output.Revisions = input.Revisions?.Map<WorkFormRevision_DTO>(mapper).ToArray();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}

/*
 * Copies WT data in both directions between the WT entity and the WT_DTO and WT_MDTO transfer
 * types. Each direction first lets EntityWithIdMapper copy the shared identity fields. Plain
 * values are then assigned directly, and single related objects go through mapper.Map to their
 * counterpart type. Collections become ObservableHashSet on the entity side and arrays on the DTO
 * side. The WT_MDTO overloads reuse the WT_DTO overloads and add only FormTasks.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Data.Mappers;

internal static class WTMapper
{
    internal static WT Map(WT_MDTO input, WT output, IMapper mapper)
    {
        // The cast selects the WT_DTO overload, so every shared field is copied there instead of
        // calling this method again.
        Map((WT_DTO)input, output, mapper);

        // The null-conditional operator leaves FormTasks null when the input has none, rather than
        // producing an empty set.
        output.FormTasks = input.FormTasks?.Map<WTFormTask>(mapper).ToObservableHashSet();

        return output;
    }

    internal static WT_MDTO Map(WT input, WT_MDTO output, IMapper mapper)
    {
        // Same reuse as above in the other direction: the base overload fills the shared fields,
        // and only FormTasks is added here.
        Map(input, (WT_DTO)output, mapper);

        output.FormTasks = input.FormTasks?.Map<WTFormTask_DTO>(mapper).ToArray();

        return output;
    }

    internal static WT Map(WT_DTO input, WT output, IMapper mapper)
    {
        // Base fields are copied first. The assignments below touch only members declared for WT
        // in this mapping.
        EntityWithIdMapper.Map(input, output, mapper);

        // Each collection is replaced with a newly built set rather than merged, so any items
        // already on output are dropped. A null input collection yields null.
        output.Activities = input.Activities?.Map<Activity>(mapper).ToObservableHashSet();
        output.Assigned = input.Assigned?.Map<WTAssignee>(mapper).ToObservableHashSet();
        output.Category = mapper.Map<SRCategory>(input.Category);
        // Unlike the other references, the existing output.ChargeSummary is handed to the mapper
        // as the target. This lets the mapper fill that instance instead of the mapping always
        // starting from a new one.
        output.ChargeSummary = mapper.Map(input.ChargeSummary, output.ChargeSummary);
        output.Closed = input.Closed;
        output.Color = input.Color;
        output.Contract = mapper.Map<Contract>(input.Contract);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Description = input.Description;
        output.Devices = input.Devices?.Map<WTDeviceIssue>(mapper).ToObservableHashSet();
        output.Due = input.Due;
        output.Estimated = input.Estimated;
        output.EstimatedEndDate = input.EstimatedEndDate;
        output.LastModified = input.LastModified;
        output.LastStateUpdate = mapper.Map<WTStateUpdateRecord>(input.LastStateUpdate);
        output.LastUpdate = mapper.Map<WTUpdate>(input.LastUpdate);
        output.Lead = mapper.Map<User>(input.Lead);
        output.Location = mapper.Map<Location>(input.Location);
        output.Name = input.Name;
        output.Number = input.Number;
        output.OnScene = input.OnScene;
        output.PmRule = mapper.Map<PMRule>(input.PmRule);
        output.Priority = mapper.Map<Priority>(input.Priority);
        // Requester and RequesterContact are assigned as-is without the mapper, so both sides
        // share the same type for these members.
        output.Requester = input.Requester;
        output.RequesterContact = input.RequesterContact;
        output.Scheduled = input.Scheduled;
        output.Sr = mapper.Map<SR>(input.Sr);
        output.State = mapper.Map<WTState>(input.State);
        output.StateUpdateRecords = input.StateUpdateRecords?.Map<WTStateUpdateRecord>(mapper).ToObservableHashSet();
        output.Tasks = input.Tasks?.Map<TaskWT>(mapper).ToObservableHashSet();
        output.TotalActivityMinutes = input.TotalActivityMinutes;
        output.TotalBillableLaborMinutes = input.TotalBillableLaborMinutes;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        output.UpdateNotes = input.UpdateNotes;
        output.Uuid = input.Uuid;
        output.Warn = input.Warn;

        return output;
    }

    /// <summary>
    /// Mirror of the entity direction. Collections become arrays, and every related object,
    /// including ChargeSummary, is created fresh through the mapper.
    /// </summary>
    internal static WT_DTO Map(WT input, WT_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Activities = input.Activities?.Map<Activity_DTO>(mapper).ToArray();
        output.Assigned = input.Assigned?.Map<WTAssignee_DTO>(mapper).ToArray();
        output.Category = mapper.Map<SRCategory_DTO>(input.Category);
        output.ChargeSummary = mapper.Map<ChargeSummary_DTO>(input.ChargeSummary);
        output.Closed = input.Closed;
        output.Color = input.Color;
        output.Contract = mapper.Map<Contract_DTO>(input.Contract);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.Devices = input.Devices?.Map<WTDeviceIssue_DTO>(mapper).ToArray();
        output.Due = input.Due;
        output.Estimated = input.Estimated;
        output.EstimatedEndDate = input.EstimatedEndDate;
        output.LastModified = input.LastModified;
        output.LastStateUpdate = mapper.Map<WTStateUpdateRecord_DTO>(input.LastStateUpdate);
        output.LastUpdate = mapper.Map<WTUpdate_DTO>(input.LastUpdate);
        output.Lead = mapper.Map<User_DTO>(input.Lead);
        output.Location = mapper.Map<Location_DTO>(input.Location);
        output.Name = input.Name;
        output.Number = input.Number;
        output.OnScene = input.OnScene;
        output.PmRule = mapper.Map<PMRule_DTO>(input.PmRule);
        output.Priority = mapper.Map<Priority_DTO>(input.Priority);
        output.Requester = input.Requester;
        output.RequesterContact = input.RequesterContact;
        output.Scheduled = input.Scheduled;
        output.Sr = mapper.Map<SR_DTO>(input.Sr);
        output.State = mapper.Map<WTState_DTO>(input.State);
        output.StateUpdateRecords = input.StateUpdateRecords?.Map<WTStateUpdateRecord_DTO>(mapper).ToArray();
        output.Tasks = input.Tasks?.Map<TaskWT_DTO>(mapper).ToArray();
        output.TotalActivityMinutes = input.TotalActivityMinutes;
        output.TotalBillableLaborMinutes = input.TotalBillableLaborMinutes;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        output.UpdateNotes = input.UpdateNotes;
        output.Uuid = input.Uuid;
        output.Warn = input.Warn;

        return output;
    }
}

/*
 * Copies service request data between the SR entity and two transfer shapes, SR_DTO and its
 * extended SR_MDTO, in both directions. Each SR_MDTO overload first hands its arguments, cast to
 * SR_DTO, to the matching base overload, then sets only the extra members. Every SR_DTO overload
 * calls EntityWithIdMapper.Map first and then copies plain values as they are. Single references
 * go through IMapper, and collections are converted element by element into ObservableHashSet on
 * the entity side or arrays on the DTO side. A null source collection leaves the target null
 * rather than empty, and the caller-supplied output is filled and returned as the same instance.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.Data.Mappers;

/// <summary>
/// Holds only stateless static overloads, and C# overload resolution on the static types of input
/// and output picks which direction and shape runs.
/// </summary>
internal static class SRMapper
{
	/// <summary>
	/// Fills an SR from the extended SR_MDTO shape, building on the base-shape copy.
	/// </summary>
	internal static SR Map( SR_MDTO input, SR output, IMapper mapper )
	{
        // The cast is required: with an SR_MDTO argument this call would resolve to this same
        // overload and recurse without end, whereas the cast selects the SR_DTO overload that
        // copies the shared fields.
        Map((SR_DTO)input, output, mapper);
        // These two sets are assigned after the base copy, so they overwrite whatever the base
        // overload left in them; a null source sets them to null.
        output.FormTasks = input.FormTasks?.Map<SRFormTask>(mapper).ToObservableHashSet();
        output.PersonNotificationSubscribers = input.PersonNotificationSubscribers?.Map<SRSubscriptionMobile>(mapper).ToObservableHashSet();
        // Flattens the list into one comma-separated string, so ["a","b"] becomes "a,b". A null or
        // empty list gives null rather than an empty string, because the Count > 0 test fails in
        // both cases. Items are joined as given, with no escaping of commas inside them.
        output.NotPermittedAttributesWithValues = input.NotPermittedAttributesWithValues?.Count > 0 ? string.Join(",", input.NotPermittedAttributesWithValues) : null;

        return output;
    }

    /// <summary>
    /// Fills an SR_MDTO from an SR, mirroring the overload above; the extra collections become
    /// arrays.
    /// </summary>
    internal static SR_MDTO Map(SR input, SR_MDTO output, IMapper mapper)
    {
       // Same cast reason as above: without it this call would pick this overload again instead of
       // the SR_DTO one.
       Map(input, (SR_DTO)output, mapper);
       output.FormTasks = input.FormTasks?.Map<SRFormTask_DTO>(mapper).ToArray();
       output.PersonNotificationSubscribers = input.PersonNotificationSubscribers?.Map<Person_DTO>(mapper).ToArray();
       return output;
    }

	/// <summary>
	/// Copies every base-shape member onto the entity, overwriting the previous value of each
	/// assigned property, including with null.
	/// </summary>
	internal static SR Map( SR_DTO input, SR output, IMapper mapper )
	{
        // Identity fields are copied before the rest, so the remaining assignments work on an
        // output that already carries the source's id data.
        EntityWithIdMapper.Map(input, output, mapper);
        output.Activities = input.Activities?.Map<Activity>(mapper).ToObservableHashSet();
        output.ActualStart = input.ActualStart;
        output.AllTasks = input.AllTasks;
        output.AllUpdates = input.AllUpdates?.Map<ImmsEntityUpdate>(mapper).ToObservableHashSet();
        output.Assigned = input.Assigned?.Map<SRAssignee>(mapper).ToObservableHashSet();
        output.BenchmarkTimes = input.BenchmarkTimes?.Map<BenchmarkTime>(mapper).ToObservableHashSet();
        output.BillOfMaterial = mapper.Map<BillOfMaterial>(input.BillOfMaterial);
        output.Budget = mapper.Map<ServiceBudget>(input.Budget);
        output.Category = mapper.Map<SRCategory>(input.Category);
        output.Cause = mapper.Map<ProblemCause>(input.Cause);
        // Unlike the other references, this passes the current output.ChargeSummary as a second
        // argument to mapper.Map and stores the result; the same two-argument form is used for
        // EstimatedCost and InitialEstimatedCost.
        output.ChargeSummary = mapper.Map(input.ChargeSummary, output.ChargeSummary);
        // The DTO keeps all custom field values in one mixed list, and the entity splits it by
        // runtime type with OfType into ChoiceFields, DoubleFields, FileFields, LongFields,
        // StringFields and TimeFields. If CustomFieldValues is null all six become null, and if it
        // holds no choice items this set is empty, not null. Items of any other type go into none
        // of them.
        output.ChoiceFields = input.CustomFieldValues?.OfType<SRAttributeChoice_DTO>().Map<SRAttributeChoice>(mapper).ToObservableHashSet();
        output.Closed = input.Closed;
        output.CompletedTasks = input.CompletedTasks;
        output.CompletedTasksPercent = input.CompletedTasksPercent;
        output.CompletedTimePercent = input.CompletedTimePercent;
        output.Contract = mapper.Map<Contract>(input.Contract);
        output.Created = input.Created;
        output.Cpi = input.Cpi;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.CreatedFromField = mapper.Map<WorkFormAttributeDefinition>(input.CreatedFromField);
        output.CreatedFromTask = mapper.Map<ImmsTask>(input.CreatedFromTask);
        output.Description = input.Description;
        output.Device = mapper.Map<Device>(input.Device);
        output.Devices = input.Devices?.Map<DeviceIssue>(mapper).ToObservableHashSet();
        // Second of the six type-filtered slices of CustomFieldValues; CustomFieldValues is
        // enumerated once for each slice.
        output.DoubleFields = input.CustomFieldValues?.OfType<SRAttributeDouble_DTO>().Map<SRAttributeDouble>(mapper).ToObservableHashSet();
        output.DrawingPin = mapper.Map<DrawingPin>(input.DrawingPin);
        output.DueDate = input.DueDate;
        output.DueDateAutoAssigned = input.DueDateAutoAssigned;
        output.EarnedMinutes = input.EarnedMinutes;
        // Same two-argument mapper call as ChargeSummary, giving the mapper the existing
        // EstimatedCost.
        output.EstimatedCost = mapper.Map(input.EstimatedCost, output.EstimatedCost);
        output.EstimatedMinutes = input.EstimatedMinutes;
        output.EstimateFile = mapper.Map<FileMetaData>(input.EstimateFile);
        output.ExternalNumber = input.ExternalNumber;
        output.FileFields = input.CustomFieldValues?.OfType<SRAttributeFile_DTO>().Map<SRAttributeFile>(mapper).ToObservableHashSet();
        output.FromLinks = input.FromLinks?.Map<SRLink>(mapper).ToObservableHashSet();
        output.GroupingEntityBuildId = input.GroupingEntityBuildId;
        output.InitialCause = mapper.Map<ProblemCause>(input.InitialCause);
        output.InitialDeviceIssues = input.InitialDeviceIssues?.Map<InitialDeviceIssue>(mapper).ToObservableHashSet();
        // Same two-argument pattern, applied to the first cost estimate.
        output.InitialEstimatedCost = mapper.Map(input.InitialEstimatedCost, output.InitialEstimatedCost);
        output.InitialSymptoms = input.InitialSymptoms?.Map<SRInitialSymptom>(mapper).ToObservableHashSet();
        output.JobNumber = mapper.Map<JobNumber>(input.JobNumber);
        output.LastModified = input.LastModified;
        output.LastStateChange = input.LastStateChange;
        output.LastStateUpdate = mapper.Map<SRStateUpdateRecord>(input.LastStateUpdate);
        output.LastTaskCompleted = input.LastTaskCompleted;
        output.LastUpdate = mapper.Map<SRUpdate>(input.LastUpdate);
        output.LastUpdateComment = input.LastUpdateComment;
        output.Location = mapper.Map<Location>(input.Location);
        output.LongFields = input.CustomFieldValues?.OfType<SRAttributeLong_DTO>().Map<SRAttributeLong>(mapper).ToObservableHashSet();
        output.Name = input.Name;
        output.Number = input.Number;
        output.OccurrenceDate = input.OccurrenceDate;
        output.Origin = input.Origin;
        output.OverBudget = input.OverBudget;
        output.PlannedStart = input.PlannedStart;
        output.PmRule = mapper.Map<PMRule>(input.PmRule);
        output.Priority = mapper.Map<Priority>(input.Priority);
        output.RemainingMinutes = input.RemainingMinutes;
        output.ReportedOn = input.ReportedOn;
        output.Resolution = mapper.Map<Resolution>(input.Resolution);
        output.SourceRule = mapper.Map<SRTaskRule>(input.SourceRule);
        output.SourceRuleGroupingEntityId = input.SourceRuleGroupingEntityId;
        output.SourceRuleLocationType = mapper.Map<LocationType>(input.SourceRuleLocationType);
        output.State = mapper.Map<SRState>(input.State);
        output.StateReason = mapper.Map<SRStateReason>(input.StateReason);
        output.StateUpdateRecords = input.StateUpdateRecords?.Map<SRStateUpdateRecord>(mapper).ToObservableHashSet();
        output.StringFields = input.CustomFieldValues?.OfType<SRAttributeString_DTO>().Map<SRAttributeString>(mapper).ToObservableHashSet();
        output.Subscriptions = input.Subscriptions?.Map<SRSubscription>(mapper).ToObservableHashSet();
        output.Symptoms = input.Symptoms?.Map<SRSymptom>(mapper).ToObservableHashSet();
        output.Tasks = input.Tasks?.Map<ImmsTask>(mapper).ToObservableHashSet();
        // Datetime-typed custom values are stored under the TimeFields name on the entity.
        output.TimeFields = input.CustomFieldValues?.OfType<SRAttributeDatetime_DTO>().Map<SRAttributeDatetime>(mapper).ToObservableHashSet();
        output.ToLinks = input.ToLinks?.Map<SRLink>(mapper).ToObservableHashSet();
        output.TotalActivityMinutes = input.TotalActivityMinutes;
        output.TotalBillableLaborMinutes = input.TotalBillableLaborMinutes;
        // Links to other service requests are converted through the mapper like any other
        // reference, so a chain of transfers is converted as far as the source graph goes.
        output.TransferredFrom = mapper.Map<SR>(input.TransferredFrom);
        output.TransferredTo = input.TransferredTo?.Map<SR>(mapper).ToObservableHashSet();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        // WorkTickets is the last member set; adding a member to SR_DTO needs a matching line here
        // and in the reverse overload, or it stays unset.
        output.WorkTickets = input.WorkTickets?.Map<WT>(mapper).ToObservableHashSet();

        // Returns the same instance that was passed in as output, so callers may use either the
        // argument or the return value.
        return output;
    }

    /// <summary>
    /// Copies an SR entity onto the base transfer shape; ObservableHashSet collections become
    /// arrays.
    /// </summary>
    internal static SR_DTO Map(SR input, SR_DTO output, IMapper mapper)
    {
        // Identity fields are set first, matching the order of the opposite direction.
        EntityWithIdMapper.Map(input, output, mapper);
        output.Activities = input.Activities?.Map<Activity_DTO>(mapper).ToArray();
        output.ActualStart = input.ActualStart;
        output.AllTasks = input.AllTasks;
        output.AllUpdates = input.AllUpdates?.Map<ImmsEntityUpdate_DTO>(mapper).ToArray();
        output.Assigned = input.Assigned?.Map<SRAssignee_DTO>(mapper).ToArray();
        output.BenchmarkTimes = input.BenchmarkTimes?.Map<BenchmarkTime_DTO>(mapper).ToArray();
        output.BillOfMaterial = mapper.Map<BillOfMaterial_DTO>(input.BillOfMaterial);
        output.Budget = mapper.Map<ServiceBudget_DTO>(input.Budget);
        output.Category = mapper.Map<SRCategory_DTO>(input.Category);
        output.Cause = mapper.Map<ProblemCause_DTO>(input.Cause);
        // Here the charge summary is built from the source only, with no destination argument,
        // unlike the opposite direction.
        output.ChargeSummary = mapper.Map<ChargeSummary_DTO>(input.ChargeSummary);
        // The six typed attribute sets are written to six separate DTO arrays, and
        // CustomFieldValues is not assigned by this overload, so the combined list and the split
        // lists can disagree on the DTO.
        output.ChoiceFields = input.ChoiceFields?.Map<SRAttributeChoice_DTO>(mapper).ToArray();
        output.Closed = input.Closed;
        output.CompletedTasks = input.CompletedTasks;
        output.CompletedTasksPercent = input.CompletedTasksPercent;
        output.CompletedTimePercent = input.CompletedTimePercent;
        output.Contract = mapper.Map<Contract_DTO>(input.Contract);
        output.Created = input.Created;
        output.Cpi = input.Cpi;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.CreatedFromField = mapper.Map<WorkFormAttributeDefinition_DTO>(input.CreatedFromField);
        output.CreatedFromTask = mapper.Map<ImmsTask_DTO>(input.CreatedFromTask);
        output.Description = input.Description;
        output.Device = mapper.Map<Device_DTO>(input.Device);
        output.Devices = input.Devices?.Map<DeviceIssue_DTO>(mapper).ToArray();
        output.DoubleFields = input.DoubleFields?.Map<SRAttributeDouble_DTO>(mapper).ToArray();
        output.DrawingPin = mapper.Map<DrawingPin_DTO>(input.DrawingPin);
        output.DueDate = input.DueDate;
        output.DueDateAutoAssigned = input.DueDateAutoAssigned;
        output.EarnedMinutes = input.EarnedMinutes;
        // Prices are converted with Map<Price_DTO> from the source only, the counterpart of the
        // two-argument calls in the opposite direction.
        output.EstimatedCost = mapper.Map<Price_DTO>(input.EstimatedCost);
        output.EstimatedMinutes = input.EstimatedMinutes;
        output.EstimateFile = mapper.Map<FileMetaData_DTO>(input.EstimateFile);
        output.ExternalNumber = input.ExternalNumber;
        output.FileFields = input.FileFields?.Map<SRAttributeFile_DTO>(mapper).ToArray();
        output.FromLinks = input.FromLinks?.Map<SRLink_DTO>(mapper).ToArray();
        output.GroupingEntityBuildId = input.GroupingEntityBuildId;
        output.InitialCause = mapper.Map<ProblemCause_DTO>(input.InitialCause);
        output.InitialDeviceIssues = input.InitialDeviceIssues?.Map<InitialDeviceIssue_DTO>(mapper).ToArray();
        output.InitialEstimatedCost = mapper.Map<Price_DTO>(input.InitialEstimatedCost);
        output.InitialSymptoms = input.InitialSymptoms?.Map<SRInitialSymptom_DTO>(mapper).ToArray();
        output.JobNumber = mapper.Map<JobNumber_DTO>(input.JobNumber);
        output.LastModified = input.LastModified;
        output.LastStateChange = input.LastStateChange;
        output.LastStateUpdate = mapper.Map<SRStateUpdateRecord_DTO>(input.LastStateUpdate);
        output.LastTaskCompleted = input.LastTaskCompleted;
        output.LastUpdate = mapper.Map<SRUpdate_DTO>(input.LastUpdate);
        output.LastUpdateComment = input.LastUpdateComment;
        output.Location = mapper.Map<Location_DTO>(input.Location);
        output.LongFields = input.LongFields?.Map<SRAttributeLong_DTO>(mapper).ToArray();
        output.Name = input.Name;
        output.Number = input.Number;
        output.OccurrenceDate = input.OccurrenceDate;
        output.Origin = input.Origin;
        output.OverBudget = input.OverBudget;
        output.PlannedStart = input.PlannedStart;
        output.PmRule = mapper.Map<PMRule_DTO>(input.PmRule);
        output.Priority = mapper.Map<Priority_DTO>(input.Priority);
        output.RemainingMinutes = input.RemainingMinutes;
        output.ReportedOn = input.ReportedOn;
        output.Resolution = mapper.Map<Resolution_DTO>(input.Resolution);
        output.SourceRule = mapper.Map<SRTaskRule_DTO>(input.SourceRule);
        output.SourceRuleGroupingEntityId = input.SourceRuleGroupingEntityId;
        output.SourceRuleLocationType = mapper.Map<LocationType_DTO>(input.SourceRuleLocationType);
        output.State = mapper.Map<SRState_DTO>(input.State);
        output.StateReason = mapper.Map<SRStateReason_DTO>(input.StateReason);
        output.StateUpdateRecords = input.StateUpdateRecords?.Map<SRStateUpdateRecord_DTO>(mapper).ToArray();
        output.StringFields = input.StringFields?.Map<SRAttributeString_DTO>(mapper).ToArray();
        output.Subscriptions = input.Subscriptions?.Map<SRSubscription_DTO>(mapper).ToArray();
        output.Symptoms = input.Symptoms?.Map<SRSymptom_DTO>(mapper).ToArray();
        output.Tasks = input.Tasks?.Map<ImmsTask_DTO>(mapper).ToArray();
        output.TimeFields = input.TimeFields?.Map<SRAttributeDatetime_DTO>(mapper).ToArray();
        output.ToLinks = input.ToLinks?.Map<SRLink_DTO>(mapper).ToArray();
        output.TotalActivityMinutes = input.TotalActivityMinutes;
        output.TotalBillableLaborMinutes = input.TotalBillableLaborMinutes;
        // TransferredFrom and TransferredTo are converted through the mapper, matching how the
        // entity side handles them.
        output.TransferredFrom = mapper.Map<SR_DTO>(input.TransferredFrom);
        output.TransferredTo = input.TransferredTo?.Map<SR_DTO>(mapper).ToArray();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        output.WorkTickets = input.WorkTickets?.Map<WT_DTO>(mapper).ToArray();

        // The filled output is returned so that the SR_MDTO overload can add its extra members
        // after this call.
        return output;
    }
}

/*
 * Holds the helper predicates and projections used to build the device bulk-action model, plus a
 * cached loader of device state update records. The predicates only test membership in id sets or
 * lookups supplied by the caller, so those collections must be filled before filtering begins. The
 * loader runs one query per chunk of DeviceIds and gathers the results into a single list.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

public sealed partial class GetDeviceBulkActionModelAction: BaseAction, IDataAction<DeviceBulkActionModel>
{
    #region Helper methods
    /// <summary>
    /// ItemCount becomes 0 and FormType its default value when the template id has no entry;
    /// IsActive holds only when the id is in neither the not-ready set nor the incomplete-preceding
    /// set.
    /// </summary>
    private static BaseBulkActionModel.TaskTemplateModel ToTaskTemplateModel(DeviceTaskTemplate it, Dictionary<long, int> deviceCountByTaskTemplateId, HashSet<long> taskTemplateIdsWithNotReadyTask, HashSet<long> taskTemplateIdsWithIncompletePrecedingTask, Dictionary<long, WorkFormType> taskTemplateFormTypeDictionary) => new BaseBulkActionModel.TaskTemplateModel()
        {
            Id = it.Id,
            Name = it.Name,
            ItemCount = deviceCountByTaskTemplateId.GetValueOrDefault(it.Id),
            IsActive = !taskTemplateIdsWithNotReadyTask.Contains(it.Id) && !taskTemplateIdsWithIncompletePrecedingTask.Contains(it.Id),
            FormType = taskTemplateFormTypeDictionary.GetValueOrDefault(it.Id),
        };

    /// <summary>
    /// Templates known only as references (without their full record) are not offered.
    /// </summary>
    private static bool IsValidTaskTemplate(DeviceTaskTemplate it) => it.HasFullRecordData();

    /// <summary>
    /// A task without its template cannot be matched to one, so it is left out.
    /// </summary>
    private static bool IsValidTask(DeviceTask it) => it.TaskTemplate != null;

    /// <summary>
    /// Contract is dereferenced directly, so it must be loaded on every template passed here.
    /// </summary>
    private static bool IsInDeviceContracts(DeviceTaskTemplate it, HashSet<long> deviceContractIds) => deviceContractIds.Contains(it.Contract.Id);

    private static bool IsInDeviceContracts(DeviceTaskSetTemplate it, HashSet<long> deviceContractIds) => deviceContractIds.Contains(it.Contract.Id);

    /// <summary>
    /// Both the task's template and its task set's template must be present and in their sets; any
    /// missing link yields false instead of throwing.
    /// </summary>
    private static bool IsDeviceTemplateTask(DeviceTask it, HashSet<long> deviceTaskTemplateIds, HashSet<long> deviceTaskSetTemplateIds) =>
        it.TaskTemplate != null && deviceTaskTemplateIds.Contains(it.TaskTemplate.Id)
        && it.TaskSet?.TaskSetTemplate != null && deviceTaskSetTemplateIds.Contains(it.TaskSet.TaskSetTemplate.Id);

    /// <summary>
    /// All three conditions must hold: the set template belongs to the device, an active rule
    /// covers the device's type, and an active rule names this device. A missing lookup key gives
    /// an empty sequence, so Any returns false.
    /// </summary>
    private static bool HasActiveTaskRules(DeviceTaskSetTemplate it, Device device, HashSet<long> deviceTaskSetTemplateIds, ILookup<long?, SRTaskRuleDeviceTypeTaskSetTemplate> taskRuleDeviceTypeTaskSetTemplatesByTaskSetTemplateId, ILookup<long?, SRTaskRuleDeviceTaskSetTemplate> taskRuleDeviceTaskSetTemplatesByTaskSetTemplateId) =>
        deviceTaskSetTemplateIds.Contains(it.Id)
            && taskRuleDeviceTypeTaskSetTemplatesByTaskSetTemplateId[it.Id].Any(typeTaskSetTemplate => typeTaskSetTemplate.SrTaskRuleDeviceType?.DeviceTypeId == device.TypeId && typeTaskSetTemplate.SrTaskRuleDeviceType?.SrTaskRule?.Status == SRRuleStatus.Active)
            && taskRuleDeviceTaskSetTemplatesByTaskSetTemplateId[it.Id].Any(typeTaskSetTemplate => typeTaskSetTemplate.SrTaskRuleDevice?.DeviceId == device.Id && typeTaskSetTemplate.SrTaskRuleDevice?.SrTaskRule?.Status == SRRuleStatus.Active);

    /// <summary>
    /// The lookup indexer returns an empty sequence, not null, for a template with no links.
    /// </summary>
    private static IEnumerable<TaskSetEntityStateTaskTemplateLink> GetLinks(long id, ILookup<long?, TaskSetEntityStateTaskTemplateLink> linksByTaskTemplateId) => linksByTaskTemplateId[id];

    /// <summary>
    /// Non-optional links never match, whatever their task set template.
    /// </summary>
    private static bool IsOptionalValidatedLink(TaskSetEntityStateTaskTemplateLink it, HashSet<long> deviceTaskRuleValidatedTaskSetTemplateIds) =>
        it.Optional && deviceTaskRuleValidatedTaskSetTemplateIds.Contains(it.TaskSetEntityState.TaskSetTemplate.Id);

    private static bool HasExistingTask(TaskSetEntityStateTaskTemplateLink it, HashSet<long> deviceExistingTaskTemplateIds) => deviceExistingTaskTemplateIds.Contains(it.TaskTemplate.Id);

    private static bool IsIncomplete(DeviceTaskTemplate it, HashSet<long> deviceIncompleteTaskTemplateIds) => deviceIncompleteTaskTemplateIds.Contains(it.Id);

    /// <summary>
    /// Read-only attributes are excluded even when the device has them.
    /// </summary>
    private static bool IsEditableDeviceAttribute(EavAttribute attribute, FieldBehavior behavior, HashSet<long> deviceAttributeIds) =>
        behavior != FieldBehavior.ReadOnly && deviceAttributeIds.Contains(attribute.Id);

    private static bool TargetsTaskState(DeviceMachineTransition it, List<long> taskStateIds) => taskStateIds.Contains(it.Target.Id);

    /// <summary>
    /// Membership uses TaskTemplate's own equality, which is reference equality unless the type
    /// overrides it.
    /// </summary>
    private static bool HasPreconditionTemplate(DeviceTask it, HashSet<TaskTemplate> preconditionTaskTemplates) => preconditionTaskTemplates.Contains(it.TaskTemplate);

    private async Task<List<DeviceStateUpdateRecord>> GetDeviceStateUpdateRecords(ICacheEntry entry, DbContext dc, CancellationToken ct)
    {
        entry.WithProlongedExpiration();

        var records = new List<DeviceStateUpdateRecord>();

        // Device ids are queried chunk by chunk and each chunk's rows appended, so no single query
        // carries the whole id list.
        foreach (var deviceIdChunk in SqliteParameterChunker.Chunk(DeviceIds, 0))
        {
            // Cancellation is checked between chunks, and records already gathered are dropped
            // when the exception propagates.
            ct.ThrowIfCancellationRequested();

            // Keeps rows for devices in this chunk that are neither undone nor undone by another
            // record and that have a transition target. The rows are untracked, yet within a query
            // repeated entities resolve to one instance.
            records.AddRange(await dc.Set<DeviceStateUpdateRecord>()
                .Include(it => it.Transition.Target)
                .Include(it => it.State)
                .Where(it => it.DeviceId.HasValue && deviceIdChunk.Contains(it.DeviceId.Value) && !it.Undone && it.UndoneRecord == null && it.Transition.Target != null)
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct));
        }

        return records;
    }
    #endregion
}

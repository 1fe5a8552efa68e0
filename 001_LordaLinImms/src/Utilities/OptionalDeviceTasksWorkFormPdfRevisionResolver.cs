/*
 * Finds the work form PDF revision ids to offer for optional, repeating device task templates in a
 * set of contracts, and returns an empty set as soon as any stage finds nothing. ResolveAsync runs
 * its stages in order: the device types of devices in the contracts, an existence check for task
 * set templates tied to active SR task rules, the optional template ids, and per-template
 * completion counts of existing device tasks; a last query then maps templates to PDF revisions.
 * The private query builders return composable IQueryable values that EF Core folds into those
 * round trips as subqueries, so each stage rebuilds the same filters instead of reusing earlier
 * results. A template contributes its revision only when it has at least one counted device task
 * and all of them are finished.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Utilities;

public sealed class OptionalDeviceTasksWorkFormPdfRevisionResolver
{
    private readonly ILogger logger;
    /// <summary>
    /// Contract ids read by every query in this class; the set is stored as given, not copied.
    /// </summary>
    private readonly ISet<long> contractIds;

    public OptionalDeviceTasksWorkFormPdfRevisionResolver(ISet<long> contractIds)
    {
        logger = Logging.GetLogger<OptionalDeviceTasksWorkFormPdfRevisionResolver>();
        // A null set is rejected here; an empty set is allowed and makes ResolveAsync return an
        // empty result without querying.
        this.contractIds = contractIds ?? throw new ArgumentNullException(nameof(contractIds));
    }

    /// <summary>
    /// Returns distinct work form PDF revision ids, not task template ids. Each stage ends the work
    /// with an empty set when it finds nothing, so later, heavier queries run only when earlier
    /// ones found data. Per-stage times are logged as each stage completes, and the total only on
    /// the path that reaches the end.
    /// </summary>
    public async Task<HashSet<long>> ResolveAsync(DbContext dc, CancellationToken ct = default)
    {
        if (contractIds.Count == 0)
        {
            return new HashSet<long>();
        }

        // totalWatch spans the whole resolution; stepWatch is restarted before each stage so each
        // log line reports only that stage.
        var totalWatch = Stopwatch.StartNew();
        var stepWatch = Stopwatch.StartNew();

        // This set is used only for the empty check below; later stages recompose the device type
        // query inside their own SQL instead of sending these ids back as parameters.
        var deviceTypeIds = await DoGetDeviceTypesForDevicesInContractsAsync(dc, ct);
        logger.LogInformation(
            "{TypeName} resolved device type ids for devices in contract(s). Elapsed: {Elapsed}",
            nameof(OptionalDeviceTasksWorkFormPdfRevisionResolver),
            stepWatch.Elapsed);

        if (deviceTypeIds.Count == 0)
        {
            return new HashSet<long>();
        }

        stepWatch.Restart();
        // AnyAsync asks only whether at least one row exists, an existence check before the
        // optional-template query, which uses the same filters plus the Optional and Repeating
        // flags.
        var hasSrTaskRuleTaskSetTemplates = await GetEligibleSrTaskRuleTaskSetTemplateIds(dc)
            .AnyAsync(ct);
        logger.LogInformation(
            "{TypeName} checked active SR task rules for devices in contract(s). Elapsed: {Elapsed}",
            nameof(OptionalDeviceTasksWorkFormPdfRevisionResolver),
            stepWatch.Elapsed);

        if (!hasSrTaskRuleTaskSetTemplates)
        {
            return new HashSet<long>();
        }

        stepWatch.Restart();
        var optionalTaskTemplateIds = await DoGetOptionalTaskTemplateIdsAsync(dc, ct);
        logger.LogInformation(
            "{TypeName} resolved optional device task templates for devices in contract(s). Elapsed: {Elapsed}",
            nameof(OptionalDeviceTasksWorkFormPdfRevisionResolver),
            stepWatch.Elapsed);

        // No optional templates means no revision can qualify, so the two remaining queries are
        // skipped.
        if (optionalTaskTemplateIds.Count == 0)
        {
            return new HashSet<long>();
        }

        stepWatch.Restart();
        // Counts are keyed by task template id; templates with no matching device task in the
        // contracts are absent from the dictionary, which later counts as not eligible.
        var deviceTaskRecords = await DoGetDeviceTasksForTemplatesAndSetTemplatesAsync(dc, ct);
        logger.LogInformation(
            "{TypeName} resolved device tasks task templates and task set templates in contract(s). Elapsed: {Elapsed}",
            nameof(OptionalDeviceTasksWorkFormPdfRevisionResolver),
            stepWatch.Elapsed);

        stepWatch.Restart();
        var optionalRfiIds = await DoGetOptionalTasksAsync(
            dc,
            deviceTaskRecords,
            optionalTaskTemplateIds,
            ct);
        logger.LogInformation(
            "{TypeName} resolved optional task ids. Elapsed: {Elapsed}",
            nameof(OptionalDeviceTasksWorkFormPdfRevisionResolver),
            stepWatch.Elapsed);

        logger.LogInformation(
            "{TypeName} resolved optional device tasks work form pdf revision ids. Elapsed: {Elapsed}",
            nameof(OptionalDeviceTasksWorkFormPdfRevisionResolver),
            totalWatch.Elapsed);
        return optionalRfiIds;
    }

    /// <summary>
    /// Selects task template ids linked as optional and repeating to a task set entity state whose
    /// task set template is both valid for the contracts' device types and referenced by an active
    /// SR task rule. The join drops links whose entity state fails that filter, and Distinct
    /// collapses a template reached through several states.
    /// </summary>
    private Task<HashSet<long>> DoGetOptionalTaskTemplateIdsAsync(DbContext dc, CancellationToken ct)
    {
        var deviceTypeIds = GetDeviceTypeIdsForDevicesInContracts(dc);
        var validTaskTemplateIds = GetValidDeviceTaskTemplateIds(dc, deviceTypeIds);
        var validTaskSetTemplateIds = GetValidDeviceTaskSetTemplateIds(dc, deviceTypeIds);
        var srTaskRuleTaskSetTemplateIds = GetSrTaskRuleTaskSetTemplateIds(dc, deviceTypeIds);

        return dc.Set<TaskSetEntityStateTaskTemplateLink>()
            .Where(link => link.Optional
                && link.Repeating
                && link.TaskTemplateId.HasValue
                && validTaskTemplateIds.Contains(link.TaskTemplateId.Value)
                && link.TaskSetEntityStateId.HasValue)
            .Join(
                dc.Set<TaskSetEntityStateLink>()
                    .Where(entityState => entityState.TaskSetTemplateId.HasValue
                        && validTaskSetTemplateIds.Contains(entityState.TaskSetTemplateId.Value)
                        && srTaskRuleTaskSetTemplateIds.Contains(entityState.TaskSetTemplateId.Value)),
                link => link.TaskSetEntityStateId!.Value,
                entityState => entityState.Id,
                (link, _) => link.TaskTemplateId!.Value)
            .Distinct()
            .ToHashSetAsync(ct);
    }

    /// <summary>
    /// Builds, per task template, the number of device tasks and how many are still open. A task
    /// counts only if its template is valid, it belongs to a task set whose template is valid, and
    /// its device is in one of the contracts. Open means a null status or any status other than
    /// Completed, UnableToPerform or Approved; for example tasks with statuses Completed, null and
    /// Approved give TaskCount 3 and IncompleteTaskCount 1.
    /// </summary>
    private Task<Dictionary<long, DeviceTaskCompletionSummary>> DoGetDeviceTasksForTemplatesAndSetTemplatesAsync(
        DbContext dc,
        CancellationToken ct)
    {
        var deviceTypeIds = GetDeviceTypeIdsForDevicesInContracts(dc);
        var validTaskTemplateIds = GetValidDeviceTaskTemplateIds(dc, deviceTypeIds);
        var validTaskSetTemplateIds = GetValidDeviceTaskSetTemplateIds(dc, deviceTypeIds);

        return dc.Set<DeviceTask>()
            .Where(deviceTask => deviceTask.TaskTemplateId.HasValue
                && validTaskTemplateIds.Contains(deviceTask.TaskTemplateId.Value)
                && deviceTask.TaskSetId.HasValue
                && deviceTask.DeviceId.HasValue)
            .Join(
                dc.Set<TaskSet>()
                    .Where(taskSet => taskSet.TaskSetTemplateId.HasValue
                        && validTaskSetTemplateIds.Contains(taskSet.TaskSetTemplateId.Value)),
                deviceTask => deviceTask.TaskSetId!.Value,
                taskSet => taskSet.Id,
                (deviceTask, _) => deviceTask)
            .Join(
                dc.Set<DeviceContract>().Where(deviceContract => contractIds.Contains(deviceContract.ContractId)),
                deviceTask => deviceTask.DeviceId!.Value,
                deviceContract => deviceContract.DeviceId,
                (deviceTask, _) => deviceTask)
            .GroupBy(deviceTask => deviceTask.TaskTemplateId!.Value)
            .Select(group => new
            {
                TaskTemplateId = group.Key,
                TaskCount = group.Count(),
                IncompleteTaskCount = group.Count(
                    deviceTask => deviceTask.Status == null
                        || (deviceTask.Status != TaskStatus.Completed
                            && deviceTask.Status != TaskStatus.UnableToPerform
                            && deviceTask.Status != TaskStatus.Approved))
            })
            .ToDictionaryAsync(
                it => it.TaskTemplateId,
                it => new DeviceTaskCompletionSummary(it.TaskCount, it.IncompleteTaskCount),
                ct);
    }

    /// <summary>
    /// Maps each task template linked to an in-scope device type to one PDF revision id or null,
    /// then filters the optional templates by completion.
    /// </summary>
    private async Task<HashSet<long>> DoGetOptionalTasksAsync(
        DbContext dc,
        Dictionary<long, DeviceTaskCompletionSummary> deviceTaskRecords,
        HashSet<long> optionalTaskTemplateIds,
        CancellationToken ct)
    {
        var deviceTypeIds = GetDeviceTypeIdsForDevicesInContracts(dc);
        // When a template has several device type links, only the one with the lowest Id is used,
        // so a template linked through rows 40 and 12 takes its form from row 12. The value is
        // null when that row has no form or its form's current revision is not a
        // WorkFormPDFRevision, even if another link row would yield one.
        var taskTemplateWorkFormPdfRevisionRecords = await dc.Set<DeviceTaskTemplateDeviceType>()
            .Where(taskTemplateDeviceType => taskTemplateDeviceType.DeviceTaskTemplateId.HasValue
                && taskTemplateDeviceType.DeviceTypeId.HasValue
                && deviceTypeIds.Contains(taskTemplateDeviceType.DeviceTypeId.Value))
            .GroupBy(taskTemplateDeviceType => taskTemplateDeviceType.DeviceTaskTemplateId!.Value)
            .Select(grouping => grouping.OrderBy(taskTemplateDeviceType => taskTemplateDeviceType.Id)
                .Select(taskTemplateDeviceType => new
                {
                    TaskTemplateId = taskTemplateDeviceType.DeviceTaskTemplateId!.Value,
                    WorkFormPdfRevisionId = taskTemplateDeviceType.Form != null
                        && taskTemplateDeviceType.Form.Current is WorkFormPDFRevision
                        ? taskTemplateDeviceType.Form.Current.Id
                        : (long?) null
                })
                .First())
            .ToDictionaryAsync(
                it => it.TaskTemplateId,
                it => it.WorkFormPdfRevisionId,
                ct);

        return GetOptionalTaskTemplates(
            optionalTaskTemplateIds,
            taskTemplateWorkFormPdfRevisionRecords,
            deviceTaskRecords);
    }

    /// <summary>
    /// Collects the revision id of each optional template that has finished device tasks and a
    /// non-null revision; the HashSet keeps one copy when two templates share a revision.
    /// </summary>
    private static HashSet<long> GetOptionalTaskTemplates(
        HashSet<long> optionalTaskTemplateIds,
        Dictionary<long, long?> deviceTaskTemplateDeviceTypes,
        Dictionary<long, DeviceTaskCompletionSummary> deviceTasks)
    {
        // With no template-to-revision rows no template can contribute, so the loop is skipped.
        if (deviceTaskTemplateDeviceTypes.Count == 0)
        {
            return [];
        }

        var optionalWorkFormPdfRevisionIds = new HashSet<long>();
        foreach (var optionalTaskTemplateId in optionalTaskTemplateIds)
        {
            // All three conditions must hold: a template with finished tasks but a null revision,
            // or with a revision but no counted tasks, adds nothing.
            if (DoCanGetOptionalTasksForTaskTemplate(deviceTasks, optionalTaskTemplateId)
                && deviceTaskTemplateDeviceTypes.TryGetValue(optionalTaskTemplateId, out var workFormPdfRevisionId)
                && workFormPdfRevisionId.HasValue)
            {
                optionalWorkFormPdfRevisionIds.Add(workFormPdfRevisionId.Value);
            }
        }

        return optionalWorkFormPdfRevisionIds;
    }

    /// <summary>
    /// True only when the template has at least one counted device task and none are open; a
    /// template absent from the dictionary returns false. For example a summary of 4 tasks with 0
    /// open passes, while 4 with 1 open fails; a group from the query always has at least one task.
    /// </summary>
    private static bool DoCanGetOptionalTasksForTaskTemplate(
        Dictionary<long, DeviceTaskCompletionSummary> deviceTasks,
        long taskTemplateId)
    {
        return deviceTasks.TryGetValue(taskTemplateId, out var deviceTaskSummary)
            && deviceTaskSummary.TaskCount > 0
            && deviceTaskSummary.IncompleteTaskCount == 0;
    }

    /// <summary>
    /// Template ids linked to at least one in-scope device type whose template row belongs to one
    /// of the contracts; templates with a null ContractId are excluded. The result is an unexecuted
    /// query that callers embed as a subquery.
    /// </summary>
    private IQueryable<long> GetValidDeviceTaskTemplateIds(DbContext dc, IQueryable<long> deviceTypeIds)
    {
        return dc.Set<DeviceTaskTemplateDeviceType>()
            .Where(link => link.DeviceTypeId.HasValue
                && deviceTypeIds.Contains(link.DeviceTypeId.Value)
                && link.DeviceTaskTemplateId.HasValue)
            .Join(
                dc.Set<DeviceTaskTemplate>()
                    .Where(template => template.ContractId.HasValue
                        && contractIds.Contains(template.ContractId.Value)),
                link => link.DeviceTaskTemplateId!.Value,
                template => template.Id,
                (link, _) => link.DeviceTaskTemplateId!.Value)
            .Distinct();
    }

    /// <summary>
    /// Same rule as GetValidDeviceTaskTemplateIds, applied to task set templates and their device
    /// type links.
    /// </summary>
    private IQueryable<long> GetValidDeviceTaskSetTemplateIds(DbContext dc, IQueryable<long> deviceTypeIds)
    {
        return dc.Set<DeviceTaskSetTemplateDeviceType>()
            .Where(link => link.DeviceTypeId.HasValue
                && deviceTypeIds.Contains(link.DeviceTypeId.Value)
                && link.DeviceTaskSetTemplateId.HasValue)
            .Join(
                dc.Set<DeviceTaskSetTemplate>()
                    .Where(template => template.ContractId.HasValue
                        && contractIds.Contains(template.ContractId.Value)),
                link => link.DeviceTaskSetTemplateId!.Value,
                template => template.Id,
                (link, _) => link.DeviceTaskSetTemplateId!.Value)
            .Distinct();
    }

    /// <summary>
    /// Runs the device type query once, producing the set ResolveAsync uses for its early exit.
    /// </summary>
    private Task<HashSet<long>> DoGetDeviceTypesForDevicesInContractsAsync(
        DbContext dc,
        CancellationToken ct)
    {
        return GetDeviceTypeIdsForDevicesInContracts(dc)
            .ToHashSetAsync(ct);
    }

    /// <summary>
    /// Distinct type ids of devices assigned to any of the contracts; devices without a type are
    /// dropped by the inner filter, and a device in several contracts yields its type once.
    /// </summary>
    private IQueryable<long> GetDeviceTypeIdsForDevicesInContracts(DbContext dc)
    {
        return dc.Set<DeviceContract>()
            .Where(it => contractIds.Contains(it.ContractId))
            .Join(
                dc.Set<Device>().Where(device => device.TypeId.HasValue),
                deviceContract => deviceContract.DeviceId,
                device => device.Id,
                (deviceContract, device) => device.TypeId!.Value)
            .Distinct();
    }

    /// <summary>
    /// Total and open device task counts for one task template, as produced by the grouping query.
    /// </summary>
    private sealed record DeviceTaskCompletionSummary(int TaskCount, int IncompleteTaskCount);

    /// <summary>
    /// Task set template ids referenced by active SR task rules through either a rule's device
    /// types or a rule's individual devices; Union merges both paths and removes duplicates.
    /// </summary>
    private static IQueryable<long> GetSrTaskRuleTaskSetTemplateIds(
        DbContext dc,
        IQueryable<long> deviceTypeIds)
    {
        return GetSrTaskRuleDeviceTypeTaskSetTemplateIds(dc, deviceTypeIds)
            .Union(GetSrTaskRuleDeviceTaskSetTemplateIds(dc, deviceTypeIds));
    }

    /// <summary>
    /// Device-type path: the rule's device type row must name one of the in-scope types, and the
    /// owning rule must have Active status.
    /// </summary>
    private static IQueryable<long> GetSrTaskRuleDeviceTypeTaskSetTemplateIds(
        DbContext dc,
        IQueryable<long> deviceTypeIds)
    {
        return dc.Set<SRTaskRuleDeviceTypeTaskSetTemplate>()
            .Where(it => it.TaskSetTemplateId.HasValue)
            .Join(
                dc.Set<SRTaskRuleDeviceType>()
                    .Where(it => it.DeviceTypeId.HasValue && deviceTypeIds.Contains(it.DeviceTypeId.Value)),
                srDeviceTypeTaskSetTemplate => srDeviceTypeTaskSetTemplate.SrTaskRuleDeviceTypeId,
                srDeviceType => srDeviceType.Id,
                (srDeviceTypeTaskSetTemplate, srDeviceType) => new
                {
                    srDeviceTypeTaskSetTemplate,
                    srDeviceType
                })
            .Join(
                dc.Set<SRTaskRule>()
                    .Where(rule => rule.Status == SRRuleStatus.Active),
                record => record.srDeviceType.SrTaskRuleId,
                rule => rule.Id,
                (record, _) => record.srDeviceTypeTaskSetTemplate.TaskSetTemplateId!.Value)
            .Distinct();
    }

    /// <summary>
    /// Device path: the rule's device is matched by its type against the in-scope types, not by
    /// contract membership, so a device outside the contracts still qualifies when it shares a type
    /// with one inside them; the rule must be Active.
    /// </summary>
    private static IQueryable<long> GetSrTaskRuleDeviceTaskSetTemplateIds(
        DbContext dc,
        IQueryable<long> deviceTypeIds)
    {
        return dc.Set<SRTaskRuleDeviceTaskSetTemplate>()
            .Where(it => it.TaskSetTemplateId.HasValue)
            .Join(
                dc.Set<SRTaskRuleDevice>(),
                srRuleDeviceTaskSetTemplate => srRuleDeviceTaskSetTemplate.SrTaskRuleDeviceId,
                srRuleDevice => srRuleDevice.Id,
                (srRuleDeviceTaskSetTemplate, srRuleDevice) => new
                {
                    srRuleDeviceTaskSetTemplate,
                    srRuleDevice
                })
            .Join(
                dc.Set<Device>().Where(device => device.TypeId.HasValue && deviceTypeIds.Contains(device.TypeId.Value)),
                record => record.srRuleDevice.DeviceId,
                device => device.Id,
                (record, _) => record)
            .Join(
                dc.Set<SRTaskRule>()
                    .Where(rule => rule.Status == SRRuleStatus.Active),
                record => record.srRuleDevice.SrTaskRuleId,
                rule => rule.Id,
                (record, _) => record.srRuleDeviceTaskSetTemplate.TaskSetTemplateId!.Value)
            .Distinct();
    }

    /// <summary>
    /// Task set template ids that pass both the validity and SR rule filters and have at least one
    /// entity state linked to a valid task template, ignoring the Optional and Repeating flags;
    /// ResolveAsync only tests whether this is non-empty.
    /// </summary>
    private IQueryable<long> GetEligibleSrTaskRuleTaskSetTemplateIds(DbContext dc)
    {
        var deviceTypeIds = GetDeviceTypeIdsForDevicesInContracts(dc);
        var validTaskTemplateIds = GetValidDeviceTaskTemplateIds(dc, deviceTypeIds);
        var validTaskSetTemplateIds = GetValidDeviceTaskSetTemplateIds(dc, deviceTypeIds);
        var srTaskRuleTaskSetTemplateIds = GetSrTaskRuleTaskSetTemplateIds(dc, deviceTypeIds);

        return dc.Set<TaskSetEntityStateLink>()
            .Where(entityState => entityState.TaskSetTemplateId.HasValue
                && validTaskSetTemplateIds.Contains(entityState.TaskSetTemplateId.Value)
                && srTaskRuleTaskSetTemplateIds.Contains(entityState.TaskSetTemplateId.Value))
            .Join(
                dc.Set<TaskSetEntityStateTaskTemplateLink>()
                    .Where(link => link.TaskTemplateId.HasValue
                        && validTaskTemplateIds.Contains(link.TaskTemplateId.Value)),
                entityState => entityState.Id,
                link => link.TaskSetEntityStateId,
                (entityState, _) => entityState.TaskSetTemplateId!.Value)
            .Distinct();
    }
}

/*
 * Builds a new device task locally from a task template, a task set template and a device, and
 * returns a snapshot with a create action plus the pending entity updates. Execute loads every
 * entity it needs and throws InvalidOperationException as soon as one is missing or lacks a
 * SyncId. It then tracks a new TaskSet and DeviceTask as additions and saves the update records.
 * The subject (SR) comes from cached SR task rules, and IsSubjectAvailableAsync uses the same
 * lookup so callers can check beforehand whether Execute will find a subject.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceTaskLocalAction(IHasUserSession hasUserSession, IFileManager fileManager, IUserLocationService userLocationService)
    : DeviceTaskUpdateLocalAction<DeviceTaskCreate, CreateDeviceTaskSnapshot>(hasUserSession, fileManager, userLocationService) {
    private readonly ILogger logger = Logging.GetLogger<CreateDeviceTaskLocalAction>();
    private const   string   TypeName = nameof(CreateDeviceTaskLocalAction);

    public long DeviceId { get; init; }

    public long TaskTemplateId { get; init; }

    public long TaskSetTemplateId { get; init; }

    /// <summary>
    /// All lookups run before any change is tracked, so a failed lookup throws before anything is
    /// added.
    /// </summary>
    public override async Task<CreateDeviceTaskSnapshot> Execute(DataContext dc, CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(dc);

        var startTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Device types are loaded with their forms' current revisions because GetWorkFormRevision
        // reads them further down.
        var taskTemplate = await dc.Set<DeviceTaskTemplate>()
                                   .Include(it => it.DeviceTypes)
                                   .ThenInclude(it => it.DeviceType)
                                   .Include(it => it.DeviceTypes)
                                   .ThenInclude(it => it.Form)
                                   .ThenInclude(it => it.Current)
                                   .FirstOrDefaultAsync(it => it.Id == TaskTemplateId, ct)
                           ?? throw new InvalidOperationException("taskTemplate");
        var taskSetTemplate = await dc.Set<DeviceTaskSetTemplate>()
                                      .FirstOrDefaultAsync(it => it.Id == TaskSetTemplateId, ct)
                              ?? throw new InvalidOperationException("taskSetTemplate");
        // The set template's SyncId is required because the create action refers to it only by
        // that id, as a reference-only DTO.
        var taskSetTemplateSyncId = taskSetTemplate.SyncId ?? throw new InvalidOperationException("taskSetTemplate.SyncId");
        var device = await dc.Set<Device>()
                             .Include(it => it.Type)
                             .FirstOrDefaultAsync(it => it.Id == DeviceId, ct)
                     ?? throw new InvalidOperationException("device");
        // This fails when the template has no link for the device's type, which stops the task
        // from being created for an unsupported device type.
        var deviceTaskTemplateDeviceType = await dc.Set<DeviceTaskTemplateDeviceType>()
                                                   .Include(it => it.DeviceType)
                                                   .FirstOrDefaultAsync(it => it.DeviceTaskTemplate == taskTemplate && it.DeviceType == device.Type, ct)
                                           ?? throw new InvalidOperationException("deviceTaskTemplateDeviceType");
        // The subject is chosen from the active rules for the template's contract that match the
        // device's type or the device itself.
        var @case = await GetSubjectAsync(dc, taskTemplate.ContractId, device.TypeId, device.Id, ct)
                    ?? throw new InvalidOperationException("@case");
        var caseSyncId = @case.SyncId ?? throw new InvalidOperationException("@case.SyncId");
        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
        var now = DateTime.Now;
        var mapper = new DataMapper();
        // The TaskSet is tracked as an addition before the task, so its update record exists
        // first.
        var ts = TrackChanges(
            EntityUpdateType.Add,
            new TaskSet {
                TaskSetTemplate = taskSetTemplate
            });

        var obj = new DeviceTask();
        var action = UpdateLocalEntity(obj, device, taskTemplate, user, now, mapper);
        // Each call gets a fresh ActionId. SkipDependencies is set and the subject and set
        // template are sent only as sync id references.
        var deviceTaskCreate = new DeviceTaskCreate {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = action,
            Subject = new SR_DTO {
                Id = caseSyncId,
                ReferenceOnly = true
            },
            TaskSetTemplate = new DeviceTaskSetTemplate_DTO {
                Id = taskSetTemplateSyncId,
                ReferenceOnly = true
            }
        };
        // These navigations are set after UpdateLocalEntity has mapped the DTO, so the action
        // carries the subject and set template through its own reference DTOs.
        obj.TaskSet = ts;
        obj.Sr      = @case;
        // Form stays null when no work form revision is found for this device type.
        obj.Form    = taskTemplate.GetWorkFormRevision(deviceTaskTemplateDeviceType)?.Form;
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTimestamp));

        // Updates holds every record tracked during this call, including the TaskSet and the
        // DeviceTask.
        return new CreateDeviceTaskSnapshot {
            Action   = deviceTaskCreate,
            Updates  = UpdateRecords.Values.ToImmutableHashSet(),
            DeviceId = DeviceId
        };
    }

    /// <summary>
    /// Copies name, order, color and description from the template, marks the task Open with a new
    /// Uuid, tracks it as an addition and maps it to the DTO sent in the action.
    /// </summary>
    private DeviceTask_DTO UpdateLocalEntity(
        DeviceTask task, Device device, TaskTemplate taskTemplate, User user, DateTime date, IMapper mapper) {
        task.Uuid   = Guid.NewGuid().ToString();
        task.Name   = taskTemplate.Name;
        task.Created = date;
        task.CreatedBy  = user;
        task.Status = TaskStatus.Open;
        task.Device = device;
        task.TaskTemplate = taskTemplate;
        task.OrderNum = taskTemplate.OrderNum;
        task.Color = taskTemplate.Color;
        task.Description = taskTemplate.Description;
        TrackChanges(EntityUpdateType.Add, task);
        mapper.Reset();

        var output = mapper.Map<DeviceTask_DTO>(task);
        // The mapped device is replaced by a reference-only DTO. A device without a SyncId is sent
        // with id 0.
        output.Device = new Device_DTO { Id = device.SyncId.GetValueOrDefault(), ReferenceOnly = true };

        return output;
    }

    /// <summary>
    /// Returns true exactly when Execute's subject lookup would succeed for these values.
    /// </summary>
    public static async Task<bool> IsSubjectAvailableAsync(DbContext dc, long? contractId, long? deviceTypeId, long? deviceId, CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(dc);

        return await GetSubjectAsync(dc, contractId, deviceTypeId, deviceId, ct) != null;
    }

    /// <summary>
    /// Flattens the SRs of all matching rules. SRs with a SyncId sort first because false orders
    /// before true, then by SyncId, then by Id. For example, SRs with (SyncId null, Id 1), (7, Id
    /// 5) and (3, Id 9) yield the one with SyncId 3.
    /// </summary>
    private static async Task<SR?> GetSubjectAsync(DbContext dc, long? contractId, long? deviceTypeId, long? deviceId, CancellationToken ct = default) {
        var output = from it in await GetSrTaskRulesAsync(dc, contractId, deviceTypeId, deviceId, ct)
                     from jt in it.Srs
                     orderby jt.SyncId == null, jt.SyncId, jt.Id
                     select jt;

        return output.FirstOrDefault();
    }

    private static Task<List<SRTaskRule>> GetSrTaskRulesAsync(DbContext dc, long? contractId, long? deviceTypeId, long? deviceId, CancellationToken ct) {
        // The cache key combines the contract, device type, device and cancellation token, so each
        // distinct combination is queried separately.
        var cacheKey = CacheKey.For(typeof(CreateDeviceTaskLocalAction), nameof(GetSrTaskRulesAsync), contractId, deviceTypeId, deviceId, ct);

        return SessionMemoryCache.Default.GetOrCreateAsync(cacheKey, entry => {
            entry.WithProlongedExpiration();

            // Rules must belong to the contract and be Active. They match when either their device
            // types include the device type or their devices include the device.
            var output = dc.Set<SRTaskRule>().Include(it => it.Srs)
                           .Where(
                               it => it.ContractId == contractId &&
                                     it.Status == SRRuleStatus.Active &&
                                     (it.DeviceTypes.Any(srTaskRuleDeviceType => srTaskRuleDeviceType.DeviceTypeId == deviceTypeId) ||
                                      it.Devices.Any(srTaskRuleDevice => srTaskRuleDevice.DeviceId == deviceId)))
                           .AsNoTrackingWithIdentityResolution();

            return output.ToListAsync(ct);
        })!;
    }
}

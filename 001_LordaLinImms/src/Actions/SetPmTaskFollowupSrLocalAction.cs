/*
 * Sets a follow-up service request on a PM task while offline. The snapshot records CaseId and
 * adds a dependency on that SR entity to the base dependencies. Execute loads the user, task, SR
 * and device, then points the task at the SR. It maps the task and its update record to DTOs and
 * saves the update records. It returns a snapshot wrapping a PMTaskSetFollowupSR action for the
 * server action to send.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;

namespace LordaLin.Imms.Actions;

public sealed class SetPmTaskFollowupSrSnapshot : PmTaskUpdateSnapshot<PMTaskSetFollowupSR>
{
    public long CaseId { get; init; }

    public override string Description => $"PM Task Set Followup SR: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";

    public override ISet<IServerUpdateDependency> GetDependencies()
    {
        // Base dependencies are copied into a set that uses the dependency comparer, so an equal
        // entry is not added twice.
        var deps = new HashSet<IServerUpdateDependency>(base.GetDependencies(), ServerUpdateDependency.EqualityComparer);

        // A CaseId of 0 adds nothing. For CaseId 42 the entry names the SR type with Reference
        // "42", formatted culture-invariantly.
        if (CaseId != 0)
        {
            deps.Add(new ServerUpdateDependency
            {
                Type = ServerUpdateDependencyType.Entity,
                Name = typeof(SR).GetFullName(),
                Reference = CaseId.ToString(System.Globalization.CultureInfo.InvariantCulture),
            });
        }

        return deps;
    }
}

public sealed class SetPmTaskFollowupSrLocalAction
    : PmTaskUpdateLocalAction<PMTaskSetFollowupSR, SetPmTaskFollowupSrSnapshot>
{
    private const string TypeName = nameof(SetPmTaskFollowupSrLocalAction);

    private readonly ILogger logger = Imms.Diagnostics.Logging.GetLogger<SetPmTaskFollowupSrLocalAction>();

    public SetPmTaskFollowupSrLocalAction(IHasUserSession hasUserSession,
        IFileManager fileManager, IUserLocationService userLocationService)
        : base(hasUserSession, fileManager, userLocationService)
    {
    }

    /// <summary>
    /// Must be set before Execute; LoadCaseAsync looks the SR up by this local id, and the snapshot
    /// copies it.
    /// </summary>
    public long CaseId { get; set; }

    public override async Task<SetPmTaskFollowupSrSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

        this.logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Each required record that cannot be found aborts the action with
        // InvalidOperationException before the task is touched.
        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
        var task = await LoadPmTaskAsync(dc, ct) ?? throw new InvalidOperationException("task");
        var @case = await LoadCaseAsync(dc, ct) ?? throw new InvalidOperationException("case");
        var device = await LoadDeviceAsync(dc, task.DeviceId, ct) ?? throw new InvalidOperationException("device");
        var ts = DateTime.Now;
        var entityUpdate = new PMTaskUpdate();
        var mapper = new DataMapper();

        // The task DTO is produced first, then the update record DTO, both from the same mapper.
        var entity = UpdateLocalEntity(task, @case, mapper);

        var entityUpdateDto = await UpdateLocalEntityUpdateAsync(dc, task, device, entityUpdate, user, mapper, ts, ct: ct);

        mapper.Reset();

        // A fresh Guid gives each queued action its own ActionId.
        var taskUpdateAction = new PMTaskSetFollowupSR
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            EntityUpdate = entityUpdateDto
        };

        await SaveUpdateRecordsAsync(dc, ct);

        this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new SetPmTaskFollowupSrSnapshot
        {
            CaseId = CaseId,
            Action = taskUpdateAction,
            Updates = UpdateRecords.Values.ToImmutableHashSet(),
        };
    }

    private Task<SR?> LoadCaseAsync(DbContext dc, CancellationToken ct)
    {
        return dc.Set<SR>().FirstOrDefaultAsync(it => it.Id == CaseId, ct);
    }

    private PMTask_DTO UpdateLocalEntity(PMTask task, SR @case, IMapper mapper)
    {
        // The task is registered with TrackChanges as an update before its FollowupSr is
        // reassigned.
        TrackChanges(EntityUpdateType.Update, task);

        task.FollowupSr = @case;

        mapper.Reset();

        var entity = mapper.Map<PMTask_DTO>(task);

        // The mapped SR is replaced by a reference-only DTO carrying the SR's SyncId. An SR not
        // yet synced gets Id 0, which SetPmTaskFollowupSrServerAction rejects when it commits.
        entity.FollowupSR = new SR_DTO
        {
            Id = @case.SyncId ?? 0,
            ReferenceOnly = true
        };

        return entity;
    }
}

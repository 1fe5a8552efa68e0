/*
 * Recovers from effective-time conflicts raised by queued server jobs that create a device
 * transit. ProcessAsync hands only CreateDeviceTransitServerAction to HandleEffectiveTimeConflict
 * and completes at once for any other action. That handler refreshes the device from the server,
 * moves the pending DeviceUpdate one second past the device's latest effective time, commits the
 * snapshot and saves. It flags the snapshot, and RefreshEntityIfNeededAsync later refreshes the
 * device again only for flagged snapshots. Every refresh also clears session caches and posts a
 * local device edit event.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions.Queue;

public class ServerConflictProcessor
{
    private readonly ILogger logger;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IEventBus eventBus;

    public ServerConflictProcessor(IServiceFactory serviceFactory, INetworkActionExecutor networkActionExecutor, IDataActionExecutor dataActionExecutor)
    {
        this.logger = Logging.GetLogger<ServerConflictProcessor>();
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.eventBus = serviceFactory.GetRequiredService<IEventBus>() ?? throw new ArgumentException(nameof(eventBus));
    }

    public Task ProcessAsync(ServerUpdateJob job, IServerUpdateAction action, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(job);
        ArgumentNullException.ThrowIfNull(action);

        return action switch
        {
            CreateDeviceTransitServerAction a => HandleEffectiveTimeConflict(a, job, ct),
            _ => Task.CompletedTask
        };
    }

    public Task RefreshEntityIfNeededAsync(IServerUpdateAction action, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(action);

        return action switch
        {
            // Only refresh the Device entity when our effective-time conflict recovery actually ran.
            CreateDeviceTransitServerAction { Snapshot.HadConflict: true } a => RefreshDeviceAsync(a.Snapshot.Action.Entity.Id, null, ct),
            _ => Task.CompletedTask
        };
    }

    /// <summary>
    /// Returns false when the snapshot holds no matching DeviceUpdate row or the refresh fails, and
    /// true once the effective time is rewritten; loading, editing and saving all use the one
    /// context handed in by the data action.
    /// </summary>
    private Task<bool> HandleEffectiveTimeConflict(CreateDeviceTransitServerAction action, ServerUpdateJob job, CancellationToken ct)
    {
        return dataActionExecutor.Run<bool>(async (dc, ct) =>
        {
            // The first added or updated DeviceUpdate in the snapshot supplies the id; if no row
            // has that id, the handler stops with false before touching the server.
            var deviceUpdateId = FindEntityId<DeviceUpdate>(action.Snapshot);

            var deviceUpdate = await dc.Set<DeviceUpdate>().FirstOrDefaultAsync(it => it.Id == deviceUpdateId, ct);
            if (deviceUpdate == null)
            {
                return false;
            }

            var deviceSyncId = action.Snapshot.Action.Entity.Id;
            DateTime lastEffectiveTime;

            try
            {
                // The refresh must run before LastUpdate is read so the new time is based on the
                // server's latest state; passing this job's id keeps it out of the refresh's
                // exclusions check.
                await this.RefreshDeviceAsync(deviceSyncId, job.Id, ct);

                // Falls back to the local current time when the device has no LastUpdate or its
                // effective time is null.
                lastEffectiveTime = await dc.Set<Device>()
                    .Where(it => it.Id == deviceUpdate.DeviceId && it.LastUpdate != null)
                    .Select(it => it.LastUpdate.EffectiveTime)
                    .FirstOrDefaultAsync(ct) ?? DateTime.Now;
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Failed to refresh device");
                return false;
            }

            // Example: a latest effective time of 10:00:00 gives 10:00:01, so the new update sorts
            // strictly after it.
            deviceUpdate.EffectiveTime = lastEffectiveTime.Add(TimeSpan.FromSeconds(1));
            // Keeps the queued entity update equal to the tracked row so the request sent to the
            // server carries the same time.
            action.Snapshot.Action.EntityUpdate.EffectiveTime = deviceUpdate.EffectiveTime;
            // This flag is what makes RefreshEntityIfNeededAsync refresh the device after the job.
            action.Snapshot.HadConflict = true;

            await action.Snapshot.Commit(ct);
            await dc.SaveChangesAsync(ct);
            return true;
        }, ct);
    }

    /// <summary>
    /// A null excluded job id yields an empty exclusion set, as in the call from
    /// RefreshEntityIfNeededAsync.
    /// </summary>
    private async Task RefreshDeviceAsync(long deviceSyncId, long? excludedServerUpdateJobId, CancellationToken ct)
    {
        var excludedServerUpdateJobIds = excludedServerUpdateJobId == null
            ? []
            : new HashSet<long> { excludedServerUpdateJobId.Value };

        // A false result from the protected refresh is turned into an exception, which
        // HandleEffectiveTimeConflict catches.
        if (!await this.networkActionExecutor.Run(
                (dc, client, ct) => QueuedDeviceTaskProtection.RefreshProtectedDeviceAsync(
                    dc,
                    client,
                    deviceSyncId,
                    Array.Empty<long>(),
                    excludedServerUpdateJobIds,
                    ct),
                NetworkActionType.NonInteractive,
                ct))
        {
            throw new InvalidOperationException("Device conflict recovery refresh was skipped because related local work is newer.");
        }

        // Caches are cleared after the refresh so later reads see the refreshed device.
        SessionMemoryCache.InvalidateCaches();
        // The event needs the local id, so the sync id is mapped back through the Device table.
        var deviceId = await this.dataActionExecutor.Run<long>((dc, ct) =>
            dc.Set<Device>()
                .Where(it => it.SyncId == deviceSyncId)
                .Select(it => it.Id)
                .FirstOrDefaultAsync(ct), ct);

        await this.eventBus.Post(new UpdatesCreatedEvent([new UpdateActionData(
            deviceId,
            UpdateActionType.Edit,
            UpdateActionObject.Device,
            UpdateActionKind.Local,
            null)]));
    }

    /// <summary>
    /// Skips entries of other update types and returns the id of the first add or update whose
    /// entity type is T or derives from it, or the default when none match.
    /// </summary>
    private static long? FindEntityId<T>(IEntityUpdateSnapshot snapshot)
    {
        return snapshot.Updates
            .Where(it => it.UpdateType is EntityUpdateType.Add or EntityUpdateType.Update && typeof(T).IsAssignableFrom(it.EntityType))
            .Select(it => it.EntityId)
            .FirstOrDefault();
    }
}

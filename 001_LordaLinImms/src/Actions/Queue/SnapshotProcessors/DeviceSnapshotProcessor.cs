/*
 * Decides, per snapshot type, whether a Device snapshot may be queued. Asset remove and select
 * snapshots are accepted without checks. Transit and update snapshots go through the base check,
 * which fails when the local Device row is missing. Otherwise that check accepts when the action's
 * entity id is nonzero or an update is pending for the Device.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue.SnapshotProcessors;

/// <summary>
/// Processor for Device entity snapshots.
/// Handles validation and conflict detection for Device actions.
/// </summary>
public sealed class DeviceSnapshotProcessor : BaseSnapshotProcessor
{
    public DeviceSnapshotProcessor(
         IServerUpdateQueueService queueService,
        IDataActionExecutor dataActionExecutor)
        : base(queueService, dataActionExecutor, typeof(Device))
    {
        // Must run here: the base lookups read this handler map and find nothing until it is set,
        // and an empty map throws.
        SetSnapshotHandlers(BuildSnapshotHandlers());
    }

    protected override string EntityDoesNotExistLocallyErrorMessage => AppResources.DeviceDoesNotExistLocally;

    protected override string EntityCreationFailedOnServerErrorMessage => AppResources.DeviceCreationFailedOnServer;

    protected override Task<bool> EntityExistsLocally(long id, DataContext? dc, CancellationToken ct)
    {
        // Queries the Device set on dc when given, otherwise inside a DataActionExecutor run.
        return EntityExitsLocally<Device>(id, dc, ct);
    }

    private Dictionary<Type, Func<DataContext, IServerUpdateSnapshot, CancellationToken, Task<ServerUpdateSnapshotProcessorResult>>> BuildSnapshotHandlers()
    {
        // Keys are exact runtime types, so any other snapshot type, including a subclass, gets a
        // default result from the base ProcessSnapshot.
        return new Dictionary<Type, Func<DataContext, IServerUpdateSnapshot, CancellationToken, Task<ServerUpdateSnapshotProcessorResult>>>
        {
            [typeof(DeviceAssetRemoveSnapshot)] = async (_, _, _) => await Task.FromResult(new ServerUpdateSnapshotProcessorResult(this.EntityType)),
            [typeof(DeviceAssetSelectSnapshot)] = async (_, _, _) => await Task.FromResult(new ServerUpdateSnapshotProcessorResult(this.EntityType)),
            [typeof(CreateDeviceTransitSnapshot)] = async (dc, snapshot, ct) => await this.ProcessCreateDeviceTransitSnapshot((CreateDeviceTransitSnapshot)snapshot, dc, ct),
            [typeof(CreateDeviceUpdateSnapshot)] = async (dc, snapshot, ct) => await this.ProcessCreateDeviceUpdateSnapshot((CreateDeviceUpdateSnapshot)snapshot, dc, ct),
        };
    }

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateDeviceTransitSnapshot(CreateDeviceTransitSnapshot snapshot, DataContext? dc, CancellationToken ct)
    {
        // The local id comes from snapshot.GetEntityId(typeof(Device)), while Action.Entity.Id is
        // tested as the sync id, where zero falls through to the pending-update check.
        return await this.ProcessSnapshot(
            snapshot,
            (s) => s.Action.Entity.Id,
            dc,
            ct);
    }

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateDeviceUpdateSnapshot(CreateDeviceUpdateSnapshot snapshot, DataContext? dc, CancellationToken ct)
    {
        // Same rule as transit: a local id with no Device row yields a failed result carrying
        // DeviceDoesNotExistLocally.
        return await this.ProcessSnapshot(
            snapshot,
            (s) => s.Action.Entity.Id,
            dc,
            ct);
    }
}

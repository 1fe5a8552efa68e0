using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue.SnapshotProcessors;

/// <summary>
/// Processor for WorkTicket entity snapshots.
/// Handles validation and conflict detection for WorkTicket actions.
/// </summary>
public sealed class WorkTicketSnapshotProcessor : BaseSnapshotProcessor
{
    public WorkTicketSnapshotProcessor(
        IServerUpdateQueueService queueService,
        IDataActionExecutor dataActionExecutor)
        : base(queueService, dataActionExecutor, typeof(WT))
    {
        // Handlers are registered at construction; an empty map would throw.
        SetSnapshotHandlers(BuildSnapshotHandlers());
    }

    protected override string EntityDoesNotExistLocallyErrorMessage => AppResources.WorkTicketDoesNotExistLocally;

    protected override string EntityCreationFailedOnServerErrorMessage => AppResources.WorkTicketCreationFailedOnServer;

    protected override Task<bool> EntityExistsLocally(long id, DataContext? dc, CancellationToken ct)
    {
        return EntityExitsLocally<WT>(id, dc, ct);
    }

    private Dictionary<Type, Func<DataContext, IServerUpdateSnapshot, CancellationToken, Task<ServerUpdateSnapshotProcessorResult>>> BuildSnapshotHandlers()
    {
        return new Dictionary<Type, Func<DataContext, IServerUpdateSnapshot, CancellationToken, Task<ServerUpdateSnapshotProcessorResult>>>
        {
            [typeof(CreateWorkTicketSnapshot)] = async (_, snapshot, _) => await Task.FromResult(new ServerUpdateSnapshotProcessorResult(this.EntityType)),
            [typeof(CreateWorkTicketTransitSnapshot)] = async (dc, snapshot, ct) => await this.ProcessCreateWorkTicketTransitSnapshot((CreateWorkTicketTransitSnapshot)snapshot, dc, ct),
            [typeof(CreateWorkTicketUpdateSnapshot)] = async (dc, snapshot, ct) => await this.ProcessCreateWorkTicketUpdateSnapshot((CreateWorkTicketUpdateSnapshot)snapshot, dc, ct),
            [typeof(CreateWorkTicketFormTaskSnapshot)] = async (dc, snapshot, ct) => await this.ProcessCreateWorkTicketFormTaskSnapshot((CreateWorkTicketFormTaskSnapshot)snapshot, dc, ct),
        };
    }

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateWorkTicketTransitSnapshot(CreateWorkTicketTransitSnapshot snapshot, DataContext? dc, CancellationToken ct)
    {
        return await this.ProcessSnapshot(
           snapshot,
            (s) => s.Action.Entity.Id,
            dc,
            ct);
    }

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateWorkTicketUpdateSnapshot(CreateWorkTicketUpdateSnapshot snapshot, DataContext? dc, CancellationToken ct)
    {
        return await this.ProcessSnapshot(
            snapshot,
            (s) => s.Action.Entity.Id,
            dc,
            ct);
    }

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateWorkTicketFormTaskSnapshot(CreateWorkTicketFormTaskSnapshot snapshot, DataContext? dc, CancellationToken ct)
    {
        // data for snapshot is saved as WT task but the entity is the parent wt. Also, wt might not exist if CreateWorkTicketSnapshot failed
        // typically wt has no local id as it has only been transmitted to server, but the snapshot has a WT id because we have it in entity. If we ever change the FormTaskBuffer implementation, this needs checking!!
        return await this.ProcessSnapshot(
            snapshot,
            snapshot.WorkTicketId,
            (s) => s.Action.Entity.Wt.Id,
            dc,
            ct);
    }
}

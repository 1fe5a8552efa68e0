using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue.SnapshotProcessors;

/// <summary>
/// Processor for Case (SR) entity snapshots.
/// Handles validation and conflict detection for Case actions.
/// </summary>
public sealed class CaseSnapshotProcessor : BaseSnapshotProcessor
{
    public CaseSnapshotProcessor(
         IServerUpdateQueueService queueService,
        IDataActionExecutor dataActionExecutor)
        : base(queueService, dataActionExecutor, typeof(SR))
    {
        // Handlers must be registered here in the constructor; the base class holds none of its
        // own.
        SetSnapshotHandlers(BuildSnapshotHandlers());
    }

    protected override string EntityDoesNotExistLocallyErrorMessage => AppResources.CaseDoesNotExistLocally;

    protected override string EntityCreationFailedOnServerErrorMessage => AppResources.CaseCreationFailedOnServer;

    protected override Task<bool> EntityExistsLocally(long id, DataContext? dc, CancellationToken ct)
    {
        return EntityExitsLocally<SR>(id, dc, ct);
    }

    private Dictionary<Type, Func<DataContext, IServerUpdateSnapshot, CancellationToken, Task<ServerUpdateSnapshotProcessorResult>>> BuildSnapshotHandlers()
    {
        return new Dictionary<Type, Func<DataContext, IServerUpdateSnapshot, CancellationToken, Task<ServerUpdateSnapshotProcessorResult>>>
        {
            [typeof(CreateCaseSnapshot)] = async (_, snapshot, _) => await Task.FromResult(new ServerUpdateSnapshotProcessorResult(this.EntityType)),
            [typeof(CreateCaseTransitSnapshot)] = async (dc, snapshot, ct) => await this.ProcessCreateCaseTransitSnapshot((CreateCaseTransitSnapshot)snapshot, dc, ct),
            [typeof(CreateCaseUpdateSnapshot)] = async (dc, snapshot, ct) => await this.ProcessCreateCaseUpdateSnapshot((CreateCaseUpdateSnapshot)snapshot, dc, ct),
            [typeof(EditCaseSnapshot)] = async (dc, snapshot, ct) => await this.ProcessEditCaseSnapshot((EditCaseSnapshot)snapshot, dc, ct),
            [typeof(CreateCaseFormTaskSnapshot)] = async (dc, snapshot, ct) => await this.ProcessCreateCaseFormTaskServerSnapshot((CreateCaseFormTaskSnapshot)snapshot, dc, ct),
        };
    }

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateCaseTransitSnapshot(CreateCaseTransitSnapshot snapshot, DataContext? dc, CancellationToken ct)
    {
        // The action entity's id is used for the server-identity check; the local existence check
        // uses the id carried by the snapshot.
        return await this.ProcessSnapshot(
            snapshot,
            (s) => s.Action.Entity.Id,
            dc,
            ct);
    }

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessEditCaseSnapshot(EditCaseSnapshot snapshot, DataContext? dc, CancellationToken ct)
    {
        return await this.ProcessSnapshot(
            snapshot,
            (s) => s.Action.Entity.Id,
            dc,
            ct);
    }

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateCaseUpdateSnapshot(CreateCaseUpdateSnapshot snapshot, DataContext? dc, CancellationToken ct)
    {
        return await this.ProcessSnapshot(
            snapshot,
            (s) => s.Action.Entity.Id,
            dc,
            ct);
    }

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateCaseFormTaskServerSnapshot(CreateCaseFormTaskSnapshot snapshot, DataContext? dc, CancellationToken ct)
    {
        // data for snapshot is saved as case task but the entity is the parent sr. Also, case might not exist if CreateCaseSnapshot failed
        // typically case has no local id as it has only been transmitted to server, but the snapshot has a case id because we have it in entity. If we ever change the FormTaskBuffer implementation, this needs checking!!
        return await this.ProcessSnapshot(
            snapshot,
            snapshot.CaseId,
            (s) => s.Action.Entity.Sr.Id,
            dc,
            ct);
    }
}

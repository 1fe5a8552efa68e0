/*
 * Base for server-side material usage edits. PersistServerResultAsync reloads the local row in a
 * transaction, with LoadEntityAsync, and stamps it with the server's DTO through
 * ProcessResultEntityAsync. Rollback reports the undone change on the event bus. The row id always
 * comes from the snapshot via GetEntityId keyed by the MaterialUsage type.
 */
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public abstract class MaterialUsageUpdateServerAction<TServerAction, TSnapshot>
    : EntityUpdateServerAction<TSnapshot>
    where TServerAction : EntityEditAction<MaterialUsage_DTO>
    where TSnapshot : MaterialUsageUpdateSnapshot<TServerAction>
{
    protected MaterialUsageUpdateServerAction(
        IFileManager fileManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor)
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
    }

    protected Task<MaterialUsage> LoadEntityAsync(DataContext dc, CancellationToken ct)
    {
        long id = Snapshot.GetEntityId(typeof(MaterialUsage));

        // SingleAsync throws when no row or more than one row has this id, so a record deleted
        // locally in the meantime fails the persist step.
        return dc.Set<MaterialUsage>()
            .Include(it => it.Model)
            .Include(it => it.Update.Sr)
            .Include(it => it.Update.Wt)
            .SingleAsync(it => it.Id == id, ct);
    }

    protected void ProcessResultEntityAsync(MaterialUsage materialUsage,
        MaterialUsage_DTO materialUsageDto)
    {
        // Only identity, sync state and descriptive fields come from the server; Uom, cost,
        // resource amount and the model link keep their local values.
        materialUsage.SyncId = materialUsageDto.Id;
        materialUsage.SyncStatus = DataSyncStatus.Synchronized;
        materialUsage.CustomModel = materialUsageDto.CustomModel;
        materialUsage.Name = materialUsageDto.Name;
        materialUsage.Disabled = materialUsageDto.Disabled;
        materialUsage.Description = materialUsageDto.Description;
    }

    protected async Task PersistServerResultAsync(
        DataContext dc,
        HttpResult<MobileListResult<MaterialUsage_DTO>> result,
        CancellationToken ct)
    {
        await using var tx = await dc.BeginTransactionAsync(ct);

        // Clearing the tracker drops entities already tracked by this context, so the load below
        // reads the current database row rather than a stale instance.
        dc.ChangeTracker.Clear();

        var materialUsage = await LoadEntityAsync(dc, ct);

        // Single requires exactly one DTO in the response; an empty or multi-item list throws
        // before anything is saved.
        ProcessResultEntityAsync(materialUsage, result.Content.Data.Single());

        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        await base.Rollback(dc, discarding, ct);

        // With a snapshot, listeners learn that the entity with its real id was edited; without
        // one, a Delete with id 0 is posted.
        if (Snapshot != null)
        {
            await this.EventBus.Post(
                new UpdatesCreatedEvent(ImmutableList.Create(
                    new UpdateActionData(Snapshot.GetEntityId(typeof(MaterialUsage)),
                        UpdateActionType.Edit, UpdateActionObject.MaterialUsage, UpdateActionKind.Local))));
        }
        else
        {
            await this.EventBus.Post(
                new UpdatesCreatedEvent(ImmutableList.Create(
                    new UpdateActionData(0L,
                        UpdateActionType.Delete, UpdateActionObject.MaterialUsage, UpdateActionKind.Local))));
        }
    }
}

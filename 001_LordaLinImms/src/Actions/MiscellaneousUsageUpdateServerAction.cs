/*
 * Base for server-side miscellaneous usage edits. PersistServerResultAsync reloads the local row
 * inside a transaction and stamps it with the server's returned DTO. Rollback tells event bus
 * listeners whether an edit or a deletion was undone. The row id always comes from the snapshot
 * through GetEntityId keyed by the MiscellaneousUsage type.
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

public abstract class MiscellaneousUsageUpdateServerAction<TServerAction, TSnapshot>
    : EntityUpdateServerAction<TSnapshot>
    where TServerAction : EntityEditAction<MiscellaneousUsage_DTO>
    where TSnapshot : MiscellaneousUsageUpdateSnapshot<TServerAction>
{
    protected MiscellaneousUsageUpdateServerAction(
        IFileManager fileManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor)
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
    }

    protected Task<MiscellaneousUsage> LoadEntityAsync(DataContext dc, CancellationToken ct)
    {
        long id = Snapshot.GetEntityId(typeof(MiscellaneousUsage));

        // SingleAsync throws if the row is gone or duplicated; unlike the material variant, no
        // Model navigation is loaded.
        return dc.Set<MiscellaneousUsage>()
            .Include(it => it.Update.Sr)
            .Include(it => it.Update.Wt)
            .SingleAsync(it => it.Id == id, ct);
    }

    protected void ProcessResultEntityAsync(MiscellaneousUsage miscellaneousUsage,
        MiscellaneousUsage_DTO miscellaneousUsageDto)
    {
        // SyncId takes the server id and the row is marked Synchronized; cost, unit and amounts
        // stay as edited locally.
        miscellaneousUsage.SyncId = miscellaneousUsageDto.Id;
        miscellaneousUsage.SyncStatus = DataSyncStatus.Synchronized;
        miscellaneousUsage.CustomModel = miscellaneousUsageDto.CustomModel;
        miscellaneousUsage.Name = miscellaneousUsageDto.Name;
        miscellaneousUsage.Disabled = miscellaneousUsageDto.Disabled;
        miscellaneousUsage.Description = miscellaneousUsageDto.Description;
    }

    protected async Task PersistServerResultAsync(
        DataContext dc,
        HttpResult<MobileListResult<MiscellaneousUsage_DTO>> result,
        CancellationToken ct)
    {
        await using var tx = await dc.BeginTransactionAsync(ct);

        // Tracked instances are dropped, so the reload reads the database and not entities left
        // from earlier work on this context.
        dc.ChangeTracker.Clear();

        var miscellaneousUsage = await LoadEntityAsync(dc, ct);

        // The server list must hold exactly one item, or Single throws and the transaction is
        // never committed.
        ProcessResultEntityAsync(miscellaneousUsage, result.Content.Data.Single());

        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        await base.Rollback(dc, discarding, ct);

        // The pattern match is false for a null snapshot and for any other snapshot type, and both
        // cases fall to the Delete branch. Only a MiscellaneousUsageEdit snapshot posts an Edit
        // carrying the real entity id.
        if (Snapshot is MiscellaneousUsageUpdateSnapshot<MiscellaneousUsageEdit>)
        {
            await this.EventBus.Post(
                new UpdatesCreatedEvent(ImmutableList.Create(
                    new UpdateActionData(Snapshot.GetEntityId(typeof(MiscellaneousUsage)),
                        UpdateActionType.Edit, UpdateActionObject.MiscellaneousUsage, UpdateActionKind.Local))));
        }
        else
        {
            await this.EventBus.Post(
                new UpdatesCreatedEvent(ImmutableList.Create(
                    new UpdateActionData(0L,
                        UpdateActionType.Delete, UpdateActionObject.MiscellaneousUsage, UpdateActionKind.Local))));
        }
    }
}

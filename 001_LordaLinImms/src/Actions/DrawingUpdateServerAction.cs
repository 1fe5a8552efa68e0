/*
 * Base for server actions that send a drawing update snapshot. Subclasses load the local drawing
 * that the snapshot names, then record the server's reply on it through ProcessResultEntity.
 * Rollback first undoes the update through the base class. It then posts a local
 * UpdatesCreatedEvent: an edit snapshot reports the drawing's ID, and any other snapshot reports a
 * delete with ID 0.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public abstract class DrawingUpdateServerAction<TSnapshot> : EntityUpdateServerAction<TSnapshot>
    where TSnapshot : DrawingUpdateSnapshot
{
    protected DrawingUpdateServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
    }

    protected Task<Drawing> LoadEntityAsync(DbContext dc, CancellationToken ct)
    {
        var drawingId = Snapshot.GetEntityId(typeof(Drawing));
        // SingleAsync throws when the snapshot's drawing ID matches no row.
        return dc.Set<Drawing>()
            .Include(it => it.Location)
            .SingleAsync(it => it.Id == drawingId, ct);
    }

    protected void ProcessResultEntity(Drawing drawing, Drawing_PDTO drawingPdto)
    {
        // Only the tracked entity changes here; the caller still has to call SaveChangesAsync to
        // store it.
        drawing.SyncId = drawingPdto.Id;
        drawing.SyncStatus = DataSyncStatus.Synchronized;
    }

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        await base.Rollback(dc, discarding, ct);

        if (Snapshot is EditDrawingSnapshot)
        {
            await EventBus.Post(new UpdatesCreatedEvent(
                new UpdateActionData(Snapshot.GetEntityId(typeof(Drawing)),
                    UpdateActionType.Edit, UpdateActionObject.Drawing, UpdateActionKind.Local)));
        }
        else
        {
            await EventBus.Post(new UpdatesCreatedEvent(
                new UpdateActionData(0, UpdateActionType.Delete, UpdateActionObject.Drawing, UpdateActionKind.Local)));
        }
    }
}

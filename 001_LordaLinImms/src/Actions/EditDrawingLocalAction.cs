/*
 * Moves an already-synced drawing to another location and builds the matching server edit. Execute
 * checks the IDs, tracks the drawing as updated, and swaps in the location. It then saves the
 * change records and returns a snapshot keyed by the drawing's SyncId. That snapshot's DTO carries
 * only the location's SyncId.
 */
using Microsoft.EntityFrameworkCore;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public sealed class EditDrawingLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : DrawingUpdateLocalAction<EditDrawingSnapshot>(hasUserSession, fileManager)
{
    public long LocationId { get; set; }

    public override async Task<EditDrawingSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Zero is treated as "no location chosen" and rejected.
        if (LocationId == 0)
            throw new InvalidOperationException(nameof(LocationId));

        Drawing drawing = await LoadDrawingAsync(dc, ct);
        // The server edit is addressed by the drawing's SyncId, so an unsynced drawing cannot be
        // edited.
        if (drawing.SyncId is not { } drawingSyncId)
            throw new InvalidOperationException("drawing.SyncId");

        TrackChanges(EntityUpdateType.Update, drawing);

        // FirstAsync throws when no location has this ID, so the null check below only guards a
        // missing SyncId.
        drawing.Location = await GetLocationAsync(dc, LocationId, ct);
        if (drawing.Location?.SyncId is null)
            throw new InvalidOperationException("drawing.location.SyncId");

        // Only the location is sent; the server knows the location by its SyncId, not the local
        // ID.
        var drawingEdit = new DrawingCreateEdit_IDTO
        {
            LocationId = drawing.Location.SyncId
        };

        await SaveUpdateRecordsAsync(dc, ct);

        return new EditDrawingSnapshot
        {
            DrawingId = drawingSyncId,
            Action = drawingEdit,
            Updates = UpdateRecords.Values.ToHashSet()
        };
    }

    private static Task<Location> GetLocationAsync(DbContext dc, long locationId, CancellationToken ct)
    {
        return dc.Set<Location>().FirstAsync(it => it.Id == locationId, ct);
    }
}

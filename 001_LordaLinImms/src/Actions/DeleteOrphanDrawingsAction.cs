/*
 * Deletes drawing folders on disk whose ids match no database drawing's SyncId. Ids listed by the
 * drawing manager are compared against a hash set of every non-null Drawing SyncId, and the
 * leftovers are passed back to the manager for removal. Each exit path logs the elapsed time; the
 * run stops early when the disk holds no drawings or none are orphaned.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions;

/// <summary>
/// An action to delete drawing folders in <see cref="Constants.DrawingsFolder"/> that have no corresponding sync
/// identifier. Drawings are file-based, that is why orphan drawings cannot be detected by manipulating
/// <see cref="DataContext"/> alone.
/// </summary>
public class DeleteOrphanDrawingsAction(IDrawingManager drawingManager) : IDataAction
{
    private readonly IDrawingManager drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
    private const string TypeName = nameof(DeleteOrphanDrawingsAction);
    private readonly ILogger logger = Logging.GetLogger<DeleteOrphanDrawingsAction>();

    /// <inheritdoc />
    public async Task Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        var totalStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Checked before any query so that an empty drawings folder skips the database round trip.
        var onDisk = drawingManager.GetExistingDrawingIds();

        if (onDisk.Count == 0)
        {
            logger.LogInformation(
                "{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                StopwatchUtils.GetElapsedTime(totalStartTimestamp));

            return;
        }

        // Drawings without a SyncId are excluded, so a folder is kept only if its id equals some
        // synced drawing's SyncId.
        var dbSyncIds = await dc.Set<Drawing>()
            .Where(d => d.SyncId.HasValue)
            .Select(d => d.SyncId!.Value)
            .ToHashSetAsync(ct);

        // Example: disk ids {5, 7} and database SyncIds {5} give orphanIds [7].
        List<long> orphanIds = [.. onDisk.Where(id => !dbSyncIds.Contains(id))];

        if (orphanIds.Count == 0)
        {
            logger.LogInformation(
                "{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                StopwatchUtils.GetElapsedTime(totalStartTimestamp));

            return;
        }

        logger.LogInformation(
            "{TypeName} number of drawing folders to be deleted. {Length}",
            TypeName,
            orphanIds.Count);

        // Only folders are removed here; no database rows are touched.
        drawingManager.Remove(orphanIds);

        logger.LogInformation(
            "{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(totalStartTimestamp));
    }
}

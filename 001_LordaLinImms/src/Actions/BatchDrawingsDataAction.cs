/*
 * Loads the drawings for the device whose SyncId equals ParentId and for all devices under it. The
 * device's materialized path is used to find the descendant devices. Their ids then select drawing
 * sets.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class BatchDrawingsDataAction(IDrawingManager drawingManager, IDownloadManager downloadManager) : BaseDrawingDataAction(drawingManager, downloadManager)
{
    private const string TypeName = nameof(BatchDrawingsDataAction);

    public long ParentId { get; init; }

    protected override async Task<List<Drawing>> GetDrawingsAsync(DataContext dc, CancellationToken ct)
    {
        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        // ParentId is matched against SyncId, not against the device's Id.
        var parentDevicePath = await dc.Set<Device>()
            .Where(it => it.SyncId == ParentId)
            .Select(it => it.MaterializedPath.Path)
            .FirstOrDefaultAsync(ct);
        // An unknown parent, or one with a blank path, gives an empty list. This early return logs
        // the elapsed time, and the normal return below does not.
        if (string.IsNullOrWhiteSpace(parentDevicePath))
        {
            Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatchStartTimestamp.GetElapsedTime());
            return [];
        }

        var parentDevices = await Device.MaterializedPathChildrenAsync(dc, parentDevicePath, false, ct);
        // Identity resolution makes an entity shared by several drawings load as a single instance
        // even though tracking is off.
        return await dc.Set<DrawingSet>()
            .GetDrawingsForRootDevices(parentDevices.GetIds().ToImmutableHashSet())
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
    }
}

/*
 * Loads stored border colors for a set of device ids, querying in chunks and returning one color
 * per device, taken from that device's row with the lowest Id.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Loads persisted device border colors for the given devices, keeping the earliest stored color per device.
/// </summary>
public sealed class GetDeviceBorderColorListAction : IDataAction<Dictionary<long, int>> {
    public IReadOnlyCollection<long> DeviceIds { get; init; } = Array.Empty<long>();

    public async Task<Dictionary<long, int>> Execute(DataContext dc, CancellationToken ct = default) {
        // Duplicate ids collapse here, and an empty set returns an empty dictionary without
        // touching the database.
        var deviceIds = DeviceIds.ToHashSet();
        if(deviceIds.Count == 0) {
            return new Dictionary<long, int>();
        }

        var rows = new List<DeviceBorderColor>();
        // Each chunk runs as its own query and cancellation is checked before each one.
        foreach(var deviceIdChunk in SqliteParameterChunker.Chunk(deviceIds)) {
            ct.ThrowIfCancellationRequested();
            rows.AddRange(await dc.Set<DeviceBorderColor>()
                .AsNoTracking()
                .Where(it => it.DeviceId.HasValue && deviceIdChunk.Contains(it.DeviceId.Value))
                .ToListAsync(ct));
        }

        // Devices with no stored row are left out of the dictionary.
        return rows
            .Where(it => it.DeviceId.HasValue)
            .GroupBy(it => it.DeviceId!.Value)
            .ToDictionary(it => it.Key, it => GetRetainedBorderColor(it).Color);
    }

    private static DeviceBorderColor GetRetainedBorderColor(IEnumerable<DeviceBorderColor> rows) {
        // Of rows with Id 7 and 3 for one device, row 3's color is kept.
        return rows.OrderBy(it => it.Id).First();
    }
}

using System.Diagnostics;
using System.Globalization;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;
using AppTaskStatus = LordaLin.Imms.Client.TaskStatus;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Provides a centralized service for managing device border color cache operations,
/// including caching device border colors and computing border colors for devices.
/// </summary>
/// <param name="dataActionExecutor">The data action executor used for database operations.</param>
public sealed class DeviceBorderColorCacheManager(IDataActionExecutor dataActionExecutor) : IDeviceBorderColorCacheManager
{
    private readonly ILogger logger = Logging.GetLogger<DeviceBorderColorCacheManager>();
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));

    /// <summary>
    /// Parses and caches device border colors for the specified set of device IDs.
    /// Computes border colors based on task priority and stores them in the cache.
    /// </summary>
    /// <param name="deviceIds">The set of device IDs to parse and cache border colors for.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task ParseAndCacheDeviceBorderColorsAsync(HashSet<long> deviceIds, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(deviceIds);

        var totalWatch = Stopwatch.StartNew();

        await dataActionExecutor.Run(
            async (dc, ct) =>
            {
                // This clears the whole cache table, not just the given devices, so devices
                // outside the set end up with no cached colour.
                await SaveToCacheAsync(dc, deviceIds, clearCache: true, ct: ct);
            },
            ct);

        logger.LogInformation("Device border colors cached. Time elapsed: {Elapsed}", totalWatch.Elapsed);
    }

    /// <summary>
    /// Updates the cache for a specific device.
    /// </summary>
    /// <param name="deviceId">The device ID to update cache for; when null, nothing is updated.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public Task UpdateCacheAsync(long? deviceId, CancellationToken ct)
    {
        // A null device ID completes at once, without opening a transaction.
        if (deviceId.HasValue)
        {
            return dataActionExecutor.Run(
                async (dc, ct) =>
                {
                    await SaveToCacheAsync(dc, [deviceId.Value], clearCache: false, ct: ct);
                },
                ct);
        }
        else
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Gets the ids of the devices that have a cached border color row.
    /// </summary>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The distinct device ids found in the cache.</returns>
    public Task<HashSet<long>> GetPopulatedDeviceIdsAsync(CancellationToken ct) =>
        dataActionExecutor.Run(
            (dc, ct) => dc.Set<DeviceBorderColor>()
                .Where(it => it.DeviceId != null)
                .Select(it => it.DeviceId!.Value)
                .ToHashSetAsync(ct),
            ct);

    /// <summary>
    /// Deletes the cached border color rows of one device. Waits for the delete, as callers use
    /// it between other cache steps.
    /// </summary>
    /// <param name="deviceId">The device ID whose cached color is removed.</param>
    public void ResetDeviceCache(long deviceId) =>
        dataActionExecutor.Run(
            (dc, ct) => dc.Set<DeviceBorderColor>().Where(it => it.DeviceId == deviceId).ExecuteDeleteWithBackoffAsync(ct))
            .GetAwaiter().GetResult();

    /// <summary>
    /// Internal device task border color data structure used for efficient caching operations.
    /// </summary>
    private sealed record DeviceTaskBorderColorData(
        long TaskId,
        long DeviceId,
        int Order,
        long TaskTemplateTypeId);

    private static async Task SaveToCacheAsync(DataContext dc, HashSet<long> deviceIds, bool clearCache = false, CancellationToken ct = default)
    {
        // An empty set returns before any transaction starts, so a full rebuild with no devices
        // also leaves the existing cache untouched.
        if (deviceIds.Count == 0)
        {
            return;
        }

        var tx = await dc.BeginTransactionAsync(ct);
        try
        {
            if (clearCache)
            {
                // Clear all cached border color data to ensure fresh calculations
                await dc.Set<DeviceBorderColor>().ExecuteDeleteWithBackoffAsync(ct);
            }

            // The map is computed after the delete but within the same transaction. It holds only
            // devices that resolve to a non-zero colour.
            var deviceBorderColorMap = await GetDeviceBorderColorMap(dc, deviceIds, ct);

            List<DeviceBorderColor> existingEntries;
            if (clearCache)
            {
                // After a full clear there are no rows to reuse, so every mapped device gets a new
                // row.
                existingEntries = [];
            }
            else
            {
                // Update border colors for specified devices
                // Get all existing cached border colors for these devices
                existingEntries = await GetExistingDeviceBorderColorsAsync(dc, deviceIds, ct);
            }

            // Identify duplicate cache entries.
            // Keep the lowest ID as the canonical row and delete the others.
            var deviceBorderColors = new Dictionary<long, DeviceBorderColor>();
            List<DeviceBorderColor> entriesToDelete = [];
            // Rows without a device ID are left out of grouping, so they are neither updated nor
            // deleted here.
            foreach (var group in existingEntries.Where(it => it.DeviceId is not null).GroupBy(it => it.DeviceId!.Value))
            {
                // The lowest ID wins, so repeated runs keep the same row and only the surplus rows
                // for that device are removed.
                var retainedEntry = group.MinBy(it => it.Id)!;
                deviceBorderColors[group.Key] = retainedEntry;
                entriesToDelete.AddRange(group.Where(it => ReferenceEquals(it, retainedEntry) is false));
            }

            // Also delete cached entries for devices that don't have border colors anymore.
            entriesToDelete.AddRange(deviceBorderColors
                .Where(it => deviceBorderColorMap.ContainsKey(it.Key) is false)
                .Select(it => it.Value));

            // Update cache entries
            var deviceBorderColorsToUpdate = deviceBorderColors
                .Where(it => deviceBorderColorMap.ContainsKey(it.Key))
                .ToDictionary(it => it.Key, it => it.Value);

            var deviceBorderColorsToCreate = new List<DeviceBorderColor>();
            foreach (var item in deviceBorderColorMap)
            {
                if (deviceBorderColorsToUpdate.TryGetValue(item.Key, out var existing))
                {
                    existing.Color = item.Value;
                }
                else
                {
                    deviceBorderColorsToCreate.Add(new() { DeviceId = item.Key, Color = item.Value });
                }
            }

            // Save changes
            if (deviceBorderColorsToCreate.Count > 0)
            {
                await dc.AddRangeAsync(deviceBorderColorsToCreate, ct);
            }

            if (entriesToDelete.Count > 0)
            {
                dc.RemoveRange(entriesToDelete);
            }

            // Adds, colour updates on tracked rows and removals are all written in one save, then
            // committed together.
            await dc.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
        }
        finally
        {
            // The transaction is disposed even on failure or cancellation. If it was not
            // committed, disposing rolls it back.
            if (tx is not null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Retrieves existing device border color cache entries for the specified device IDs.
    /// </summary>
    private static async Task<List<DeviceBorderColor>> GetExistingDeviceBorderColorsAsync(
        DataContext dc,
        HashSet<long> deviceIds,
        CancellationToken ct)
    {
        var existingEntries = new List<DeviceBorderColor>();

        // Chunking keeps each IN list within the SQLite parameter limit. The 0 means no other
        // parameters share the query.
        foreach (var deviceIdChunk in SqliteParameterChunker.Chunk(deviceIds, 0))
        {
            ct.ThrowIfCancellationRequested();
            existingEntries.AddRange(
                await dc.Set<DeviceBorderColor>()
                    .Where(it => it.DeviceId.HasValue && deviceIdChunk.Contains(it.DeviceId.Value))
                    .ToListAsync(ct));
        }

        return existingEntries;
    }

    /// <summary>
    /// Internal method to get border color map for devices (element border colors, not device overlays).
    /// </summary>
    private static async Task<Dictionary<long, int>> GetDeviceBorderColorMap(
        DataContext dc,
        HashSet<long> deviceIds,
        CancellationToken ct)
    {
        if (deviceIds.Count is 0)
        {
            return [];
        }

        // First, get all TaskTemplateType entries whose description starts with borderColor
        var borderColorTypesMap = await dc.Set<TaskTemplateType>()
            .NonRefOnly()
            .Where(it => it.Description != null && it.Description.StartsWith("borderColor"))
            .Select(it => new { it.Id, it.Description })
            .ToDictionaryAsync(it => it.Id, it => GetColorFromString(it.Description), ct);

        // If no type names a colour, no device can get one. An empty map also means an update
        // deletes all of the device's cached rows.
        if (borderColorTypesMap.Count == 0)
        {
            return [];
        }

        // Get the IDs of border color template types
        var borderColorTemplateTypeIds = borderColorTypesMap.Keys.ToHashSet();

        // Priority data for all devices with border color task templates
        var devicePriorityData = new Dictionary<long, DeviceTaskBorderColorData>();

        // Process IDs in chunks to avoid SQLite parameter limit
        foreach (var templateTypeIdChunk in SqliteParameterChunker.Chunk(borderColorTemplateTypeIds, 0))
        {

            // Process each TaskTemplateType chunk against device chunks
            foreach (var deviceIdChunk in SqliteParameterChunker.Chunk(deviceIds, templateTypeIdChunk.Count))
            {
                ct.ThrowIfCancellationRequested();

                var priorityDataForChunk = await dc.Set<DeviceTask>()
                    .NonRefOnly()
                    .AsNoTracking()
                    .Join(
                        dc.Set<DeviceTaskTemplate>().NonRefOnly().AsNoTracking(),
                        task => task.TaskTemplateId,
                        template => template.Id,
                        (task, template) => new { task, template })
                    .Where(it =>
                        it.task.Status == AppTaskStatus.Completed &&
                        it.task.DeviceId.HasValue &&
                        deviceIdChunk.Contains(it.task.DeviceId.Value) &&
                        it.template.TypeId.HasValue &&
                        templateTypeIdChunk.Contains(it.template.TypeId.Value)
                    )
                    .Select(it => new DeviceTaskBorderColorData(
                        it.task.Id,
                        it.task.DeviceId!.Value,
                        it.task.OrderNum,
                        it.template.TypeId!.Value))
                    .ToListAsync(ct);

                // Merge results from this chunk, keeping the highest priority (lowest order number) for each device
                foreach (var it in priorityDataForChunk)
                {
                    if (devicePriorityData.TryGetValue(it.DeviceId, out var existing))
                    {
                        // Keep the one with lowest order number (highest priority)
                        if ((it.Order, it.TaskId).CompareTo((existing.Order, existing.TaskId)) < 0)
                        {
                            devicePriorityData[it.DeviceId] = it;
                        }
                    }
                    else
                    {
                        devicePriorityData[it.DeviceId] = it;
                    }
                }
            }
        }

        if (devicePriorityData.Count == 0)
        {
            return [];
        }

        // Convert the priority data to border colors
        var result = new Dictionary<long, int>();

        foreach (var (deviceId, priorityInfo) in devicePriorityData)
        {
            // A colour of 0 means the description could not be parsed, so such devices get no
            // entry and any cached row for them is deleted.
            if (borderColorTypesMap.TryGetValue(priorityInfo.TaskTemplateTypeId, out var borderColor) &&
                borderColor != 0)
            {
                result[deviceId] = borderColor;
            }
        }

        return result;
    }

    /// <summary>
    /// Extracts color value from a color string (e.g., "borderColor=#FF0000" -> 0xFF0000FF).
    /// </summary>
    private static int GetColorFromString(string? colorString)
    {
        if (string.IsNullOrWhiteSpace(colorString))
        {
            return 0;
        }

        try
        {
            // Format: "borderColor=#RRGGBB", "borderColor=RRGGBB" or an 8-digit hex value
            var parts = colorString.Split('=');
            if (parts.Length < 2)
            {
                return 0;
            }

            // The last '=' segment is used, and surrounding whitespace and quotes are stripped, so
            // borderColor = "#FF0000" is also accepted.
            var colorPart = parts[^1].Trim().Trim('"');
            if (string.IsNullOrWhiteSpace(colorPart))
            {
                return 0;
            }

            // Remove # if present
            var hex = colorPart.TrimStart('#');

            // Handle 6-digit or 8-digit hex values
            if (hex.Length == 6)
            {
                // Append FF alpha for 6-digit RGB
                hex = hex + "FF";
            }
            else if (hex.Length != 8)
            {
                return 0;
            }

            // Parsing into a signed int means any colour with a high first byte comes out
            // negative. Example: "FF0000FF" parses to -16776961, not 4278190335. Only exactly 0 is
            // treated as "no colour".
            if (int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var color))
            {
                return color;
            }
        }
        catch
        {
            // If parsing fails, return 0 (default)
        }

        return 0;
    }
}

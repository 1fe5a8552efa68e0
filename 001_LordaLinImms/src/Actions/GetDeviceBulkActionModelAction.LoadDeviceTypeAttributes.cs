/*
 * Builds, for a memory-cache entry, the list of device type attributes for a set of device type
 * ids, with each attribute's choices, group, contracts and defaults loaded. Rows are read in
 * chunks of type ids, then the condition choices of the attributes found are read in chunks of
 * attribute ids and grouped per attribute. Those groups are then attached to the matching loaded
 * attributes before the list is returned as the cached value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.Actions;
public sealed partial class GetDeviceBulkActionModelAction : BaseAction,
    IDataAction<DeviceBulkActionModel>
{
    /// <summary>
    /// Returns a cache factory delegate; dc, typeIds and ct are captured and used only when the
    /// cache invokes it with its entry.
    /// </summary>
    private static Func<ICacheEntry, Task<List<DeviceTypeAttribute>>> LoadDeviceTypeAttributes(
        DataContext dc,
        HashSet<long> typeIds,
        CancellationToken ct) => async entry =>
    {
        entry.WithProlongedExpiration();
        var deviceTypeAttributes = new List<DeviceTypeAttribute>();
        foreach (var typeIdChunk in SqliteParameterChunker.Chunk(typeIds, 0))
        {
            ct.ThrowIfCancellationRequested();
            // No-tracking with identity resolution makes rows in one query that reference the same
            // attribute share a single instance, so setting ConditionChoices later reaches every
            // such row.
            deviceTypeAttributes.AddRange(await dc.Set<DeviceTypeAttribute>()
                .Include(it => it.Attribute.ChoiceValues)
                    .ThenInclude(it => it.FilterBy)
                        .ThenInclude(it => it.FilterBy)
                .Include(it => it.DefaultFile)
                .Include(it => it.ChoiceDefaultValue)
                .Include(it => it.Attribute.Group)
                .Include(it => it.Attribute.Contracts)
                    .ThenInclude(it => it.Contract)
                .Where(it => it.Attribute != null
                    && it.DeviceTypeId.HasValue
                    && typeIdChunk.Contains(it.DeviceTypeId.Value))
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct));
        }

        // The set removes repeats, so an attribute used by two device types is queried once.
        var deviceAttributeIds = deviceTypeAttributes
            .Select(it => it.Attribute.Id)
            .ToHashSet();
        var conditionChoices = new Dictionary<long, IEnumerable<DeviceAttributeConditionChoice>>();
        foreach (var deviceAttributeIdChunk in SqliteParameterChunker.Chunk(deviceAttributeIds, 0))
        {
            ct.ThrowIfCancellationRequested();
            var groupedChoices = await dc.Set<DeviceAttributeConditionChoice>()
                .Include(it => it.Choice)
                .Where(it => deviceAttributeIdChunk.Contains(it.Attribute.Id))
                .AsNoTrackingWithIdentityResolution()
                .GroupBy(it => it.Attribute.Id)
                .ToDictionaryAsync(it => it.Key, it => it, ct);
            foreach (var pair in groupedChoices)
            {
                // Indexer assignment replaces a repeated key instead of throwing as Add would.
                conditionChoices[pair.Key] = pair.Value;
            }
        }

        foreach (var deviceTypeAttribute in deviceTypeAttributes)
        {
            // Attributes with no condition choices keep whatever ConditionChoices they were loaded
            // with.
            if (conditionChoices.TryGetValue(deviceTypeAttribute.Attribute.Id, out var choices))
            {
                deviceTypeAttribute.Attribute.ConditionChoices = choices.ToObservableHashSet();
            }
        }

        return deviceTypeAttributes;
    };
}

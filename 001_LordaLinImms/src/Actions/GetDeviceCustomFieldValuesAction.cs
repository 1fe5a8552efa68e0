/*
 * Returns, for each requested device attribute, the distinct string forms of the custom field
 * values that the listed devices hold for it. Attributes are first loaded by id in chunks. Then,
 * for each chunk of attribute ids, devices are queried in chunks, loading only the matching
 * choice, double, file, long, string and time fields. The gathered values are grouped by attribute
 * id and turned into strings through the attribute and the file manager.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public class GetDeviceCustomFieldValuesAction : DeviceListAction, IDataAction<Dictionary<DeviceAttribute, IEnumerable<string>>>
{
    private const string TypeName = nameof(GetDeviceCustomFieldValuesAction);

    public required HashSet<long> AttributeIds { get; init; }

    public required IFileManager FileManager { get; init; }

    public async Task<Dictionary<DeviceAttribute, IEnumerable<string>>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // FileManager must be set at init, but null can still be assigned, so this check fails
        // before any query runs.
        if (FileManager == null)
        {
            throw new InvalidOperationException(nameof(FileManager));
        }

        var customFieldValuesByAttribute = new Dictionary<DeviceAttribute, IEnumerable<string>>();
        // A null or empty id set returns an empty dictionary before any query or log line.
        if (AttributeIds == null || AttributeIds.Count == 0)
        {
            return customFieldValuesByAttribute;
        }

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var attributeById = new Dictionary<long, DeviceAttribute>();
        // Ids are split so that no single Contains list exceeds the chunk size, and the results
        // are merged into one map that the later pass reads by id.
        foreach (var attributeChunk in AttributeIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var attributeChunkSet = attributeChunk.ToHashSet();
            foreach (var attribute in
                await dc
                    .Set<DeviceAttribute>()
                    .AsNoTracking()
                    .Where(it => attributeChunkSet.Contains(it.Id))
                    .ToListAsync(ct))
            {
                attributeById[attribute.Id] = attribute;
            }
        }

        // The device query filters on both an attribute set and a device set, so the chunk size is
        // shared between them: with a size of 901, attributes get 450 and devices 451, which keeps
        // their sum at 901.
        var attributeChunkBudget = AppConstants.SqliteInChunkSize / 2;
        var deviceChunkBudget = AppConstants.SqliteInChunkSize - attributeChunkBudget;
        foreach (var attributeChunk in AttributeIds.Chunk(attributeChunkBudget))
        {
            var attributeChunkSet = attributeChunk.ToHashSet();
            // Values for this attribute chunk are collected across all device chunks before
            // grouping, so each attribute sees every listed device.
            var customFieldValues = new List<IEavValue>();

            foreach (var idChunk in DeviceIds.Chunk(deviceChunkBudget))
            {
                ct.ThrowIfCancellationRequested();
                var deviceChunkSet = idChunk.ToHashSet();
                // Filtered includes load only the fields of attributes in this chunk, and identity
                // resolution gives rows that share a related value entity one instance without
                // change tracking.
                var results = await dc
                    .Set<Device>()
                    .Include(it => it.ChoiceFields.Where(value => value.AttributeId.HasValue
                        && attributeChunkSet.Contains(value.AttributeId.Value)))
                    .ThenInclude(it => it.Value)
                    .Include(it => it.DoubleFields.Where(value => value.AttributeId.HasValue
                        && attributeChunkSet.Contains(value.AttributeId.Value)))
                    .Include(it => it.FileFields.Where(value => value.AttributeId.HasValue
                        && attributeChunkSet.Contains(value.AttributeId.Value)))
                    .ThenInclude(it => it.Value)
                    .Include(it => it.LongFields.Where(value => value.AttributeId.HasValue
                        && attributeChunkSet.Contains(value.AttributeId.Value)))
                    .Include(it => it.StringFields.Where(value => value.AttributeId.HasValue
                        && attributeChunkSet.Contains(value.AttributeId.Value)))
                    .Include(it => it.TimeFields.Where(value => value.AttributeId.HasValue
                        && attributeChunkSet.Contains(value.AttributeId.Value)))
                    .AsNoTrackingWithIdentityResolution()
                    .Where(it => deviceChunkSet.Contains(it.Id))
                    .ToListAsync(ct);

                // The attribute filter is applied again to the gathered values, so only ids from
                // this chunk reach the lookup, whose key reads AttributeId.Value.
                customFieldValues.AddRange(results
                    .SelectMany(it => it.GetCustomFieldValues())
                    .Where(it => it.AttributeId.HasValue && attributeChunkSet.Contains(it.AttributeId.Value)));
            }

            // A lookup returns an empty sequence for an id with no values, so such an attribute
            // still gets an entry, holding an empty array.
            var attributeIdFirstCustomFieldValue = customFieldValues.ToLookup(it => it.AttributeId!.Value);
            foreach (var attributeId in attributeChunk)
            {
                // Ids that matched no stored attribute in the first pass are skipped and get no
                // entry.
                if (attributeById.TryGetValue(attributeId, out var attribute))
                {
                    customFieldValuesByAttribute[attribute] = attributeIdFirstCustomFieldValue[attributeId]
                        .CustomFieldValues(attribute, FileManager)
                        .Select(it => it.StringValue())
                        .Distinct()
                        .ToArray();
                }
            }
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return customFieldValuesByAttribute;
    }

    private readonly ILogger logger = Logging.GetLogger<GetDeviceCustomFieldValuesAction>();
}

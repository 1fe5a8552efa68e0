/*
 * Builds one P6CustomFieldModel per requested work package id, taking hits from a per-user session
 * cache and reading the rest from the database. Execute splits the ids into cached hits and
 * pending ids, resolves the four P6 attribute ids by name through the base class, and picks one of
 * three load strategies. With that strategy it reads string and date attribute rows for the
 * pending ids, groups them per id and attribute, builds models, merges them into the result and
 * writes them back to the cache. A temporary id table is created only for large pending sets and
 * is disposed in a finally block after both reads finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Returns P6 custom field values for all supplied work package IDs.
/// P6 attribute IDs are resolved by name at call time,
/// so no hardcoded IDs are required.
/// </summary>
public sealed class GetWorkPackageP6CustomFieldsAction : WorkPackageP6CustomFieldsBaseAction, Data.IDataAction<Dictionary<long, P6CustomFieldModel>>
{
    /// <summary>
    /// Chooses how pending ids reach the attribute queries: TempTable joins raw SQL against a
    /// temporary id table, QueryFactoryJoin joins against WorkPackageIdQueryFactory's query, and
    /// PendingIdsContains filters by the in-memory pendingIds list.
    /// </summary>
    private enum P6IdLoadStrategy
    {
        TempTable,
        QueryFactoryJoin,
        PendingIdsContains
    }

    /// <summary>
    /// One projected string attribute row holding work package id, attribute id and value; the LINQ
    /// reads pass the column value through as is, while the temp-table read maps database NULL to
    /// an empty string.
    /// </summary>
    private sealed record StringAttributeValueRow(long SrId, long AttributeId, string Value);

    /// <summary>
    /// One date row per work package and attribute pair; every read path aggregates duplicates with
    /// Max, so a pair carries its latest stored date.
    /// </summary>
    private sealed record DateAttributeValueRow(long SrId, long AttributeId, DateTime Value);

    /// <summary>
    /// Shared empty lookup passed to GetNullableDateValue for work packages with no date rows, so
    /// no empty dictionary is allocated per id.
    /// </summary>
    private static readonly IReadOnlyDictionary<long, DateTime> EmptyDateValuesByAttribute =
        new Dictionary<long, DateTime>();

    private readonly ICollection<long> workPackageIds;
    private readonly ILogger logger;
    /// <summary>
    /// Pending count at or above which ids go into a temporary table; for example 800 requested
    /// with 300 cached leaves 500 pending and uses the table, while 499 pending do not.
    /// </summary>
    private const int TempTableThreshold = 500;

    /// <param name="workPackageIds">The IDs of the work packages to fetch P6 fields for.</param>
    public GetWorkPackageP6CustomFieldsAction(ICollection<long> workPackageIds)
    {
        // Kept by reference and only null-checked in Execute, so a null collection fails there
        // rather than at construction.
        this.workPackageIds = workPackageIds;
        logger = Logging.GetLogger<GetWorkPackageP6CustomFieldsAction>();
    }

    /// <summary>
    /// Builds work package ids that can optionally be expressed as a DataContext query.
    /// </summary>
    public Func<DataContext, IQueryable<long>>? WorkPackageIdQueryFactory { get; init; }

    /// <inheritdoc />
    public async Task<Dictionary<long, P6CustomFieldModel>> Execute(
        DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        ArgumentNullException.ThrowIfNull(workPackageIds, nameof(workPackageIds));

        // Empty input returns a fresh empty dictionary before any logging, cache or database work.
        if (workPackageIds.Count == 0)
        {
            return new Dictionary<long, P6CustomFieldModel>();
        }

        // Timing starts after the empty check, so only non-empty calls reach the start and
        // completion logs.
        var startTime = Stopwatch.GetTimestamp();
        LogActionStart(logger);

        var cache = SessionMemoryCache.User;
        var pendingIds = new List<long>(workPackageIds.Count);
        var results = new Dictionary<long, P6CustomFieldModel>(workPackageIds.Count);

        // Each id is looked up under its own cache key; hits go straight into results and misses
        // into pendingIds, which is all the database reads below cover. An uncached id given twice
        // is added to pendingIds twice but ends as a single results entry.
        foreach (var workPackageId in workPackageIds)
        {
            var key = CacheKey.For<GetWorkPackageP6CustomFieldsAction>(nameof(P6CustomFieldModel), workPackageId);
            if (cache.TryGetValue(key, out P6CustomFieldModel? cachedModel))
            {
                results[workPackageId] = cachedModel!;
            }
            else
            {
                pendingIds.Add(workPackageId);
            }
        }

        // When every id was cached, no attribute ids are resolved and no query runs.
        if (pendingIds.Count == 0)
        {
            LogActionCompletion(logger, startTime);
            return results;
        }

        // The temp table is created before the try, so if creation throws there is no scope for
        // the finally block to dispose; the Guid-based name gives each call its own table.
        var pendingIdsTempScope = pendingIds.Count >= TempTableThreshold
            ? await dc.CreateTempTableScopeAsync($"TempWpP6_{Guid.NewGuid():N}", pendingIds, ct)
            : null;

        try
        {
            // Records how the ids split between cache and database and whether the temp table and
            // query factory are in play, before any attribute query runs.
            logger.LogInformation(
                "{TypeName} WorkPackageIdStats TotalIds={TotalIds}, CachedIds={CachedIds}, PendingIds={PendingIds}, TempTable={UseTempTable}, HasQueryFactory={HasQueryFactory}",
                nameof(GetWorkPackageP6CustomFieldsAction),
                workPackageIds.Count,
                results.Count,
                pendingIds.Count,
                pendingIdsTempScope is not null,
                WorkPackageIdQueryFactory is not null);

            // Strategy is fixed once here so the string and date reads use the same id source.
            var strategy = ResolveLoadStrategy(pendingIds.Count, workPackageIds.Count, pendingIdsTempScope is not null);
            var resolveP6AttributeIdsStartTime = Stopwatch.GetTimestamp();
            // Attribute ids are resolved again on every call that has pending ids; a name missing
            // from the result maps to 0 below.
            var p6AttributeIdsByName = await WorkPackageP6CustomFieldsBaseAction.ResolveP6AttributeIdsAsync(dc, ct);
            logger.LogInformation(
                "{TypeName} ResolveP6AttributeIds completed. Elapsed: {Elapsed}",
                nameof(GetWorkPackageP6CustomFieldsAction),
                StopwatchUtils.GetElapsedTime(resolveP6AttributeIdsStartTime));
            // Zero means the attribute name was not found; such ids are left out of the query
            // lists and treated as missing when models are built, so that field becomes null or an
            // empty string.
            var plannedStartAttrId = p6AttributeIdsByName.GetValueOrDefault("P6 Planned Start", 0L);
            var plannedFinishAttrId = p6AttributeIdsByName.GetValueOrDefault("P6 Planned Finish", 0L);
            var activityIdAttrId = p6AttributeIdsByName.GetValueOrDefault("P6 Activity ID", 0L);
            var wbsIdAttrId = p6AttributeIdsByName.GetValueOrDefault("P6 WBS ID", 0L);

            // Only positive ids are queried; if a list stays empty its read is skipped entirely
            // and every model gets null dates or empty strings for that kind.
            var stringAttributeIds = new List<long>(2);
            if (activityIdAttrId > 0)
            {
                stringAttributeIds.Add(activityIdAttrId);
            }

            if (wbsIdAttrId > 0)
            {
                stringAttributeIds.Add(wbsIdAttrId);
            }

            var dateAttributeIds = new List<long>(2);
            if (plannedStartAttrId > 0)
            {
                dateAttributeIds.Add(plannedStartAttrId);
            }

            if (plannedFinishAttrId > 0)
            {
                dateAttributeIds.Add(plannedFinishAttrId);
            }

            // Nested lookup of work package id to attribute id to value, filled from the flat rows
            // so each model is built with two dictionary probes.
            var stringValues = new Dictionary<long, Dictionary<long, string>>(pendingIds.Count);
            if (stringAttributeIds.Count > 0)
            {
                var loadStringValuesStartTime = Stopwatch.GetTimestamp();
                var stringValueRows = await LoadStringAttributeRowsAsync(dc, pendingIds, stringAttributeIds, pendingIdsTempScope, strategy, ct);
                foreach (var row in stringValueRows)
                {
                    if (!stringValues.TryGetValue(row.SrId, out var attributesById))
                    {
                        attributesById = new Dictionary<long, string>();
                        stringValues[row.SrId] = attributesById;
                    }

                    // TryAdd keeps the first value seen for an id and attribute pair; string rows
                    // are not aggregated in the queries, so with several rows the kept one follows
                    // the order the database returns them.
                    attributesById.TryAdd(row.AttributeId, row.Value);
                }

                logger.LogInformation(
                    "{TypeName} P6StringValues completed. Strategy={Strategy}, Rows={Rows}, Elapsed: {Elapsed}",
                    nameof(GetWorkPackageP6CustomFieldsAction),
                    strategy,
                    stringValueRows.Count,
                    StopwatchUtils.GetElapsedTime(loadStringValuesStartTime));
            }

            var dateValues = new Dictionary<long, Dictionary<long, DateTime>>(pendingIds.Count);
            if (dateAttributeIds.Count > 0)
            {
                var loadDateValuesStartTime = Stopwatch.GetTimestamp();
                var dateValueRows = await LoadDateAttributeRowsAsync(dc, pendingIds, dateAttributeIds, pendingIdsTempScope, strategy, ct);
                foreach (var row in dateValueRows)
                {
                    if (!dateValues.TryGetValue(row.SrId, out var attributesById))
                    {
                        attributesById = new Dictionary<long, DateTime>();
                        dateValues[row.SrId] = attributesById;
                    }

                    // Plain assignment is enough here because every date read already groups to
                    // one row per pair.
                    attributesById[row.AttributeId] = row.Value;
                }

                logger.LogInformation(
                    "{TypeName} P6DatetimeValues completed. Strategy={Strategy}, Rows={Rows}, Elapsed: {Elapsed}",
                    nameof(GetWorkPackageP6CustomFieldsAction),
                    strategy,
                    dateValueRows.Count,
                    StopwatchUtils.GetElapsedTime(loadDateValuesStartTime));
            }

            // Models are built for every pending id, including ids with no rows at all, so results
            // holds an entry for each distinct requested id.
            foreach (var workPackageId in pendingIds)
            {
                stringValues.TryGetValue(workPackageId, out var stringValuesForWorkPackage);
                dateValues.TryGetValue(workPackageId, out var dateValuesForWorkPackage);

                var model = new P6CustomFieldModel
                {
                    SrId = workPackageId,
                    P6PlannedStartDate = GetNullableDateValue(dateValuesForWorkPackage ?? EmptyDateValuesByAttribute, plannedStartAttrId),
                    P6PlannedFinishDate = GetNullableDateValue(dateValuesForWorkPackage ?? EmptyDateValuesByAttribute, plannedFinishAttrId),
                    P6ActivityId = stringValuesForWorkPackage?.GetValueOrDefault(activityIdAttrId, string.Empty) ?? string.Empty,
                    P6WbsId = stringValuesForWorkPackage?.GetValueOrDefault(wbsIdAttrId, string.Empty) ?? string.Empty
                };

                results[workPackageId] = model;
            }

            // Caching is a separate pass after all models exist; GetOrCreate runs its factory only
            // when the key is absent, so an entry stored meanwhile under the same key stays in
            // place while results still returns the model built here.
            foreach (var workPackageId in pendingIds)
            {
                var model = results[workPackageId];
                var key = CacheKey.For<GetWorkPackageP6CustomFieldsAction>(nameof(P6CustomFieldModel), workPackageId);
                cache.GetOrCreate(key, entry =>
                {
                    entry.WithProlongedExpiration();
                    return model;
                });
            }

            LogActionCompletion(logger, startTime);

            return results;
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the temp table scope is released
            // once both reads are done.
            if (pendingIdsTempScope is not null)
            {
                await pendingIdsTempScope.DisposeAsync();
            }
        }
    }

    private Task<List<StringAttributeValueRow>> LoadStringAttributeRowsAsync(
        DataContext dc,
        List<long> pendingIds,
        List<long> attributeIds,
        TempTableScope? pendingIdsTempScope,
        P6IdLoadStrategy strategy,
        CancellationToken ct)
    {
        // The TempTable branch dereferences the scope with !, relying on ResolveLoadStrategy
        // returning TempTable only when a scope was created.
        return strategy switch
        {
            P6IdLoadStrategy.TempTable => ReadStringRowsViaTempTableAsync(dc, pendingIdsTempScope!.TableName, attributeIds, ct),
            P6IdLoadStrategy.QueryFactoryJoin => ReadStringRowsViaQueryFactoryJoinAsync(dc, attributeIds, ct),
            _ => ReadStringRowsViaPendingIdsAsync(dc, pendingIds, attributeIds, ct)
        };
    }

    private Task<List<DateAttributeValueRow>> LoadDateAttributeRowsAsync(
        DataContext dc,
        List<long> pendingIds,
        List<long> attributeIds,
        TempTableScope? pendingIdsTempScope,
        P6IdLoadStrategy strategy,
        CancellationToken ct)
    {
        // Same dispatch as the string loader, driven by the same strategy value from Execute.
        return strategy switch
        {
            P6IdLoadStrategy.TempTable => ReadDateRowsViaTempTableAsync(dc, pendingIdsTempScope!.TableName, attributeIds, ct),
            P6IdLoadStrategy.QueryFactoryJoin => ReadDateRowsViaQueryFactoryJoinAsync(dc, attributeIds, ct),
            _ => ReadDateRowsViaPendingIdsAsync(dc, pendingIds, attributeIds, ct)
        };
    }

    private P6IdLoadStrategy ResolveLoadStrategy(
        int pendingCount,
        int totalCount,
        bool useTempTable)
    {
        if (useTempTable)
        {
            return P6IdLoadStrategy.TempTable;
        }

        // The factory's query is not narrowed by cache hits, so it is used only when nothing came
        // from cache; with 10 ids of which 1 is cached, the Contains path is used instead.
        if (WorkPackageIdQueryFactory is not null && pendingCount == totalCount)
        {
            return P6IdLoadStrategy.QueryFactoryJoin;
        }

        return P6IdLoadStrategy.PendingIdsContains;
    }

    private async Task<List<StringAttributeValueRow>> ReadStringRowsViaQueryFactoryJoinAsync(
        DataContext dc,
        IReadOnlyCollection<long> attributeIds,
        CancellationToken ct)
    {
        // The factory receives this DataContext and its query is the inner side of the Join, so
        // only attribute rows whose SrId appears in it come back.
        var workPackageIdsQuery = WorkPackageIdQueryFactory!(dc);

        // The HasValue checks in the Where make the ! unwrapping in the key selector and
        // projection hold for every row that reaches them.
        return await dc.Set<SRAttributeString>()
            .Where(attributeString =>
                attributeString.SrId.HasValue &&
                attributeString.AttributeId.HasValue &&
                attributeIds.Contains(attributeString.AttributeId.Value))
            .Join(
                workPackageIdsQuery,
                attributeString => attributeString.SrId!.Value,
                workPackageId => workPackageId,
                (attributeString, workPackageId) => new { attributeString, workPackageId })
            .AsNoTracking()
            .Select(x => new StringAttributeValueRow(
                x.attributeString.SrId!.Value,
                x.attributeString.AttributeId!.Value,
                x.attributeString.Value))
            .ToListAsync(ct);
    }

    private static Task<List<StringAttributeValueRow>> ReadStringRowsViaPendingIdsAsync(
        DataContext dc,
        IReadOnlyCollection<long> pendingIds,
        IReadOnlyCollection<long> attributeIds,
        CancellationToken ct)
    {
        // Unlike the join paths, the id filter here comes from the pendingIds list captured by the
        // lambda, with the same HasValue guards before any unwrapping.
        return dc.Set<SRAttributeString>()
            .Where(attributeString =>
                attributeString.SrId.HasValue &&
                pendingIds.Contains(attributeString.SrId!.Value) &&
                attributeString.AttributeId.HasValue &&
                attributeIds.Contains(attributeString.AttributeId.Value))
            .AsNoTracking()
            .Select(attributeString => new StringAttributeValueRow(
                attributeString.SrId!.Value,
                attributeString.AttributeId!.Value,
                attributeString.Value))
            .ToListAsync(ct);
    }

    private async Task<List<DateAttributeValueRow>> ReadDateRowsViaQueryFactoryJoinAsync(
        DataContext dc,
        IReadOnlyCollection<long> attributeIds,
        CancellationToken ct)
    {
        var workPackageIdsQuery = WorkPackageIdQueryFactory!(dc);

        // Grouping by SrId and AttributeId with Max collapses several date rows for one pair into
        // one row holding the latest date, matching the GROUP BY in the temp-table SQL.
        return await dc.Set<SRAttributeDatetime>()
            .Where(attributeDatetime =>
                attributeDatetime.SrId.HasValue &&
                attributeDatetime.AttributeId.HasValue &&
                attributeIds.Contains(attributeDatetime.AttributeId.Value))
            .Join(
                workPackageIdsQuery,
                attributeDatetime => attributeDatetime.SrId!.Value,
                workPackageId => workPackageId,
                (attributeDatetime, workPackageId) => new { attributeDatetime, workPackageId })
            .GroupBy(
                x => new { x.attributeDatetime.SrId, x.attributeDatetime.AttributeId },
                x => x.attributeDatetime)
            .Select(grouping => new DateAttributeValueRow(
                grouping.Key.SrId!.Value,
                grouping.Key.AttributeId!.Value,
                grouping.Max(attributeDatetime => attributeDatetime.Value)))
            .AsNoTracking()
            .ToListAsync(ct);
    }

    private static async Task<List<DateAttributeValueRow>> ReadDateRowsViaPendingIdsAsync(
        DataContext dc,
        IReadOnlyCollection<long> pendingIds,
        IReadOnlyCollection<long> attributeIds,
        CancellationToken ct)
    {
        // Same grouping and Max as the join variant, filtered by the pendingIds list instead of a
        // joined query.
        return await dc.Set<SRAttributeDatetime>()
            .Where(attributeDatetime =>
                attributeDatetime.SrId.HasValue &&
                pendingIds.Contains(attributeDatetime.SrId!.Value) &&
                attributeDatetime.AttributeId.HasValue &&
                attributeIds.Contains(attributeDatetime.AttributeId.Value))
            .GroupBy(attributeDatetime => new { attributeDatetime.SrId, attributeDatetime.AttributeId })
            .Select(grouping => new DateAttributeValueRow(
                grouping.Key.SrId!.Value,
                grouping.Key.AttributeId!.Value,
                grouping.Max(attributeDatetime => attributeDatetime.Value)))
            .AsNoTracking()
            .ToListAsync(ct);
    }

    private static async Task<List<StringAttributeValueRow>> ReadStringRowsViaTempTableAsync(
        DataContext dc,
        string tempTableName,
        IReadOnlyCollection<long> attributeIds,
        CancellationToken ct)
    {
        // Returns before touching the connection; an empty list would otherwise produce an empty
        // IN () clause in the SQL text.
        if (attributeIds.Count == 0)
        {
            return new List<StringAttributeValueRow>();
        }

        // Attribute ids are formatted with the invariant culture and inlined as a comma-separated
        // list, for example 12,15.
        var attributeIdsSql = string.Join(
            ",",
            attributeIds.Select(id => id.ToString(CultureInfo.InvariantCulture)));

        // The join expects the temporary table to hold the ids in a column named Id; NULL Value
        // columns are mapped to an empty string while reading.
        var sql = $"""
SELECT s."SrId", s."AttributeId", s."Value"
FROM "SRAttributeString" s
INNER JOIN "{tempTableName}" t ON s."SrId" = t."Id"
WHERE s."SrId" IS NOT NULL
  AND s."AttributeId" IS NOT NULL
  AND s."AttributeId" IN ({attributeIdsSql})
""";

        // The whole open-command-read sequence is the retried unit and the rows list is created
        // inside it, so a retry starts from an empty list instead of appending to rows from a
        // failed attempt.
        return await SqliteRetryPolicy.Default.ExecuteAsync(async () =>
        {
            var connection = dc.Database.GetDbConnection();
            // The raw command needs an open connection, so it is opened through EF Core only when
            // it is not already open.
            if (connection.State != ConnectionState.Open)
            {
                await dc.Database.OpenConnectionAsync(ct);
            }

            await using var command = connection.CreateCommand();
            command.CommandText = sql;

            var rows = new List<StringAttributeValueRow>();
            await using var reader = await command.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                rows.Add(new StringAttributeValueRow(
                    reader.GetInt64(0),
                    reader.GetInt64(1),
                    reader.IsDBNull(2) ? string.Empty : reader.GetString(2)));
            }

            return rows;
        }, ct);
    }

    private static async Task<List<DateAttributeValueRow>> ReadDateRowsViaTempTableAsync(
        DataContext dc,
        string tempTableName,
        IReadOnlyCollection<long> attributeIds,
        CancellationToken ct)
    {
        // Same early return as the string reader, for the same reason.
        if (attributeIds.Count == 0)
        {
            return new List<DateAttributeValueRow>();
        }

        var attributeIdsSql = string.Join(
            ",",
            attributeIds.Select(id => id.ToString(CultureInfo.InvariantCulture)));

        // MAX with GROUP BY yields one row per work package and attribute pair, the same shape as
        // the LINQ date reads.
        var sql = $"""
SELECT d."SrId", d."AttributeId", MAX(d."Value")
FROM "SRAttributeDatetime" d
INNER JOIN "{tempTableName}" t ON d."SrId" = t."Id"
WHERE d."SrId" IS NOT NULL
  AND d."AttributeId" IS NOT NULL
  AND d."AttributeId" IN ({attributeIdsSql})
GROUP BY d."SrId", d."AttributeId"
""";

        return await SqliteRetryPolicy.Default.ExecuteAsync(async () =>
        {
            var connection = dc.Database.GetDbConnection();
            if (connection.State != ConnectionState.Open)
            {
                await dc.Database.OpenConnectionAsync(ct);
            }

            await using var command = connection.CreateCommand();
            command.CommandText = sql;

            var rows = new List<DateAttributeValueRow>();
            await using var reader = await command.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                // MAX returns NULL when every Value in a group is NULL; such a pair is skipped,
                // stays absent from the lookup, and the model date becomes null.
                var value = reader.GetValue(2);
                if (value is DBNull)
                {
                    continue;
                }

                // The provider may return the aggregate as a DateTime or as another type such as
                // text; the latter is converted to a string and parsed with the invariant culture,
                // which throws if it is not a recognisable date.
                var dateValue = value is DateTime dt
                    ? dt
                    : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture);

                rows.Add(new DateAttributeValueRow(reader.GetInt64(0), reader.GetInt64(1), dateValue));
            }

            return rows;
        }, ct);
    }

    private static DateTime? GetNullableDateValue(IReadOnlyDictionary<long, DateTime> dateValues, long attributeId)
    {
        // A zero id, meaning the attribute name was not resolved, or a missing entry both give
        // null rather than a default DateTime.
        return attributeId > 0 && dateValues.TryGetValue(attributeId, out var value)
            ? value
            : null;
    }
}

/*
 * Looks up, per contract, category and state, the map from SRField to FieldBehavior and stores
 * each result in SessionMemoryCache.Default under a key from GetCacheKey, so the single-key and
 * batch paths read and fill the same entries. A lookup resolves to null when the first
 * InstanceSetting by Id is missing or has UseNewSrCreate off, to an empty map when no
 * SRStateMachineLink matches the contract and category, and otherwise to the behavior rows of that
 * link and state. The batch methods drop incomplete keys, serve cache hits, open one cache entry
 * per miss, resolve all misses with chunked OR-of-pairs queries, and dispose the entries in a
 * finally block.
 */
namespace LordaLin.Imms.Data.Queries;

using System.Linq.Expressions;
using global::LordaLin.Imms.Client;
using global::LordaLin.Imms.Data.Entities;
using global::LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using static System.Linq.Expressions.Expression;

public static class SRCategoryStateFieldBehaviorQueries
{
    /// <summary>
    /// Passed as the reserve to SqliteParameterChunker.Chunk in both batch queries, where each pair
    /// adds two compared values to the predicate.
    /// </summary>
    private const int ExactPairSqlParameterReserve = 2;

    // Keep an exact key on the shared session cache.
    public static IDictionary<SRField, FieldBehavior>? GetSRCategoryStateFieldBehaviors(this DbContext dc,
        SR? @case) =>
        GetSRCategoryStateFieldBehaviors(dc, @case?.ContractId, @case?.CategoryId, @case?.StateId);

    /// <summary>
    /// Returns null without touching the cache when any id is missing. On a miss the factory runs
    /// on this context, and its result is stored even when it is null or an empty map, so later
    /// calls with the same ids hit the cache even when nothing was found.
    /// </summary>
    public static IDictionary<SRField, FieldBehavior>? GetSRCategoryStateFieldBehaviors(this DbContext dc,
        long? contractId, long? categoryId, long? srStateId)
    {
        if (!contractId.HasValue || !categoryId.HasValue || !srStateId.HasValue) return null;

        return SessionMemoryCache.Default.GetOrCreate(GetCacheKey(contractId, categoryId, srStateId),
            entry =>
            {
                entry.WithProlongedExpiration();

                var instanceSetting = dc.Set<InstanceSetting>()
                    .OrderBy(it => it.Id)
                    .AsNoTracking()
                    .FirstOrDefault();
                // Null is cached as well, so a change to UseNewSrCreate does not reach ids already
                // cached while their entry stays in the cache.
                if (instanceSetting is null || !instanceSetting.UseNewSrCreate) return null;

                var stateMachineLinkId = dc.Set<SRStateMachineLink>()
                    .Where(it => it.ContractId == contractId && it.CategoryId == categoryId)
                    .Select(it => it.Id)
                    .FirstOrDefault();
                // FirstOrDefault on the Id projection yields 0 when no link matches. That case is
                // cached as an empty map, not null, which keeps "feature on, no state machine"
                // apart from "feature off".
                if (stateMachineLinkId == 0) return new Dictionary<SRField, FieldBehavior>();

                // Rows with a null Field or Behavior are filtered in the query, so the .Value
                // unwraps in ToDictionary find values; each remaining Field becomes one key.
                return dc.Set<SRCategoryStateFieldBehavior>()
                    .Where(it => it.Field.HasValue && it.Behavior.HasValue &&
                                 it.StateId == srStateId &&
                                 it.StateMachineLinkId == stateMachineLinkId)
                    .Distinct()
                    .ToDictionary(it => it.Field!.Value, it => it.Behavior!.Value);
            });
    }

    /// <summary>
    /// Batch overload for callers that already hold the InstanceSetting. The setting is consulted
    /// only when some key misses the cache, and null counts as the feature being off.
    /// </summary>
    internal static async Task<Dictionary<(long? ContractId, long? CategoryId, long? StateId), IDictionary<SRField, FieldBehavior>>>
        GetSRCategoryStateFieldBehaviorsAsync(this DbContext dc,
            IEnumerable<(long? ContractId, long? CategoryId, long? StateId)> keys,
            InstanceSetting? instanceSetting,
            CancellationToken ct = default)
    {
        var result = new Dictionary<(long? ContractId, long? CategoryId, long? StateId),
            IDictionary<SRField, FieldBehavior>>();
        // The result keeps only keys whose three ids are all set; hits are copied in now, and
        // misses come back for resolution.
        var unresolvedKeys = SplitUnresolvedKeys(keys, result);
        if (unresolvedKeys.Count == 0) return result;

        var pendingEntries = CreatePendingCacheEntries(unresolvedKeys);
        try
        {
            return await ResolveAndCacheFieldBehaviorsAsync(dc, result, unresolvedKeys, pendingEntries,
                instanceSetting, ct);
        }
        finally
        {
            // Runs even when resolution throws or is cancelled, so every entry opened by
            // CreatePendingCacheEntries is disposed.
            DisposePendingCacheEntries(pendingEntries);
        }
    }

    // Read the instance setting once per call while still resolving each distinct
    // route key once and storing route-only absence under that same key.
    internal static async Task<Dictionary<(long? ContractId, long? CategoryId, long? StateId), IDictionary<SRField, FieldBehavior>>>
        GetSRCategoryStateFieldBehaviorsAsync(this DbContext dc,
            IEnumerable<(long? ContractId, long? CategoryId, long? StateId)> keys, CancellationToken ct)
    {
        var result = new Dictionary<(long? ContractId, long? CategoryId, long? StateId),
            IDictionary<SRField, FieldBehavior>>();
        var unresolvedKeys = SplitUnresolvedKeys(keys, result);
        if (unresolvedKeys.Count == 0) return result;

        var pendingEntries = CreatePendingCacheEntries(unresolvedKeys);
        try
        {
            // Read only after the cache misses are known, so a fully cached batch does no database
            // work.
            var instanceSetting = await dc.Set<InstanceSetting>().OrderBy(it => it.Id).AsNoTracking()
                .FirstOrDefaultAsync(ct);
            return await ResolveAndCacheFieldBehaviorsAsync(dc, result, unresolvedKeys, pendingEntries,
                instanceSetting, ct);
        }
        finally
        {
            DisposePendingCacheEntries(pendingEntries);
        }
    }

    private static List<(long? ContractId, long? CategoryId, long? StateId)> SplitUnresolvedKeys(
        IEnumerable<(long? ContractId, long? CategoryId, long? StateId)> keys,
        Dictionary<(long? ContractId, long? CategoryId, long? StateId), IDictionary<SRField, FieldBehavior>> result)
    {
        // ToHashSet collapses repeated keys, so each distinct key is looked up and resolved once.
        // Keys with any null id are dropped and never appear in the result.
        var normalizedKeys = keys.Where(key =>
            key.ContractId.HasValue && key.CategoryId.HasValue && key.StateId.HasValue).ToHashSet();
        result.EnsureCapacity(normalizedKeys.Count);

        var unresolvedKeys = new List<(long? ContractId, long? CategoryId, long? StateId)>();
        foreach (var key in normalizedKeys)
        {
            var cacheKey = GetCacheKey(key.ContractId, key.CategoryId, key.StateId);
            // A cached null (feature off) counts as a hit and is copied as null; the as cast also
            // yields null for a value of another type.
            if (SessionMemoryCache.Default.TryGetValue(cacheKey, out var cachedBehaviors))
                result[key] = cachedBehaviors as IDictionary<SRField, FieldBehavior>;
            else
                unresolvedKeys.Add(key);
        }

        return unresolvedKeys;
    }

    private static List<((long? ContractId, long? CategoryId, long? StateId) Key, ICacheEntry Entry)>
        CreatePendingCacheEntries(
            List<(long? ContractId, long? CategoryId, long? StateId)> unresolvedKeys)
    {
        // Create every ICacheEntry before the first await.
        var pendingEntries = new List<((long? ContractId, long? CategoryId, long? StateId), ICacheEntry)>(
            unresolvedKeys.Count);
        // If CreateEntry throws partway, the entries already created are disposed before the
        // exception propagates, because the caller's finally never receives this list.
        try
        {
            foreach (var key in unresolvedKeys)
            {
                var cacheKey = GetCacheKey(key.ContractId, key.CategoryId, key.StateId);
                pendingEntries.Add((key, SessionMemoryCache.Default.CreateEntry(cacheKey)));
            }
        }
        catch
        {
            DisposePendingCacheEntries(pendingEntries);
            throw;
        }

        return pendingEntries;
    }

    private static void DisposePendingCacheEntries(
        List<((long? ContractId, long? CategoryId, long? StateId), ICacheEntry Entry)> pendingEntries)
    {
        foreach (var (_, entry) in pendingEntries) entry.Dispose();
    }

    private static async Task<Dictionary<(long? ContractId, long? CategoryId, long? StateId), IDictionary<SRField, FieldBehavior>>>
        ResolveAndCacheFieldBehaviorsAsync(
            DbContext dc,
            Dictionary<(long? ContractId, long? CategoryId, long? StateId), IDictionary<SRField, FieldBehavior>>
                result,
            List<(long? ContractId, long? CategoryId, long? StateId)> unresolvedKeys,
            List<((long? ContractId, long? CategoryId, long? StateId), ICacheEntry Entry)> pendingEntries,
            InstanceSetting? instanceSetting,
            CancellationToken ct)
    {
        // With no setting, or with UseNewSrCreate not true, every miss resolves to null and null
        // is cached, as in the single-key path. No link or behavior query runs.
        if (instanceSetting is not { UseNewSrCreate: true })
        {
            foreach (var (key, entry) in pendingEntries)
            {
                result[key] = null;
                SetCachedFieldBehaviors(entry, null);
            }

            return result;
        }

        // Both queries cover all misses at once. Keys that share a contract and category, such as
        // (1,2,3) and (1,2,4), share one link lookup, and their behavior rows come back together.
        var linksByPair = await ResolveStateMachineLinksAsync(dc, unresolvedKeys, ct);
        var behaviorRows = await ResolveBehaviorRowsAsync(dc, unresolvedKeys, linksByPair, ct);

        foreach (var (key, entry) in pendingEntries)
        {
            // Rows are split back per key by link id and state id: for key (1,2,3) with link 7,
            // only rows with link 7 and state 3 are kept. A key whose pair has no link gets an
            // empty map, as in the single-key path.
            var fieldBehaviors = linksByPair.TryGetValue((key.ContractId!.Value, key.CategoryId!.Value),
                out var stateMachineLinkId)
                ? behaviorRows.Where(row =>
                    row.StateMachineLinkId == stateMachineLinkId && row.StateId == key.StateId!.Value)
                    .ToDictionary(row => row.Field!.Value, row => row.Behavior!.Value)
                : new Dictionary<SRField, FieldBehavior>();

            result[key] = fieldBehaviors;
            SetCachedFieldBehaviors(entry, fieldBehaviors);
        }

        return result;
    }

    private static async Task<Dictionary<(long ContractId, long CategoryId), long>> ResolveStateMachineLinksAsync(
        DbContext dc,
        IReadOnlyCollection<(long? ContractId, long? CategoryId, long? StateId)> keys,
        CancellationToken ct)
    {
        // SplitUnresolvedKeys already checked that the ids are non-null, so the ! unwraps hold.
        // Distinct sends each contract and category pair once.
        var pairs = keys.Select(key => (ContractId: key.ContractId!.Value, CategoryId: key.CategoryId!.Value))
            .Distinct()
            .ToList();
        var links = new List<SRStateMachineLink>();
        foreach (var pairChunk in SqliteParameterChunker.Chunk(pairs, ExactPairSqlParameterReserve))
        {
            // Cancellation is checked before each chunk's query and is also passed into the query.
            ct.ThrowIfCancellationRequested();
            links.AddRange(await WhereExactStateMachineLinkPairs(dc.Set<SRStateMachineLink>(), pairChunk)
                .AsNoTracking()
                .ToListAsync(ct));
        }

        // Keyed by the pair's plain values so each key can look up its link id. ToDictionary
        // throws if two fetched links share a pair.
        return links.ToDictionary(link => (link.ContractId!.Value, link.CategoryId!.Value),
            link => link.Id);
    }

    private static async Task<List<SRCategoryStateFieldBehavior>> ResolveBehaviorRowsAsync(DbContext dc,
        IReadOnlyCollection<(long? ContractId, long? CategoryId, long? StateId)> keys,
        IReadOnlyDictionary<(long ContractId, long CategoryId), long> linksByPair,
        CancellationToken ct)
    {
        // GetValueOrDefault yields 0 for a pair with no link, and the Where drops those keys, so
        // only keys with a link reach the query. State ids under the same link stay separate
        // pairs.
        var pairs = keys.Select(key => (
                StateMachineLinkId: linksByPair.GetValueOrDefault((key.ContractId!.Value, key.CategoryId!.Value)),
                StateId: key.StateId!.Value))
            .Where(pair => pair.StateMachineLinkId != 0L)
            .Distinct()
            .ToList();
        // Skips the database entirely when no key has a link.
        if (pairs.Count == 0) return [];

        var behaviorRows = new List<SRCategoryStateFieldBehavior>();
        foreach (var pairChunk in SqliteParameterChunker.Chunk(pairs, ExactPairSqlParameterReserve))
        {
            ct.ThrowIfCancellationRequested();
            // The Field and Behavior non-null filters run in SQL, so the later .Value unwraps in
            // ResolveAndCacheFieldBehaviorsAsync find values.
            behaviorRows.AddRange(await WhereExactBehaviorPairs(dc.Set<SRCategoryStateFieldBehavior>(), pairChunk)
                .Where(it => it.Field.HasValue && it.Behavior.HasValue)
                .AsNoTracking()
                .ToListAsync(ct));
        }

        return behaviorRows;
    }

    private static IQueryable<SRStateMachineLink> WhereExactStateMachineLinkPairs(
        IQueryable<SRStateMachineLink> query,
        IEnumerable<(long ContractId, long CategoryId)> pairs)
    {
        // Builds link => false || (link.ContractId == c1 && link.CategoryId == k1) || ... by hand,
        // one AND clause per pair in the chunk.
        var link = Parameter(typeof(SRStateMachineLink), "link");
        var contractId = Property(link, nameof(SRStateMachineLink.ContractId));
        var categoryId = Property(link, nameof(SRStateMachineLink.CategoryId));

        var predicate = BuildExactPairPredicate(pairs, pair =>
        {
            var contractIdConstant = Constant(pair.ContractId, typeof(long));
            var categoryIdConstant = Constant(pair.CategoryId, typeof(long));

            // The long constants are converted to long? because Expression.Equal needs both sides
            // to have the same type, and these properties are nullable, as the ! unwraps elsewhere
            // show.
            return AndAlso(Equal(contractId, Expression.Convert(contractIdConstant, typeof(long?))),
                Equal(categoryId, Expression.Convert(categoryIdConstant, typeof(long?))));
        });

        return query.Where(Lambda<Func<SRStateMachineLink, bool>>(predicate, link));
    }

    private static IQueryable<SRCategoryStateFieldBehavior> WhereExactBehaviorPairs(
        IQueryable<SRCategoryStateFieldBehavior> query,
        IEnumerable<(long StateMachineLinkId, long StateId)> pairs)
    {
        var behavior = Parameter(typeof(SRCategoryStateFieldBehavior), "behavior");
        var linkId = Property(behavior, nameof(SRCategoryStateFieldBehavior.StateMachineLinkId));
        var stateId = Property(behavior, nameof(SRCategoryStateFieldBehavior.StateId));

        var predicate = BuildExactPairPredicate(pairs, pair =>
        {
            var linkIdConstant = Constant(pair.StateMachineLinkId, typeof(long));
            var stateIdConstant = Constant(pair.StateId, typeof(long));

            // No conversion is done here, so Equal builds only when StateMachineLinkId and StateId
            // are of type long.
            return AndAlso(Equal(linkId, linkIdConstant), Equal(stateId, stateIdConstant));
        });

        return query.Where(Lambda<Func<SRCategoryStateFieldBehavior, bool>>(predicate, behavior));
    }

    private static Expression BuildExactPairPredicate<TPair>(IEnumerable<TPair> pairs,
        Func<TPair, Expression> pairPredicateBuilder)
    {
        // Seeding with false makes the OR chain valid for any count: two pairs give false || p1 ||
        // p2, and no pairs give a predicate that matches nothing.
        Expression predicate = Constant(false);
        foreach (var pair in pairs) predicate = OrElse(predicate, pairPredicateBuilder(pair));
        return predicate;
    }

    private static void SetCachedFieldBehaviors(ICacheEntry entry,
        IDictionary<SRField, FieldBehavior>? value)
    {
        // Uses the same expiration setup as the single-key factory, so entries from either path
        // are configured alike.
        entry.WithProlongedExpiration();
        entry.Value = value;
    }

    /// <summary>
    /// The single-key and batch paths both build keys here from the same type and method name, so a
    /// batch result for (1,2,3) is a hit for the single-key overload, and the reverse is also true.
    /// </summary>
    private static string GetCacheKey(long? contractId, long? categoryId, long? srStateId) =>
        CacheKey.For(typeof(SRCategoryStateFieldBehaviorQueries),
            nameof(GetSRCategoryStateFieldBehaviors), contractId, categoryId, srStateId);
}

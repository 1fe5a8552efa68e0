/*
 * Loads a User by sync id together with its permissions through Entity Framework Core, caching
 * each result in SessionMemoryCache.User under a key built from the method name and its arguments.
 * The plain lookup reads the user through GetUserPermissions. The contract-scoped lookups build
 * Permissions by hand: global permissions plus the permissions linked to the requested contracts,
 * each carrying only those contract rows. Session-based overloads pass UserSession.UserId as the
 * sync id. The IDataActionExecutor overloads check the cache before running a database action that
 * fills the same entry. A separate query lists the users who may be assigned activities in a
 * contract.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.Data.Queries;

public static class UserQueries
{
    /// <summary>
    /// On a cache miss the user is read untracked, so later changes to the returned object are not
    /// saved by this context; unlike the contract-scoped loaders, this entry is not given
    /// WithProlongedExpiration.
    /// </summary>
    public static Task<User> GetUserForSyncIdAsync(this DbContext dc, long syncId, CancellationToken ct = default) =>
        SessionMemoryCache.User.GetOrCreateAsync(
            GetUserForSyncIdCacheKey(syncId),
            async entry =>
            {
                return await dc.Set<User>()
                    .GetUserPermissions()
                    .AsNoTracking()
                    .FirstOrDefaultAsync(it => it.SyncId == syncId, ct);
            });

    /// <summary>
    /// A null session gives a completed task with null and touches neither cache nor database;
    /// otherwise the session's UserId is used as the sync id.
    /// </summary>
    public static Task<User> GetUserAsync(this DbContext dc, IHasUserSession hasUserSession, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        return hasUserSession.UserSession is not { } userSession
            ? Task.FromResult<User>(null)
            : dc.GetUserForSyncIdAsync(userSession.UserId, ct);
    }

    /// <summary>
    /// Uses the same cache key as the DbContext overload, so a hit returns at once without running
    /// the executor; on a miss the delegate calls that overload, which stores the result for later
    /// calls.
    /// </summary>
    public static Task<User> GetUserForSyncIdAsync(this IDataActionExecutor executor, long syncId, CancellationToken ct = default) =>
        SessionMemoryCache.User.TryGetValue(GetUserForSyncIdCacheKey(syncId), out User user)
            ? Task.FromResult(user)
            : executor.Run((dc, ct2) => dc.GetUserForSyncIdAsync(syncId, ct2), ct);

    /// <summary>
    /// Same null-session rule as the DbContext overload, but routed through the executor so a
    /// cached user skips the data action entirely.
    /// </summary>
    public static Task<User> GetUserAsync(this IDataActionExecutor executor, IHasUserSession hasUserSession, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        return hasUserSession.UserSession is not { } userSession
            ? Task.FromResult<User>(null)
            : executor.GetUserForSyncIdAsync(userSession.UserId, ct);
    }

    /// <summary>
    /// Reads the user without GetUserPermissions and builds Permissions from global permissions
    /// plus those reached through contractIds; the key includes the sorted ids, so each distinct
    /// set gets its own entry.
    /// </summary>
    public static Task<User> GetUserForSyncIdContractsAsync(this DbContext dc, long syncId, HashSet<long> contractIds,
        CancellationToken ct = default) =>
        SessionMemoryCache.User.GetOrCreateAsync(
            GetUserForSyncIdContractsCacheKey(syncId, contractIds),
            async entry =>
            {
                // Only the contract-scoped loaders extend the entry's lifetime this way.
                entry.WithProlongedExpiration();

                var user = await dc.Set<User>()
                    .AsNoTracking()
                    .FirstOrDefaultAsync(it => it.SyncId == syncId, ct);

                // An unknown sync id stops here, before any permission query runs.
                if (user == null)
                {
                    return null;
                }

                var globalPermissions = await dc.Set<UserPermission>()
                    .Where(it => it.Global && it.User.Id == user.Id)
                    .AsNoTracking()
                    .ToListAsync(ct);

                // make chunks of contractIds based on the maximum parameter limit of SQLite
                var contractPermissions = new List<UserPermissionContract>();
                // The second argument matches the query's other parameters, since user.Id takes
                // one slot beside the chunked ids; cancellation is checked between chunks so a
                // large id set can stop early.
                foreach (var contractIdChunk in SqliteParameterChunker.Chunk(contractIds, 1))
                {
                    ct.ThrowIfCancellationRequested();
                    contractPermissions.AddRange(await dc.Set<UserPermissionContract>()
                        .Where(it => it.UserPermission.UserId == user.Id && contractIdChunk.Contains(it.ContractId))
                        .AsNoTracking()
                        .ToListAsync(ct));
                }

                // Several contract rows can point to one permission, so the ids go into a set and
                // each permission is read once; rows (permission 4, contract 3) and (permission 4,
                // contract 7) give {4}.
                var userPermissionIds = contractPermissions.Count == 0
                    ? []
                    : contractPermissions.Select(it => it.UserPermissionId).ToHashSet();

                var userPermissionDict = new Dictionary<long, UserPermission>(userPermissionIds.Count);

                // make chunks of userPermissionIds based on the maximum parameter limit of SQLite without the parameters
                // used for the query part of IN (...)
                foreach (var userPermissionIdChunk in SqliteParameterChunker.Chunk(userPermissionIds, 0))
                {
                    ct.ThrowIfCancellationRequested();
                    // Indexed by Id so each contract group below can find its permission.
                    foreach (var userPermission in await dc.Set<UserPermission>()
                                 .Where(it => userPermissionIdChunk.Contains(it.Id))
                                 .AsNoTracking()
                                 .ToListAsync(ct))
                    {
                        userPermissionDict[userPermission.Id] = userPermission;
                    }
                }

                // Each group of contract rows becomes its permission with Contracts set to just
                // those rows, so a permission linked to contracts 3, 7 and 9 but queried for {3,
                // 7} carries two rows; groups whose permission was not loaded are dropped before
                // the union with the global permissions.
                user.Permissions = globalPermissions
                    .Union(contractPermissions
                        .GroupBy(it => it.UserPermissionId)
                        .Select(it =>
                        {
                            if (!userPermissionDict.TryGetValue(it.Key, out var userPermission))
                            {
                                return null;
                            }

                            userPermission.Contracts = [.. it];
                            return userPermission;
                        })
                        .Where(it => it != null))
                    .ToList();

                return user;
            });

    /// <summary>
    /// Single-contract variant: one id needs no chunking, and the contract rows include their
    /// Contract entity, which the multi-contract loader does not load. Its key uses a different
    /// method name, so contract 5 and the set {5} are cached separately.
    /// </summary>
    public static Task<User> GetUserForSyncIdContractAsync(this DbContext dc, long syncId, long contractId,
        CancellationToken ct = default) =>
        SessionMemoryCache.User.GetOrCreateAsync(
            GetUserForSyncIdContractCacheKey(syncId, contractId),
            async entry =>
            {
                entry.WithProlongedExpiration();

                var user = await dc.Set<User>()
                    .AsNoTracking()
                    .FirstOrDefaultAsync(it => it.SyncId == syncId, ct);

                if (user == null)
                {
                    return null;
                }

                // do it a bit differently because we can expect a single contractId
                var globalPermissions = await dc.Set<UserPermission>()
                    .Where(it => it.Global && it.UserId == user.Id)
                    .AsNoTracking()
                    .ToListAsync(ct);

                var contractPermissions = await dc.Set<UserPermissionContract>()
                    .Include(it => it.Contract)
                    .Where(it => it.UserPermission.UserId == user.Id && it.ContractId == contractId)
                    .AsNoTracking()
                    .ToListAsync(ct);

                var userPermissionIds = contractPermissions.Count == 0
                    ? []
                    : contractPermissions.Select(it => it.UserPermissionId).ToHashSet();

                // Skips the permission query when no contract rows matched; with no rows there are
                // no groups to look up either.
                var userPermissionDict = userPermissionIds.Count == 0
                    ? []
                    : await dc.Set<UserPermission>()
                        .Where(it => userPermissionIds.Contains(it.Id))
                        .AsNoTracking()
                        .ToDictionaryAsync(it => it.Id, ct);

                user.Permissions = globalPermissions
                    .Union(contractPermissions
                        .GroupBy(it => it.UserPermissionId)
                        .Select(it =>
                        {
                            if (!userPermissionDict.TryGetValue(it.Key, out var userPermission))
                            {
                                return null;
                            }

                            userPermission.Contracts = [.. it];
                            return userPermission;
                        })
                        .Where(it => it != null))
                    .ToList();

                return user;
            });

    /// <summary>
    /// Goes straight to the DbContext loader with no executor-level cache check, using the
    /// session's UserId as the sync id.
    /// </summary>
    public static Task<User> GetUserForContractsAsync(this DbContext dc, IHasUserSession hasUserSession, HashSet<long> contractIds, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        return dc.GetUserForSyncIdContractsAsync(hasUserSession.UserSession.UserId, contractIds, ct);
    }

    public static Task<User> GetUserForContractAsync(this DbContext dc, IHasUserSession hasUserSession, long contractId,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        return dc.GetUserForSyncIdContractAsync(hasUserSession.UserSession.UserId, contractId, ct);
    }

    /// <summary>
    /// If the caller is unknown or may not assign activities in this contract, only the caller is
    /// returned; with a null user that list holds one null entry. This result is not cached.
    /// </summary>
    public static async Task<IList<User>> GetActivityAssignableUsersForContractIdListAsync(this DbContext dc, IHasUserSession hasUserSession,
        long contractId, CancellationToken ct = default)
    {
        var user = await dc.GetUserForContractAsync(hasUserSession, contractId, ct);

        if (user == null || !user.CanAssignActivity(contractId))
        {
            return [user];
        }

        // Matches permissions for ActivityCanBeAssigned whose mode is Read or higher by enum
        // order, granted either globally or through a contract row for this contract, and returns
        // their users sorted by FullName.
        return await dc.Set<UserPermission>()
            .Join(dc.Set<User>(),
                userPermission => userPermission.UserId, user => user.Id,
                (userPermission, user) => new { UserPermission = userPermission, User = user })
            .Where(it =>
                it.UserPermission.Mode >= PermissionMode.Read &&
                it.UserPermission.Entity == PermissionTypes.ActivityCanBeAssigned &&
                (it.UserPermission.Global ||
                 it.UserPermission.Contracts.Any(upc => upc.ContractId == contractId)))
            .Select(it => it.User)
            .OrderBy(it => it.FullName)
            .AsNoTracking()
            .ToListAsync(ct);
    }

    /// <summary>
    /// Shared by both GetUserForSyncIdAsync overloads, so the executor's TryGetValue and the
    /// DbContext loader see the same entry.
    /// </summary>
    private static string GetUserForSyncIdCacheKey(long syncId) =>
        CacheKey.For(typeof(UserQueries), nameof(GetUserForSyncIdAsync), syncId);

    /// <summary>
    /// Sorting makes the key independent of set order: {42, 7} and {7, 42} both give "7:42".
    /// </summary>
    private static string GetUserForSyncIdContractsCacheKey(long syncId, HashSet<long> contractIds) =>
        CacheKey.For(typeof(UserQueries), nameof(GetUserForSyncIdContractsAsync), syncId,
            string.Join(":", contractIds.OrderBy(it => it)));

    private static string GetUserForSyncIdContractCacheKey(long syncId, long contractId) =>
        CacheKey.For(typeof(UserQueries), nameof(GetUserForSyncIdContractAsync), syncId, contractId);
}

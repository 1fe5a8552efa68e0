using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class UserExtensions
{
    #region Get

    /// <summary>
    /// Eager-loads permissions down to each contract, because HasPermission throws when Permissions
    /// is null and the SyncId check reads Contract.SyncId.
    /// </summary>
    public static IQueryable<User> GetUserPermissions(this IQueryable<User> query)
    {
        return query.Include(it => it.Permissions)
            .ThenInclude(it => it.Contracts)
            .ThenInclude(it => it.Contract);
    }

    /// <summary>
    /// The user with the given login name, or null when there is none.
    /// </summary>
    public static Task<User?> GetUser(this IQueryable<User> query, string userName, CancellationToken ct = default)
    {
        return query.FirstOrDefaultAsync(it => it.Name == userName, ct);
    }

    /// <summary>
    /// Checks if the user has a permission for the entity mode and contract.
    /// </summary>
    /// <param name="user">User to check permissions for</param>
    /// <param name="entity">Entity to check permissions for</param>
    /// <param name="mode">Mode to check permission for</param>
    /// <param name="contractIds">Contract ids allowed for the user in the current context.</param>
    public static bool HasPermission(this User user, string entity, PermissionMode? mode,
        ISet<long>? contractIds = null)
    {
        // The cast picks the IEnumerable overload; without it this call would resolve back to
        // itself.
        return HasPermission(user, entity, mode, (IEnumerable<long>?)contractIds);
    }

    /// <summary>
    /// Checks if the user has a permission for the entity mode and contract.
    /// </summary>
    /// <param name="user">User to check permissions for</param>
    /// <param name="entity">Entity to check permissions for</param>
    /// <param name="mode">Mode to check permission for</param>
    /// <param name="contractIds">Contract ids allowed for the user in the current context.</param>
    public static bool HasPermission(this User user, string entity, PermissionMode? mode, IEnumerable<long>? contractIds)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(entity);

        if (user.Permissions == null)
        {
            // Permissions null means they were not loaded; failing here avoids silently denying
            // every action.
            throw new InvalidOperationException(nameof(user.Permissions));
        }

        // Only a non-collection sequence is copied, so it is enumerated once instead of once per
        // permission.
        var contractIdsArray = contractIds as ICollection<long> ?? contractIds?.ToArray();

        return user.Permissions.Any(GetHasPermissionPredicate(entity, mode, contractIdsArray));
    }

    /// <summary>
    /// Checks if the user has a permission for the entity mode and contract.
    /// </summary>
    /// <param name="user">User to check permissions for</param>
    /// <param name="entity">Entity to check permissions for</param>
    /// <param name="mode">Mode to check permission for</param>
    /// <param name="contractId">Contract id allowed for the user in the current context.</param>
    public static bool HasPermission(this User user, string entity, PermissionMode? mode, long contractId)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(entity);

        if (user.Permissions == null)
        {
            throw new InvalidOperationException(nameof(user.Permissions));
        }

        return user.Permissions.Any(it =>
        {
            if (it.Entity != entity)
            {
                return false;
            }

            // A null mode on either side never matches, so a caller passing null mode always gets
            // false.
            if (it.Mode == null || mode == null || it.Mode.Value != mode.Value)
            {
                return false;
            }

            // A global permission covers every contract; otherwise the contract must be listed on
            // that permission.
            return it.Global || it.Contracts.Any(userPermissionContract => userPermissionContract.ContractId == contractId);
        }
        );
    }

    /// <summary>
    /// Checks if the user has a permission for the entity mode and contract.
    /// </summary>
    /// <param name="user">User to check permissions for</param>
    /// <param name="entity">Entity to check permissions for</param>
    /// <param name="mode">Mode to check permission for</param>
    /// <param name="contractId">Contract id allowed for the user in the current context.</param>
    public static bool HasPermission(this User user, string entity, PermissionMode? mode, long? contractId)
    {
        if (contractId == null)
        {
            // No contract given falls back to the any-contract rule, where any scoped permission
            // qualifies.
            return user.HasPermission(entity, mode, null as ISet<long>);
        }

        return user.HasPermission(entity, mode, contractId.Value);
    }

    /// <summary>
    /// Checks if the user has a global permission for the entity mode.
    /// </summary>
    /// <param name="user">User to check permissions for</param>
    /// <param name="entity">Entity to check permissions for</param>
    /// <param name="mode">Mode to check permission for</param>
    public static bool HasGlobalPermission(this User user, string entity, PermissionMode? mode)
    {
        // Unlike HasPermission, Permissions is not null-checked here, so unloaded permissions
        // throw a NullReferenceException.
        return user.Permissions.Any(GetHasGlobalPermissionPredicate(entity, mode));
    }

    /// <summary>
    /// Checks if the user has a permission for the entity mode for a contract based on the SyncId
    /// </summary>
    /// <param name="user">User to check permissions for</param>
    /// <param name="entity">Entity to check permissions for</param>
    /// <param name="mode">Mode to check permission for</param>
    /// <param name="contractSyncId">Sync id of the contract to check permissions for</param>
    /// <returns>If the user has the permission</returns>
    public static bool HasPermissionByContractSyncId(this User user, string entity, PermissionMode? mode, long contractSyncId)
    {
        // Needs each permission contract's Contract loaded, as GetUserPermissions does, to read
        // its SyncId.
        return user.Permissions.Any(GenerateHasPermissionContractSyncIdPredicate(entity, mode, contractSyncId));
    }

    public static Func<UserPermission, bool> GetHasPermissionPredicate(string entity, PermissionMode? mode,
        ICollection<long>? contractIds)
    {
        // Null and empty are treated alike: any permission scoped to at least one contract passes,
        // not none. For example, a permission on contract 7 only passes for an empty set.
        if (contractIds == null || contractIds.Count == 0)
        {
            return it =>
            {
                if (it.Entity != entity)
                {
                    return false;
                }

                if (it.Mode == null || mode == null || it.Mode.Value != mode.Value)
                {
                    return false;
                }

                // A non-global permission with no contracts grants nothing.
                return it.Global || it.Contracts.Count != 0;
            };
        }

        return it =>
        {
            if (it.Entity != entity)
            {
                return false;
            }

            if (it.Mode == null || mode == null || it.Mode.Value != mode.Value)
            {
                return false;
            }

            // Contains runs per permission contract, so callers pass an ISet for large id lists.
            return it.Global || it.Contracts.Any(userPermissionContract => contractIds.Contains(userPermissionContract.ContractId));
        };
    }

    private static Func<UserPermission, bool> GetHasGlobalPermissionPredicate(string entity, PermissionMode? mode)
    {
        return it =>
        {
            if (it.Entity != entity)
            {
                return false;
            }

            if (it.Mode == null || mode == null || it.Mode.Value != mode.Value)
            {
                return false;
            }

            return it.Global;
        };
    }

    private static Func<UserPermission, bool> GenerateHasPermissionContractSyncIdPredicate(string entity, PermissionMode? mode,
        long contractSyncId)
    {
        // A SyncId of 0 is treated as no contract and uses the same any-contract rule as an empty
        // id list.
        if (contractSyncId == 0)
        {
            return it =>
            {
                if (it.Entity != entity)
                {
                    return false;
                }

                if (it.Mode == null || mode == null || it.Mode.Value != mode.Value)
                {
                    return false;
                }

                return it.Global || it.Contracts.Count != 0;
            };
        }

        return it =>
        {
            if (it.Entity != entity)
            {
                return false;
            }

            if (it.Mode == null || mode == null || it.Mode.Value != mode.Value)
            {
                return false;
            }

            return it.Global || it.Contracts.Any(userPermissionContract => contractSyncId == userPermissionContract.Contract.SyncId);
        };
    }
}
#endregion

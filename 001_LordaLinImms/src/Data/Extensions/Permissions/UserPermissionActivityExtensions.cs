/*
 * Answers whether a user may read, create, update or assign activities, or be assigned to one, by
 * mapping each question to a permission type and mode and passing it, with the contract scope, to
 * HasPermission. The overloads differ in how the scope is given: a contract id, a set of ids, a
 * nullable id, or an entity whose ContractId is read. A missing contract id is handled in three
 * ways depending on the overload: the check runs with no contract set, it returns false, or it
 * throws.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions;

public static class UserPermissionActivityExtensions
{
    public static bool CanReadActivity(this User user, ISet<long>? contractIds = null) =>
        user.HasPermission(PermissionTypes.Activity, PermissionMode.Read, contractIds);

    public static bool CanReadActivity(this User user, long contractId) => 
        user.HasPermission(PermissionTypes.Activity, PermissionMode.Read, contractId);

    /// <summary>
    /// A null id checks create permission with no contract set instead of failing, and the cast
    /// selects the set-taking overload of HasPermission. A non-null id goes to the single-contract
    /// check.
    /// </summary>
    public static bool CanCreateActivity(this User user, long? contractId) => contractId switch
    {
        null => user.HasPermission(PermissionTypes.Activity, PermissionMode.Create, (ISet<long>?)null),
        _ => user.HasPermission(PermissionTypes.Activity, PermissionMode.Create, contractId.Value),
    };

    public static bool CanCreateActivity(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.Activity, PermissionMode.Create, contractId);

    public static bool CanCreateActivity(this User user, ISet<long> contractIds) => 
        user.HasPermission(PermissionTypes.Activity, PermissionMode.Create, contractIds);

    public static bool CanUpdateActivity(this User user, Activity activity)
    {
        ArgumentNullException.ThrowIfNull(activity);

        // An activity without a contract is never updatable. The nullable-id overload below throws
        // on the same missing id instead.
        return activity.ContractId switch
        {
            null => false,
            _ => user.HasPermission(PermissionTypes.Activity, PermissionMode.Update, activity.ContractId.Value),
        };
    }

    public static bool CanUpdateActivity(this User user, long? contractId) => contractId switch
    {
        null => throw new ArgumentNullException(nameof(contractId)),
        _ => user.HasPermission(PermissionTypes.Activity, PermissionMode.Update, contractId.Value),
    };

    public static bool CanUpdateActivity(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.Activity, PermissionMode.Update, contractId);

    /// <summary>
    /// Assigning an activity is gated by the ActivityAssign type in Create mode, not by Activity
    /// update permission.
    /// </summary>
    public static bool CanAssignActivity(this User user, long? contractId)
    {
        return contractId switch
        {
            null => throw new ArgumentNullException(nameof(contractId)),
            _ => user.HasPermission(PermissionTypes.ActivityAssign, PermissionMode.Create, contractId.Value),
        };
    }

    public static bool CanAssignActivity(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.ActivityAssign, PermissionMode.Create, contractId);

    public static bool CanBeAssignedToActivity(this User user, long? contractId)
    {
        return contractId switch
        {
            null => throw new ArgumentNullException(nameof(contractId)),
            _ => user.HasPermission(PermissionTypes.ActivityCanBeAssigned, PermissionMode.Read, contractId.Value),
        };
    }

    public static bool CanBeAssignedToActivity(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.ActivityCanBeAssigned, PermissionMode.Read, contractId);

    /// <summary>
    /// The entity overloads return false when ContractId is null. Otherwise they pass the non-null
    /// long, which binds to the long overload, so the null-throwing nullable overload is never
    /// reached from here.
    /// </summary>
    public static bool CanBeAssignedToActivity(this User user, SR @case)
    {
        ArgumentNullException.ThrowIfNull(@case);

        return @case.ContractId switch
        {
            null => false,
            _ => user.CanBeAssignedToActivity(@case.ContractId.Value),
        };
    }

    public static bool CanBeAssignedToActivity(this User user, WT workTicket)
    {
        ArgumentNullException.ThrowIfNull(workTicket);

        return workTicket.ContractId switch
        {
            null => false,
            _ => user.CanBeAssignedToActivity(workTicket.ContractId.Value),
        };
    }
}

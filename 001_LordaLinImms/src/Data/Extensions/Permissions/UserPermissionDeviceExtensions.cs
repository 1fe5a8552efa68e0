/*
 * Answers device permission questions using the SystemElement permission type, scoped by a single
 * contract id, by a set of ids, or by no contract for creation.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions;

public static class UserPermissionDeviceExtensions
{
    /// <summary>
    /// The cast selects the set-taking HasPermission overload, checking creation with no contract
    /// given.
    /// </summary>
    public static bool CanCreateDevice(this User user) =>
        user.HasPermission(PermissionTypes.SystemElement, PermissionMode.Create, (ISet<long>?)null);

    public static bool CanReadDevice(this User user, ISet<long>? contractIds = null) =>
        user.HasPermission(PermissionTypes.SystemElement, PermissionMode.Read, contractIds);

    public static bool CanReadDevice(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.SystemElement, PermissionMode.Read, contractId);

    public static bool CanUpdateDevice(this User user, ISet<long> contractIds) =>
        user.HasPermission(PermissionTypes.SystemElement, PermissionMode.Update, contractIds);

    public static bool CanUpdateDevice(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.SystemElement, PermissionMode.Update, contractId);

    /// <summary>
    /// A device transition needs three permissions on the same contracts: SystemElement update,
    /// SystemElementStateChange update and CanCreateTransition. Evaluation stops at the first one
    /// that fails. Unlike CanTransitAsset, the state-change permission is required as well.
    /// </summary>
    public static bool CanTransitDevice(this User user, DeviceMachineTransition transition, ISet<long> contractIds) =>
        user.CanUpdateDevice(contractIds) &&
            user.HasPermission(PermissionTypes.SystemElementStateChange, PermissionMode.Update, contractIds) &&
            user.CanCreateTransition(transition, contractIds);

    public static bool CanTransitDevice(this User user, DeviceMachineTransition transition, long contractId) =>
        user.CanUpdateDevice(contractId) &&
            user.HasPermission(PermissionTypes.SystemElementStateChange, PermissionMode.Update, contractId) &&
            user.CanCreateTransition(transition, contractId);
}

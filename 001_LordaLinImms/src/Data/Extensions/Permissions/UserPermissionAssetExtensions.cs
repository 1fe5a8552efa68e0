/*
 * Answers asset permission questions for a user by calling HasPermission with the Asset type, a
 * mode and a contract scope, or HasGlobalPermission for the global variants. The scope may be a
 * single contract id, a set or a sequence of ids, or an asset's active contract ids. Transition
 * checks combine asset update permission with CanCreateTransition, so both must pass.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions;

public static class UserPermissionAssetExtensions
{
    public static bool CanReadAsset(this User user, ISet<long>? contractIds = null) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Read, contractIds);

    public static bool CanReadAsset(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Read, contractId);

    public static bool CanUpdateAsset(this User user, ISet<long> contractIds) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Update, contractIds);

    public static bool CanUpdateAsset(this User user, IEnumerable<long> contractIds) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Update, contractIds);

    public static bool CanUpdateAsset(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Update, contractId);

    public static bool CanDeleteAsset(this User user, ISet<long> contractIds) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Delete, contractIds);

    public static bool CanDeleteAsset(this User user, IEnumerable<long> contractIds) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Delete, contractIds);

    public static bool CanDeleteAsset(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Delete, contractId);

    /// <summary>
    /// A null asset throws. Otherwise editing means Update permission checked against the asset's
    /// active contracts.
    /// </summary>
    public static bool CanEditAsset(this User user, Asset? asset) =>
        asset switch
        {
            null => throw new ArgumentNullException(nameof(asset)),
            _ => user.HasPermission(PermissionTypes.Asset, PermissionMode.Update, asset.GetActiveContractIds()),
        };

    /// <summary>
    /// Global checks go to HasGlobalPermission, which is a separate question from the
    /// contract-scoped checks, so CanEditGlobalAsset and CanEditAsset can give different answers.
    /// </summary>
    public static bool CanEditGlobalAsset(this User user) =>
        user.HasGlobalPermission(PermissionTypes.Asset, PermissionMode.Update);

    /// <summary>
    /// The cast to a nullable set selects the set-taking HasPermission overload, with no contract
    /// given.
    /// </summary>
    public static bool CanCreateAsset(this User user) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Create, (ISet<long>?)null);

    public static bool CanCreateGlobalAsset(this User user) =>
        user.HasGlobalPermission(PermissionTypes.Asset, PermissionMode.Create);

    public static bool CanCreateAsset(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.Asset, PermissionMode.Create, contractId);

    /// <summary>
    /// The &amp;&amp; short-circuits, so CanCreateTransition runs only after update permission on
    /// the same contracts has passed.
    /// </summary>
    public static bool CanTransitAsset(this User user, AssetMachineTransition transition, ISet<long> contractIds) =>
        user.CanUpdateAsset(contractIds) && user.CanCreateTransition(transition, contractIds);

    public static bool CanTransitAsset(this User user, AssetMachineTransition transition, long contractId) =>
        user.CanUpdateAsset(contractId) && user.CanCreateTransition(transition, contractId);
}

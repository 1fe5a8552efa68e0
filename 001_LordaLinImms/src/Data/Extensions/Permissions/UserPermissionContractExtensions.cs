/*
 * Reports whether a user may read a given contract, using Contract read permission on that id.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions;

public static class UserPermissionContractExtensions
{
    public static bool CanReadContract(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.Contract, PermissionMode.Read, contractId);
}

/*
 * Checks whether the user may update their own progress entries or other users' entries; each uses
 * its own permission type without contract scope.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionProgressExtensions
    {
        public static bool CanProgressOwnUpdates(this User user)
        {
            return user.HasPermission(PermissionTypes.UserOwnProgressUpdates, PermissionMode.Update);
        }

        public static bool CanProgressOtherUpdates(this User user)
        {
            return user.HasPermission(PermissionTypes.UserOtherProgressUpdates, PermissionMode.Update);
        }
    }
}

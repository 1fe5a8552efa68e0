/*
 * Profile self-editing needs Update on UserSelfInfo, checked without contract scope.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionSelfExtensions
    {
        public static bool CanUpdateProfile(this User user)
        {
            return user.HasPermission(PermissionTypes.UserSelfInfo, PermissionMode.Update);
        }
    }
}

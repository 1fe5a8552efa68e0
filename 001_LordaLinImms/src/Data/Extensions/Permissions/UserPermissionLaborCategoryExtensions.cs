/*
 * Checks Read permission on labor categories through the contract-free HasPermission overload.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionLaborCategoryExtensions
    {
        public static bool CanReadLaborCategories(this User user)
        {
            return user.HasPermission(PermissionTypes.LaborCategory, PermissionMode.Read);
        }
    }
}

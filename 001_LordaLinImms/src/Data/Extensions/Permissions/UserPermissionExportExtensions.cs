/*
 * Gates grid export and entity-detail export on global Read grants of their own permission types,
 * not scoped to any contract.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionExportExtensions
    {
        public static bool CanExportGrids(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.ExportGrid, PermissionMode.Read);
        }

        public static bool CanExportEntityDetails(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.ExportEntityDetails, PermissionMode.Read);
        }
    }
}

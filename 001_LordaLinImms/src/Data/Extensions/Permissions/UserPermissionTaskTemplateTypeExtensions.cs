/*
 * Reading task template types needs a global Read grant on TaskTemplateType, not a contract-scoped
 * one.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionTaskTemplateTypeExtensions
    {
        public static bool CanReadTaskTemplateType(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.TaskTemplateType, PermissionMode.Read);
        }
    }
}

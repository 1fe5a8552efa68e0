/*
 * Permission checks on case form tasks either reuse the case update rule from CanCreateCaseUpdate
 * or test a permission on the contract of the task's Sr. They return false when the Sr or its
 * contract id is missing.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions;

public static class UserPermissionCaseFormTaskExtensions
{
    public static bool CanCreateSrFormTask(this User user, SR @case)
    {
        ArgumentNullException.ThrowIfNull(@case);

        return user.CanCreateCaseUpdate(@case);
    }

    public static bool CanReadSrFormTask(this User user, SRFormTask task)
    {
        ArgumentNullException.ThrowIfNull(task);

        // Only Case read is tested here, so CaseOwner read, which CanReadCase also accepts, does
        // not grant access to a task.
        return task.Sr switch {
            null => false,
            _ when task.Sr.ContractId == null => false,
            _ => user.HasPermission(PermissionTypes.Case, PermissionMode.Read, task.Sr.ContractId.Value),
        };
    }

    public static bool CanUpdateSrFormTask(this User user, SRFormTask task)
    {
        ArgumentNullException.ThrowIfNull(task);

        return task.Sr switch {
            null => false,
            _ => user.CanCreateCaseUpdate(task.Sr),
        };
    }

    public static bool CanResetSrFormTask(this User user, SRFormTask task)
    {
        ArgumentNullException.ThrowIfNull(task);

        // Resetting needs SrFormReset update, independent of whether the user could update the
        // task.
        return task.Sr switch {
            null => false,
            _ when task.Sr.ContractId == null => false,
            _ => user.HasPermission(
                PermissionTypes.SrFormReset,
                PermissionMode.Update,
                task.Sr.ContractId.Value),
        };
    }
}

/*
 * Decides what a user may do with cases, passed as SR entities, and with their contract-scoped
 * fields by calling HasPermission with case-related permission types. Reading accepts either Case
 * or CaseOwner permission. Updates follow a two-tier rule: Case update permission is enough on its
 * own; otherwise the user must be the creator or an assignee and also hold CaseOwner update.
 * Transition checks build on that rule, each stricter method calling the looser one first and then
 * adding CanCreateTransition and, for user-initiated transitions, CaseStateChange update.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Extensions.Permissions;

public static class UserPermissionCaseExtensions
{
    /// <summary>
    /// Either the general Case read or the narrower CaseOwner read grants access, and the second
    /// check runs only if the first fails.
    /// </summary>
    public static bool CanReadCase(this User user, ISet<long>? contractIds = null) =>
        user.HasPermission(PermissionTypes.Case, PermissionMode.Read, contractIds) ||
            user.HasPermission(PermissionTypes.CaseOwner, PermissionMode.Read, contractIds);

    public static bool CanReadCase(this User user, long contractId) => 
        user.HasPermission(PermissionTypes.Case, PermissionMode.Read, contractId) ||
            user.HasPermission(PermissionTypes.CaseOwner, PermissionMode.Read, contractId);

    /// <summary>
    /// The sequence is materialized once into a HashSet so that the set-taking HasPermission
    /// overload is used.
    /// </summary>
    public static bool CanCreateCase(this User user, IEnumerable<long> contractIds) =>
        user.HasPermission(PermissionTypes.Case, PermissionMode.Create, contractIds.ToHashSet());

    public static bool CanCreateCase(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.Case, PermissionMode.Create, contractId);

    /// <summary>
    /// An issue is a case reported on a device, so it needs case creation on one of the device's
    /// active contracts; with no device there is nothing to report on.
    /// </summary>
    public static bool CanCreateIssue(this User user, Device? device) =>
        device is not null && user.CanCreateCase(device.GetActiveContractIds());

    public static bool CanCreateCaseUpdate(this User user, SR @case)
    {
        ArgumentNullException.ThrowIfNull(@case);

        // Without a contract or a loaded Assigned collection the update is refused, even for users
        // who hold full Case update permission.
        if (@case.ContractId == null || @case.Assigned == null)
        {
            return false;
        }

        if (!user.HasPermission(PermissionTypes.Case, PermissionMode.Update, @case.ContractId.Value))
        {
            // This is the fallback for users without Case update. For example, a user who created
            // the case and holds CaseOwner update, but not Case update, on its contract gets true.
            // The same user without CaseOwner update gets false.
            return (@case.CreatedById == user.Id || @case.Assigned.Any((it) => it.UserId == user.Id)) &&
                user.HasPermission(PermissionTypes.CaseOwner, PermissionMode.Update, @case.ContractId.Value);
        }

        return true;
    }

    public static bool CanCreateCaseTransition(this User user, SR @case, SRMachineTransition transition)
    {
        ArgumentNullException.ThrowIfNull(@case);
        ArgumentNullException.ThrowIfNull(transition);

        if (@case.ContractId == null)
        {
            return false;
        }

        // The contract check above keeps .Value from throwing. CanCreateCaseUpdate repeats that
        // check itself.
        return user.CanCreateCaseUpdate(@case) &&
               user.CanCreateTransition(transition, @case.ContractId.Value);
    }

    public static bool CanCreateUserInitiatedCaseTransition(this User user, SR @case, SRMachineTransition transition)
    {
        ArgumentNullException.ThrowIfNull(@case);
        ArgumentNullException.ThrowIfNull(transition);

        if (@case.ContractId == null)
        {
            return false;
        }

        // This adds CaseStateChange update on top of the full CanCreateCaseTransition check, so a
        // user-initiated transition is never allowed where a plain one is not.
        return user.CanCreateCaseTransition(@case, transition) &&
            user.HasPermission(PermissionTypes.CaseStateChange, PermissionMode.Update, @case.ContractId.Value);
    }

    public static bool CanEditCase(this User user, SR @case)
    {
        ArgumentNullException.ThrowIfNull(@case);

        // Editing uses the AdminCase type, with no owner or assignee fallback.
        return @case.ContractId switch {
            null => false,
            _ => user.HasPermission(PermissionTypes.AdminCase, PermissionMode.Update, @case.ContractId.Value),
        };
    }

    public static bool CanAssignCase(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.CaseAssign, PermissionMode.Update, contractId);

    public static bool CanBeAssignToCase(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.CaseCanBeAssigned, PermissionMode.Read, contractId);

    public static bool CanUpdateCase(this User user, SR @case)
    {
        ArgumentNullException.ThrowIfNull(@case);

        if (@case.ContractId == null || @case.Assigned == null)
        {
            return false;
        }

        // This follows the same rule as CanCreateCaseUpdate, except that the assignee check is
        // computed before the general check. It therefore runs even when Case update permission
        // alone would decide the result.
        bool isAssigned = @case.Assigned.Any((it) => it.UserId == user.Id);

        if (!user.HasPermission(PermissionTypes.Case, PermissionMode.Update, @case.ContractId.Value))
        {
            return (@case.CreatedById == user.Id || isAssigned) &&
                user.HasPermission(PermissionTypes.CaseOwner, PermissionMode.Update, @case.ContractId.Value);
        }

        return true;
    }

    public static bool CanUpdateReportedOnDate(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.CaseReportedOn, PermissionMode.Update, contractId);

    public static bool CanUpdateOccuredOnDate(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.CaseOccurredOn, PermissionMode.Update, contractId);

    public static bool CanSelectServiceBudget(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.CaseSelectServiceBudget, PermissionMode.Read, contractId);

    public static bool CanSelectInitialPriority(this User user, long contractId) =>
        user.HasPermission(PermissionTypes.CaseSelectInitialPriority, PermissionMode.Update, contractId);
}

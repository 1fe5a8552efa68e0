/*
 * Work-ticket permission checks covering reading, creating, scheduling, being assigned, updating
 * and changing state, most of them scoped to a contract. CanUpdateWorkTicket is the core rule, and
 * the state-change check builds on it and on the transition's own permission.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System;
using System.Linq;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
public static class UserPermissionWorkTicketExtensions
{
/// <summary>
/// Either WorkTicket or WorkTicketOwner read access is enough. With no contract id, the
/// contract-free HasPermission overload is asked instead.
/// </summary>
public static bool CanReadWorkTicket(this User user, long? contractId = null)
{
return contractId == null
? user.HasPermission(PermissionTypes.WorkTicket, PermissionMode.Read)
|| user.HasPermission(PermissionTypes.WorkTicketOwner, PermissionMode.Read)
: user.HasPermission(
PermissionTypes.WorkTicket,
PermissionMode.Read,
contractId.Value)
|| user.HasPermission(
PermissionTypes.WorkTicketOwner,
PermissionMode.Read,
contractId.Value);
}

public static bool CanReadWorkTicketStateMachine(this User user)
{
return user.HasPermission(PermissionTypes.WtStateMachine, PermissionMode.Read);
}

public static bool CanCreateWorkTicket(this User user) =>
user.HasPermission(PermissionTypes.WorkTicket, PermissionMode.Create);

public static bool CanScheduleWorkTicket(
this User user,
long contractId)
{
// Zero counts as no contract and throws ArgumentNullException, as in CanBeAssignedToWorkTicket.
if (contractId == 0) throw new ArgumentNullException(nameof(contractId));

return user.HasPermission(
PermissionTypes.ScheduleWorkTicket,
PermissionMode.Update,
contractId);
}

public static bool CanScheduleWorkTicket(
this User user,
WT workTicket)
{
if (workTicket == null) throw new ArgumentNullException(nameof(workTicket));

return workTicket.ContractId == null
? false
: user.HasPermission(
PermissionTypes.ScheduleWorkTicket,
PermissionMode.Update,
workTicket.ContractId.Value);
}

public static bool CanCreateWorkTicket(this User user, SR @case)
{
if (@case == null) throw new ArgumentNullException(nameof(@case));

return @case.ContractId == null
? false
: user.HasPermission(
PermissionTypes.WorkTicket,
PermissionMode.Create,
@case.ContractId.Value);
}

public static bool CanBeAssignedToWorkTicket(
this User user,
long contractId)
{
return contractId == 0
? throw new ArgumentNullException(nameof(contractId))
: user.HasPermission(
PermissionTypes.WtCanBeAssigned,
PermissionMode.Read,
contractId);
}

public static bool CanUpdateWorkTicket(this User user, WT workTicket)
{
if (workTicket == null) throw new ArgumentNullException(nameof(workTicket));
// A ticket with no contract or a null Assigned collection is never updatable, even for a user with
// full WorkTicket update.
if (workTicket.ContractId == null || workTicket.Assigned == null) return false;
// Full WorkTicket update on the contract grants access. Otherwise the user must be the creator or
// one of the assigned and must also hold WorkTicketOwner update. For example, a creator with only
// WorkTicketOwner update gets true, while an unrelated user with that same permission gets false.
return user.HasPermission(
PermissionTypes.WorkTicket,
PermissionMode.Update,
workTicket.ContractId.Value)
? true
: (workTicket.CreatedById == user.Id) || workTicket
.Assigned
.Any(it => it.UserId == user.Id)
? user.HasPermission(
PermissionTypes.WorkTicketOwner,
PermissionMode.Update,
workTicket.ContractId.Value)
: false;
}

public static bool CanTransitionWorkTicket(
this User user,
WT workTicket,
WTMachineTransition transition)
{
if (workTicket == null) throw new ArgumentNullException(nameof(workTicket));

// Requires a contract, update rights on the ticket, WorkTicketStateChange update on that contract,
// and the transition's own permission for it. A null transition throws only once the earlier
// checks pass.
return workTicket.ContractId != null && user.CanUpdateWorkTicket(workTicket)
? user.HasPermission(
PermissionTypes.WorkTicketStateChange,
PermissionMode.Update,
workTicket.ContractId.Value)
? user.CanCreateTransition(transition, workTicket.ContractId.Value)
: false
: false;
}
}
}

/*
 * Permission checks for form tasks on a work ticket. Creating and updating defer to the ticket's
 * update rule, while reading and resetting check WorkTicket read or WtFormReset update on the
 * ticket's contract.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
public static class UserPermissionWTFormTaskExtensions
{
public static bool CanCreateWtFormTask(
this User user,
WT workTicket)
{
return workTicket == null
? throw new ArgumentNullException(nameof(workTicket))
: user.CanUpdateWorkTicket(workTicket);
}

public static bool CanReadWtFormTask(
this User user,
WTFormTask task)
{
if (task == null) throw new ArgumentNullException(nameof(task));
// A task with no ticket, or whose ticket has no contract, is never readable, and reset below
// follows the same rule.
return task.Wt?.ContractId == null
? false
: user.HasPermission(
PermissionTypes.WorkTicket,
PermissionMode.Read,
task.Wt.ContractId.Value);
}

public static bool CanUpdateWtFormTask(
this User user,
WTFormTask task)
{
if (task == null) throw new ArgumentNullException(nameof(task));
return task.Wt == null ? false : user.CanUpdateWorkTicket(task.Wt);
}

public static bool CanResetWtFormTask(
this User user,
WTFormTask task)
{
if (task == null) throw new ArgumentNullException(nameof(task));
return task.Wt?.ContractId == null
? false
: user.HasPermission(
PermissionTypes.WtFormReset,
PermissionMode.Update,
task.Wt.ContractId.Value);
}
}
}

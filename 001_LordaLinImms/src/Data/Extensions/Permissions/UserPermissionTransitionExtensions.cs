/*
 * Decides whether a user may create a machine transition. It reads the entity and mode from the
 * transition's own permission and checks them against either a set of contracts or a single
 * contract.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
public static class UserPermissionTransitionExtensions
{
public static bool CanCreateTransition(
this User user,
MachineTransition transition,
ISet<long> contractIds)
{
if (transition == null) throw new ArgumentNullException(nameof(transition));
if (contractIds == null) throw new ArgumentNullException(nameof(contractIds));

// A transition with no permission is open to every user, while one whose permission lacks an
// entity or a mode is refused.
if (transition.Permission == null) return true;
return transition.Permission.Entity == null || transition.Permission.Mode == null
? false
: user.HasPermission(transition.Permission.Entity, transition.Permission.Mode, contractIds);
}

public static bool CanCreateTransition(
this User user,
MachineTransition transition,
long contractId)
{
if (transition == null) throw new ArgumentNullException(nameof(transition));
// A contract id of zero is rejected by throwing ArgumentNullException.
if (contractId == default(long)) throw new ArgumentNullException(nameof(contractId)); ;

if (transition.Permission == null) return true;
return transition.Permission.Entity == null || transition.Permission.Mode == null
? false
: user.HasPermission(transition.Permission.Entity, transition.Permission.Mode, contractId);
}
}
}

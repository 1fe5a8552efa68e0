/*
 * Work-form read checks for four kinds of owner. An SR or WT is checked against its single
 * contract, and a device or location against the set of active contracts from
 * GetActiveContractIds.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
public static class UserPermissionWorkFormExtensions
{
public static bool CanReadWorkForm(this User user, SR @case)
{
if (@case == null) throw new ArgumentNullException(nameof(@case));

// An SR without a contract is refused without asking HasPermission, and the WT overload below does
// the same; a null argument throws.
return @case.ContractId == null
? false
: user.HasPermission(
PermissionTypes.WorkForm,
PermissionMode.Read,
@case.ContractId.Value);
}

public static bool CanReadWorkForm(this User user, WT workTicket)
{
if (workTicket == null) throw new ArgumentNullException(nameof(workTicket));

return workTicket.ContractId == null
? false
: user.HasPermission(
PermissionTypes.WorkForm,
PermissionMode.Read,
workTicket.ContractId.Value);
}

public static bool CanReadWorkForm(this User user, Device device)
{
return device == null
? throw new ArgumentNullException(nameof(device))
: user.HasPermission(
PermissionTypes.WorkForm,
PermissionMode.Read,
device.GetActiveContractIds());
}

public static bool CanReadWorkForm(this User user, Location location)
{
return location == null
? throw new ArgumentNullException(nameof(location))
: user.HasPermission(
PermissionTypes.WorkForm,
PermissionMode.Read,
location.GetActiveContractIds());
}
}

}

/*
 * Checks Read permission on service terms for a case's contract or for an explicit contract id.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionServiceTermsExtensions
    {
        public static bool CanReadServiceTerms(this User user, SR @case)
        {
            ArgumentNullException.ThrowIfNull(@case);

            // A case without a contract returns false.
            return @case.ContractId is not null && user.HasPermission(PermissionTypes.ServiceTerms, PermissionMode.Read, @case.ContractId.Value);
        }

        public static bool CanReadServiceTerms(this User user, long contractId)
        {
            // A contract id of 0 is rejected with ArgumentNullException before any lookup; other
            // values, negatives included, are passed on.
            if (contractId == 0) throw new ArgumentNullException(nameof(contractId));

            return user.HasPermission(PermissionTypes.ServiceTerms, PermissionMode.Read, contractId);
        }
    }
}

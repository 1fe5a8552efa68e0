/*
 * Checks Read permission on job numbers, either for an optional set of contracts or for one
 * contract id.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionJobNumberExtensions
    {
        /// <summary>
        /// Called with no argument, this passes a null set to HasPermission, and the meaning of
        /// null is left to that method.
        /// </summary>
        public static bool CanReadJobNumber(this User user, ISet<long> contractIds = null)
        {
            return user.HasPermission(PermissionTypes.JobNumber, PermissionMode.Read, contractIds);
        }

        public static bool CanReadJobNumber(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.JobNumber, PermissionMode.Read, contractId);
        }
    }
}

/*
 * Wraps the Drawing permission type in Read and Update checks, scoped to no contract, to a single
 * contract id, or to a set or sequence of ids.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionDrawingExtensions
    {
        public static bool CanReadDrawing(this User user)
        {
            // The null is cast to IEnumerable<long>? so the call binds to the sequence overload of
            // HasPermission instead of being ambiguous between the set and sequence overloads.
            return user.HasPermission(PermissionTypes.Drawing, PermissionMode.Read, (IEnumerable<long>?)null);
        }

        public static bool CanReadDrawing(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.Drawing, PermissionMode.Read, contractId);
        }

        public static bool CanReadDrawing(this User user, ISet<long> contractIds)
        {
            return user.HasPermission(PermissionTypes.Drawing, PermissionMode.Read, contractIds);
        }

        /// <summary>
        /// Lets callers pass a LINQ query without building a set; a HashSet argument still binds to
        /// the ISet overload because ISet&lt;long&gt; is the more specific type.
        /// </summary>
        public static bool CanReadDrawing(this User user, IEnumerable<long> contractIds)
        {
            return user.HasPermission(PermissionTypes.Drawing, PermissionMode.Read, contractIds);
        }

        public static bool CanUpdateDrawing(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.Drawing, PermissionMode.Update, contractId);
        }

        public static bool CanUpdateDrawing(this User user, ISet<long> contractIds)
        {
            return user.HasPermission(PermissionTypes.Drawing, PermissionMode.Update, contractIds);
        }
    }
}

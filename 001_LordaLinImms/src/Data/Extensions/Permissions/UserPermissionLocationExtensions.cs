/*
 * Checks Read and Update permission on locations, scoped to an optional contract set, a sequence,
 * one contract id, or a location's own active contracts.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionLocationExtensions
    {
        /// <summary>
        /// With no argument a null set is passed on, and HasPermission decides what null means.
        /// </summary>
        public static bool CanReadLocation(this User user, ISet<long> contractIds = null)
        {
            return user.HasPermission(PermissionTypes.Location, PermissionMode.Read, contractIds);
        }

        public static bool CanReadLocation(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.Location, PermissionMode.Read, contractId);
        }

        public static bool CanUpdateLocation(this User user, ISet<long> contractIds)
        {
            return user.HasPermission(PermissionTypes.Location, PermissionMode.Update, contractIds);
        }

        public static bool CanUpdateLocation(this User user, IEnumerable<long> contractIds)
        {
            return user.HasPermission(PermissionTypes.Location, PermissionMode.Update, contractIds);
        }

        public static bool CanUpdateLocation(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.Location, PermissionMode.Update, contractId);
        }

        /// <summary>
        /// Throws its own ArgumentNullException for a null location, then checks Update against the
        /// contract ids returned by GetActiveContractIds.
        /// </summary>
        public static bool CanUpdateLocation(this User user, Location location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));

            return user.HasPermission(PermissionTypes.Location, PermissionMode.Update, location.GetActiveContractIds());
        }
    }
}

/*
 * Checks Read permission on production cells, either for a set of contract ids or for one contract
 * id.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionProductionCellExtensions
    {

        public static bool CanReadProductionCells(this User user, ISet<long> contractIds)
        {
            return user.HasPermission(PermissionTypes.ProductionCell, PermissionMode.Read, contractIds);
        }

        public static bool CanReadProductionCells(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.ProductionCell, PermissionMode.Read, contractId);
        }
    }
}

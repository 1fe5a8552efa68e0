/*
 * Maps global Read grants of the mobile-client permission types to the work the mobile client
 * should load, production or sustainment. It also picks the default entity grouping from them.
 * Every check here is global; none is scoped to a contract.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionMobileExtensions
    {
        /// <summary>
        /// True when the user holds either production grant, all work or assigned work.
        /// </summary>
        public static bool MobileProductionLoadType(this User user)
        {
            return user.MobileProductionAllWork() || user.MobileProductionAssignedWork();
        }
        public static bool MobileProductionAllWork(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.MobileClientProductionAllWork, PermissionMode.Read);
        }

        public static bool MobileProductionAssignedWork(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.MobileClientProductionAssignedWork, PermissionMode.Read);
        }

        /// <summary>
        /// True when any of the three sustainment grants is held.
        /// </summary>
        public static bool MobileSustainmentLoadType(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.MobileClientSustainmentAllWork, PermissionMode.Read) ||
                   user.HasGlobalPermission(PermissionTypes.MobileClientSustainmentAllSystemElements, PermissionMode.Read) ||
                   user.HasGlobalPermission(PermissionTypes.MobileClientSustainmentAssignedWork, PermissionMode.Read);
        }

        public static bool MobileSustainmentHasAllSystemElements(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.MobileClientSustainmentAllSystemElements, PermissionMode.Read);
        }

        public static bool MobileSustainmentAllWork(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.MobileClientSustainmentAllWork, PermissionMode.Read);
        }

        public static bool MobileSustainmentAssignedWork(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.MobileClientSustainmentAssignedWork, PermissionMode.Read);
        }

        /// <summary>
        /// Production is checked first, so a user holding a production grant and sustainment
        /// all-work gets My. All is returned only when no production grant is held and sustainment
        /// all-work is held. Every other case, including a user with no mobile grants, falls to My.
        /// </summary>
        public static EntityGrouping GetDefaultEntityGrouping(this User user)
        {
            if (user.MobileProductionLoadType())
            {
                return EntityGrouping.My;
            }

            if (user.MobileSustainmentLoadType() && user.MobileSustainmentAllWork())
            {
                return EntityGrouping.All;
            }

            return EntityGrouping.My;
        }
    }
}

/*
 * Works out which case menu entries show, from navigation permissions and a flag that turns on
 * per-category case screens.
 */
using System;

namespace LordaLin.Imms.Models
{
    public sealed class NavigationCaseMenuVisibilityModel
    {
        public bool CanShowDedicatedLotoCases { get; private init; }
        public bool CanShowCases { get; private init; }
        public bool CanShowPlansAndPermits { get; private init; }
        public bool CanShowIssues { get; private init; }
        public bool CanShowPreventiveMaintenance { get; private init; }

        public static NavigationCaseMenuVisibilityModel Resolve(
            NavigationPermissionModel permissionModel,
            bool showPerCategoryCaseScreens)
        {
            ArgumentNullException.ThrowIfNull(permissionModel);

            var showDedicatedLoto = permissionModel.CanShowLotoCases;
            // With per-category screens off, only the generic Cases entry can show. With them on,
            // it is hidden and plans and permits, issues and preventive maintenance can show
            // instead. E.g. flag false and CanShowNonLotoCases true gives Cases true and the other
            // three false. The dedicated LOTO entry ignores the flag.
            var showGenericCases = permissionModel.CanShowNonLotoCases || permissionModel.CanShowGenericCaseCreateFallback;
            return new NavigationCaseMenuVisibilityModel
            {
                CanShowDedicatedLotoCases = showDedicatedLoto,
                CanShowCases = !showPerCategoryCaseScreens && showGenericCases,
                CanShowPlansAndPermits = showPerCategoryCaseScreens && permissionModel.CanShowNonLotoPlansAndPermits,
                CanShowIssues = showPerCategoryCaseScreens && permissionModel.CanShowIssues,
                CanShowPreventiveMaintenance = showPerCategoryCaseScreens && permissionModel.CanShowPreventiveMaintenance,
            };
        }
    }
}

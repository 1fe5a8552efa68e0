/*
 * Mutable flags, each deciding whether one navigation destination is available; all start false.
 * NavigationCaseMenuVisibilityModel.Resolve reads the LOTO and non-LOTO case flags, the generic
 * create fallback, non-LOTO plans and permits, issues and preventive maintenance.
 */
namespace LordaLin.Imms.Models
{
    public sealed class NavigationPermissionModel
    {
        public bool CanShowProductionCell { get; set; }
        public bool CanShowGenericCaseCreateFallback { get; set; }
        public bool CanShowCases { get; set; }
        public bool CanShowNonLotoCases { get; set; }
        public bool CanShowPlansAndPermits { get; set; }
        public bool CanShowNonLotoPlansAndPermits { get; set; }
        public bool CanShowLotoCases { get; set; }
        public bool CanShowIssues { get; set; }
        public bool CanShowPreventiveMaintenance { get; set; }
        public bool CanShowWorkTickets { get; set; }
        public bool CanShowWorkPackages { get; set; }
        public bool CanShowAssets { get; set; }
        public bool CanShowCalendar { get; set; }
        public bool CanShowDrawings { get; set; }
        public bool CanShowDevices { get; set; }
        public bool CanShowDeviceTasks { get; set; }
    }
}

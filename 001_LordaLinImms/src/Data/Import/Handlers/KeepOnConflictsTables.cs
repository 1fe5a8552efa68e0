/*
 * Holds a fixed set of domain table names listed as keep-on-conflict, exposed only as
 * IReadOnlySet. The HashSet uses the default ordinal comparer, so lookups must match a name's
 * exact case.
 */
namespace LordaLin.Imms.Data.Import.Handlers {
    /// <summary>
    /// KeepOnConflict tables
    /// </summary>
    internal static class KeepOnConflictsTables {

        internal static readonly IReadOnlySet<string> KeepOnConflictTables = new HashSet<string>() {
            "AssetModel",
            "AssetType",
            "Contract",
            "Device",
            "DeviceLink",
            "DeviceLinkType",
            "Invoice",
            "JobNumber",
            "LocationType",
            "MachineTransition",
            "Organization",
            "Permission",
            "Person",
            "PMRule",
            "SR",
            "StateReason",
            "Task",
            "WorkForm",
            "WT",
        };
    }
}

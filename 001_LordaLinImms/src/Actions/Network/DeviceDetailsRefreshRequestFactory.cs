/*
 * Builds the DevicesGet request for a device-details refresh from a context. File fields and links
 * are always requested, and PM tasks, completed PM tasks and SR form tasks never are. Device
 * tasks, SRs and SR updates are requested only for production users. The production cell filter
 * holds just the current cell, or is null when there is none.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions.Network;

public static class DeviceDetailsRefreshRequestFactory
{
    public static DevicesGet Create(DeviceDetailsRefreshRequestContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var includeProductionOnlyState = context.IsProductionUser;
        var includeProductionOnlyWork = context.IsProductionUser;
        // Example: Automatic mode with IsProductionUser false yields false, so UpdatedAfter is
        // sent as null even when the context sets it.
        var includeUpdatedAfterFilter =
            context.RefreshMode == DetailsRefreshMode.Automatic
            && context.IsProductionUser;

        return new DevicesGet
        {
            ContractIds = context.ContractSyncIds,
            DeviceIds = context.DeviceSyncIds,
            // Mobile device details only need data needed to render or identify a device.
            // Keep expensive history branches out of the refresh payload.
            IncludeDeviceFileFields = true,
            IncludeDeviceLinks = true,
            IncludeDeviceTasks = context.IsProductionUser,
            IncludePMTasks = false,
            IncludeCompletedPMTasks = false,
            IncludeSRs = includeProductionOnlyState,
            IncludeSRUpdates = includeProductionOnlyWork,
            IncludeSRFormTasks = false,
            ProductionCellIds = context.CurrentProductionCellSyncId is null
                ? null
                : new HashSet<long> { context.CurrentProductionCellSyncId.Value },
            UpdatedAfter = includeUpdatedAfterFilter ? context.UpdatedAfter : null,
        };
    }
}

/*
 * Clears every nullable link that points at devices or assets about to be deleted, so the rows
 * that hold those links can stay once the targets are gone. Each method runs one bulk UPDATE per
 * linking column, setting it to null where its value is in the given id query. The methods only
 * run inside a transaction the caller has already begun, so the clearing and the later deletion
 * commit or roll back together. The updates go straight to the database, so entities already
 * tracked by the context keep their old key values.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Holds no state; each call works only through the DataContext it is given.
    /// </summary>
    internal static class ContractCleanupReferences
    {
        /// <summary>
        /// Takes the device ids as a query rather than a list, so EF Core folds it into each UPDATE
        /// as a subquery. It is evaluated again for every statement and sees the changes made by
        /// the statements before it in the same transaction.
        /// </summary>
        public static async Task DetachDeviceReferencesAsync(
            DataContext dc,
            IQueryable<long> deviceIdsToDelete,
            CancellationToken ct)
        {
            // Without an open transaction each ExecuteUpdateAsync would commit by itself. A
            // failure partway would then leave links cleared while the devices still exist.
            if (dc.Database.CurrentTransaction == null)
            {
                throw new InvalidOperationException(
                    "Device reference cleanup requires the deletion transaction.");
            }

            // Clears the parent link on child devices first, so children whose parent is deleted
            // become top-level devices rather than being removed.
            await dc.Set<Device>()
                .Where(it => it.ParentId.HasValue && deviceIdsToDelete.Contains(it.ParentId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.ParentId, (long?)null),
                    ct);

            await dc.Set<DeviceHistory>()
                .Where(it => it.ParentId.HasValue && deviceIdsToDelete.Contains(it.ParentId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.ParentId, (long?)null),
                    ct);

            await dc.Set<SR>()
                .Where(it => it.DeviceId.HasValue && deviceIdsToDelete.Contains(it.DeviceId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.DeviceId, (long?)null),
                    ct);

            await dc.Set<Budget>()
                .Where(it => it.DeviceId.HasValue && deviceIdsToDelete.Contains(it.DeviceId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.DeviceId, (long?)null),
                    ct);

            await dc.Set<WorkFormData>()
                .Where(it => it.DeviceId.HasValue && deviceIdsToDelete.Contains(it.DeviceId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.DeviceId, (long?)null),
                    ct);

            await dc.Set<DeviceIncompliance>()
                .Where(it => it.DeviceId.HasValue && deviceIdsToDelete.Contains(it.DeviceId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.DeviceId, (long?)null),
                    ct);

            // Drawing sets link to a device through RootDeviceId rather than DeviceId. A set whose
            // root device is deleted keeps existing with no root.
            await dc.Set<DrawingSet>()
                .Where(it => it.RootDeviceId.HasValue && deviceIdsToDelete.Contains(it.RootDeviceId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.RootDeviceId, (long?)null),
                    ct);
        }

        /// <summary>
        /// Works like DetachDeviceReferencesAsync, with the same transaction requirement, but for
        /// rows that link to assets.
        /// </summary>
        public static async Task DetachAssetReferencesAsync(
            DataContext dc,
            IQueryable<long> assetIdsToDelete,
            CancellationToken ct)
        {
            if (dc.Database.CurrentTransaction == null)
            {
                throw new InvalidOperationException(
                    "Asset reference cleanup requires the deletion transaction.");
            }

            await dc.Set<Device>()
                .Where(device => device.AssetId.HasValue
                              && assetIdsToDelete.Contains(device.AssetId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(device => device.AssetId, (long?)null),
                    ct);

            // Assets whose parent asset is deleted lose their parent link and become top-level
            // assets.
            await dc.Set<Asset>()
                .Where(asset => asset.ParentId.HasValue && assetIdsToDelete.Contains(asset.ParentId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(asset => asset.ParentId, (long?)null),
                    ct);

            await dc.Set<DeviceHistory>()
                .Where(it => it.AssetId.HasValue && assetIdsToDelete.Contains(it.AssetId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.AssetId, (long?)null),
                    ct);

            await dc.Set<DeviceIssue>()
                .Where(it => it.AssetId.HasValue && assetIdsToDelete.Contains(it.AssetId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.AssetId, (long?)null),
                    ct);

            await dc.Set<InitialDeviceIssue>()
                .Where(it => it.AssetId.HasValue && assetIdsToDelete.Contains(it.AssetId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.AssetId, (long?)null),
                    ct);

            await dc.Set<ImmsTask>()
                .Where(it => it.AssetId.HasValue && assetIdsToDelete.Contains(it.AssetId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.AssetId, (long?)null),
                    ct);

            // DeviceUpdate links to assets through two columns, so it needs two statements. A row
            // whose installed and uninstalled assets are both deleted has both columns cleared,
            // one per statement.
            await dc.Set<DeviceUpdate>()
                .Where(it => it.InstalledAssetId.HasValue && assetIdsToDelete.Contains(it.InstalledAssetId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.InstalledAssetId, (long?)null),
                    ct);

            await dc.Set<DeviceUpdate>()
                .Where(it => it.UninstalledAssetId.HasValue && assetIdsToDelete.Contains(it.UninstalledAssetId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.UninstalledAssetId, (long?)null),
                    ct);

            await dc.Set<AssetStateUpdateRecord>()
                .Where(it => it.AssetId.HasValue && assetIdsToDelete.Contains(it.AssetId.Value))
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(it => it.AssetId, (long?)null),
                    ct);
        }
    }
}

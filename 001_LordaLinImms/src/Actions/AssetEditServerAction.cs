/*
 * Server-side step for an asset edit. It loads the asset being edited, writes back what the server
 * returned (identity, sync state, timestamps, materialized path and custom field values), and
 * undoes the edit on failure. LoadEntityAsync and ProcessResultEntityAsync are protected helpers
 * for derived actions. The five sync-id overrides let the inherited custom field code resolve ids
 * for each value kind. Rollback defers to the base class first and then notifies listeners through
 * the event bus.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// TServerAction ties the snapshot to an edit action over the asset DTO family, and the base class
/// supplies Snapshot, EventBus and the custom field sync used below.
/// </summary>
public abstract class AssetEditServerAction<TServerAction, TSnapshot>(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor)
    : EntityUpdateServerAction<TSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    where TServerAction : EntityEavEditAction<Asset_MDTO, AssetAttributeString_DTO, AssetAttributeLong_DTO,
            AssetAttributeDouble_DTO, AssetAttributeChoice_DTO, AssetAttributeDatetime_DTO, AssetAttributeFile_DTO>
    where TSnapshot : AssetEditSnapshot<TServerAction>
{
    protected Task<Asset> LoadEntityAsync(DataContext dc, CancellationToken ct)
    {
        // The id is looked up in the snapshot by the Asset type, then the asset is loaded with its
        // custom fields.
        var id = Snapshot.GetEntityId(typeof(Asset));
        return AssetQueries.GetAssetForUpdateWithCustomFieldsAsync(dc, id, ct);
    }

    /// <summary>
    /// Copies the server's view of the asset onto the local entity so that later syncs can match it
    /// by SyncId and Uuid; no save happens in this method.
    /// </summary>
    protected async Task ProcessResultEntityAsync(DataContext dc, Asset asset, Asset_MDTO assetMdto, CancellationToken ct)
    {
        asset.SyncId = assetMdto.Id;
        asset.SyncStatus = DataSyncStatus.Synchronized;
        asset.Uuid = assetMdto.Uuid;
        asset.Updated = assetMdto.Updated;
        asset.LastModified = assetMdto.LastModified;
        var syncMapper = new DataMapper();
        // A new DataMapper is created for each call and used only to turn the server's
        // materialized path into the local type.
        asset.MaterializedPath = syncMapper.Map<MaterializedPath>(assetMdto.MaterializedPath);
        // A null list from the server still runs the custom field sync, just with no values.
        var customFieldValues = assetMdto.CustomFieldValues ?? [];
        await SynchronizeCustomFieldsAsync(dc, customFieldValues, ct);
    }

    /// <summary>
    /// Each of these overrides sends one value kind to the shared generic lookup, using the asset
    /// attribute entity of that kind.
    /// </summary>
    protected override Task<Dictionary<string, long>> GetChoiceSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeChoice>(dc, uuids, ct);

    protected override Task<Dictionary<string, long>> GetDatetimeSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeDatetime>(dc, uuids, ct);

    protected override Task<Dictionary<string, long>> GetDoubleSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeDouble>(dc, uuids, ct);

    protected override Task<Dictionary<string, long>> GetLongSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeLong>(dc, uuids, ct);

    protected override Task<Dictionary<string, long>> GetStringSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeString>(dc, uuids, ct);

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        // The base rollback runs first, and the event is posted only after it completes.
        await base.Rollback(dc, discarding, ct);
        // Only a snapshot whose action type is exactly Client.AssetEdit gets an edit notice for
        // this asset; any other edit action takes the else branch.
        if (Snapshot is AssetEditSnapshot<Client.AssetEdit>)
        {
            await EventBus.Post(new UpdatesCreatedEvent([new UpdateActionData(Snapshot.GetEntityId(typeof(Asset)), UpdateActionType.Edit, UpdateActionObject.Asset)]));
        }
        else
        {
            //instead of discarding/deleting the asset here, we just "delete" the pending update + send back a global "reload" request to refresh local data
            await EventBus.Post(new UpdatesCreatedEvent([new UpdateActionData(0, UpdateActionType.Delete, UpdateActionObject.Asset)]));
        }
    }
}

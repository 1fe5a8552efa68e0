/*
 * Server-side step for an asset update record. It loads the affected asset, applies the identity,
 * sync state, timestamps and custom field values the server returned, and reverts on failure.
 * Unlike the edit action, it does not copy a materialized path. The five sync-id overrides feed
 * the inherited custom field sync, and Rollback runs the base rollback before posting an event
 * through the event bus.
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
/// TServerAction is an update action whose payload includes AssetUpdate_DTO, and the snapshot type
/// is bound to that same action.
/// </summary>
public abstract class AssetUpdateServerAction<TServerAction, TSnapshot> : EntityUpdateServerAction<TSnapshot>
    where TServerAction : EntityUpdateAction<Asset_MDTO, AssetAttributeString_DTO, AssetAttributeLong_DTO,
        AssetAttributeDouble_DTO, AssetAttributeChoice_DTO, AssetAttributeDatetime_DTO, AssetAttributeFile_DTO, AssetUpdate_DTO>
    where TSnapshot : AssetUpdateSnapshot<TServerAction>
{
    protected AssetUpdateServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) 
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor) { }

    /// <summary>
    /// Reads the asset id from the snapshot under typeof(Asset) and loads the asset with its custom
    /// fields.
    /// </summary>
    protected Task<Asset> LoadEntityAsync(DataContext dc, CancellationToken ct)
    {
        var id = Snapshot.GetEntityId(typeof(Asset));
        return AssetQueries.GetAssetForUpdateWithCustomFieldsAsync(dc, id, ct);
    }

    /// <summary>
    /// Marks the local asset Synchronized and takes the server's SyncId, Uuid and timestamps; a
    /// null custom field list from the server is treated as empty.
    /// </summary>
    protected async Task ProcessResultEntityAsync(DataContext dc, Asset asset, Asset_MDTO assetMdto, CancellationToken ct)
    {
        asset.SyncId = assetMdto.Id;
        asset.SyncStatus = DataSyncStatus.Synchronized;
        asset.Uuid = assetMdto.Uuid;
        asset.Updated = assetMdto.Updated;
        asset.LastModified = assetMdto.LastModified;
        var customFieldValues = assetMdto.CustomFieldValues ?? [];
        await SynchronizeCustomFieldsAsync(dc, customFieldValues, ct);
    }

    /// <summary>
    /// These map each value kind to the generic lookup over the matching asset attribute entity.
    /// </summary>
    protected override Task<Dictionary<string, long>> GetChoiceSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeChoice>(dc, uuids, ct);
    protected override Task<Dictionary<string, long>> GetDatetimeSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeDatetime>(dc, uuids, ct);
    protected override Task<Dictionary<string, long>> GetDoubleSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeDouble>(dc, uuids, ct);
    protected override Task<Dictionary<string, long>> GetLongSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeLong>(dc, uuids, ct);
    protected override Task<Dictionary<string, long>> GetStringSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<AssetAttributeString>(dc, uuids, ct);

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        // The base rollback completes before any notice is posted.
        await base.Rollback(dc, discarding, ct);
        // A snapshot whose action type is exactly Client.AssetUpdate gets an edit notice for its
        // asset id; other update actions fall through to the global reload.
        if (Snapshot is AssetUpdateSnapshot<Client.AssetUpdate>)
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

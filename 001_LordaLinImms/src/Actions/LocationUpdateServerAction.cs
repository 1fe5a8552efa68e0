/*
 * Base for server actions that push a locally edited location and then reconcile the local row
 * with the server's reply. A subclass loads the location named by the snapshot, then passes the
 * server's returned copy to ProcessResultEntityAsync, which stamps sync data and synchronizes
 * custom fields. The five sync-id overrides let the inherited custom-field logic resolve location
 * attribute values. Rollback defers to the base rollback and then announces a local location
 * update on the event bus.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public abstract class LocationUpdateServerAction<TServerAction, TSnapshot>(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor)
    : EntityUpdateServerAction<TSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    where TSnapshot : LocationUpdateSnapshot<TServerAction>
    where TServerAction : EntityEavEditAction<
        Location_MDTO,
        LocationAttributeString_DTO,
        LocationAttributeLong_DTO,
        LocationAttributeDouble_DTO,
        LocationAttributeChoice_DTO,
        LocationAttributeDatetime_DTO,
        LocationAttributeFile_DTO>
{
    /// <summary>
    /// Takes the location id recorded in the snapshot and loads that row with its details and
    /// custom field values; SingleAsync throws when no row or more than one row matches, so the
    /// location must still exist locally.
    /// </summary>
    protected Task<Location> LoadEntityAsync(DataContext dc, CancellationToken ct)
    {
        var locationId = Snapshot.GetEntityId(typeof(Location));
        return dc.Set<Location>()
            .GetLocationDetails()
            .GetCustomFieldValues()
            .SingleAsync(it => it.Id == locationId, ct);
    }

    protected async Task ProcessResultEntityAsync(DataContext dc, Location location, Location_MDTO locationMdto, CancellationToken ct)
    {
        // The server id becomes SyncId and the row is marked Synchronized, linking the local
        // entity to its server record; Updated is copied from the server so both sides share one
        // timestamp.
        location.SyncId = locationMdto.Id;
        location.SyncStatus = DataSyncStatus.Synchronized;
        location.Updated = locationMdto.Updated;
        // A null CustomFieldValues list from the server is treated as empty, so the custom field
        // sync still runs instead of failing on null.
        await SynchronizeCustomFieldsAsync(dc, locationMdto.CustomFieldValues ?? [], ct);
    }

    /// <summary>
    /// Each of these five overrides sends its lookup to the shared helper with the matching
    /// location attribute entity type, so choice, datetime, double, long and string sync ids are
    /// resolved against location values only.
    /// </summary>
    protected override Task<Dictionary<string, long>> GetChoiceSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct)
    {
        return GetCustomFieldValueSyncIdsAsync<LocationAttributeChoice>(dc, uuids, ct);
    }

    protected override Task<Dictionary<string, long>> GetDatetimeSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct)
    {
        return GetCustomFieldValueSyncIdsAsync<LocationAttributeDatetime>(dc, uuids, ct);
    }

    protected override Task<Dictionary<string, long>> GetDoubleSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct)
    {
        return GetCustomFieldValueSyncIdsAsync<LocationAttributeDouble>(dc, uuids, ct);
    }

    protected override Task<Dictionary<string, long>> GetLongSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct)
    {
        return GetCustomFieldValueSyncIdsAsync<LocationAttributeLong>(dc, uuids, ct);
    }

    protected override Task<Dictionary<string, long>> GetStringSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct)
    {
        return GetCustomFieldValueSyncIdsAsync<LocationAttributeString>(dc, uuids, ct);
    }

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        await base.Rollback(dc, discarding, ct);
        // Runs after the base rollback. A snapshot of LocationEdit reports an Edit for the
        // location's own id. Any other snapshot type reports a Delete with id 0, so listeners
        // receive no specific location id in that case.
        if (Snapshot is LocationUpdateSnapshot<LocationEdit>)
        {
            await EventBus.Post(new UpdatesCreatedEvent([new UpdateActionData(Snapshot.GetEntityId(typeof(Location)), UpdateActionType.Edit, UpdateActionObject.Location, UpdateActionKind.Local, null)]));
        }
        else
        {
            await EventBus.Post(new UpdatesCreatedEvent([new UpdateActionData(0L, UpdateActionType.Delete, UpdateActionObject.Location, UpdateActionKind.Local, null)]));
        }
    }
}

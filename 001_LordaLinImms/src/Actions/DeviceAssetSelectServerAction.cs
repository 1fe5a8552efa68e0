using System;
using System.Linq;
using System.Net.Http;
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

namespace LordaLin.Imms.Actions
{
    public sealed class DeviceAssetSelectServerAction : EntityUpdateServerAction<DeviceAssetSelectSnapshot>
    {
        public DeviceAssetSelectServerAction(
            IFileManager fileManager,
            IEventBus eventBus,
            IHasUserSession hasUserSession,
            Client.INetworkStatusMonitor networkStatusMonitor
        ) : base(fileManager, eventBus, hasUserSession, networkStatusMonitor) { }

        protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
        {
            // The server call comes before the local transaction opens, so if SetAsset throws, the
            // local database is left unchanged.
            var result = await client.Device.SetAsset(Snapshot.Action, ct);
            await using var transaction = await dc.BeginTransactionAsync(ct);

            var entity = await LoadEntityAsync(dc, ct);

            // Single throws unless the response carries exactly one device, so an empty or
            // multi-device reply aborts before any save.
            var deviceMdto = result.Content.Data.Single();
            entity.Updated = deviceMdto.Updated;
            entity.LastModified = deviceMdto.LastModified;
            // UpdatedBy changes only when the server names an editor; if no local user has that
            // SyncId, FirstOrDefaultAsync returns null and the link is cleared.
            if (deviceMdto.UpdatedBy != null)
                entity.UpdatedBy = await dc.Set<User>().FirstOrDefaultAsync(it => it.SyncId == deviceMdto.UpdatedBy.Id, ct);

            await dc.SaveChangesAsync(ct);

            // The commit runs only after SaveChangesAsync succeeds, so the server's Updated and
            // LastModified values are stored together with the editor.
            await transaction.CommitAsync(ct);
        }
        public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
        {
            await base.Rollback(dc, discarding, ct);
            // After the base rollback, an Edit event with Local kind is posted for the snapshot's
            // device id.
            await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(Snapshot.GetEntityId(typeof(Device)), UpdateActionType.Edit, UpdateActionObject.Device, UpdateActionKind.Local)));
        }

        protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
        {
            // A new request is built from the same Snapshot.Action that CommitUpdates sends.
            return client.Device.NewSetAssetRequest(Snapshot.Action);
        }


        private Task<Device> LoadEntityAsync(DataContext dc, CancellationToken ct)
        {
            // A null DeviceId fails fast with a message naming the property path.
            var deviceSyncId = Snapshot.Action.DeviceId ?? throw new InvalidOperationException($"{nameof(Snapshot)}.{nameof(Snapshot.Action)}.{nameof(Snapshot.Action.DeviceId)} is null");
            // SingleAsync throws if no local device, or more than one, has this SyncId.
            return dc.Set<Device>().GetDetails().SingleAsync(it => it.SyncId == deviceSyncId, ct);
        }
    }
}

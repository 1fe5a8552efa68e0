/*
 * Sends a recorded device asset removal to the server, then aligns the local device with the
 * server's reply. CommitUpdates calls the server before it opens a transaction, so a failed
 * request leaves local data untouched. Rollback reverts through the base class and then posts a
 * local device edit event for the device's entity id.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed class DeviceAssetRemoveServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) : EntityUpdateServerAction<DeviceAssetRemoveSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
	protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		var result = await client.Device.RemoveAsset(Snapshot.Action, ct);

		await using var tx = await dc.BeginTransactionAsync(ct);

		Device device = await LoadEntityAsync(dc, ct);
		// Single throws unless the reply holds exactly one device.
		Device_MDTO deviceMdto = result.Content.Data.Single();
		device.Updated = deviceMdto.Updated;
		device.LastModified = deviceMdto.LastModified;

		if (deviceMdto.UpdatedBy is not null)
		{
			// The server user is resolved by sync id, and the field is left null when no local
			// user matches.
			device.UpdatedBy = await dc.Set<User>().FirstOrDefaultAsync(it => it.SyncId == deviceMdto.UpdatedBy.Id, ct);
		}

		await dc.SaveChangesAsync(ct);
		await tx.CommitAsync(ct);
	}

	public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
	{
		await base.Rollback(dc, discarding, ct);

		var entityId = Snapshot.GetEntityId(typeof(Device));
		await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(entityId, UpdateActionType.Edit, UpdateActionObject.Device, UpdateActionKind.Local)));
	}

	protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) => client.Device.NewRemoveAssetRequest(Snapshot.Action);

	private Task<Device> LoadEntityAsync(DbContext dc, CancellationToken ct)
	{
		// The snapshot identifies the device only by sync id, so the lookup matches on SyncId and
		// not on the local key.
		if (Snapshot.Action.DeviceId is not { } deviceSyncId) throw new InvalidOperationException("Snapshot.Action.DeviceId is null");

		return dc.Set<Device>().GetDetails().SingleAsync(it => it.SyncId == deviceSyncId, ct);
	}
}

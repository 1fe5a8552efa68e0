/*
 * Records, in the local database, the installation of an asset on a device and wraps it in a
 * snapshot for the server. Execute follows the same load, check, track, edit and save steps as the
 * removal action. It links the asset to the device, changes only the asset state, and also saves
 * bound device attributes before the update records.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public sealed class DeviceAssetSelectSnapshot : EntityUpdateSnapshot<DeviceAssetSet>
{
	public override string Description => $"Device with ID: {Action?.DeviceId} setting asset with ID: {Action?.AssetId}";
}

public sealed class DeviceAssetSelectLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : EntityUpdateLocalAction<DeviceAssetSelectSnapshot>(hasUserSession, fileManager)
{
	public DeviceAssetSelectModel? Model { get; set; }

	public override async Task<DeviceAssetSelectSnapshot> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);
		if (Model is null) throw new InvalidOperationException(nameof(Model));

		User user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException(nameof(user));

		Asset asset = await LoadAssetAsync(dc, ct) ?? throw new InvalidOperationException(nameof(asset));
		Device device = await LoadDeviceAsync(dc, ct) ?? throw new InvalidOperationException(nameof(device));
		if (!device.SyncId.HasValue) throw new InvalidOperationException("device.SyncId");
		if (!Model.Asset.SyncId.HasValue) throw new InvalidOperationException("Model.Asset.SyncId");
		// Only the asset, transition and device sync ids are checked, since this payload carries
		// no condition or location.
		if (!Model.Transition.SyncId.HasValue) throw new InvalidOperationException("Model.Transition.SyncId");

		TrackChanges(EntityUpdateType.Update, asset);
		TrackChanges(EntityUpdateType.Update, device);

		DateTime date = DateTime.Now;

		device.Updated = date;
		device.UpdatedBy = user;
		device.LastModified = date;
		// The asset is fetched again by key instead of reusing the loaded instance, and EF returns
		// the already tracked entity when it is present.
		device.Asset = await dc.FindAsync<Asset>([Model.Asset.Id], ct);

		asset.Updated = date;
		asset.UpdatedBy = user;
		asset.LastModified = date;
		// The new state is the transition's target, found by local id, and a missing key yields
		// null.
		asset.State = await dc.FindAsync<AssetState>([Model.Transition.Target.Id], ct);

		var deviceAssetSet = new DeviceAssetSet
		{
			AssetId = Model.Asset.SyncId.Value,
			AssetTransitionId = Model.Transition.SyncId.Value,
			DeviceId = device.SyncId.Value,
			Date = Model.InstallTime,
		};

		// This runs before the update records are saved and passes no custom fields.
		await SaveBoundDeviceAttributesAsync(dc, Model.Asset, EntityId, customFields: null, ct: ct);
		await SaveUpdateRecordsAsync(dc, ct);

		return new DeviceAssetSelectSnapshot
		{
			Action = deviceAssetSet,
			Updates = UpdateRecords.Values.ToImmutableHashSet(),
		};
	}

	/// <summary>
	/// Unlike the removal action, these loaders return null when nothing matches, and Execute turns
	/// that into an InvalidOperationException.
	/// </summary>
	private Task<Device?> LoadDeviceAsync(DataContext dc, CancellationToken ct) => dc.Set<Device>().FirstOrDefaultAsync(it => it.Id == EntityId, ct);

	private Task<Asset?> LoadAssetAsync(DataContext dc, CancellationToken ct) => dc.Set<Asset>().FirstOrDefaultAsync(it => it.Id == Model.Asset.Id, ct);
}

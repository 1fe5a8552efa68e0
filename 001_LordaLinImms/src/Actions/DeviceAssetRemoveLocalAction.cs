/*
 * Records, in the local database, the removal of an asset from a device and wraps the change in a
 * snapshot for later sending. Execute loads the user, asset and device, checks server sync ids,
 * edits both entities, saves update records and returns the server payload with those records.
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

public sealed class DeviceAssetRemoveSnapshot : EntityUpdateSnapshot<DeviceAssetRemove>
{
	/// <summary>
	/// The null-conditional on Action lets the text build, with blank ids, before Action is set.
	/// </summary>
	public override string Description => $"Device with ID: {Action?.DeviceId} remove asset with ID: {Action?.AssetId}";
}

public sealed class DeviceAssetRemoveLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : EntityUpdateLocalAction<DeviceAssetRemoveSnapshot>(hasUserSession, fileManager)
{
	public DeviceAssetRemoveModel? Model { get; set; }

	public override async Task<DeviceAssetRemoveSnapshot> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);
		// The caller must assign Model before Execute, since the asset loader reads
		// Model.Asset.Id.
		if (Model is null) throw new InvalidOperationException(nameof(Model));

		User user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException(nameof(user));

		Asset asset = await LoadAssetAsync(dc, ct) ?? throw new InvalidOperationException(nameof(asset));
		Device device = await LoadDeviceAsync(dc, ct) ?? throw new InvalidOperationException(nameof(device));
		// The payload below is keyed by server sync ids, so any entity without one stops the
		// action before anything is tracked or changed.
		if (!device.SyncId.HasValue) throw new InvalidOperationException("device.SyncId");
		if (!Model.Asset.SyncId.HasValue) throw new InvalidOperationException("Model.Asset.SyncId");
		if (!Model.ConditionCode.SyncId.HasValue) throw new InvalidOperationException("Model.ConditionCode.SyncId");
		if (!Model.Transition.SyncId.HasValue) throw new InvalidOperationException("Model.Transition.SyncId");
		if (!Model.Warehouse.SyncId.HasValue) throw new InvalidOperationException("Model.Warehouse.SyncId");

		// Both entities are registered for update records before any of their fields change.
		TrackChanges(EntityUpdateType.Update, asset);
		TrackChanges(EntityUpdateType.Update, device);

		DateTime date = DateTime.Now;

		device.Updated = date;
		device.UpdatedBy = user;
		device.LastModified = date;
		device.Asset = null;

		asset.Updated = date;
		asset.UpdatedBy = user;
		asset.LastModified = date;
		// These lookups use local ids, and FindAsync returns null for a missing key, which clears
		// the reference.
		asset.ConditionCode = await dc.FindAsync<AssetConditionCode>([Model.ConditionCode.Id], ct);
		asset.Location = await dc.FindAsync<Location>([Model.Warehouse.Id], ct);
		asset.State = await dc.FindAsync<AssetState>([Model.Transition.Target.Id], ct);

		// The payload uses sync ids throughout, and its date is the model's uninstall time rather
		// than the local timestamp.
		var deviceAssetRemove = new DeviceAssetRemove
		{
			AssetId = Model.Asset.SyncId.Value,
			AssetTransitionId = Model.Transition.SyncId.Value,
			ConditionId = Model.ConditionCode.SyncId.Value,
			DeviceId = device.SyncId.Value,
			LocationId = Model.Warehouse.SyncId.Value,
			Date = Model.UnInstallTime,
		};

		await SaveUpdateRecordsAsync(dc, ct);

		return new DeviceAssetRemoveSnapshot
		{
			Action = deviceAssetRemove,
			Updates = UpdateRecords.Values.ToImmutableHashSet(),
		};
	}

	/// <summary>
	/// FirstAsync throws when no device has this EntityId.
	/// </summary>
	private Task<Device> LoadDeviceAsync(DataContext dc, CancellationToken ct) => dc.Set<Device>().FirstAsync(it => it.Id == EntityId, ct);

	private Task<Asset> LoadAssetAsync(DataContext dc, CancellationToken ct) => dc.Set<Asset>().FirstAsync(it => it.Id == Model.Asset.Id, ct);
}

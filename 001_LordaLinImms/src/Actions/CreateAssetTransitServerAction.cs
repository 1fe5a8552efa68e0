using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents a server action that moves an asset to an existing site (and warehouse).
/// </summary>
/// <param name="fileManager">Handles file persistence, security, and cache.</param>
/// <param name="eventBus">Processes events in a decoupled and asynchronous way.</param>
/// <param name="hasUserSession">Provides client's session information, needed for authentication and authorization.</param>
/// <param name="networkStatusMonitor">Provides information about the client's internet connectivity status.</param>
public sealed class CreateAssetTransitServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) : 
	AssetUpdateServerAction<AssetTransit, CreateAssetTransitSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
	/// <inheritdoc />
	protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		// The asset is read again here because the local id in the snapshot is not the id the
		// server uses for it.
		var asset = await LoadEntityAsync(dc, ct);

		if (asset is null)
		{
			Logger.LogInformation("An asset [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId(typeof(Asset)), Snapshot.Action.Entity.Uuid);
			throw new InvalidOperationException(nameof(asset));
		}

		// Without a SyncId the asset never reached the server, so attachments would have no target
		// and this step fails.
		if (asset.SyncId is null)
		{
			Logger.LogInformation("An asset [ID: {Id}, UUID: {Uuid}] has no SyncId", asset.Id, asset.Uuid);
			throw new InvalidOperationException(AppResources.AssetCreationOnTheServerFailed);
		}

		// Both the entity and the transit's own asset reference must carry the server id, or the
		// transit request names the local id.
		Snapshot.Action.Entity.Id = asset.SyncId.Value; // Update with the actual server assigned id
		Snapshot.Action.EntityUpdate.Asset.Id = asset.SyncId.Value;

		// Files go up before custom fields, and both run before the save so their local changes
		// are persisted together.
		await ProcessUploadFilesAsync(dc, client, ct);
		await ProcessCustomFieldsAsync(dc, client, ct);

		await dc.SaveChangesAsync(ct);
	}

	/// <inheritdoc />
	protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

		var result = await client.Asset.Transit(Snapshot.Action.Entity.Id, Snapshot.Action, ct);

		// The transaction opens only after the server call returns, so no database transaction
		// stays open during the network wait.
		await using var tx = await dc.BeginTransactionAsync(ct); // EF transactions must be release for background threads

		// Deatch all tracked entities so changes are impliclty forced on the EF query
		dc.ChangeTracker.Clear();

		// After the tracker is cleared this load reads fresh database state rather than a stale
		// tracked copy.
		var asset = await LoadEntityAsync(dc, ct)!;

		// Single throws unless the server returns exactly one result entity.
		await ProcessResultEntityAsync(dc, asset, result.Content.Data.Single(), ct);
		await dc.SaveChangesAsync(ct);
		await tx.CommitAsync(ct);
	}

	/// <inheritdoc />
	protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) =>
		client.Asset.NewTransitRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
}

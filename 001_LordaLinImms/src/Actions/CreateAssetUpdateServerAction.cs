using AssetUpdate = LordaLin.Imms.Client.AssetUpdate;
namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents a server action that will create an asset update on a storage.
/// </summary>
/// <param name="fileManager">Handles file persistence, security, and cache.</param>
/// <param name="eventBus">Processes events in a decoupled and asynchronous way.</param>
/// <param name="hasUserSession">Provides client's session information, needed for authentication and authorization.</param>
/// <param name="networkStatusMonitor">Provides information about the client's internet connectivity status.</param>
public sealed class CreateAssetUpdateServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) : 
	AssetUpdateServerAction<AssetUpdate, CreateAssetUpdateSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
	/// <inheritdoc />
	protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		// The asset is loaded again to read its server id, since the snapshot holds the local one.
		var asset = await LoadEntityAsync(dc, ct);

		if (asset is null)
		{
			Logger.LogInformation("An asset [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId(typeof(Asset)), Snapshot.Action.Entity.Uuid);
			throw new InvalidOperationException(nameof(asset));
		}

		// With no SyncId the asset was never created on the server, so uploads cannot be attached.
		if (asset.SyncId is null)
		{
			Logger.LogInformation("An asset [ID: {Id}, UUID: {Uuid}] has no SyncId", asset.Id, asset.Uuid);
			throw new InvalidOperationException(AppResources.AssetCreationOnTheServerFailed);
		}

		// Both the entity and the update's own asset reference must carry the server id.
		Snapshot.Action.Entity.Id = asset.SyncId.Value; // Update with the actual server assigned id
		Snapshot.Action.EntityUpdate.Asset.Id = asset.SyncId.Value;

		await ProcessUploadFilesAsync(dc, client, ct);
		await ProcessCustomFieldsAsync(dc, client, ct);

		await dc.SaveChangesAsync(ct);
	}

	/// <inheritdoc />
	protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

		var result = await client.Asset.Update(Snapshot.Action.Entity.Id, Snapshot.Action, ct);

		// The transaction begins after the network call so no database transaction is held while
		// waiting on the server.
		await using var tx = await dc.BeginTransactionAsync(ct); // EF transactions must be release for background threads

		// Deatch all tracked entities so changes are impliclty forced on the EF query
		dc.ChangeTracker.Clear();

		// Loaded after clearing the tracker so the result is applied to current database values.
		var asset = await LoadEntityAsync(dc, ct);

		// The server is expected to return exactly one entity; Single throws otherwise.
		await ProcessResultEntityAsync(dc, asset!, result.Content.Data.Single(), ct);
		await dc.SaveChangesAsync(ct);
		await tx.CommitAsync(ct);
	}

	/// <inheritdoc />
	protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) =>
		client.Asset.NewUpdateRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
}

/*
 * Sends a queued case update to the server. It follows the same steps as the transit action but
 * calls SR.Update and records no diagnostics. CommitAttachments requires the local case to have a
 * server SyncId, writes that id into the action and the template, uploads files, processes custom
 * fields and saves. CommitUpdates prepares the snapshot files and sends the update, resending at
 * most once after a successful split.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SRUpdate = LordaLin.Imms.Client.SRUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateCaseUpdateServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) : CaseUpdateServerAction<SRUpdate, CreateCaseUpdateSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
	protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		var @case = await LoadEntityAsync(dc, ct);

		if (@case is null)
		{
			Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId<Data.Entities.SR>(), Snapshot.Action.Entity.Uuid);

			throw new InvalidOperationException(nameof(@case));
		}

		if (!@case.SyncId.HasValue)
		{
			Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] has no SyncId", @case.Id, @case.Uuid);

			// Without a SyncId the parent case has no server record, so this throws the rollback
			// exception rather than sending.
			throw new ServerUpdateRollbackRequiredException("Case update parent case was not created on the server.");
		}

		// Both the URL id and the body's Sr.Id must carry the server id. For example, a local case
		// with SyncId 88 makes both values 88.
		Snapshot.Action.Entity.Id = @case.SyncId.Value;
		Snapshot.Action.EntityUpdate.Sr.Id = @case.SyncId.Value;

		if (Snapshot.UpdateTemplate is not null)
		{
			Snapshot.UpdateTemplate.Entity.Id = @case.SyncId.Value;
			Snapshot.UpdateTemplate.EntityUpdate.Sr.Id = @case.SyncId.Value;
		}

		await ProcessUploadFilesAsync(dc, client, ct);
		await ProcessCustomFieldsAsync(dc, client, ct);
		await dc.SaveChangesAsync(ct);
	}

	protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		// Prepare artifact PDFs and uploaded file references before the local database
		// is updated and the queued action becomes completed.
		await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

		var didSplit = false;

		while (true)
		{
			try
			{
				var result = await client.SR.Update(Snapshot.Action.Entity.Id, Snapshot.Action, ct);
				await ProcessCaseResultAsync(dc, result, ct, Snapshot.Action.EntityUpdate?.Uuid);
				break;
			}
			catch (HttpStatusCodeException ex)
			{
				// Short-circuit evaluation skips TrySplitCaseUpdateAsync after a split has already
				// happened. The original exception is then rethrown.
				if (didSplit || !await TrySplitCaseUpdateAsync(dc, client, ex, ct))
				{
					throw;
				}

				didSplit = true;
			}
		}
	}

	protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
	{
		// Builds the update request from the same id and action that CommitUpdates sends, for
		// logging only.
		return client.SR.NewUpdateRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
	}
}

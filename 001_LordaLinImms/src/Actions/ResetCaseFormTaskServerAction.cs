/*
 * Sends a locally prepared case form task reset to the server and applies the server's answer to
 * the local database. CommitUpdates reloads the task and requires server SyncIds for both the task
 * and its case, then puts them into the snapshot's action in place of the ids it held. After the
 * snapshot files are processed and the request is sent, the change tracker is cleared and the
 * result is saved inside one transaction. GetHttpRequestForLogging builds the request from the
 * same action and ids.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Actions;

public sealed class ResetCaseFormTaskServerAction : CaseFormTaskUpdateServerAction<SRFormTaskReset, ResetCaseFormTaskSnapshot>
{
	public ResetCaseFormTaskServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
		: base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
	{
	}

	protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		var task = await LoadCaseFormTaskAsync(dc, ct);

		if (task == null)
		{
			Logger.LogInformation(
				"Skipping case form task reset commit because task [ID: {TaskId}, UUID: {Uuid}] is not found locally",
				GetCaseFormTaskId(),
				Snapshot.Action.Entity.Uuid);

			// A task that has vanished locally raises ServerUpdateRollbackRequiredException,
			// unlike the case checks below, which raise InvalidOperationException.
			throw new ServerUpdateRollbackRequiredException("Case form task no longer exists locally.");
		}

		if (!task.SyncId.HasValue)
		{
			Logging.GetLogger(GetType()).LogInformation("A task with [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Id, task.Uuid);
			ThrowIfTaskSyncIdMissing(task);
		}

		if (task.Sr == null)
		{
			Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId(typeof(LordaLin.Imms.Data.Entities.SR)), Snapshot.Action.Entity.Uuid);
			throw new InvalidOperationException("task.Sr");
		}
		else if (!task.Sr.SyncId.HasValue)
		{
			Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Sr.Id, task.Sr.Uuid);
			throw new InvalidOperationException(AppResources.CaseCreationOnTheServerFailed);
		}

		// The ids are switched to server SyncIds here, so the server call below and
		// GetHttpRequestForLogging both use the server ids.
		Snapshot.Action.Entity.Id = task.SyncId.Value;
		Snapshot.Action.Entity.Sr.Id = task.Sr.SyncId.Value;

		await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

		// The server call happens before the transaction begins; a failed call ends the method
		// before any local save.
		var result = await client.SR.ResetFormTask(Snapshot.Action.Entity.Sr.Id, Snapshot.Action.Entity.Id, Snapshot.Action, ct);

		await using var tx = await dc.BeginTransactionAsync(ct);

		// Clearing drops the entities tracked while loading, so only the changes from
		// UpdateLocallySavedChanges are saved.
		dc.ChangeTracker.Clear();

		await UpdateLocallySavedChanges(dc, result, ct);
		await dc.SaveChangesAsync(ct);

		await tx.CommitAsync(ct);
	}

	protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
	{
		return client.SR.NewResetFormTaskRequest(Snapshot.Action.Entity.Sr.Id, Snapshot.Action.Entity.Id, Snapshot.Action);
	}
}

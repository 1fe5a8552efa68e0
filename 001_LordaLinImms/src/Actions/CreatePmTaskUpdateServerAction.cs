/*
 * Sends a locally created PM task update to the server. CommitUpdates reloads the local task and
 * copies its server SyncId into the snapshot's entity and update. It processes the snapshot's
 * files and calls PMTask.Update. A failed call goes to the exception handler, which can absorb it.
 * On success, the response is written back in a transaction on a cleared change tracker and then
 * committed.
 */
using PMTaskUpdate = LordaLin.Imms.Client.PMTaskUpdate;
namespace LordaLin.Imms.Actions;

public sealed class CreatePmTaskUpdateServerAction : PmTaskUpdateServerAction<PMTaskUpdate, CreatePmTaskUpdateSnapshot>
{
	private readonly IServerUpdateExceptionHandler serverUpdateExceptionHandler;

	public CreatePmTaskUpdateServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor, IServerUpdateExceptionHandler serverUpdateExceptionHandler)
		: base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
	{
		this.serverUpdateExceptionHandler = serverUpdateExceptionHandler ?? throw new ArgumentNullException(nameof(serverUpdateExceptionHandler));
	}

	protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		// Get the local task
		PMTask? task = await LoadPmTaskAsync(dc, ct);
		if (task == null)
		{
			// If the local task no longer exists, nothing is sent and the commit ends normally.
			return;
		}

		// At the time of committing updates, the sync id must already exist through previously committed updates
		if (task.SyncId.HasValue == false)
		{
			Logging.GetLogger(GetType()).LogInformation("A task [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Id, task.Uuid);
			// The commit throws rather than send an update whose IDs were never set to server
			// values.
			throw new InvalidOperationException("task.SyncId");
		}

		// Set the SyncId
		this.Snapshot.Action.Entity.Id = task.SyncId.Value;
		// The entity and the nested update task must both carry the server ID, or the request
		// would point at the wrong record.
		this.Snapshot.Action.EntityUpdate.Task.Id = task.SyncId.Value;
		await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

		// Update the server profile
		HttpResult<MobileListResult<PMTask_DTO>> result;
		try
		{
			result = await client.PMTask.Update(this.Snapshot.Action.Entity.Id, this.Snapshot.Action, ct);
		}
		catch (Exception exception)
		{
			// When the handler returns true, the commit ends normally and the result processing
			// below is skipped. Otherwise the original exception is rethrown with its stack trace.
			if (await serverUpdateExceptionHandler.OnServerUpdateExceptionAsync(exception, this, dc, ct))
			{
				return;
			}
			throw;
		}

		// Process the result ...
		await using IDbContextTransaction tx = await dc.BeginTransactionAsync(ct);
		// ... in a clean DataContext
		dc.ChangeTracker.Clear();

		// Process entity
		await ProcessResultEntityAsync(dc, result, ct);

		// Process update
		await ProcessResultUpdateAsync(dc, result, this.Snapshot.Action.EntityUpdate.Uuid, ct);

		// Save all changes ...
		await dc.SaveChangesAsync(ct);
		// ... to the database
		await tx.CommitAsync(ct);
	}

	protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) => client.PMTask.NewUpdateRequest(this.Snapshot.Action.Entity.Id, Snapshot.Action);
}

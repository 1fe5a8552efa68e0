/*
 * Sends a queued case transition to the server and records a named diagnostic entry before and
 * after each step. CommitAttachments loads the local case, requires its server SyncId and writes
 * that id into the action and the update template. It then uploads files, processes custom fields
 * and saves. CommitUpdates prepares the snapshot files and posts the transition using the id
 * written earlier. If the server rejects it, the method may split the queued update and retry
 * once. The loadedCaseSyncId field carries the server id from CommitAttachments into the
 * diagnostics of later steps.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class CreateCaseTransitServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) : CaseUpdateServerAction<SRTransit, CreateCaseTransitSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
	private const string DiagnosticEventType = "CreateCaseTransitServerAction";

	/// <summary>
	/// Null until CommitAttachments finds a synced case. Diagnostic entries that pass no case fall
	/// back to it, so entries written during CommitUpdates still report the server id.
	/// </summary>
	private long? loadedCaseSyncId;

	protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		// The parent case can be updated after this queued action is created.
		// Always transit by the SR.SyncId captured in the current local project data.
		RecordCaseTransitActivity("CommitAttachments.BeforeLoadCase");
		var @case = await LoadEntityAsync(dc, ct);
		if (@case is null)
		{
			Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId<Data.Entities.SR>(), Snapshot.Action.Entity.Uuid);

			// nameof(@case) evaluates to "case", so that is the exception message.
			throw new InvalidOperationException(nameof(@case));
		}

		if (!@case.SyncId.HasValue)
		{
			Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] has no SyncId", @case.Id, @case.Uuid);

			// A case without a SyncId has no server record to transit. This throws the rollback
			// exception type rather than the plain InvalidOperationException used for a missing
			// case.
			throw new ServerUpdateRollbackRequiredException("Case transit parent case was not created on the server.");
		}

		// The URL id (Entity.Id) and the body's Sr.Id are both switched to the server id. For
		// example, local Id 17 with SyncId 4521 makes both values 4521.
		Snapshot.Action.Entity.Id = @case.SyncId.Value;
		Snapshot.Action.EntityUpdate.Sr.Id = @case.SyncId.Value;

		// The template is optional and is only retargeted when present.
		if (Snapshot.UpdateTemplate is not null)
		{
			Snapshot.UpdateTemplate.Entity.Id = @case.SyncId.Value;
			Snapshot.UpdateTemplate.EntityUpdate.Sr.Id = @case.SyncId.Value;
		}

		loadedCaseSyncId = @case.SyncId.Value;
		RecordCaseTransitActivity("CommitAttachments.AfterLoadSyncedCase", @case);

		RecordCaseTransitActivity("CommitAttachments.BeforeProcessUploadFiles", @case);
		await ProcessUploadFilesAsync(dc, client, ct);
		RecordCaseTransitActivity("CommitAttachments.AfterProcessUploadFiles", @case);

		RecordCaseTransitActivity("CommitAttachments.BeforeProcessCustomFields", @case);
		await ProcessCustomFieldsAsync(dc, client, ct);
		RecordCaseTransitActivity("CommitAttachments.AfterProcessCustomFields", @case);

		RecordCaseTransitActivity("CommitAttachments.BeforeSaveChanges", @case);
		// A single save persists the changes made by both the upload and the custom field steps.
		await dc.SaveChangesAsync(ct);
		RecordCaseTransitActivity("CommitAttachments.AfterSaveChanges", @case);
	}

	protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		// Prepare artifact PDFs and uploaded file references before the local database
		// is updated and the queued action becomes completed.
		RecordCaseTransitActivity("CommitUpdates.BeforeProcessSnapshotFiles");
		await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);
		RecordCaseTransitActivity("CommitUpdates.AfterProcessSnapshotFiles");

		var didSplit = false;

        // The loop runs at most twice: the first send, and one resend after a split succeeds. Any
        // further HTTP failure is rethrown.
        while (true)
        {
            try
            {
				RecordCaseTransitActivity("CommitUpdates.BeforeTransit");
				// Entity.Id here is the server id that CommitAttachments assigned, not the local
				// case id.
				var result = await client.SR.Transit(Snapshot.Action.Entity.Id, Snapshot.Action, ct);
				RecordCaseTransitActivity("CommitUpdates.AfterTransit");

				RecordCaseTransitActivity("CommitUpdates.BeforeProcessCaseResult");
				// The update's Uuid is passed, or null when EntityUpdate is null.
				await ProcessCaseResultAsync(dc, result, ct, Snapshot.Action.EntityUpdate?.Uuid);
				RecordCaseTransitActivity("CommitUpdates.AfterProcessCaseResult");
				break;
			}
			catch (HttpStatusCodeException ex)
			{
				if (didSplit)
				{
					RecordCaseTransitActivity("CommitUpdates.SplitSkippedAlreadySplit");
					throw;
				}

				// Split the queued transition only when the updated parent case has its own
				// active cancelled/rejected latest state. Otherwise we must not reinterpret a
				// server failure, because replaying safe trailing transitions could duplicate
				// side effects such as notifications or retry changed licence requirements.
				RecordCaseTransitActivity("CommitUpdates.BeforeTrySplitCaseUpdate");
				var split = await TrySplitCaseUpdateAsync(dc, client, ex, ct);
				RecordCaseTransitActivity(split
					? "CommitUpdates.AfterTrySplitCaseUpdate.SplitCreated"
					: "CommitUpdates.AfterTrySplitCaseUpdate.NoSplit");

				if (!split)
				{
					// The bare throw rethrows the original HttpStatusCodeException with its stack
					// trace intact.
					throw;
				}

				didSplit = true;
			}
		}
	}

	/// <summary>
	/// Builds the transit request from the same id and action that CommitUpdates sends, for logging
	/// only.
	/// </summary>
	protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
	{
		return client.SR.NewTransitRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
	}

	/// <summary>
	/// The Information log line is built only when that level is enabled. Memory diagnostics and
	/// the activity record are written every time, with the activity persisted immediately. The
	/// case sync id comes from the passed case first, then from loadedCaseSyncId.
	/// </summary>
	private void RecordCaseTransitActivity(string name, Data.Entities.SR? @case = null)
	{
		if (Logger.IsEnabled(LogLevel.Information))
		{
			Logger.LogInformation(
				"{DiagnosticEventType}.{Name}. LocalCaseId={LocalCaseId}, CaseSyncId={CaseSyncId}, ActionId={ActionId}, TransitionId={TransitionId}, TransitionName={TransitionName}, UpdateCount={UpdateCount}",
				DiagnosticEventType, name, Snapshot.GetEntityId<Data.Entities.SR>(), @case?.SyncId ?? loadedCaseSyncId, Snapshot?.Action?.ActionId, Snapshot?.Action?.EntityTransition?.Id, Snapshot?.Action?.EntityTransition?.Name, Snapshot?.Updates?.Count ?? 0);
		}

		DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, DiagnosticEventType, name);
		AppRunDiagnosticsRecorder.RecordActivity(
			DiagnosticEventType,
			name,
			GetDiagnosticProperties(@case),
			AppRunActivityPersistence.Immediate);
	}

	/// <summary>
	/// LocalCaseId and UpdateCount are always present. The other keys appear only when their values
	/// exist. For example, when TransitionId is 0 and no SyncId is known, only LocalCaseId,
	/// UpdateCount and possibly ActionId and TransitionName are set.
	/// </summary>
	private Dictionary<string, string> GetDiagnosticProperties(Data.Entities.SR? @case)
	{
		var properties = new Dictionary<string, string>
		{
			["LocalCaseId"] = Snapshot.GetEntityId<Data.Entities.SR>().ToString(),
			["UpdateCount"] = (Snapshot?.Updates?.Count ?? 0).ToString()
		};

		if (!string.IsNullOrEmpty(Snapshot?.Action?.ActionId))
		{
			properties["ActionId"] = Snapshot.Action.ActionId;
		}

		var caseSyncId = @case?.SyncId ?? loadedCaseSyncId;
		// The pattern is false for null and for any value of zero or below.
		if (caseSyncId is > 0)
		{
			properties["CaseSyncId"] = caseSyncId.Value.ToString();
		}

		var transitionId = Snapshot?.Action?.EntityTransition?.Id;
		if (transitionId is > 0)
		{
			properties["TransitionId"] = transitionId.Value.ToString();
		}

		var transitionName = Snapshot?.Action?.EntityTransition?.Name;
		if (!string.IsNullOrWhiteSpace(transitionName))
		{
			properties["TransitionName"] = transitionName;
		}

		return properties;
	}
}

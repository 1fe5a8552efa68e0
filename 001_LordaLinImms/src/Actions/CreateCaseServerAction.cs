/*
 * Commits an offline-created case to the server and maps the server's response back onto the local
 * records. CommitUpdates sends the create request first. Inside one database transaction it then
 * clears tracked entities, reconciles the matching entity update and reloads the case. It checks
 * that the returned server id is not held by another local case, and copies server ids, statuses
 * and costs onto the case and its devices, symptoms, assignees, drawing pin and form tasks before
 * saving and committing. After the commit it stores a refresh timestamp and posts a created event,
 * and UpdateDependent later pushes the new server id into queued follow-up task actions.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Net.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;
using System.Linq.Expressions;

namespace LordaLin.Imms.Actions
{
	public sealed class CreateCaseServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) :
		CaseUpdateServerAction<SRCreate, CreateCaseSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
	{
		/// <summary>
		/// Uploads files before custom fields, then saves whatever both steps left tracked in a
		/// single call.
		/// </summary>
		protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
		{
			await ProcessUploadFilesAsync(dc, client, ct);
			await ProcessCustomFieldsAsync(dc, client, ct);

			_ = await dc.SaveChangesAsync(ct);
		}

		protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
		{
			// The server call runs before the transaction opens, so a failed request throws
			// without touching the database.
			var result = await SRCreateResponseClient.CreateAsync(client, Snapshot.Action, ct);

			Logger.LogInformation("Case creation [ID: {Id}, UUID: {Uuid}]: starting save transaction", Snapshot.GetEntityId(typeof(SR)), Snapshot.Action.Entity.Uuid);

			var tx = await dc.BeginTransactionAsync(ct);

			try
			{
				// Clearing the change tracker makes the loads below read rows from the database
				// instead of entities this context tracked earlier.
				dc.ChangeTracker.Clear();

				await ProcessCreateResultUpdateAsync(dc, result.Content, ct);

				// If the case no longer loads as an SR, the method returns without committing, and
				// whatever was written inside the transaction is rolled back when it is disposed.
				if (await LoadEntityAsync(dc, ct) is not SR @case)
					return;

				// Single throws if the response holds zero or several case results, which leaves
				// the transaction uncommitted.
				var caseResult = result.Content.Data.Single();

				// A server id already held by a different local case would map two local rows to
				// one server case, so the rollback exception is thrown before any id is assigned.
				if (await dc.Set<SR>().AsNoTracking()
					.FirstOrDefaultAsync(it => it.SyncId == caseResult.Id && it.Id != @case.Id, ct) is SR conflicting)
				{
					Logger.LogError("{Case} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, ConflictingCaseId: {ConflictingCaseId}, Existing UUID: {ExistingUuid}",
						@case.GetType().Name, @case.Id, caseResult.Id, @case.Uuid, conflicting.Id, conflicting.Uuid);

					throw new ServerUpdateRollbackRequiredException(
						$"Case creation returned SyncId {caseResult.Id}, which already belongs to local case {conflicting.Id}.");
				}

				@case.SyncId = caseResult.Id;

				// The snapshot's DTO also gets the server id, and UpdateDependent reads it later
				// to fill dependent actions.
				Snapshot.Action.Entity.Id = caseResult.Id;

				@case.SyncStatus = DataSyncStatus.Synchronized;
				@case.Created = caseResult.Created;
				@case.Number = caseResult.Number;

				Logger.LogInformation("Case creation [ID: {Id}, UUID: {Uuid}, SyncID: {SyncId}]: setting SyncId ", @case.Id, @case.Uuid, @case.SyncId);

				ProcessEstimatedCostObjects(@case, caseResult);

				await ProcessResultEntityAsync(dc, @case, caseResult, ct);

				ProcessDrawingPin(@case, caseResult);

				await ProcessFormTasks(dc, caseResult, Snapshot.Action.Entity, ct);

				// One save covers every mapping step above. The commit follows it, so the case
				// mapping and the update reconciliation are persisted together.
				await dc.SaveChangesAsync(ct);

				await tx.CommitAsync(ct);

				Logger.LogInformation("Case creation [ID: {Id}, UUID: {Uuid}]: transaction commited", @case.Id, @case.Uuid);

				// These steps run only after a successful commit, so a rolled-back create records
				// no refresh timestamp and posts no created event.
				DetailsRefreshTimestampStore.StoreCreatedCaseRefreshTimestamp(HasUserSession, @case.SyncId, DateTime.Now);

				await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(@case.Id, UpdateActionType.Create, UpdateActionObject.Case, UpdateActionKind.Server)));
			}
			finally
			{
				// Disposing an uncommitted transaction rolls it back, which is how both the early
				// return and any exception undo the changes.
				if (tx is not null) await tx.DisposeAsync();
			}

		}

		/// <summary>
		/// Builds a create request from the same action that CommitUpdates sends.
		/// </summary>
		protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) =>
			client.SR.NewCreateRequest(Snapshot.Action);

		public override async Task UpdateDependent(IEnumerable<IServerUpdateAction> dependentActions, CancellationToken ct = default)
		{
			await base.UpdateDependent(dependentActions, ct);

			// An Id of 0 means CommitUpdates never received a server id, so there is nothing to
			// pass on to dependent actions.
			if (Snapshot.Action.Entity.Id == 0)
				return;

			//For WorkDone offline flow when SR is added together with PMTask
			foreach (var action in dependentActions)
			{
				if (action.Snapshot is SetPmTaskFollowupSrSnapshot snapshot)
				{
					// A missing follow-up SR is replaced with a reference-only placeholder so that
					// its Id can be filled in.
					snapshot.Action.Entity.FollowupSR ??= new SR_DTO { ReferenceOnly = true };

					// Only a follow-up still at Id 0 is filled and committed; one already pointing
					// at a case is left unchanged.
					if (snapshot.Action.Entity.FollowupSR.Id == 0)
					{
						snapshot.Action.Entity.FollowupSR.Id = Snapshot.Action.Entity.Id;
						snapshot.Action.Entity.FollowupSR.ReferenceOnly = true;

						await snapshot.Commit(ct);
					}
				}
			}
		}

		/// <summary>
		/// Reconciles the local entity update with the server's copy, then syncs custom fields,
		/// files, file metadata and the state update from the response.
		/// </summary>
		private async Task ProcessCreateResultUpdateAsync(DataContext dc, SRCreateResponse result, CancellationToken ct)
		{
			if (await LoadEntityUpdateAsync(dc, ct) is not EntityUpdate update)
				return;

			// Server create response returns all updates for all entities (case, device, symptoms).
			// Match by UUID and if not found try to find single update to map to this entity update
			// if has been assigned another uuid on entity update creation.
			var allUpdatesFromResult = result.Data.SelectMany(it => it.AllUpdates).ToImmutableList();
			ImmsEntityUpdate_DTO? updateDto;

			// With exactly one update in the response, it is taken as this entity's own and its
			// UUID overwrites the local one. With two or more, only an exact UUID match is used,
			// and SingleOrDefault throws if two of them share that UUID.
			if (allUpdatesFromResult.Count == 1)
			{
				updateDto = allUpdatesFromResult.First();
				update.Uuid = updateDto.Uuid;
			}
			else
			{
				updateDto = allUpdatesFromResult.SingleOrDefault(it => it.Uuid == update.Uuid);
			}

			// When no update matches, including when the response has none, every synchronization
			// step below is skipped.
			if (updateDto is null)
				return;

			// If another local update already owns this server id, the method logs and returns, so
			// custom fields, files and state are not synced either.
			if (await dc.Set<EntityUpdate>().FirstOrDefaultAsync(it => it.SyncId == updateDto.Id && it.Id != update.Id, ct) is EntityUpdate conflicting)
			{
				Logger.LogError("{EntityUpdate} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, Server UUID: {ServerUuid}",
					update.GetType().Name, update.Id, updateDto.Id, update.Uuid, conflicting.Uuid);

				return;
			}
			else
			{
				update.SyncId = updateDto.Id;
				update.SyncStatus = DataSyncStatus.Synchronized;
				update.Created = updateDto.Created;
				update.EffectiveTime = updateDto.EffectiveTime;
				update.Description = updateDto.Description;
				update.Changes = updateDto.Changes;

				if (update is ImmsEntityUpdate imms)
				{
					// Usages and activities are synced only when the server sent at least one; a
					// null list counts as none because the comparison with null is false.
					if ((updateDto.MaterialUsages?.Count > 0) || (updateDto.MiscellaneousUsages?.Count > 0))
						await SynchronizeResourceUsageAsync(dc, updateDto, imms, ct);

					if ((updateDto.Activities?.Count > 0))
						await SynchronizeActivitiesAsync(dc, updateDto, imms, ct);

				}
			}

			await SynchronizeCustomFieldsAsync(dc, result.Data.SelectMany(it => it.CustomFieldValues).ToList(), ct);

			// A null file list is passed as empty to the file sync but unchanged to the metadata
			// sync.
			await SynchronizeUpdateFilesAsync(dc, updateDto.Files ?? [], ct);
			await SynchronizeFileMetadataAsync(dc, updateDto.Files, ct);

			await SynchronizeStateUpdateAsync(dc, updateDto.StateUpdate, ct);
		}

		/// <summary>
		/// Maps both cost DTOs into Price objects with one DataMapper, calling Reset between the
		/// two maps.
		/// </summary>
		private static void ProcessEstimatedCostObjects(SR @case, SRCreateCaseResult caseResult)
		{
			var mapper = new DataMapper();

			@case.InitialEstimatedCost = mapper.Map<Price>(caseResult.InitialEstimatedCost);
			mapper.Reset();

			@case.EstimatedCost = mapper.Map<Price>(caseResult.EstimatedCost);
		}

		/// <summary>
		/// Matches server children to local ones by the referenced entity's server id: devices by
		/// DeviceId, symptoms by SymptomId and assignees by UserId. Local children with no match
		/// keep their state. A device issue whose server id belongs to another local row is logged
		/// and skipped, which also leaves its symptoms unsynced.
		/// </summary>
		private async Task ProcessResultEntityAsync(DataContext dc, SR @case, SRCreateCaseResult caseResult, CancellationToken ct)
		{
			@case.Updated = caseResult.Updated;
			@case.LastModified = caseResult.LastModified;

			foreach (var deviceIssue in @case.Devices)
			{
				// When two DTOs reference the same device, FirstOrDefault takes the first one.
				var deviceIssueDto = caseResult.Devices.FirstOrDefault(dto => dto.DeviceId == deviceIssue.Device.SyncId);
				if (deviceIssueDto is null)
					continue;

				if (await dc.Set<DeviceIssue>().AsNoTracking().FirstOrDefaultAsync(it => it.SyncId == deviceIssueDto.Id && it.Id != deviceIssue.Id, ct) is DeviceIssue conflicting)
				{
					Logger.LogError("{DeviceIssue} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, Server UUID: {ServerUuid}",
						deviceIssue.GetType().Name, deviceIssue.Id, deviceIssueDto.Id, deviceIssue.Uuid, conflicting.Uuid);

					continue;
				}

				deviceIssue.SyncId = deviceIssueDto.Id;
				deviceIssue.SyncStatus = DataSyncStatus.Synchronized;

				deviceIssue.Symptoms.ForAll(srSymptom =>
				{
					var symptomDto = deviceIssueDto.Symptoms.FirstOrDefault(dto => dto.SymptomId == srSymptom.Symptom.SyncId);

					if (symptomDto is null)
						return;

					srSymptom.SyncId = symptomDto.Id;
					srSymptom.SyncStatus = DataSyncStatus.Synchronized;
					srSymptom.Uuid = symptomDto.Uuid;
				});
			}

			// Case-level symptoms are mapped only when the case has no devices; otherwise symptoms
			// were matched per device above.
			if (!@case.Devices.Any())
			{
				@case.Symptoms.ForAll(srSymptom =>
				{
					var symptomDto = caseResult.Symptoms.FirstOrDefault(dto => dto.SymptomId == srSymptom.Symptom.SyncId);

					if (symptomDto is null)
						return;

					srSymptom.SyncId = symptomDto.Id;
					srSymptom.SyncStatus = DataSyncStatus.Synchronized;
					srSymptom.Uuid = symptomDto.Uuid;
				});
			}

			@case.Assigned.ForAll(srAssignee =>
			{
				var assigneeDto = caseResult.Assigned.FirstOrDefault(dto => dto.UserId == srAssignee.User.SyncId);

				if (assigneeDto is null)
					return;

				srAssignee.SyncId = assigneeDto.Id;
				srAssignee.SyncStatus = DataSyncStatus.Synchronized;
			});
		}


		/// <summary>
		/// Matches server form tasks to local ones by UUID and copies server ids onto the tasks and
		/// their templates. It logs a JSON comparison when any task is unmatched, or when the
		/// action sent tasks but the server returned none.
		/// </summary>
		private async Task ProcessFormTasks(DbContext dc, SRCreateCaseResult caseResult, SR_MDTO actionCaseMdto, CancellationToken ct)
		{
			var logger = Diagnostics.Logging.GetLogger(GetType());

			// A null list returns early without the diagnostic dump, while an empty list can still
			// trigger it.
			if (caseResult.FormTasks == null)
			{
				logger.LogInformation("Case {SyncId}: no form tasks found", caseResult.Id);
				return;
			}

			bool shouldLog = actionCaseMdto.FormTasks?.Count > 0 && caseResult.FormTasks.Count == 0;

			// Contains over the UUID sequence is translated into the query, so all matching local
			// tasks load in one round trip.
			var formTaskUuids = caseResult.FormTasks.Select(it => it.Uuid);
			var localFormTasks = await dc.Set<SRFormTask>()
				.Include(it => it.TaskTemplate)
				.Include(it => it.Form)
				.Where(it => formTaskUuids.Contains(it.Uuid))
				.ToListAsync(ct);

			// A lookup tolerates duplicate UUIDs; only the first local task for each UUID is
			// updated.
			var localFormTasksLookup = localFormTasks.ToLookup(it => it.Uuid);

			foreach (var taskDto in caseResult.FormTasks)
			{
				var localFormTask = localFormTasksLookup[taskDto.Uuid].FirstOrDefault();

				if (localFormTask is null)
				{
					logger.LogInformation("Case {SyncId}: A task with {Uuid} was not found", caseResult.Id, taskDto.Uuid);
					shouldLog = true;
					continue;
				}

				localFormTask.SyncId = taskDto.Id;
				localFormTask.SyncStatus = DataSyncStatus.Synchronized;

				// The template id is copied only when the server sent one and the template was
				// loaded through Include.
				if (taskDto.TaskTemplateId.HasValue && localFormTask.TaskTemplate is not null)
				{
					localFormTask.TaskTemplate.SyncId = taskDto.TaskTemplateId;
					localFormTask.TaskTemplate.SyncStatus = DataSyncStatus.Synchronized;
				}
			}

			if (shouldLog)
			{
				// Projects the action's, the server's and the local tasks into one shape (UUID,
				// task id, template id, form id, with 0 when absent) so the three logged JSON
				// arrays can be compared side by side.
				var actionFormTasks = actionCaseMdto.FormTasks?.Select(it => new { it.Uuid, TaskId = it.Id, TemplateId = it.TaskTemplate?.Id ?? 0, FormId = it.Form?.Id ?? 0 });
				var resultFormTasks = caseResult.FormTasks.Select(it => new { it.Uuid, TaskId = it.Id, TemplateId = it.TaskTemplateId.GetValueOrDefault(), FormId = it.FormId.GetValueOrDefault() });
				var localFormTasksInfo = localFormTasks.Select(it => new { it.Uuid, TaskId = it.Id, TemplateId = it.TaskTemplate?.SyncId ?? 0, FormId = it.Form?.SyncId ?? 0 });

				var options = new JsonSerializerOptions
				{
					ReferenceHandler = ReferenceHandler.IgnoreCycles // Prevent infinite recursion with circular references
				};

				Logger.LogInformation("Case form tasks were not found [ ActionFormTasks: {ActionFormTasks}, ResultFormTasks: {ResultFormTasks}, LocalFormTasks: {LocalFormTasks} ]",
					JsonSerializer.Serialize(actionFormTasks, options),
					JsonSerializer.Serialize(resultFormTasks, options),
					JsonSerializer.Serialize(localFormTasksInfo, options));
			}
		}

		/// <summary>
		/// Copies the pin's server id only when both the server result and the local case have a
		/// pin.
		/// </summary>
		private static void ProcessDrawingPin(SR @case, SRCreateCaseResult caseResult)
		{
			if (caseResult.DrawingPin is null || @case.DrawingPin is null)
				return; // NOTE: this path represents possible error in create request.

			@case.DrawingPin.SyncId = caseResult.DrawingPin.Id;
			@case.DrawingPin.SyncStatus = DataSyncStatus.Synchronized;
		}

	}
}

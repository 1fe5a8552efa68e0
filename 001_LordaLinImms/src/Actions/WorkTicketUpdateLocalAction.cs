/*
 * Two abstract bases for work ticket edit actions, one applied to local data and one applied to
 * the server's reply. The local action stamps the ticket, reconciles its assignees against the
 * model and builds a new WTUpdate with resource usage, files, activities and geolocation. Added,
 * updated and removed entities are recorded through TrackChanges, and both results are mapped to
 * DTOs. The server action copies the server's ids, sync status and values back onto the local
 * update and assignees. On rollback it posts an UpdatesCreatedEvent describing the local change.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices.Sensors;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Actions;

public abstract class WorkTicketUpdateLocalAction<TServerAction, TSnapshot> :
	EntityUpdateLocalAction<TSnapshot>
	where TServerAction : EntityEditAction<WT_MDTO>
	where TSnapshot : WorkTicketUpdateSnapshot<TServerAction> {

	protected WorkTicketUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) :
		base(hasUserSession, fileManager) { }

	/// <summary>
	/// Finds the ticket whose Id equals EntityId through the GetDetailsForUpdate query, or returns
	/// null when none exists. Subclasses can override it.
	/// </summary>
	protected virtual Task<WT?> LoadWorkTicketAsync(DataContext dc, CancellationToken ct) {
		return dc.Set<WT>().GetDetailsForUpdate().FirstOrDefaultAsync(it => it.Id == EntityId, ct);
	}

	protected async Task<WT_MDTO> UpdateLocalEntityAsync(DataContext dc, WT workTicket, WTUpdate workTicketUpdate,
		WorkTicketUpdateModel model, User user, IMapper mapper, DateTime date, CancellationToken ct) {
		// The ticket is recorded as updated before any of its fields change.
		TrackChanges(EntityUpdateType.Update, workTicket);

		workTicket.Updated = date;
		workTicket.UpdatedBy = user;
		workTicket.LastModified = date;
		workTicket.LastUpdate = workTicketUpdate;
		workTicket.Scheduled = model.ScheduledDateInTimeZone;

		// Turning the ids into a set merges duplicate users in the model into one entry.
		var assignedUserIds = model.AssignedUsers.Items.GetIds().ToHashSet();
		var retainedAssigneesByUserId = new Dictionary<long, WTAssignee>();
		// This loop runs over a copy of Assigned. An assignee is kept only if its user is still in
		// the model and it is the first one seen for that user. For example, existing users 5, 5
		// and 7 with model users 5 and 9 keep the first 5, remove the second 5 and 7, and later
		// add 9.
		foreach (var assignee in workTicket.Assigned.ToArray()) {
			// Uses the foreign key if it is set, otherwise the loaded User. With neither, the
			// result is null and the assignee is removed.
			var userId = GetAssigneeUserId(assignee);
			if (userId.HasValue && assignedUserIds.Contains(userId.Value) &&
				!retainedAssigneesByUserId.ContainsKey(userId.Value)) {
				retainedAssigneesByUserId[userId.Value] = assignee;
			} else {
				TrackChanges(EntityUpdateType.Remove, assignee);
			}
		}

		// Loads all assigned users in one query, so each FindAsync below can return an already
		// tracked User instead of querying again.
		await PreloadAssignedUsersAsync(dc, assignedUserIds, ct);

		var assigned = new List<WTAssignee>();
		// The new collection follows the model's order, reusing retained assignees and creating
		// the rest.
		foreach (var assignedUser in model.AssignedUsers.Items) {
			if (retainedAssigneesByUserId.TryGetValue(assignedUser.Id, out var retainedAssignee)) {
				assigned.Add(retainedAssignee);
				continue;
			}

			// FindAsync returns null when the user is not stored locally, so User can be null.
			var assignee = new WTAssignee() {
				Uuid = Guid.NewGuid().ToString(),
				Wt = workTicket,
				User = await dc.FindAsync<User>(new object[] { assignedUser.Id }, ct)
			};

			assigned.Add(TrackChanges(EntityUpdateType.Add, assignee));
		}
		workTicket.Assigned = assigned.ToObservableHashSet();

		mapper.Reset();
		var mdto = mapper.Map<WT_MDTO>(workTicket);

		mapper.Reset();
		// The assignee DTOs are mapped separately and replace whatever the ticket mapping put in
		// Assigned.
		mdto.Assigned = workTicket.Assigned.Map<WTAssignee_DTO>(mapper).ToArray();

		return mdto;
	}

	protected async Task<WTUpdate_DTO> UpdateLocalEntityUpdateAsync(DataContext dc, WT workTicket,
		WTUpdate workTicketUpdate, WorkTicketUpdateModel model, User user, IMapper mapper, DateTime date, CancellationToken ct) {

		workTicketUpdate.Wt = workTicket;
		// The case link is set on the ticket, not on the update, and is cleared when the model has
		// no case.
		workTicket.Sr = model.Case != null ? await dc.FindAsync<SR>(new object[] { model.Case.Id }, ct) : null;
		// With no effective time in the model, the update takes the same timestamp as the ticket
		// changes.
		workTicketUpdate.EffectiveTime = model.EffectiveTime ?? date;
		workTicketUpdate.Uuid = Guid.NewGuid().ToString();
		workTicketUpdate.Created = date;
		workTicketUpdate.CreatedBy = user;

		workTicketUpdate.Description = model.Description;

		TrackChanges(EntityUpdateType.Add, workTicketUpdate);

		var workTicketUpdateMdto = mapper.Map<WTUpdate_DTO>(workTicketUpdate);
		// Ticket and case are sent as id-only references. An unsynced ticket or a missing or
		// unsynced case gives id 0.
		workTicketUpdateMdto.Wt = new WT_DTO() { Id = workTicket.SyncId ?? 0, ReferenceOnly = true };
		workTicketUpdateMdto.Sr = new SR_DTO() { Id = workTicket.Sr?.SyncId ?? 0, ReferenceOnly = true };

		// The null-conditional comparison is false for a null list, so nothing runs unless at
		// least one model is present.
		if (model.ResourceUsageUpdateModels?.Count > 0) {
			await UpdateResourceUsageAsync(dc, mapper, workTicketUpdate, workTicketUpdateMdto,
				model.ResourceUsageUpdateModels, ct);
		}

		await AddUpdateFilesAsync(dc, mapper, workTicketUpdate, workTicketUpdateMdto, model.Files, ct);

		if (model.ActivityUpdateModels?.Count > 0) {
			await UpdateActivitiesAsync(dc, mapper, workTicketUpdate, workTicketUpdateMdto, model.ActivityUpdateModels, ct);
		}

		// Empty DTO lists become null, and null lists stay null.
		if (workTicketUpdateMdto.Activities?.Count == 0) {
			workTicketUpdateMdto.Activities = null;
		}

		if (workTicketUpdateMdto.MaterialUsages?.Count == 0) {
			workTicketUpdateMdto.MaterialUsages = null;
		}

		if (workTicketUpdateMdto.MiscellaneousUsages?.Count == 0) {
			workTicketUpdateMdto.MiscellaneousUsages = null;
		}

		if (model.Geolocation != null) {
			// Latitude and longitude are narrowed to float, so the stored values lose precision.
			workTicketUpdate.Geolocation = new Data.Entities.Geolocation() {
				Latitude = (float)model.Geolocation.Latitude,
				Longitude = (float)model.Geolocation.Longitude
			};

			mapper.Reset();
			workTicketUpdateMdto.Geolocation = mapper.Map<Geolocation_DTO>(workTicketUpdate.Geolocation);
		}

		return workTicketUpdateMdto;
	}

	/// <summary>
	/// Returns at once for an empty set without querying. The loaded array is discarded; the query
	/// only matters for the entities it leaves tracked in the context.
	/// </summary>
	protected static Task PreloadAssignedUsersAsync(DbContext dc, ICollection<long> assignedUserIds, CancellationToken ct) {
		if (!assignedUserIds.Any()) {
			return Task.CompletedTask;
		}

		return dc.Set<User>().Where(it => assignedUserIds.Contains(it.Id)).ToArrayAsync(ct);
	}

	private static long? GetAssigneeUserId(WTAssignee assignee) {
		return assignee.UserId ?? assignee.User?.Id;
	}
}

/// <summary>
/// Base for server actions that apply a work ticket response to local data. The ticket id always
/// comes from the snapshot.
/// </summary>
public abstract class WorkTicketCreateServerAction<TServerAction, TSnapshot> :
	EntityUpdateServerAction<TSnapshot>
	where TServerAction : EntityEditAction<WT_MDTO>
	where TSnapshot : WorkTicketUpdateSnapshot<TServerAction> {

	protected WorkTicketCreateServerAction(IFileManager fileManager, IEventBus eventBus,
		IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) :
		base(fileManager, eventBus, hasUserSession, networkStatusMonitor) { }

	protected Task<WT?> LoadEntityAsync(DataContext dc, CancellationToken ct) {
		var entityId = Snapshot.GetEntityId(typeof(WT));
		return dc.Set<WT>().FirstOrDefaultAsync(it => it.Id == entityId, ct);
	}

	private Task<List<WTAssignee>> LoadAssigneesAsync(DataContext dc, CancellationToken ct) {
		var entityId = Snapshot.GetEntityId(typeof(WT));
		// User is included because ProcessResultEntityAsync matches assignees through User.SyncId.
		return dc.Set<WTAssignee>().Include(it => it.User).Where(it => it.WtId == entityId).ToListAsync(ct);
	}

	/// <summary>
	/// Picks the server update for the local one. A sent UUID must match exactly one. Otherwise a
	/// lone returned update is taken, and its UUID is copied to the local update. Otherwise the
	/// local UUID must match. Single throws when no update or several updates match.
	/// </summary>
	protected virtual async Task ProcessResultUpdateAsync(DataContext dc,
		HttpResult<MobileListResult<WT_MDTO>> result, CancellationToken ct, string? sentUpdateUuid = null) {
		var update = await LoadEntityUpdateAsync(dc, ct);

		if (update == null) {
			return;
		}

		WTUpdate_DTO updateDto;
		if (!string.IsNullOrWhiteSpace(sentUpdateUuid)) {
			updateDto = result.Content.Data.SelectMany(it => it.AllUpdates).Single(it => it.Uuid == sentUpdateUuid);
		} else if (result.Content.Data.SelectMany(it => it.AllUpdates).Count() == 1) {
			updateDto = result.Content.Data.SelectMany(it => it.AllUpdates).First();

			update.Uuid = updateDto.Uuid;
		} else {
			updateDto = result.Content.Data.SelectMany(it => it.AllUpdates).Single(it => it.Uuid == update.Uuid);
		}

		// Another local update already holding this server id counts as a conflict. It is logged
		// and the method returns, leaving this update unsynchronized.
		var existing = await dc.Set<EntityUpdate>().FirstOrDefaultAsync(it =>
			it.SyncId == updateDto.Id && it.Id != update.Id, ct);

		if (existing != null) {
			Logger.LogError("{EntityUpdate} (Id: {Id}, SyncId: {SyncId}) conflict -- " +
				"Client UUID: {ClientUuid}, Server UUID: {ServerUuid}", update.GetType().Name,
				update.Id, updateDto.Id, update.Uuid, existing.Uuid);

			return;
		}

		update.SyncId = updateDto.Id;
		update.SyncStatus = DataSyncStatus.Synchronized;
		update.Created = updateDto.Created;
		update.EffectiveTime = updateDto.EffectiveTime;
		update.Description = updateDto.Description;
		update.Changes = updateDto.Changes;

		// Resource usage, activities and case are synchronized only for ImmsEntityUpdate and only
		// when the server sent them.
		if (update is ImmsEntityUpdate immsEntityUpdate) {
			if ((updateDto.MaterialUsages?.Any() == true) || (updateDto.MiscellaneousUsages?.Any() == true)) {
				await SynchronizeResourceUsageAsync(dc, updateDto, immsEntityUpdate, ct);
			}

			if (updateDto.Activities?.Any() == true) {
				await SynchronizeActivitiesAsync(dc, updateDto, immsEntityUpdate, ct);
			}

			if (updateDto.Sr != null) {
				// The case is resolved by its server id and becomes null if no local SR has it.
				immsEntityUpdate.Sr = await dc.Set<SR>().FirstOrDefaultAsync(it =>
					it.SyncId == updateDto.Sr.Id, ct);
			}
		}

		// Files are synchronized with an empty list when the server sent none.
		await SynchronizeUpdateFilesAsync(dc, updateDto.Files ?? [], ct);
		await SynchronizeFileMetadataAsync(dc, updateDto.Files, ct);
		await SynchronizeStateUpdateAsync(dc, updateDto.StateUpdate, ct);
	}

	/// <summary>
	/// Copies the server timestamps onto the ticket. Each local assignee is then matched to a
	/// server assignee whose user id equals the local user's SyncId. Assignees without a match are
	/// left unchanged.
	/// </summary>
	protected async Task ProcessResultEntityAsync(DataContext dc, WT_MDTO workTicketMdto, CancellationToken ct) {
		var entity = await LoadEntityAsync(dc, ct);
		if (entity == null) {
			return;
		}

		entity.Updated = workTicketMdto.Updated;
		entity.LastModified = workTicketMdto.LastModified;

		(await LoadAssigneesAsync(dc, ct)).ForAll(wtAssignee => {
			var assigneeMdto = workTicketMdto.Assigned.FirstOrDefault(dto => dto.User.Id == wtAssignee.User.SyncId);
			if (assigneeMdto == null) {
				return;
			}

			wtAssignee.SyncId = assigneeMdto.Id;
			wtAssignee.SyncStatus = DataSyncStatus.Synchronized;
			wtAssignee.Uuid = assigneeMdto.Uuid;
		});
	}

	public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default) {
		await base.Rollback(dc, discarding, ct);

		// After a create is rolled back, listeners are told the case was edited and the ticket
		// deleted. Any other snapshot reports only a ticket edit.
		if (Snapshot is CreateWorkTicketSnapshot createSnapshot) {
			await EventBus.Post(new UpdatesCreatedEvent([
				new (createSnapshot.CaseId, UpdateActionType.Edit, UpdateActionObject.Case,
					UpdateActionKind.Local, null),

				new (Snapshot.GetEntityId(typeof(WT)), UpdateActionType.Delete,
					UpdateActionObject.WorkTicket, UpdateActionKind.Local, null)
			]));
		} else {
			await EventBus.Post(new UpdatesCreatedEvent([
				new UpdateActionData(Snapshot.GetEntityId(typeof(WT)), UpdateActionType.Edit,
					UpdateActionObject.WorkTicket, UpdateActionKind.Local, null)])
			);
		}
	}
}

/*
 * Decides whether an incoming server refresh may overwrite local rows, and throws
 * PendingServerUpdateImportRejectedException when an affected row is still tied to an unresolved
 * or recent server update job. Each public entry point maps incoming sync ids to local row ids per
 * entity type, adds related rows such as parent cases, work tickets, devices and form tasks, and
 * collects them in a PendingServerUpdateImportScope. That scope goes to
 * ThrowIfImportShouldBeSkippedAsync, which queries ServerUpdateDependency rows against the refresh
 * start time and the excluded job ids. The guard only reads the database.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Network;

internal sealed class PendingServerUpdateImportGuard
{
	/// <summary>
	/// Cutoff time. A job created or updated after this moment blocks the import whatever its
	/// status.
	/// </summary>
	private DateTime _refreshStartedAt;
	/// <summary>
	/// Ids of jobs whose dependencies never block an import.
	/// </summary>
	private readonly HashSet<long> _excludedJobIds;

	public PendingServerUpdateImportGuard(
		DateTime refreshStartedAt,
		IEnumerable<long>? excludedJobIds = null)
	{
		_refreshStartedAt = refreshStartedAt;
		// A null argument gives an empty set, so every matching job counts.
		_excludedJobIds = excludedJobIds?.ToHashSet() ?? new HashSet<long>();
	}

	/// <summary>
	/// Guards a case import. The scope is built from the case, its work tickets and the form tasks
	/// of both, so a pending job on any of them rejects the case.
	/// </summary>
	public async Task ThrowIfCaseImportShouldBeSkippedAsync(
		DataContext dc,
		long caseSyncId,
		long? localCaseId,
		long? workTicketSyncId,
		long? localWorkTicketId,
		CancellationToken ct,
		ISet<long>? incomingWorkTicketSyncIds = null)
	{
		var scope = await ResolveCaseScopeAsync(
			dc,
			caseSyncId,
			localCaseId,
			workTicketSyncId,
			localWorkTicketId,
			incomingWorkTicketSyncIds,
			ct);
		await ThrowIfImportShouldBeSkippedAsync(dc, scope, ct);
	}

	/// <summary>
	/// Guards PM task imports. The scope covers the tasks, their devices and cases, the work
	/// tickets linked through TaskWT, and those tickets' cases. Sync ids with no local row add
	/// nothing, so unknown tasks alone never trigger a rejection.
	/// </summary>
	public async Task ThrowIfPmTaskImportShouldBeSkippedAsync(
		DataContext dc,
		ISet<long> pmTaskSyncIds,
		CancellationToken ct)
	{
		var taskSyncIdSet = pmTaskSyncIds.ToHashSet();
		var incomingTasks = await dc.Set<PMTask>()
			.Where(it => it.SyncId.HasValue && taskSyncIdSet.Contains(it.SyncId.Value))
			.Select(it => new { it.Id, it.DeviceId, it.SrId })
			.ToListAsync(ct);
		var taskIds = incomingTasks.Select(it => it.Id).ToHashSet();
		// TaskWT links tasks to work tickets. Link rows missing either end are skipped.
		var workTicketIds = await dc.Set<TaskWT>()
			.Where(it => it.TaskId.HasValue && taskIds.Contains(it.TaskId.Value) && it.WtId.HasValue)
			.Select(it => it.WtId!.Value)
			.ToHashSetAsync(ct);
		var workTickets = await dc.Set<WT>()
			.Where(it => workTicketIds.Contains(it.Id))
			.Select(it => new { WorkTicketId = it.Id, it.SrId })
			.ToListAsync(ct);
		var scope = new PendingServerUpdateImportScope()
			.AddRange<PMTask>(taskIds)
			.AddRange<Device>(incomingTasks.Where(it => it.DeviceId.HasValue).Select(it => it.DeviceId!.Value))
			.AddRange<SR>(incomingTasks.Where(it => it.SrId.HasValue).Select(it => it.SrId!.Value))
			.AddRange<WT>(workTickets.Select(it => it.WorkTicketId))
			.AddRange<SR>(workTickets.Where(it => it.SrId.HasValue).Select(it => it.SrId!.Value));
		await ThrowIfImportShouldBeSkippedAsync(dc, scope, ct);
	}

	/// <summary>
	/// Guards device imports. The scope covers the devices, their device tasks and PM tasks, cases
	/// reached directly or through DeviceIssue, cases and form tasks arriving in the same import,
	/// and the form tasks of every collected case.
	/// </summary>
	public async Task ThrowIfDeviceImportShouldBeSkippedAsync(
		DataContext dc,
		ISet<long> deviceSyncIds,
		CancellationToken ct,
		ISet<long>? incomingCaseSyncIds = null,
		ISet<long>? incomingFormTaskSyncIds = null)
	{
		var deviceSyncIdSet = deviceSyncIds.ToHashSet();
		var deviceIds = await dc.Set<Device>()
			.Where(it => it.SyncId.HasValue && deviceSyncIdSet.Contains(it.SyncId.Value))
			.Select(it => it.Id)
			.ToHashSetAsync(ct);
		var deviceTaskIds = await dc.Set<DeviceTask>()
			.Where(it => it.DeviceId.HasValue && deviceIds.Contains(it.DeviceId.Value))
			.Select(it => it.Id)
			.ToListAsync(ct);
		var pmTaskIds = await dc.Set<PMTask>()
			.Where(it => it.DeviceId.HasValue && deviceIds.Contains(it.DeviceId.Value))
			.Select(it => it.Id)
			.ToListAsync(ct);
		var caseIds = await dc.Set<SR>()
			.Where(it => it.DeviceId.HasValue && deviceIds.Contains(it.DeviceId.Value))
			.Select(it => it.Id)
			.ToHashSetAsync(ct);
		// DeviceIssue ties a device to a case without SR.DeviceId, so these cases would otherwise
		// be missed.
		caseIds.UnionWith(await dc.Set<DeviceIssue>()
			.Where(it => deviceIds.Contains(it.DeviceId))
			.Select(it => it.SrId)
			.ToListAsync(ct));
		if (incomingCaseSyncIds is { Count: > 0 })
			caseIds.UnionWith(await dc.Set<SR>()
				.Where(it => it.SyncId.HasValue && incomingCaseSyncIds.Contains(it.SyncId.Value))
				.Select(it => it.Id)
				.ToListAsync(ct));
		// Form tasks in the same import contribute their case here. Their own ids are added at the
		// end even when SrId is null.
		List<(long Id, long? SrId)> incomingFormTasks = incomingFormTaskSyncIds is { Count: > 0 }
			? await dc.Set<SRFormTask>()
				.Where(it => it.SyncId.HasValue && incomingFormTaskSyncIds.Contains(it.SyncId.Value))
				.Select(it => new ValueTuple<long, long?>(it.Id, it.SrId))
				.ToListAsync(ct)
			: new List<(long Id, long? SrId)>();
		caseIds.UnionWith(incomingFormTasks
			.Where(it => it.SrId.HasValue)
			.Select(it => it.SrId!.Value));
		// This covers the form tasks of every collected case, including cases that came only from
		// the incoming sync ids.
		var deviceFormTaskIds = await dc.Set<SRFormTask>()
			.Where(it => it.SrId.HasValue && caseIds.Contains(it.SrId.Value))
			.Select(it => it.Id)
			.ToHashSetAsync(ct);
		deviceFormTaskIds.UnionWith(incomingFormTasks.Select(it => it.Id));
		var scope = new PendingServerUpdateImportScope()
			.AddRange<Device>(deviceIds)
			.AddRange<DeviceTask>(deviceTaskIds)
			.AddRange<PMTask>(pmTaskIds)
			.AddRange<SR>(caseIds)
			.AddRange<SRFormTask>(deviceFormTaskIds);
		await ThrowIfImportShouldBeSkippedAsync(dc, scope, ct);
	}

	/// <summary>
	/// Generic check for one entity type. All local rows with this SyncId are included, so zero
	/// matches means nothing is checked.
	/// </summary>
	public async Task ThrowIfEntityImportShouldBeSkippedAsync<TEntity>(
		DataContext dc,
		long syncId,
		CancellationToken ct)
		where TEntity : DataEntity
	{
		var ids = await dc.Set<TEntity>()
			.Where(it => it.SyncId == syncId)
			.Select(it => it.Id)
			.ToListAsync(ct);
		await ThrowIfImportShouldBeSkippedAsync(dc, new PendingServerUpdateImportScope().AddRange<TEntity>(ids), ct);
	}

	public async Task ThrowIfImportShouldBeSkippedAsync(
		DataContext dc,
		PendingServerUpdateImportScope scope,
		CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(scope);
		foreach (var (entityTypeName, entityIds) in scope.EntityIdsByType) {
			// Chunking keeps each query's IN list within AppConstants.SqliteInChunkSize. For
			// example, with a size of 500, 1,200 ids run as three queries of 500, 500 and 200.
			foreach (var chunk in entityIds.Chunk(AppConstants.SqliteInChunkSize)) {
				// Dependency references are stored as text. Invariant formatting turns 1234 into
				// "1234" under any culture, so it matches the stored value.
				var references = chunk.Select(it => it.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToHashSet();
				// Only Entity and Transitive dependencies whose Name equals the entity type name
				// are considered. The first blocking chunk throws, so later chunks are never
				// queried.
				var pendingJobs = await dc.Set<ServerUpdateDependency>()
					.AsNoTracking()
					.Where(it =>
						(it.Type == ServerUpdateDependencyType.Entity ||
						 it.Type == ServerUpdateDependencyType.Transitive) &&
						it.Name == entityTypeName &&
						references.Contains(it.Reference))
					.Select(it => new {
						it.JobId,
						it.Job.Status,
						it.Job.Created,
						it.Job.Updated
					})
					.ToListAsync(ct);
				// A dependency blocks the import if its job is still queued or unresolved
				// (error, conflict, rollback or discard states), or if the job was
				// created or touched after the refresh began, so even a job that finished
				// mid-refresh protects the local row. Jobs in the excluded set never block.
				if (pendingJobs.Any(it =>
					!_excludedJobIds.Contains(it.JobId) &&
					(it.Status is ServerUpdateStatus.Queued or ServerUpdateStatus.Error or
					 ServerUpdateStatus.Conflict or ServerUpdateStatus.Rollback or
					 ServerUpdateStatus.Discard or ServerUpdateStatus.DiscardRollback ||
					 it.Created > _refreshStartedAt ||
					 it.Updated > _refreshStartedAt)))
					throw new PendingServerUpdateImportRejectedException();
			}
		}
	}

	/// <summary>
	/// An explicit local id wins over a sync id for both the case and the work ticket. When a work
	/// ticket is given, its parent case is added. Otherwise every work ticket under the resolved
	/// case is included.
	/// </summary>
	private static async Task<PendingServerUpdateImportScope> ResolveCaseScopeAsync(
		DataContext dc,
		long caseSyncId,
		long? localCaseId,
		long? workTicketSyncId,
		long? localWorkTicketId,
		ISet<long>? incomingWorkTicketSyncIds,
		CancellationToken ct)
	{
		// Example: with localCaseId 7, only row 7 is taken, even if caseSyncId points to another
		// row.
		var caseIds = await dc.Set<SR>()
			.Where(it => localCaseId.HasValue ? it.Id == localCaseId.Value : it.SyncId == caseSyncId)
			.Select(it => it.Id)
			.ToHashSetAsync(ct);
		HashSet<long> workTicketIds;
		if (localWorkTicketId.HasValue || workTicketSyncId.HasValue) {
			workTicketIds = await dc.Set<WT>()
				.Where(it => localWorkTicketId.HasValue
					? it.Id == localWorkTicketId.Value
					: it.SyncId == workTicketSyncId!.Value)
				.Select(it => it.Id)
				.ToHashSetAsync(ct);
			var parentCaseIds = await dc.Set<WT>()
				.Where(it => workTicketIds.Contains(it.Id) && it.SrId.HasValue)
				.Select(it => it.SrId!.Value)
				.ToListAsync(ct);
			caseIds.UnionWith(parentCaseIds);
		} else {
			// With no work ticket identified, all children of the case are guarded so a pending
			// change on any of them blocks the case.
			workTicketIds = await dc.Set<WT>()
				.Where(it => it.SrId.HasValue && caseIds.Contains(it.SrId.Value))
				.Select(it => it.Id)
				.ToHashSetAsync(ct);
		}

		// The parent WorkTicket can sync first and be rejected by a pending
		// older job before this child case row has reached a local database.
		// Include the immediate same-import parents in that parent's guard.
		if (incomingWorkTicketSyncIds is { Count: > 0 }) {
			var incomingParentIds = await dc.Set<WT>()
				.Where(it => it.SyncId.HasValue && incomingWorkTicketSyncIds.Contains(it.SyncId.Value))
				.Select(it => it.Id)
				.ToListAsync(ct);
			workTicketIds.UnionWith(incomingParentIds);
		}

		// Form tasks are gathered from every case and ticket in scope, including parents added
		// from the same import.
		var srFormTaskIds = await dc.Set<SRFormTask>()
			.Where(it => it.SrId.HasValue && caseIds.Contains(it.SrId.Value))
			.Select(it => it.Id)
			.ToListAsync(ct);
		var wtFormTaskIds = await dc.Set<WTFormTask>()
			.Where(it => it.WtId.HasValue && workTicketIds.Contains(it.WtId.Value))
			.Select(it => it.Id)
			.ToListAsync(ct);
		return new PendingServerUpdateImportScope()
			.AddRange<SR>(caseIds)
			.AddRange<WT>(workTicketIds)
			.AddRange<SRFormTask>(srFormTaskIds)
			.AddRange<WTFormTask>(wtFormTaskIds);
	}
}

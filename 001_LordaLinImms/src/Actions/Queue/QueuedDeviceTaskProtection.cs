/*
 * Works out which device tasks a device refresh must leave untouched, then runs that refresh. The
 * protected set combines the caller's explicit task sync ids with the sync ids of tasks on the
 * same device that are referenced by server-update jobs still queued, failed, in conflict or being
 * rolled back or discarded. RefreshProtectedDeviceAsync passes that set and the excluded job ids
 * to DeviceErrorProcessorRefreshNetworkAction, runs it on the caller's context and client, and
 * returns its ImportedData.
 */
using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Queue;

internal static class QueuedDeviceTaskProtection
{
	public static async Task<bool> RefreshProtectedDeviceAsync(
		DataContext dc,
		ImmsClient client,
		long deviceSyncId,
		IEnumerable<long> explicitProtectedTaskSyncIds,
		IEnumerable<long> excludedServerUpdateJobIds,
		CancellationToken ct)
	{
		HashSet<long> protectedTaskSyncIds = await GetProtectedTaskSyncIdsAsync(dc, deviceSyncId, explicitProtectedTaskSyncIds, ct);
		var action = new DeviceErrorProcessorRefreshNetworkAction
		{
			DeviceId = deviceSyncId,
			ProtectedTaskSyncIds = protectedTaskSyncIds,
			ExcludedServerUpdateJobIds = excludedServerUpdateJobIds.ToHashSet()
		};

		await action.Execute(dc, client, ct);
		return action.ImportedData;
	}

	public static async Task<HashSet<long>> GetProtectedTaskSyncIdsAsync(DataContext dc, long deviceSyncId, IEnumerable<long> explicitProtectedTaskSyncIds, CancellationToken ct)
	{
		// Copying into a set collapses duplicate explicit ids before the pending ones are merged
		// in.
		var protectedTaskSyncIds = explicitProtectedTaskSyncIds.ToHashSet();
		var pendingTaskSyncIds = await GetPendingSameDeviceTaskSyncIdsAsync(dc, deviceSyncId, ct);
		protectedTaskSyncIds.UnionWith(pendingTaskSyncIds);
		return protectedTaskSyncIds;
	}

	private static async Task<long[]> GetPendingSameDeviceTaskSyncIdsAsync(DataContext dc, long deviceSyncId, CancellationToken ct)
	{
		string deviceTaskTypeName = typeof(DeviceTask).GetFullName();
		// References of DeviceTask entity dependencies are strings; the later query matches them
		// against DeviceTask.Id and returns SyncId, so the input and output use different id
		// spaces.
		string[] activeReferences = await dc.Set<ServerUpdateDependency>()
			.Where(it => it.Job.Status == ServerUpdateStatus.Queued
			             || it.Job.Status == ServerUpdateStatus.Error
			             || it.Job.Status == ServerUpdateStatus.Conflict
			             || it.Job.Status == ServerUpdateStatus.Rollback
			             || it.Job.Status == ServerUpdateStatus.Discard
			             || it.Job.Status == ServerUpdateStatus.DiscardRollback)
			.Where(it => it.Type == ServerUpdateDependencyType.Entity && it.Name == deviceTaskTypeName)
			.Select(it => it.Reference)
			.ToArrayAsync(ct);
		// Unparsable references and "0" both map to 0 and are dropped. For example, "42", "abc"
		// and "0" give {42}.
		var pendingJobTaskSyncIds = activeReferences
			.Select(reference => long.TryParse(reference, out long taskSyncId) ? taskSyncId : 0L)
			.Where(id => id != 0)
			.ToHashSet();

		if (pendingJobTaskSyncIds.Count == 0)
		{
			return [];
		}

		var pendingTaskSyncIds = new HashSet<long>();
		// Each chunk becomes one query. Tasks on other devices, or tasks without a SyncId, add
		// nothing.
		foreach (HashSet<long> localTaskIdChunk in SqliteParameterChunker.Chunk(pendingJobTaskSyncIds))
		{
			long[] matchingIds = await dc.Set<DeviceTask>()
				.Where(it => localTaskIdChunk.Contains(it.Id)
				             && it.Device.SyncId == deviceSyncId
				             && it.SyncId.HasValue)
				.Select(it => it.SyncId!.Value)
				.ToArrayAsync(ct);
			pendingTaskSyncIds.UnionWith(matchingIds);
		}

		// The result comes from a set, so it holds no duplicates and has no defined order.
		return [.. pendingTaskSyncIds];
	}
}

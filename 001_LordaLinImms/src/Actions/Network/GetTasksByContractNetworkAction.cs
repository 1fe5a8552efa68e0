using System.Diagnostics;
using System.Linq.Expressions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions.Network;

// Sync all tasks for given syncId for contract
public sealed class GetTasksByContractNetworkAction(long contractSyncId,
	long? updatedAfter,
	HashSet<long>? caseSyncIds = null,
	StreamingImportMemoryRelief? memoryRelief = null) :
	AbstractNetworkAction, INetworkAction, IDisposable
{
	/// <summary>
	/// Used as the log scope name so every message from this action can be filtered together.
	/// </summary>
	private const string TypeName = nameof(GetTasksByContractNetworkAction);

	/// <summary>
	/// A zero sync ID is rejected at construction because no contract row can be matched by it, and
	/// the deletion step would otherwise compare against nothing.
	/// </summary>
	private readonly long contractSyncId = contractSyncId is 0
		? throw new ArgumentNullException(nameof(contractSyncId))
		: contractSyncId;
	/// <summary>
	/// Falls back to the shared default so flushes always have a relief policy to call.
	/// </summary>
	private readonly StreamingImportMemoryRelief memoryRelief = memoryRelief ?? StreamingImportMemoryRelief.Default;

	/// <summary>
	/// Collects the device sync IDs seen on imported tasks so callers can fetch those devices
	/// afterwards; it only grows, duplicates collapse.
	/// </summary>
	public HashSet<long> DeviceSyncIds { get; init; } = new();

	public HashSet<long>? DeviceIdsFilter { get; init; }

	public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(client);
		ct.ThrowIfCancellationRequested();

		var totalWatch = Stopwatch.StartNew();
		Logger.LogInformation("Executing {TypeName} ...", TypeName);

		// An updatedAfter value asks the server to also return every task ID for the contract,
		// which is what makes deletion detection possible.
		var isIncremental = updatedAfter != null;

		var taskGetAllListServerAction = new TaskGetAllList
		{
			ContractIds = new HashSet<long> { contractSyncId },
			ReturnAllIds = isIncremental,
			SrIds = caseSyncIds,
			DeviceIds = DeviceIdsFilter
		};

		// Use streaming for chunked output
		// Only use streaming when serializer is JsonDtoSerializer; otherwise use the existing buffered path.
		if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
		{
			// Items flushed before a streaming failure stay imported; the buffered fallback
			// re-fetches everything and imports it again.
			try
			{
				await ExecuteStreamingAsync(dc, client, taskGetAllListServerAction, ct);
			}
			catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
			{
				// Only fallback to non-streaming if this was not a user cancellation.
				Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
				// Reuses the same request object, so the fallback asks for exactly the same
				// filters.
				await ExecuteTraditionalAsync(dc, client, taskGetAllListServerAction, ct);
			}
		}
		else
		{
			await ExecuteTraditionalAsync(dc, client, taskGetAllListServerAction, ct);
		}

		Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
	}

	private async Task ExecuteStreamingAsync(DataContext dc, ImmsClient client,
		TaskGetAllList taskGetAllListServerAction, CancellationToken ct)
	{
		var allTaskIds = new HashSet<long>();
		var hasNullSr = false;

		// Create targeted data model import for streaming chunks
		var import = DataImport.NewTargetedDataModelImport(dc, "task streaming import");
		// With no configured size the default is 10000, so 25000 streamed tasks produce flushes of
		// 10000, 10000 and a final 5000.
		var chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize, 10_000, TypeName);
		var currentChunkCount = 0;
		var totalChanges = 0;
		var totalItems = 0;
		// Import work runs without the caller's token so a cancellation cannot leave a chunk half
		// written.
		var emptyCancellationToken = CancellationToken.None; // Use empty token for import processing

		var itemCount = await StreamingImportHelper.FetchAndImportStreamingAsync<ImmsTask_DTO>(
			client,
			() => client.Task.NewEntitiesRequest((ISet<string>?)null, ReturnPartial: true,
				taskGetAllListServerAction),
			() => import,
			allTaskIds,
			async item =>
			{
				// Runs once per streamed item; the task itself is added to the import by the
				// helper, this callback only tracks side data and flushing.
				if (item.Sr == null)
					hasNullSr = true;
				if (item.Device != null)
					DeviceSyncIds.Add(item.Device.Id);

				totalItems++;
				currentChunkCount++;

				// Flush chunk when it reaches the configured chunk size to prevent memory growth and reduce database writer load
				if (currentChunkCount >= chunkSize)
				{
					if (Logger.IsEnabled(LogLevel.Debug))
						Logger.LogDebug("[{TypeName}] Flushing task import chunk: {Count}", TypeName,
							currentChunkCount);
					// Building and running the current import before replacing it keeps each
					// chunk's rows bounded in memory.
					var changes = await import.Build(emptyCancellationToken).RunImport(dc, emptyCancellationToken);
					totalChanges += changes;

					// Create a new targeted import for the next chunk
					import = DataImport.NewTargetedDataModelImport(dc, "task streaming import");
					// Called only after the import has been replaced, so the previous chunk can be
					// released.
					memoryRelief.RelieveAfterFlush(TypeName);

					currentChunkCount = 0;
				}
			},
			ct).ConfigureAwait(false);

		Logger.LogInformation("{TypeName} streamed {Count} items", TypeName, itemCount);
		if (hasNullSr)
			Logger.LogWarning("{TypeName} returned tasks without a case.", TypeName);

		// Import any remaining items in the chunk
		if (currentChunkCount > 0)
		{
			Logger.LogInformation("[{TypeName}] Flushing final task import chunk: {Count}", TypeName,
				currentChunkCount);
			var changes = await import.Build(emptyCancellationToken).RunImport(dc, emptyCancellationToken);
			totalChanges += changes;
			memoryRelief.RelieveAfterFlush(TypeName);
		}

		Logger.LogInformation("[{TypeName}] Streamed {Items} tasks. Import changes: {Changes}", TypeName, totalItems,
			totalChanges);

		// Only remove deleted tasks if this was NOT an incremental request
		// Incremental requests (ReturnAllIds=false) only return changed/added items, not the full list
		// Full requests (ReturnAllIds=true) return all items, so we can safely detect deletions
		// Also skip deletion if SrIds or DeviceIds filters are applied, as those results are not authoritative for the full contract
		var hasFilters = (caseSyncIds is { Count: > 0 }) || (DeviceIdsFilter is { Count: > 0 });
		// Deletion detection still requires an authoritative full contract returnset (AllIds) and null filters.
		if (updatedAfter != null && !hasFilters)
			await RemoveDeletedTasksForContractAsync(dc, allTaskIds, emptyCancellationToken);
		else if (updatedAfter != null && hasFilters)
			Logger.LogInformation(
				"[{TypeName}] Skipping task deletion - request is filtered by SrIds or DeviceIds (results not authoritative for full contract)",
				TypeName);
	}

	private async Task ExecuteTraditionalAsync(DataContext dc, ImmsClient client, TaskGetAllList taskGetAllListServerAction, CancellationToken ct)
	{
		var result = await client.Task.Entities((ISet<string>?)null, ReturnPartial: true, taskGetAllListServerAction, ct);

		// A null payload skips deletion as well, so an empty or failed response never wipes local
		// tasks.
		if (result?.Content?.Data == null)
		{
			Logger.LogWarning("{TypeName} returned no data (empty payload).", TypeName);
			return;
		}

		if (result.Content.Data.Any(immsTaskDto => immsTaskDto.Sr == null))
			Logger.LogWarning("{TypeName} returned tasks without a case.", TypeName);

		var emptyCancellationToken = CancellationToken.None; // Use empty token for import processing

		// Delete removed items BEFORE importing updates
		// Skip deletion if SrIds or DeviceIds filters are applied, as those results are not authoritative for the full contract
		var hasFilters = (caseSyncIds is { Count: > 0 }) || (DeviceIdsFilter is { Count: > 0 });
		// Runs before the import; a response with IDs but no rows would otherwise be imported
		// first and then judged by a stale ID list.
		if (!hasFilters)
			await RemoveDeletedTasksForContractAsync(dc, result.Content.Ids, emptyCancellationToken);
		else
			Logger.LogInformation(
				"[{TypeName}] Skipping task deletion - request is filtered by SrIds or DeviceIds (results not authoritative for full contract)",
				TypeName);

		Logger.LogInformation("Building data import ...");
		// Import the result:
		var sw = Stopwatch.StartNew();
		// The Any check avoids walking the data twice when no task carries a device.
		if (result.Content.Data.Any(immsTaskDto => immsTaskDto.Device != null))
			DeviceSyncIds.UnionWith(result.Content.Data
				.Where(immsTaskDto => immsTaskDto.Device != null)
				.Select(immsTaskDto => immsTaskDto.Device.Id));
		var import = DataImport.NewDataModelImport(dc)
			.AddRange(result.Content.Data, emptyCancellationToken)
			.Build(emptyCancellationToken);
		Logger.LogInformation("Import created. Elapsed: {Elapsed}", sw.Elapsed);

		await import.RunImport(dc, emptyCancellationToken);
	}

	/// <summary>
	/// Removes deleted tasks for the current contract that are no longer returned by the service.
	/// Local tasks are scoped to this contract through their SR/case rows.
	/// </summary>
	private async Task RemoveDeletedTasksForContractAsync(DataContext dc,
		ICollection<long> allTaskIdsForContract, CancellationToken ct)
	{
		Logger.LogInformation("Begin {Method}", nameof(RemoveDeletedTasksForContractAsync));

		// An empty ID list is treated as no information rather than as a contract with zero tasks,
		// so nothing is deleted.
		if (allTaskIdsForContract == null || allTaskIdsForContract.Count == 0)
		{
			Logger.LogInformation("No task IDs provided for contract. Skipping deletion.");
			return;
		}

		// First get the internal contract ID from the sync ID
		var contractEntityId = await dc.Set<Contract>()
			.Where(contract => contract.SyncId.HasValue && contract.SyncId.Value == contractSyncId)
			.Select(contract => contract.Id)
			.FirstOrDefaultAsync(ct);

		// FirstOrDefaultAsync yields 0 when no contract matches, which is why a zero ID means not
		// found.
		if (contractEntityId == 0)
		{
			Logger.LogInformation("Contract with sync ID {ContractId} not found. Skipping deletion.", contractSyncId);
			return;
		}

		// Find local tasks that belong to this contract but are no longer in the service response
		var localTaskSyncIds = await dc
			.Set<ImmsTask>()
			.Where(immsTask => immsTask.SyncId.HasValue && immsTask.SrId.HasValue)
			.Join(dc.Set<SR>().Where(sr => sr.ContractId == contractEntityId),
				immsTask => immsTask.SrId, sr => sr.Id, (task, _) => task.SyncId!.Value)
			.ToHashSetAsync(ct);

		// What remains are local tasks the server no longer lists for this contract.
		localTaskSyncIds.ExceptWith(allTaskIdsForContract);

		if (localTaskSyncIds.Count == 0)
		{
			Logger.LogInformation("No tasks to remove for contract {ContractId}", contractSyncId);
			return;
		}

		Logger.LogInformation("Removing {Count} tasks for contract {ContractId}", localTaskSyncIds.Count, contractSyncId);
		await dc.BatchDeleteObjectsBySyncIdsAsync<ImmsTask>(localTaskSyncIds, false, ct);

		Logger.LogInformation("Complete {Method}", nameof(RemoveDeletedTasksForContractAsync));
	}
}

/*
 * Refreshes a set of PM tasks from the server by id and imports them into the local DataContext. A
 * pre-import guard can reject the import; in that case the refresh scope is aborted without cache
 * invalidation. Otherwise the result properties are set, the session memory caches for the tasks
 * are invalidated, and the scope is completed.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public sealed class PmTaskDetailsRefreshNetworkAction : AbstractNetworkAction, INetworkAction
{
	private const string TypeName = nameof(PmTaskDetailsRefreshNetworkAction);
	private readonly ILogger logger = Logging.GetLogger<PmTaskDetailsRefreshNetworkAction>();

	public ISet<long> PmTaskSyncIds { get; init; } = new HashSet<long>();

	public NetworkActionType ActionType => NetworkActionType.NonInteractive;

	internal bool ImportedData { get; private set; }

	internal IReadOnlyCollection<long> RefreshedPmTaskSyncIds { get; private set; } = Array.Empty<long>();

	private DateTime? refreshStartedAt;

	public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
	{
		System.ArgumentNullException.ThrowIfNull(dc);
		System.ArgumentNullException.ThrowIfNull(client);
		// These are reset at the start of each run, so every early return reports that nothing was
		// imported.
		ImportedData = false;
		RefreshedPmTaskSyncIds = Array.Empty<long>();

		// A null set becomes empty, and ids of 0 or below are dropped. For example, {3, 0, 3, -1,
		// 7} becomes {3, 7}.
		var taskSyncIds = PmTaskSyncIds?
			.Where(it => it > 0)
			.Distinct()
			.ToHashSet() ?? new HashSet<long>();
		if (taskSyncIds.Count == 0)
			return;

		ct.ThrowIfCancellationRequested();
		var sw = Stopwatch.StartNew();
		logger.LogInformation(
			"Executing {TypeName} for {TaskCount} PM task(s) ...",
			TypeName,
			taskSyncIds.Count
		);

		// Because of ??=, the first run fixes the start time, and later runs on this instance pass
		// the guard that same time.
		var importGuard = new PendingServerUpdateImportGuard(refreshStartedAt ??= DateTime.Now, null);
		var refreshedTasksResult = await client.PMTask.Tasks(
			new PMTaskIdsGetList { 
				TaskIds = taskSyncIds,
				SkipDependencies = true
			},
			ct
		);
		ct.ThrowIfCancellationRequested();

		// Null entries are dropped. A missing response or body gives an empty array, which logs a
		// warning and leaves ImportedData false.
		var tasks = refreshedTasksResult?.Content?.Data?.Where(it => it != null).ToArray()
			?? Array.Empty<PMTask_DTO>();
		if (tasks.Length == 0)
		{
			logger.LogWarning("{TypeName} returned no PM task refresh data", TypeName);
			return;
		}

		// These ids come from the returned tasks, not from the request.
		var refreshedTaskIds = tasks
			.Where(it => it.Id > 0)
			.Select(it => it.Id)
			.Distinct()
			.ToArray();

		// The guard checks the requested ids before the import runs. A
		// PendingServerUpdateImportRejectedException is caught below.
		var import = DataImport.NewTargetedDeviceRefreshImport(dc, "PM task refresh payload")
			.RunBeforeImport((dc2, ct2) =>
				importGuard.ThrowIfPmTaskImportShouldBeSkippedAsync(dc2, taskSyncIds, ct2)
			).AddRange(tasks, ct)
			.Build(ct);
		ct.ThrowIfCancellationRequested();
		// ct is not passed on from here, so cancelling it no longer stops the commit or the cache
		// invalidation.
		var importCommitCancellation = CancellationToken.None;
		using var refreshScope = RefreshSessionMemoryCacheInvalidator.BeginRefreshScope();
		try
		{
			await import.RunImport(dc, importCommitCancellation);
		}
		catch (PendingServerUpdateImportRejectedException)
		{
			// On rejection the scope ends without invalidation, and ImportedData stays false.
			refreshScope.AbortWithoutInvalidation();
			logger.LogInformation(
				"{TypeName} skipped import because related local work changed after the refresh started",
				TypeName
			);
			return;
		}

		// These are set only after RunImport succeeds, and before the invalidation that reads
		// tasks.
		ImportedData = true;
		RefreshedPmTaskSyncIds = refreshedTaskIds;
		await RefreshSessionMemoryCacheInvalidator.InvalidatePmTaskRefreshAsync(
			dc,
			tasks,
			importCommitCancellation);
		refreshScope.Complete();

		logger.LogInformation(
			"{TypeName} completed. Elapsed: {Elapsed}",
			TypeName,
			sw.Elapsed
		);
    }
}

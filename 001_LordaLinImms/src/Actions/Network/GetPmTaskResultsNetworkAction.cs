/*
 * Downloads the most recent completed task for each in-progress PM task id and stores those the
 * device does not already hold. Execute splits the ids into batches and, for each batch, fetches
 * and imports two responses: first with sameWorkForm false, then true. ImportResponseAsync removes
 * duplicate completed tasks by Id, marks nested objects ReferenceOnly and passes fixed-size chunks
 * to ImportCompletedTaskChunkAsync. That method drops ids already stored as PMTask.SyncId and runs
 * a targeted data import. SQLite corruption during an import is shown through the recovery
 * presenter and rethrown as DatabaseCorruptionException.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Fetches requested PM task results from ImmsApi and saves the latest completed PM Task for each task.
/// </summary>
public class GetPmTaskResultsNetworkAction : AbstractNetworkAction, INetworkAction
{
    /// <summary>
    /// Batch size handed to CollectionMemoryHelper.ProcessInBatchesAsync when splitting the
    /// in-progress id set.
    /// </summary>
    const int BatchSize = 50_000;
    const string TypeName = nameof(GetPmTaskResultsNetworkAction);

    public IProgress<ProgressUpdate>? Progress { get; init; }
    /// <summary>
    /// Ids of the PM tasks to request results for; when null or empty, Execute returns before
    /// logging, reporting progress or calling the server.
    /// </summary>
    public ISet<long>? InProgressPmTasks { get; init; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        if (InProgressPmTasks is not { Count: > 0 })
            return;

        ct.ThrowIfCancellationRequested();

        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} for {TaskIdCount} PM task ids...", TypeName, InProgressPmTasks.Count);
        Progress?.Report(new ProgressUpdate { Message = AppResources.LoadingPmTaskResults });

        await CollectionMemoryHelper.ProcessInBatchesAsync(InProgressPmTasks, BatchSize, async taskIds =>
        {
            ct.ThrowIfCancellationRequested();
            Logger.LogInformation("{TypeName} sending {TaskIdCount} task ids", TypeName, taskIds.Count);

            // The client call takes an ISet<long>, so each batch is copied into a HashSet once and
            // reused by both requests.
            var taskIdsSet = taskIds.ToHashSet();

            // The two requests run in order. The second import queries the database after the
            // first has run, so completed tasks already stored by the first are filtered out.
            await FetchAndImportResponseAsync(dc, client, taskIdsSet, sameWorkForm: false, ct);
            await FetchAndImportResponseAsync(dc, client, taskIdsSet, sameWorkForm: true, ct);
        });

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    async Task FetchAndImportResponseAsync(
        DataContext dc,
        ImmsClient client,
        ISet<long> taskIds,
        bool sameWorkForm,
        CancellationToken ct)
    {
        using HttpResult<MobileListResult<PMTask_MDTO>> taskResult =
            await client.PMTask.EntitiesWithMostRecentCompleted(sameWorkForm, taskIds, ct);

        await ImportResponseAsync(dc, taskResult, sameWorkForm, ct);
    }

    async Task ImportResponseAsync(
        DataContext dc,
        HttpResult<MobileListResult<PMTask_MDTO>>? taskResult,
        bool sameWorkForm,
        CancellationToken ct)
    {
        await RunWithDatabaseRecoveryAsync(dc, async () =>
        {
            // A null result, null content or empty data list returns without importing or logging
            // the summary.
            var pmTaskDtos = taskResult?.Content?.Data;
            if (pmTaskDtos is not { Count: > 0 })
                return;

            // This only logs a warning; entries without Sr are still imported when they carry a
            // completed task.
            if (pmTaskDtos.Any(pmTaskDto => pmTaskDto?.Sr == null))
                Logger.LogWarning("{TypeName} returned tasks without a case.", TypeName);

            var chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize,
                defaultChunkSize: 10_000, scope: TypeName);

            // The seen set covers every chunk of this response, so a completed task shared by
            // several PM tasks is imported once. Set.Add returns false for repeats.
            var seenCompletedTaskSyncIds = new HashSet<long>();
            var currentChunk = new List<PMTask_DTO>(chunkSize);
            var importedChunkCount = 0;

            // The pipeline is lazy, and each item is filtered as it is enumerated. Null tasks and
            // ids of zero or less are skipped. For example, completed ids 7, 7, 0 yield only the
            // first 7.
            foreach (var completedTask in pmTaskDtos
                .Select(pmTaskDto => pmTaskDto?.MostRecentCompletedTask)
                .Where(completedTask => completedTask is not null)
                .Where(completedTask => completedTask!.Id > 0)
                .Where(completedTask => seenCompletedTaskSyncIds.Add(completedTask!.Id))
                .Select(completedTask => SetTaskReferenceObjects(completedTask!)))
            {
                currentChunk.Add(completedTask!);
                if (currentChunk.Count < chunkSize)
                    continue;

                importedChunkCount += await ImportCompletedTaskChunkAsync(dc, currentChunk, ct);
                // Clearing is safe after the await, because the import works on the filtered array
                // built from this list, not on the list itself.
                currentChunk.Clear();
            }

            // Flushes the final partial chunk; with chunk size 10,000 and 25,000 tasks, this
            // imports the last 5,000.
            if (currentChunk.Count > 0)
                importedChunkCount += await ImportCompletedTaskChunkAsync(dc, currentChunk, ct);

            // The logged count is the number of tasks actually imported, after tasks already on
            // the device are removed.
            Logger.LogInformation(
                "{TypeName} processed {ImportedChunkCount} previous PM result tasks for SameWorkForm={SameWorkForm}",
                TypeName, importedChunkCount, sameWorkForm);
        }, ct);
    }

    async Task<int> ImportCompletedTaskChunkAsync(DataContext dc, IReadOnlyCollection<PMTask_DTO> completedTasks, CancellationToken ct)
    {
        if (completedTasks.Count == 0)
            return 0;

        // Only tasks whose Id is not already present as a PMTask.SyncId go into the import.
        var tasksNotOnDevice = await FilterAlreadyDownloadedTasksAsync(dc, completedTasks, ct);
        if (tasksNotOnDevice.Count == 0)
            return 0;

        var importWatch = Stopwatch.StartNew();
        Logger.LogInformation("Building {TypeName} import chunk for {TaskCount} tasks", TypeName, tasksNotOnDevice.Count);

        var import = DataImport.NewTargetedDataModelImport(dc, "previous PM task results")
            .AddRange(tasksNotOnDevice, ct)
            .Build(ct);

        Logger.LogInformation("{TypeName} import chunk created. Elapsed: {Elapsed}", TypeName, importWatch.Elapsed);

        Progress?.Report(new ProgressUpdate
        {
            Message = AppResources.SavingPMTaskResults
        });

        // Returns the imported task count, which the caller adds into its per-response total.
        await import.RunImport(dc, ct);
        return tasksNotOnDevice.Count;
    }

    static async Task<IReadOnlyCollection<PMTask_DTO>> FilterAlreadyDownloadedTasksAsync(
        DbContext dc,
        IReadOnlyCollection<PMTask_DTO> pmTaskDtos,
        CancellationToken ct)
    {
        // Groups by Id and keeps the first task for each, so duplicate Ids in the input cannot
        // make ToDictionary throw.
        var completedTasksDictionaryBySyncId = pmTaskDtos
            .GroupBy(pmTaskDto => pmTaskDto.Id)
            .ToDictionary(pmTaskDto => pmTaskDto.Key, pmTaskDto => pmTaskDto.First());

        if (completedTasksDictionaryBySyncId.Count == 0)
            return Array.Empty<PMTask_DTO>();

        var syncIds = completedTasksDictionaryBySyncId.Keys.ToHashSet();
        var taskSyncIds = new HashSet<long>();
        // SyncIds are looked up in chunks from SqliteParameterChunker, keeping the size of each
        // Contains query limited.
        foreach (var syncIdChunk in SqliteParameterChunker.Chunk(syncIds, 0))
        {
            ct.ThrowIfCancellationRequested();

            var chunkSyncIds = await dc.Set<PMTask>()
                .Where(it => it.SyncId.HasValue && syncIdChunk.Contains(it.SyncId.Value))
                .Select(it => it.SyncId!.Value)
                .ToListAsync(ct);

            taskSyncIds.UnionWith(chunkSyncIds);
        }

        if (taskSyncIds.Count == 0)
            return completedTasksDictionaryBySyncId.Values.ToArray();

        // For example, with chunk ids {5, 8, 9} and 8 already stored, tasks 5 and 9 are returned.
        foreach (var downloaded in taskSyncIds)
            completedTasksDictionaryBySyncId.Remove(downloaded);

        return completedTasksDictionaryBySyncId.Values.ToArray();
    }

    /// <summary>
    /// Mutates and returns the same instance. It sets ReferenceOnly on whichever of form, form
    /// data, current form and device are present, and forces Completed status.
    /// </summary>
    static PMTask_DTO SetTaskReferenceObjects(PMTask_DTO pmTaskDto)
    {
        if (pmTaskDto.Form != null)
            pmTaskDto.Form.ReferenceOnly = true;

        if (pmTaskDto.FormData != null)
            pmTaskDto.FormData.ReferenceOnly = true;

        // Form.Current is checked on its own because a form may be present without a current
        // entry.
        if (pmTaskDto.Form?.Current != null)
            pmTaskDto.Form.Current.ReferenceOnly = true;

        if (pmTaskDto.Device != null)
            pmTaskDto.Device.ReferenceOnly = true;

        pmTaskDto.Status = LordaLin.Imms.Client.TaskStatus.Completed;

        return pmTaskDto;
    }

    async Task RunWithDatabaseRecoveryAsync(
        DataContext dc,
        Func<Task> action,
        CancellationToken ct)
    {
        // Only SQLITE_CORRUPT is caught here; any other exception propagates unchanged.
        try
        {
            await action();
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_CORRUPT)
        {
            // The connection string is read before the presenter is shown, so it can be passed to
            // ShowAsync.
            var connectionString = dc.Database.GetDbConnection().ConnectionString;
            Logger.LogCritical(ex, "Database corruption detected during {TypeName}", TypeName);

            await Data.DatabaseRecoveryPresenter.ShowAsync(connectionString, Logger, ct);

            // Rethrows with the original SqliteException as the inner exception, so the action
            // still fails after the recovery UI.
            throw new Data.DatabaseCorruptionException("Database corruption detected", ex);
        }
    }
}

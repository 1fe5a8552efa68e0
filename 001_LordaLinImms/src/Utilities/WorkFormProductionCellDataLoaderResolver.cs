/*
 * Finds which work form PDFs and native forms must be downloaded for a set of contracts, then
 * downloads them. Inside a single data-context run it collects form ids for in-progress, paused,
 * completed and last-completed tasks, and PDF revision ids from task statuses and optional tasks.
 * It then loads the matching PDF data, PDF revisions, native data and native revisions. These rows
 * and the per-kind id sets, merged across the four statuses, go into a composite downloader. The
 * download runs only after the data-context run has returned. Progress messages and elapsed-time
 * logs mark the resolution and download phases.
 */
using System.Diagnostics;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;

using Microsoft.Extensions.Logging;


namespace LordaLin.Imms.Utilities;

/// <summary>
/// Construction needs a non-null session and contract-id set; an empty contract-id set turns
/// Resolve into a logged no-op.
/// </summary>
public sealed class WorkFormProductionCellDataLoaderResolver : BaseWorkFormResolver
{
    /// <summary>
    /// Used only to look up the current user, who is needed for the last-completed lookup.
    /// </summary>
    private readonly IHasUserSession  hasUserSession;
    /// <summary>
    /// Gates resolution and scopes the optional-task PDF revision lookup.
    /// </summary>
    private readonly ISet<long>       contractIds;
    public WorkFormProductionCellDataLoaderResolver(IDataActionExecutor dataActionExecutor, IDownloadManager downloadManager,
                                                    IFileManager fileManager, IHasUserSession hasUserSession,
                                                    ISet<long> contractIds)
        : base(dataActionExecutor: dataActionExecutor, downloadManager: downloadManager, fileManager: fileManager)
    {
        // Null arguments fail at construction rather than later inside the data-context run.
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.contractIds    = contractIds    ?? throw new ArgumentNullException(nameof(contractIds));
    }
    public override async Task Resolve(CancellationToken ct = default)
    {
        Progress?.Report(AppResources.ResolvingWorkForms);

        Stopwatch stepWatch = Stopwatch.StartNew();
        // With no contracts the method returns before any database work, and no download progress
        // is reported.
        if (contractIds.Count == 0)
        {
            Logger.LogInformation("{TypeName} no contract ids provided no work form resolution occurring. Elapsed: {Elapsed}",
                                  GetType().Name, stepWatch.Elapsed);

            return;
        }

        // The lambda returns null when every id source is empty, so the download phase is skipped.
        WorkFormCompositeDownloader? downloader =
            await DataActionExecutor.Run(async (DataContext dc, CancellationToken ct2) =>
        {
            // Revision ids grouped by form type; this map feeds both the PDF revision lookup and
            // the three per-status queries.
            Dictionary<WorkFormType, ICollection<long>> formTypeRevisionIds =
                await GetFormTypeRevisionIdsAsync(dc, ct2);

            // Only tasks in these three statuses contribute PDF revision ids.
            List<TaskStatus> taskStatuses =
            [
                TaskStatus.InProgress,
                TaskStatus.Paused,
                TaskStatus.Completed
            ];

            // The factory supplies an empty list when the map has no Pdf entry, so a missing key
            // yields no revisions instead of an exception. This set is added to at a later step,
            // so it must stay mutable.
            HashSet<long> workFormPdfRevisionIds =
                await GetTaskWorkFormPdfRevisionIdsAsync(dc, taskStatuses,
                                                         formTypeRevisionIds
                                                             .GetOrDefault(WorkFormType.Pdf,
                                                                           _ => new List<long>()
                                                                            ), ct2);

            // A missing user throws, which aborts the whole run and leaves no downloader.
            User user = await UserQueries.GetUserAsync(dc, hasUserSession, ct2)
                        ?? throw new InvalidOperationException("user");

            // One query per status; each result keeps its ids split by task kind and form kind.
            WorkFormIdsForTaskStatus workFormIdsForInProgress = await GetTaskFormDataIdsForStatusAsync(
                dc, status: TaskStatus.InProgress, formTypeRevisionIds, ct2);
            WorkFormIdsForTaskStatus workFormIdsForPaused =
                await GetTaskFormDataIdsForStatusAsync(dc, status: TaskStatus.Paused,
                                                       formTypeRevisionIds, ct2);

            WorkFormIdsForTaskStatus workFormIdsForCompleted = await
                GetTaskFormDataIdsForStatusAsync(
                    dc, status: TaskStatus.Completed, formTypeRevisionIds, ct2);

            // Unlike the per-status queries, this uses the user and the PDF revision ids instead
            // of the form-type map.
            WorkFormIdsForTaskStatus workFormIdsForLastCompleted =
                await GetTaskFormDataIdsForLastCompletedAsync(dc, user,
                                                              workFormPdfRevisionIds, ct2);

            // Built on the same executor and contract ids, but it is resolved against the data
            // context already open here.
            var optionalTasksWorkFormPdfRevisionResolver =
                new OptionalTasksWorkFormPdfRevisionResolver(DataActionExecutor, contractIds);

            HashSet<long> optionalTasksWorkFormPdfRevisionIds =
                await optionalTasksWorkFormPdfRevisionResolver.ResolveAsync(dc, ct2);
            // Merging in place puts optional-task revisions on the same download list as
            // status-derived ones.
            workFormPdfRevisionIds.UnionWith(optionalTasksWorkFormPdfRevisionIds);

            // Proceeds if any one source has ids; the lists loaded below can still come out empty.
            if (!workFormIdsForInProgress.AllWorkFormIds.Any()
                && !workFormIdsForPaused.AllWorkFormIds.Any()
                && !workFormIdsForCompleted.AllWorkFormIds.Any()
                && !workFormIdsForLastCompleted.AllWorkFormIds.Any()
                && !workFormPdfRevisionIds.Any())
            {
                return null;
            }

            // The PDF-form ids of all four statuses are combined into one collection before the
            // data rows are loaded.
            List<WorkFormPDFData> workFormPdfData =
                await GetWorkFormPdfDataAsync(dc, Flatten2DLists([
                                                      workFormIdsForInProgress.AllPdfWorkFormIds(),
                                                      workFormIdsForPaused.AllPdfWorkFormIds(),
                                                      workFormIdsForCompleted.AllPdfWorkFormIds(),
                                                      workFormIdsForLastCompleted.AllPdfWorkFormIds()
                                                  ]), ct2);
            Logger.LogInformation("Work Form PDF Data to download: {Count}", workFormPdfData.Count);

            // Uses the merged revision set from above, so the optional-task revisions are included
            // here.
            List<WorkFormPDFRevision> workFormPdfRevisions =
                await GetWorkFormPdfRevisionsAsync(dc, workFormPdfRevisionIds, ct2);
            Logger.LogInformation("Work Form PDF Revisions to download: {Count}", workFormPdfRevisions.Count);

            List<WorkFormNativeData> workFormNativeData =
                await GetWorkFormNativeDataAsync(dc, Flatten2DLists([
                                                         workFormIdsForInProgress.AllNativeWorkFormIds(),
                                                         workFormIdsForPaused.AllNativeWorkFormIds(),
                                                         workFormIdsForCompleted.AllNativeWorkFormIds(),
                                                         workFormIdsForLastCompleted.AllNativeWorkFormIds()
                                                     ]), ct2);
            Logger.LogInformation("Work Form Native Data to download: {Count}", workFormNativeData.Count);

            // Native revisions come from the native data rows, not from ids, so the native data
            // must be loaded first.
            List<WorkFormNativeRevision> workFormNativeRevisions =
                await GetWorkFormNativeRevisionsAsync(dc, workFormNativeData, ct2);
            Logger.LogInformation("Work Form Native Revisions to download: {Count}", workFormNativeRevisions.Count);

            // Each kind's id set is merged across the four statuses; the loaded rows and the
            // Progress reporter are passed along with them.
            return new WorkFormCompositeDownloader(DownloadManager, new WorkFormDownloaderConfiguration
            {
                DeviceTaskPdfWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.DeviceTaskPdfWorkFormIds,
                    workFormIdsForPaused.DeviceTaskPdfWorkFormIds,
                    workFormIdsForCompleted.DeviceTaskPdfWorkFormIds,
                    workFormIdsForLastCompleted.DeviceTaskPdfWorkFormIds
                ]),
                DeviceTaskNativeWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.DeviceTaskNativeWorkFormIds,
                    workFormIdsForPaused.DeviceTaskNativeWorkFormIds,
                    workFormIdsForCompleted.DeviceTaskNativeWorkFormIds,
                    workFormIdsForLastCompleted.DeviceTaskNativeWorkFormIds
                ]),
                PmTaskPdfWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.PmTaskPdfWorkFormIds,
                    workFormIdsForPaused.PmTaskPdfWorkFormIds,
                    workFormIdsForCompleted.PmTaskPdfWorkFormIds,
                    workFormIdsForLastCompleted.PmTaskPdfWorkFormIds
                ]),
                PmTaskNativeWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.PmTaskNativeWorkFormIds,
                    workFormIdsForPaused.PmTaskNativeWorkFormIds,
                    workFormIdsForCompleted.PmTaskNativeWorkFormIds,
                    workFormIdsForLastCompleted.PmTaskNativeWorkFormIds
                ]),
                SrFormTaskPdfWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.SrFormTaskPdfWorkFormIds,
                    workFormIdsForPaused.SrFormTaskPdfWorkFormIds,
                    workFormIdsForCompleted.SrFormTaskPdfWorkFormIds,
                    workFormIdsForLastCompleted.SrFormTaskPdfWorkFormIds
                ]),
                SrFormTaskNativeWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.SrFormTaskNativeWorkFormIds,
                    workFormIdsForPaused.SrFormTaskNativeWorkFormIds,
                    workFormIdsForCompleted.SrFormTaskNativeWorkFormIds,
                    workFormIdsForLastCompleted.SrFormTaskNativeWorkFormIds
                ]),
                WtFormTaskPdfWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.WtFormTaskPdfWorkFormIds,
                    workFormIdsForPaused.WtFormTaskPdfWorkFormIds,
                    workFormIdsForCompleted.WtFormTaskPdfWorkFormIds,
                    workFormIdsForLastCompleted.WtFormTaskPdfWorkFormIds
                ]),
                WtFormTaskNativeWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.WtFormTaskNativeWorkFormIds,
                    workFormIdsForPaused.WtFormTaskNativeWorkFormIds,
                    workFormIdsForCompleted.WtFormTaskNativeWorkFormIds,
                    workFormIdsForLastCompleted.WtFormTaskNativeWorkFormIds
                ]),
                WorkFormPdfData         = workFormPdfData,
                WorkFormPdfRevisions    = workFormPdfRevisions,
                WorkFormNativeData      = workFormNativeData,
                WorkFormNativeRevisions = workFormNativeRevisions
            }, Progress);
        }, ct);

        // The logged elapsed time covers resolution only. It is written even when nothing will be
        // downloaded.
        Logger.LogInformation("{TypeName} work form resolution completed. Elapsed: {Elapsed}",
                              GetType().Name, stepWatch.Elapsed);

        // Null is the "no work forms" signal from the data-context run.
        if (downloader is null)
        {
            return;
        }

        // Restarting makes the next log measure the download time alone.
        stepWatch.Restart();
        Progress?.Report(AppResources.DownloadingWorkForms);

        // Runs outside the data-context run, with the caller's token, so cancellation still
        // reaches the download.
        await downloader.DownloadAsync(ct);

        Logger.LogInformation("{TypeName} work form download jobs complete. Elapsed: {Elapsed}",
                              GetType().Name, stepWatch.Elapsed);
    }
}

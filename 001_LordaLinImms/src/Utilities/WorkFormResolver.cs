/*
 * Two resolvers that find the work forms a device needs and then download them. Each one runs a
 * single data action that collects form data ids per task status, fetches PDF and native form data
 * and revisions for those ids, and builds a WorkFormCompositeDownloader from them. When nothing is
 * found, that action returns null and no download starts. Otherwise the downloader runs after the
 * data action has returned. Both resolvers report progress twice and time the resolve and download
 * phases separately. They differ in which statuses they query, and the contract resolver also adds
 * the current user's last completed forms and optional-task PDF revisions.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using System.Diagnostics;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Covers form data for tasks that are InProgress, Paused, Completed or UnableToPerform, and PDF
/// revisions for those statuses plus Open.
/// </summary>
public sealed class WorkFormByAssignmentDataLoaderResolver : BaseWorkFormResolver
{
	/// <summary>
	/// Dependencies are passed straight to the base class without checks here.
	/// </summary>
	public WorkFormByAssignmentDataLoaderResolver(IDataActionExecutor dataActionExecutor, 
		IDownloadManager downloadManager, IFileManager fileManager) 
		: base(dataActionExecutor, downloadManager, fileManager)
	{
	}

	/// <summary>
	/// The query phase returns the downloader or null from inside DataActionExecutor.Run, and the
	/// download itself is awaited only after Run has completed.
	/// </summary>
	public override async Task Resolve(CancellationToken ct = default)
	{
        Progress?.Report(AppResources.ResolvingWorkForms);

        // The same stopwatch is reused, so the first log measures only resolution and the second
        // only the download.
        var stepWatch = Stopwatch.StartNew();
        
        var workFormCompositeDownloader = await DataActionExecutor.Run(async (dc, ct) =>
        {
            // This is a map keyed by WorkFormType. It is passed to every status query and its Pdf
            // entry is used for the revision lookup below.
            var formTypeRevisionIds = await GetFormTypeRevisionIdsAsync(dc, ct);
            
            // Each status gets its own query, and every result exposes AllWorkFormIds plus
            // separate PDF and native id lists per task kind.
            var workFormIdsForInProgress = await GetTaskFormDataIdsForStatusAsync(dc, 
                TaskStatus.InProgress, formTypeRevisionIds, ct);
            
            var workFormIdsForPaused = await GetTaskFormDataIdsForStatusAsync(dc, 
	            TaskStatus.Paused, formTypeRevisionIds, ct);
            
            var workFormIdsForComplete = await GetTaskFormDataIdsForStatusAsync(dc, 
	            TaskStatus.Completed, formTypeRevisionIds, ct);
            
            var workFormIdsForUnableToPerform = await GetTaskFormDataIdsForStatusAsync(dc, 
	            TaskStatus.UnableToPerform, formTypeRevisionIds, ct);
            
            // Open is queried only for PDF revisions and never for form data, so an open task
            // contributes only a revision. When the map has no Pdf entry, an empty collection is
            // passed.
            var workFormRevisionIds = await GetTaskWorkFormPdfRevisionIdsAsync(dc, 
                [
                    TaskStatus.Open,
                    TaskStatus.InProgress,
                    TaskStatus.Paused,
                    TaskStatus.Completed,
                    TaskStatus.UnableToPerform
                ], formTypeRevisionIds.TryGetValue(WorkFormType.Pdf, out var pdfRevisionIds) ? 
                    pdfRevisionIds : [], ct);
            
            // Returning null here makes the caller skip the download step. A non-empty revision
            // set alone is enough to keep going, even when every status list is empty.
            if (workFormIdsForInProgress.AllWorkFormIds.Count == 0 && 
                workFormIdsForPaused.AllWorkFormIds.Count == 0 &&
                workFormIdsForComplete.AllWorkFormIds.Count == 0 &&
                workFormIdsForUnableToPerform.AllWorkFormIds.Count == 0 &&
                workFormRevisionIds.Count == 0)
            {
	            return null;
            }
            
            // The four status lists are merged into one id list, which is used for both the PDF
            // and the native data lookups.
            var formDataIds = Flatten2DLists([
                workFormIdsForInProgress.AllWorkFormIds,
                workFormIdsForPaused.AllWorkFormIds,
                workFormIdsForComplete.AllWorkFormIds,
                workFormIdsForUnableToPerform.AllWorkFormIds
            ]);

            var workFormPdfData = await GetWorkFormPdfDataAsync(dc, formDataIds, ct);
            
            Logger.LogInformation("Work Form PDF Data to download: {Count}", workFormPdfData.Count);

            // Revisions come from the ids found at the revision step, not from formDataIds, so
            // this can return items even when no form data exists.
            var workFormPdfRevisions = await GetWorkFormPdfRevisionsAsync(dc, workFormRevisionIds, ct);
            
            Logger.LogInformation("Work Form PDF Revisions to download: {Count}", workFormPdfRevisions.Count);

            var workFormNativeData = await GetWorkFormNativeDataAsync(dc, formDataIds, ct);

            Logger.LogInformation("Work Form Native Data to download: {Count}", workFormNativeData.Count);
            
            // Native revisions are derived from the native data result, so this call must follow
            // the native data fetch.
            var workFormNativeRevisions = await GetWorkFormNativeRevisionsAsync(dc, workFormNativeData, ct);

            Logger.LogInformation("Work Form Native Revisions to download: {Count}", workFormNativeRevisions.Count);
            
            // Every per-kind field merges the same four status lists in the same order. The
            // Progress reporter is passed so the downloader can report through it.
            return new WorkFormCompositeDownloader(DownloadManager, new WorkFormDownloaderConfiguration
            {
                DeviceTaskPdfWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.DeviceTaskPdfWorkFormIds,
                    workFormIdsForPaused.DeviceTaskPdfWorkFormIds,
                    workFormIdsForComplete.DeviceTaskPdfWorkFormIds,
                    workFormIdsForUnableToPerform.DeviceTaskPdfWorkFormIds
                ]),
                DeviceTaskNativeWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.DeviceTaskNativeWorkFormIds,
                    workFormIdsForPaused.DeviceTaskNativeWorkFormIds,
                    workFormIdsForComplete.DeviceTaskNativeWorkFormIds,
                    workFormIdsForUnableToPerform.DeviceTaskNativeWorkFormIds
                ]),
                PmTaskPdfWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.PmTaskPdfWorkFormIds,
                    workFormIdsForPaused.PmTaskPdfWorkFormIds,
                    workFormIdsForComplete.PmTaskPdfWorkFormIds,
                    workFormIdsForUnableToPerform.PmTaskPdfWorkFormIds
                ]),
                PmTaskNativeWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.PmTaskNativeWorkFormIds,
                    workFormIdsForPaused.PmTaskNativeWorkFormIds,
                    workFormIdsForComplete.PmTaskNativeWorkFormIds,
                    workFormIdsForUnableToPerform.PmTaskNativeWorkFormIds
                ]),
                SrFormTaskPdfWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.SrFormTaskPdfWorkFormIds,
                    workFormIdsForPaused.SrFormTaskPdfWorkFormIds,
                    workFormIdsForComplete.SrFormTaskPdfWorkFormIds,
                    workFormIdsForUnableToPerform.SrFormTaskPdfWorkFormIds
                ]),
                SrFormTaskNativeWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.SrFormTaskNativeWorkFormIds,
                    workFormIdsForPaused.SrFormTaskNativeWorkFormIds,
                    workFormIdsForComplete.SrFormTaskNativeWorkFormIds,
                    workFormIdsForUnableToPerform.SrFormTaskNativeWorkFormIds
                ]),
                WtFormTaskPdfWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.WtFormTaskPdfWorkFormIds,
                    workFormIdsForPaused.WtFormTaskPdfWorkFormIds,
                    workFormIdsForComplete.WtFormTaskPdfWorkFormIds,
                    workFormIdsForUnableToPerform.WtFormTaskPdfWorkFormIds
                ]),
                WtFormTaskNativeWorkFormIds = Flatten2DLists([
                    workFormIdsForInProgress.WtFormTaskNativeWorkFormIds,
                    workFormIdsForPaused.WtFormTaskNativeWorkFormIds,
                    workFormIdsForComplete.WtFormTaskNativeWorkFormIds,
                    workFormIdsForUnableToPerform.WtFormTaskNativeWorkFormIds
                ]),
                WorkFormPdfData = workFormPdfData,
                WorkFormPdfRevisions = workFormPdfRevisions,
                WorkFormNativeData = workFormNativeData,
                WorkFormNativeRevisions = workFormNativeRevisions
            }, Progress);
        }, ct);
        
        // This is logged even when resolution found nothing, so the elapsed time is always
        // recorded.
        Logger.LogInformation("{TypeName} work form resolution completed. Elapsed: {Elapsed}", 
            GetType().Name, stepWatch.Elapsed);

        if (workFormCompositeDownloader is null)
        {
            return;
        }
        
        // Restarting here keeps the query time out of the download log.
        stepWatch.Restart();
        
        Progress?.Report(AppResources.DownloadingWorkForms);

        await workFormCompositeDownloader.DownloadAsync(ct);
        
        Logger.LogInformation("{TypeName} work form download jobs created. Elapsed: {Elapsed}", 
            GetType().Name, stepWatch.Elapsed);
    }
}

/// <summary>
/// Covers form data for InProgress, Paused and the user's last completed tasks, plus PDF revisions
/// for InProgress, Paused and Open tasks and for optional tasks of the given contracts.
/// </summary>
public sealed class WorkFormContractDataLoaderResolver : BaseWorkFormResolver
{
    /// <summary>
    /// Used only to look up the current user inside the data action.
    /// </summary>
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// An empty set ends Resolve before any data access. A non-empty set is handed to the
    /// optional-task revision resolver.
    /// </summary>
    private readonly ISet<long> contractIds;
    
    public WorkFormContractDataLoaderResolver(IDataActionExecutor dataActionExecutor, 
	    IDownloadManager downloadManager, 
	    IFileManager fileManager, 
	    IHasUserSession hasUserSession,
	    ISet<long> contractIds) 
	    : base(dataActionExecutor, downloadManager, fileManager)
    {
	    // Both extra dependencies are required, and a null value throws here rather than later
	    // inside Resolve.
	    this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
	    this.contractIds = contractIds ?? throw new ArgumentNullException(nameof(contractIds));
    }

    public override async Task Resolve(CancellationToken ct = default)
    {
        Progress?.Report(AppResources.ResolvingWorkForms);

        var stepWatch = Stopwatch.StartNew();

        // With no contracts nothing is queried or downloaded, and only the first progress message
        // is reported.
        if (contractIds.Count == 0)
        {
	        Logger.LogInformation("{TypeName} no contract ids provided no work form resolution occurring. " +
	                              "Elapsed: {Elapsed}", GetType().Name, stepWatch.Elapsed);
	        return;
        }
        
        var workFormCompositeDownloader = await DataActionExecutor.Run(async (dc, ct) =>
        {
	        var formTypeRevisionIds = await GetFormTypeRevisionIdsAsync(dc, ct);

	        // Unlike the assignment resolver, Completed and UnableToPerform are left out here.
	        // GetOrDefault supplies an empty collection when the map has no Pdf entry. The result
	        // is a set, because it is extended below.
	        var workFormPdfRevisionIds = await GetTaskWorkFormPdfRevisionIdsAsync(dc, [
			        TaskStatus.InProgress,
			        TaskStatus.Paused,
			        TaskStatus.Open
		        ], formTypeRevisionIds.GetOrDefault(WorkFormType.Pdf, _ => []), ct);

	        // A missing user throws InvalidOperationException inside the data action, so
	        // resolution cannot continue without one.
	        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct) ?? 
	                   throw new InvalidOperationException("user");
	        
	        var workFormIdsForInProgress = await GetTaskFormDataIdsForStatusAsync(dc, 
		        TaskStatus.InProgress, formTypeRevisionIds, ct);

	        var workFormIdsForPaused = await GetTaskFormDataIdsForStatusAsync(dc, 
		        TaskStatus.Paused, formTypeRevisionIds, ct);

	        // This receives the revision set before the optional-task ids are added, because the
	        // union happens only after this call.
	        var workFormIdsForLastCompleted = await GetTaskFormDataIdsForLastCompletedAsync(dc, user, 
		        workFormPdfRevisionIds, ct);

	        // The resolver is built with the shared executor, but ResolveAsync is given the
	        // current context, so its query runs within this same data action.
	        var optionalTasksWorkFormPdfRevisionResolver = new OptionalTasksWorkFormPdfRevisionResolver(
		        DataActionExecutor, contractIds);

	        // UnionWith adds only revision ids that are not already present, so a revision shared
	        // with a regular task is downloaded once.
	        workFormPdfRevisionIds.UnionWith(
		        await optionalTasksWorkFormPdfRevisionResolver.ResolveAsync(dc, ct));

	        // Returning null skips the download. Optional-task revisions alone are enough to
	        // continue.
	        if (workFormIdsForInProgress.AllWorkFormIds.Count == 0 && 
	            workFormIdsForPaused.AllWorkFormIds.Count == 0 && 
	            workFormIdsForLastCompleted.AllWorkFormIds.Count == 0 &&
	            workFormPdfRevisionIds.Count == 0)
	        {
		        return null;
	        }

	        // Only PDF ids are requested here and only native ids below, unlike the assignment
	        // resolver, which sends every id to both lookups.
	        var workFormPdfData = await GetWorkFormPdfDataAsync(dc, Flatten2DLists([
			        workFormIdsForInProgress.AllPdfWorkFormIds(), 
			        workFormIdsForPaused.AllPdfWorkFormIds(),
			        workFormIdsForLastCompleted.AllPdfWorkFormIds()
		        ]), ct);

	        Logger.LogInformation("Work Form PDF Data to download: {Count}", workFormPdfData.Count);

	        var workFormPdfRevisions = await GetWorkFormPdfRevisionsAsync(dc, workFormPdfRevisionIds, ct);
	        
	        Logger.LogInformation("Work Form PDF Revisions to download: {Count}", workFormPdfRevisions.Count);

	        var workFormNativeData = await GetWorkFormNativeDataAsync(dc, Flatten2DLists([
			        workFormIdsForInProgress.AllNativeWorkFormIds(), 
			        workFormIdsForPaused.AllNativeWorkFormIds(),
			        workFormIdsForLastCompleted.AllNativeWorkFormIds()
		        ]), ct);

	        Logger.LogInformation("Work Form Native Data to download: {Count}", workFormNativeData.Count);
	        
	        // This depends on the native data result, so it must come after that fetch.
	        var workFormNativeRevisions = await GetWorkFormNativeRevisionsAsync(dc, workFormNativeData, ct);

	        Logger.LogInformation("Work Form Native Revisions to download: {Count}", workFormNativeRevisions.Count);
	        
	        // Each per-kind field merges three lists (InProgress, Paused and last completed) in
	        // that order.
	        return new WorkFormCompositeDownloader(DownloadManager, new WorkFormDownloaderConfiguration
	        {
		        DeviceTaskPdfWorkFormIds = Flatten2DLists([
			        workFormIdsForInProgress.DeviceTaskPdfWorkFormIds,
			        workFormIdsForPaused.DeviceTaskPdfWorkFormIds,
			        workFormIdsForLastCompleted.DeviceTaskPdfWorkFormIds
		        ]),
		        DeviceTaskNativeWorkFormIds = Flatten2DLists([
			        workFormIdsForInProgress.DeviceTaskNativeWorkFormIds,
			        workFormIdsForPaused.DeviceTaskNativeWorkFormIds,
			        workFormIdsForLastCompleted.DeviceTaskNativeWorkFormIds
		        ]),
		        PmTaskPdfWorkFormIds = Flatten2DLists([
			        workFormIdsForInProgress.PmTaskPdfWorkFormIds,
			        workFormIdsForPaused.PmTaskPdfWorkFormIds,
			        workFormIdsForLastCompleted.PmTaskPdfWorkFormIds
		        ]),
		        PmTaskNativeWorkFormIds = Flatten2DLists([
			        workFormIdsForInProgress.PmTaskNativeWorkFormIds,
			        workFormIdsForPaused.PmTaskNativeWorkFormIds,
			        workFormIdsForLastCompleted.PmTaskNativeWorkFormIds
		        ]),
		        SrFormTaskPdfWorkFormIds = Flatten2DLists([
			        workFormIdsForInProgress.SrFormTaskPdfWorkFormIds,
			        workFormIdsForPaused.SrFormTaskPdfWorkFormIds,
			        workFormIdsForLastCompleted.SrFormTaskPdfWorkFormIds
		        ]),
		        SrFormTaskNativeWorkFormIds = Flatten2DLists([
			        workFormIdsForInProgress.SrFormTaskNativeWorkFormIds,
			        workFormIdsForPaused.SrFormTaskNativeWorkFormIds,
			        workFormIdsForLastCompleted.SrFormTaskNativeWorkFormIds
		        ]),
		        WtFormTaskPdfWorkFormIds = Flatten2DLists([
			        workFormIdsForInProgress.WtFormTaskPdfWorkFormIds,
			        workFormIdsForPaused.WtFormTaskPdfWorkFormIds,
			        workFormIdsForLastCompleted.WtFormTaskPdfWorkFormIds
		        ]),
		        WtFormTaskNativeWorkFormIds = Flatten2DLists([
			        workFormIdsForInProgress.WtFormTaskNativeWorkFormIds,
			        workFormIdsForPaused.WtFormTaskNativeWorkFormIds,
			        workFormIdsForLastCompleted.WtFormTaskNativeWorkFormIds
		        ]),
		        WorkFormPdfData = workFormPdfData,
		        WorkFormPdfRevisions = workFormPdfRevisions,
		        WorkFormNativeData = workFormNativeData,
		        WorkFormNativeRevisions = workFormNativeRevisions
	        }, Progress);
        }, ct);
        
        // This log is written whether or not anything was found.
        Logger.LogInformation("{TypeName} work form resolution completed. Elapsed: {Elapsed}", 
	        GetType().Name, stepWatch.Elapsed);

        // Null means every id set was empty, so there is nothing to download.
        if (workFormCompositeDownloader is null)
        {
	        return;
        }
        
        // The stopwatch is reset so the final log times the download alone.
        stepWatch.Restart();
        
        Progress?.Report(AppResources.DownloadingWorkForms);

        // The download is awaited before the final log, so the elapsed time reported there covers
        // the whole download call.
        await workFormCompositeDownloader.DownloadAsync(ct);
        
        Logger.LogInformation("{TypeName} work form download jobs complete. Elapsed: {Elapsed}", 
	        GetType().Name, stepWatch.Elapsed);
    }
}

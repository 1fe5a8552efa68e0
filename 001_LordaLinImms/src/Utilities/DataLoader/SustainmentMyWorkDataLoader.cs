/*
 * Loads sustainment data limited to the current user's assigned work. It fetches that work from
 * the server, honouring the user's PM scheduling-window setting, downloads reference SRs, and
 * builds one set of contract ids from assigned work plus contracts already worked on. That single
 * set then scopes project, static, asset, location, activity, drawing-device and device Acc model
 * loading. A drawing loader made before asset loading is reused for the later drawing step. Every
 * step is awaited in order, and device Acc models must come after assets and device data.
 */
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using System;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader.Progress;
using System.Linq;
using LordaLin.Imms.Actions.Queue;
using System.Collections.Generic;

namespace LordaLin.Imms.Utilities.DataLoader;

public sealed class SustainmentMyWorkDataLoader : BaseSustainmentDataLoader
{
    public SustainmentMyWorkDataLoader(
        [NotNull] IDataActionExecutor dataActionExecutor,
        [NotNull] INetworkActionExecutor networkActionExecutor,
        [NotNull] IMemoryMonitor memoryMonitor,
        [NotNull] IDrawingManager drawingManager,
        [NotNull] IDeviceBorderColorCacheManager deviceBorderColorCacheManager,
        [NotNull] IDownloadManager downloadManager,
        [NotNull] IFileManager fileManager,
        [NotNull] IHasUserSession hasUserSession,
        [NotNull] IServerUpdateQueueService serverUpdateQueueService,
        [NotNull] ISustainmentAllSystemElementsManager sustainmentAllSystemElementsManager,
        [NotNull] IEventBus eventBus,
        [NotNull] DataLoadConfiguration configuration)
        : base(
            dataActionExecutor,
            networkActionExecutor,
            memoryMonitor,
            drawingManager,
            deviceBorderColorCacheManager,
            downloadManager,
            fileManager,
            hasUserSession,
            serverUpdateQueueService,
            sustainmentAllSystemElementsManager,
            eventBus,
            configuration) { }

    protected override async Task DoLoadDataAsync(CancellationToken ct)
    {
        ReportStep(DataLoadProgressStep.LoadingAssignedWork, new DataLoadProgressTokens());
        // The set returned here is the only contract scope for the whole load, unlike the all-work
        // loader, which also builds a visible-contract set.
        var contractSyncIds = await SynchronizeUserWorkAsync(ct);

        await SynchronizeProjectSpecificDataAsync(contractSyncIds, ct);
        await SynchronizeStaticDataAsync(contractSyncIds, ct);
        await LoadAllSystemElementsIfUserIsAuthorizedAsync(ct);
        await RemoveDeletedEntitiesAsync(ct);

        // One instance is shared by the asset step and the drawing step further down.
        var drawingLoader = new SustainmentDrawingLoader(DataActionExecutor, NetworkActionExecutor, HasUserSession, DrawingManager, DownloadManager);
        await LoadAssetAndLocationDataAsync(contractSyncIds, drawingLoader, ct);

        await DoLoadPmResultsAsync(ct);
        await LoadRecentActivitiesAsync(contractSyncIds, ct);
        await DoLoadUnavailableScheduleBlocksAsync(ct);

        ReportStep(DataLoadProgressStep.LoadingDrawingSetsAndDrawings, new DataLoadProgressTokens());

        await drawingLoader.LoadDrawingsAsync(ct);
        await DataActionExecutor.Run(RemoveDisposedAssetsWithoutDevicesAsync, ct);

        await GetReferenceOnlyDevicesAsync(ct);
        // Passing null drawing ids scopes the mappings by the contracts alone.
        await LoadDrawingDeviceDataAsync(contractSyncIds, null, ct);

        // this has to come after assets and device data are loaded
        await LoadDeviceAccModelsForSustainmentAsync(contractSyncIds, ct);

        await GenerateDeviceColorBorderCacheAsync(ct);
        await LoadDeviceTransitionsForDevicesOnDrawingsWithDeviceTasksAsync(ct);
    }

    protected override Task ResolveWorkFormDataAsync(CancellationToken ct)
    {
        ReportStep(DataLoadProgressStep.ResolvingWorkForms);
        // With Progress set to null, the ResolvingWorkForms step reported above is the only
        // progress signal here.
        var resolver = new WorkFormByAssignmentDataLoaderResolver(DataActionExecutor, DownloadManager, FileManager) { Progress = null };
        return resolver.Resolve(ct);
    }

    private async Task<ISet<long>> SynchronizeUserWorkAsync(CancellationToken ct)
    {
        // Checked first so a load that is already cancelled sends no request.
        ct.ThrowIfCancellationRequested();
        // The scheduling-window flag comes from the session, so the server can narrow the assigned
        // work it returns for users who have it enabled.
        await NetworkActionExecutorExtensions.Run(
            new GetUserAssignedWorkNetworkAction
            {
                UserId = Configuration.HasUserSession.UserSession.UserId,
                UseSchedulingWindow = Configuration.HasUserSession.UsePmSchedulingWindowEnabled()
            }.WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingAssignedWork, new DataLoadProgressTokens())),
            NetworkActionExecutor,
            DataActionExecutor,
            MemoryMonitor,
            ct);

        // Reference SRs are downloaded inside this method, after the assigned-work request and
        // before contract ids are read from local data.
        await DownloadReferenceSrsAsync(ct);

        var contractSyncIds = await DataActionExecutor.Run(
            async (dc, ct) =>
            {
                // Contract ids come from work assigned to the session user, after the sync above
                // has finished.
                var action = new GetContractSyncIdsByUserAssignedWorkAction { UserId = Configuration.HasUserSession.UserSession.UserId };
                return await action.Execute(dc, ct);
            }, ct);

        var contractSyncIdsWorkedOn = await GetContractsWorkedOnSyncIdsAsync(ct);
        // Worked-on contracts are added by set union: assigned {5} plus worked on {5,8} gives
        // {5,8}.
        if (contractSyncIdsWorkedOn.Any())
        {
            Logger.LogInformation("{TypeName} loading {Count} server contract(s) worked on ...", GetType().Name, contractSyncIdsWorkedOn.Count);
            contractSyncIds.UnionWith(contractSyncIdsWorkedOn);
        }

        // An empty set is never pushed to the session; the session keeps whatever it held before.
        if (contractSyncIds.Any())
        {
            HasUserSession.SetLoadingContractSyncIds(contractSyncIds);
        }

        return contractSyncIds;
    }
}

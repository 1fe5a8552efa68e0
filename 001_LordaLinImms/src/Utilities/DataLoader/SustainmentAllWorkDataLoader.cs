/*
 * Loads sustainment data for all open work. It first syncs open work from the server and builds a
 * set of contract ids from the user's assigned work plus any contracts already worked on. After
 * reference SRs are downloaded, a second set of visible contracts that have a sync id scopes
 * project, static, activity, drawing-device and device Acc model loading, while the first set
 * scopes only asset and location loading. One drawing loader is created before asset loading and
 * reused for the drawing step, so both share its state. Every step is awaited in turn, and the Acc
 * models must follow asset and device data.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader.Progress;
using System.Linq;
using LordaLin.Imms.Actions.Queue;
using System.Collections.Generic;

namespace LordaLin.Imms.Utilities.DataLoader;

public sealed class SustainmentAllWorkDataLoader : BaseSustainmentDataLoader
{
    public SustainmentAllWorkDataLoader(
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
        ReportStep(DataLoadProgressStep.LoadingOpenWork, new DataLoadProgressTokens());
        // The set returned here feeds only the asset and location step below; every later
        // contract-scoped step uses the visible-contract set instead.
        ISet<long> allWorkContractSyncIds = await SynchronizeAllWorkAsync(ct);

        await DownloadReferenceSrsAsync(ct);

        // Only contracts whose SyncId is not null are kept; the Cast to long turns the nullable
        // column into plain longs so they fit a set of long, and duplicates collapse in the set.
        var contractSyncIds = await DataActionExecutor.Run(
            async (dc, ct) => await dc.Set<Data.Entities.Contract>()
                .GetVisibleContracts()
                .Where(it => it.SyncId != null)
                .Select(it => it.SyncId)
                .Cast<long>()
                .ToHashSetAsync(ct),
            ct);

        await SynchronizeProjectSpecificDataAsync(contractSyncIds, ct);
        await SynchronizeStaticDataAsync(contractSyncIds, ct);
        await LoadAllSystemElementsIfUserIsAuthorizedAsync(ct);
        await RemoveDeletedEntitiesAsync(ct);

        // Built before asset loading so that step and the later drawing step use the same loader
        // instance.
        var drawingLoader = new SustainmentDrawingLoader(DataActionExecutor, NetworkActionExecutor, HasUserSession, DrawingManager, DownloadManager);
        await LoadAssetAndLocationDataAsync(allWorkContractSyncIds, drawingLoader, ct);

        await DoLoadPmResultsAsync(ct);
        await LoadRecentActivitiesAsync(contractSyncIds, ct);
        await DoLoadUnavailableScheduleBlocksAsync(ct);

        ReportStep(DataLoadProgressStep.LoadingDrawingSetsAndDrawings, new DataLoadProgressTokens());

        await drawingLoader.LoadDrawingsAsync(ct);
        await DataActionExecutor.Run(RemoveDisposedAssetsWithoutDevicesAsync, ct);

        await GetReferenceOnlyDevicesAsync(ct);
        await LoadDrawingDeviceDataAsync(contractSyncIds, null, ct);

        // this has to come after assets and device data are loaded
        await LoadDeviceAccModelsForSustainmentAsync(contractSyncIds, ct);

        await GenerateDeviceColorBorderCacheAsync(ct);
        await LoadDeviceTransitionsForDevicesOnDrawingsWithDeviceTasksAsync(ct);
    }

    protected override Task ResolveWorkFormDataAsync(CancellationToken ct)
    {
        // The resolver's Progress is set to null, so the step reported just above is this method's
        // only progress signal.
        ReportStep(DataLoadProgressStep.ResolvingWorkForms);
        var resolver = new WorkFormByAssignmentDataLoaderResolver(DataActionExecutor, DownloadManager, FileManager) { Progress = null };
        return resolver.Resolve(ct);
    }

    private async Task<ISet<long>> SynchronizeAllWorkAsync(CancellationToken ct)
    {
        // Checked first so a load that is already cancelled sends no open-work request.
        ct.ThrowIfCancellationRequested();
        // The pre-action reports LoadingOpenWork again when the network action starts, on top of
        // the report made by the caller.
        await NetworkActionExecutorExtensions.Run(
            new GetOpenWorkNetworkAction().WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingOpenWork, new DataLoadProgressTokens())),
            NetworkActionExecutor,
            DataActionExecutor,
            MemoryMonitor,
            ct);

        var contractSyncIds = await DataActionExecutor.Run(
            async (dc, ct) =>
            {
                // Ids come from the session user's assigned work, even though the request above
                // fetched all open work.
                var action = new GetContractSyncIdsByUserAssignedWorkAction { UserId = Configuration.HasUserSession.UserSession.UserId };

                return await action.Execute(dc, ct);
            }, ct);

        var contractSyncIdsWorkedOn = await GetContractsWorkedOnSyncIdsAsync(ct);
        // Worked-on contracts are merged by set union, so duplicates collapse: assigned {1,2} plus
        // worked on {2,3} gives {1,2,3}.
        if (contractSyncIdsWorkedOn.Any())
        {
            Logger.LogInformation("{TypeName} loading {Count} server contract(s) worked on ...", nameof(SustainmentAllWorkDataLoader), contractSyncIdsWorkedOn.Count);
            contractSyncIds.UnionWith(contractSyncIdsWorkedOn);
        }

        // The session is given the loading set only when it is non-empty; an empty result leaves
        // the session untouched here.
        if (contractSyncIds.Any())
        {
            HasUserSession.SetLoadingContractSyncIds(contractSyncIds);
        }

        return contractSyncIds;
    }
}

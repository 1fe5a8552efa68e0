/*
 * Loads the user's assigned work and, where needed, configuration and locations for the contracts
 * of stored SRs. A load first clears the session's user cache, refreshes permissions and
 * production cell assignments, and then asks the loader-type manager to set the user's loader
 * type. If that fails, the process exits. It then fetches assigned work and picks the contracts of
 * non-reference SRs that are not in the session's loading set. Only those contracts get
 * configuration and location syncs. Reference-only devices are fetched in every case.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader.Progress;
using System.Linq;
using LordaLin.Imms.Actions.Queue;
using System.Collections.Generic;
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities.DataLoader;

public sealed class UserCasesDataLoader : BaseDataLoader
{
    /// <summary>
    /// The three fields are set once in the constructor and are used only by this loader's own
    /// steps.
    /// </summary>
    private INetworkStatusMonitor _networkStatusMonitor;
    private IMessagePresenter _messagePresenter;
    private IUserDataLoaderTypeManager _userDataLoaderTypeManager;

    public UserCasesDataLoader(
        [NotNull] IDataActionExecutor dataActionExecutor,
        [NotNull] INetworkActionExecutor networkActionExecutor,
        [NotNull] IMemoryMonitor memoryMonitor,
        [NotNull] IDrawingManager drawingManager,
        [NotNull] IDeviceBorderColorCacheManager deviceBorderColorCacheManager,
        [NotNull] IDownloadManager downloadManager,
        [NotNull] IFileManager fileManager,
        [NotNull] IHasUserSession hasUserSession,
        [NotNull] IServerUpdateQueueService serverUpdateQueueService,
        [NotNull] IEventBus eventBus,
        [NotNull] INetworkStatusMonitor networkStatusMonitor,
        [NotNull] IMessagePresenter messagePresenter,
        [NotNull] IUserDataLoaderTypeManager userDataLoaderTypeManager,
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
            eventBus,
            configuration)
    {
        _networkStatusMonitor = networkStatusMonitor;
        _messagePresenter = messagePresenter;
        _userDataLoaderTypeManager = userDataLoaderTypeManager;
    }

    protected override DataLoaderType GetDataLoaderType()
    {
        return DataLoaderType.UserCases;
    }

    public override async Task LoadDataAsync(CancellationToken ct)
    {
        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} LoadDataAsync...", nameof(UserCasesDataLoader));
        // Clears the user session cache before anything else. The permission refresh below clears
        // it again on its own, so it can also run as a standalone step.
        SessionMemoryCache.User.RemoveAll();
        await DoRefreshUserPermissionsAsync(ct);

        // A false result means the loader type could not be set, so the load goes no further.
        var dataLoaderTypeSet = await _userDataLoaderTypeManager.SetUserDataLoaderType(ct);
        if (!dataLoaderTypeSet)
        {
            // Ends the whole process with exit code 0; nothing after this runs.
            Environment.Exit(0);
            return;
        }

        await DoLoadDataAsync(ct);
        Logger.LogInformation("{TypeName} LoadDataAsync completed. Elapsed: {Elapsed}", nameof(UserCasesDataLoader), totalWatch.Elapsed);
    }

    protected override async Task DoLoadDataAsync(CancellationToken ct)
    {
        await DoGetUserCasesAsync(ct);
    }

    private async Task DoGetUserCasesAsync(CancellationToken ct)
    {
        // Progress is passed through from the configuration, unlike the sustainment loaders, and a
        // pre-action reports LoadingAssignedWork when the request starts.
        await NetworkActionExecutorExtensions.Run(
            new GetUserAssignedWorkNetworkAction
            {
                UserId = Configuration.HasUserSession.UserSession.UserId,
                UseSchedulingWindow = Configuration.HasUserSession.UsePmSchedulingWindowEnabled(),
                Progress = Configuration.Progress
            }.WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingAssignedWork, new DataLoadProgressTokens())),
            NetworkActionExecutor,
            DataActionExecutor,
            MemoryMonitor,
            ct);

        // Only SRs stored after the assigned-work sync above are considered, which is why that
        // sync must run first.
        var contractSyncIdsToSynchronize = await DoGetContractsToSynchronizeConfigurationAsync(ct);

        // With no contracts left to sync, both the configuration load and the location update are
        // skipped.
        if (contractSyncIdsToSynchronize.Count > 0)
        {
            await DoGetContractConfigurationAsync(contractSyncIdsToSynchronize, ct);

            // Locations are requested only for the same contract set whose configuration was just
            // loaded.
            await NetworkActionExecutorExtensions.Run(
                new UpdateLocationsNetworkAction(Configuration)
                {
                    ContractIds = contractSyncIdsToSynchronize
                }.WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingLocations, new DataLoadProgressTokens())),
                NetworkActionExecutor,
                DataActionExecutor,
                MemoryMonitor,
                ct);
        }

        // Runs whether or not any contract needed syncing.
        await GetReferenceOnlyDevicesAsync(ct);
    }

    private async Task<HashSet<long>> DoGetContractsToSynchronizeConfigurationAsync(CancellationToken ct)
    {
        var contractsWorkedOn = HasUserSession.GetLoadingContractSyncIds();
        // A null or empty loading set excludes no contract, so every contract of the stored SRs
        // is returned.
        var contractSyncIds = await DataActionExecutor.Run(
            async (dc, ct) => await dc.Set<Data.Entities.SR>()
                .NonRefOnly()
                .Where(it => it.Contract.SyncId != null && !contractsWorkedOn.Contains((long)it.Contract.SyncId))
                .Select(it => (long)it.Contract.SyncId!)
                .Distinct()
                .ToHashSetAsync(ct),
            ct);

        return contractSyncIds;
    }

    private async Task DoGetContractConfigurationAsync(HashSet<long> contractSyncIds, CancellationToken ct)
    {
        // Device information is requested together with the contract configuration for every
        // selected contract.
        var contractConfigurationDataLoader = new ContractConfigurationDataLoader(
            NetworkActionExecutor,
            _networkStatusMonitor,
            DataActionExecutor,
            HasUserSession,
            Configuration.Progress,
            contractSyncIds)
        {
            IncludeContractDeviceInformation = true
        };

        var result = await contractConfigurationDataLoader.LoadDataAsync(ct);
        // A null result, a success, or a failure with a blank message ends here without showing
        // anything. Only a failure that carries text reaches the user.
        if (result == null || result.Success || string.IsNullOrWhiteSpace(result.Message))
        {
            return;
        }

        // The message is shown without a confirm button. A null presenter result means there is
        // nothing to wait for.
        var messageResult = await _messagePresenter.Present(result.Message, hasConfirmButton: false, ct: ct);
        if (messageResult == null)
        {
            return;
        }

        // Awaiting the presented message holds the load until that message completes.
        await messageResult.Result;
    }

    private async Task DoRefreshUserPermissionsAsync(CancellationToken ct)
    {
        SessionMemoryCache.User.RemoveAll();
        ReportStep(DataLoadProgressStep.RefreshingUserPermissions, new DataLoadProgressTokens());
        await NetworkActionExecutor.Run(new GetUserContractStaticDataNetworkAction(), ct);
        // Runs after the static-data request so the user and contract queries read freshly synced
        // data.
        await DataActionExecutor.Run(DoFetchUserProductionCellAssignmentsIfNeededAsync, ct);
    }

    private async Task DoFetchUserProductionCellAssignmentsIfNeededAsync(DataContext dc, CancellationToken ct)
    {
        // If the session user is not stored locally, production cells are not fetched and the
        // method ends without error.
        var loggedInUser = await UserQueries.GetUserForSyncIdAsync(dc, HasUserSession.UserSession.UserId, ct);
        if (loggedInUser == null)
        {
            return;
        }

        var contractSyncIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);
        // The property pattern rejects both null and empty id lists, so the permission check only
        // runs on at least one visible contract.
        if (contractSyncIds is { Count: > 0 } && loggedInUser.CanReadProductionCells(contractSyncIds))
        {
            await NetworkActionExecutor.Run(
                    new GetUserProductionCellsNetworkAction
                    {
                        UserId = HasUserSession.UserSession.UserId
                    },
                    ct);
        }
    }
}

/*
 * Asks the user to confirm, then deletes local data for contracts that have not synchronized
 * within the configured number of days. PurgeDataAsync checks a branch flag and hands
 * DoExecutePurgeAsync to the data action executor, which supplies the DataContext. That method
 * runs only for contract-loading users, reads their stored contract sync models, and passes them
 * to DoExecuteDataPurgeAsync. There the stale sync ids are mapped to local contract ids, a
 * destructive confirmation lists the contract names, and a progress display wraps a
 * DeleteLocalContractDataAction that uses the same context. Every early exit logs or simply
 * returns, and none of them throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class LocalDataRemover
{
    private readonly ILogger logger;
    private readonly IViewModelNavigator navigator;
    private readonly IHasUserSession hasUserSession;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IFileManager fileManager;
    private readonly IDrawingManager drawingManager;
    private readonly IServerUpdateQueueService serverUpdateQueueService;
    private readonly IEventBus eventBus;

    /// <summary>
    /// The logger comes from the static Logging factory rather than from injection. Every other
    /// dependency is required, and a null one throws ArgumentNullException.
    /// </summary>
    public LocalDataRemover(
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IDataActionExecutor dataActionExecutor,
        IFileManager fileManager,
        IDrawingManager drawingManager,
        IServerUpdateQueueService serverUpdateQueueService,
        IEventBus eventBus)
    {
        logger = Logging.GetLogger<LocalDataRemover>();
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    public async Task PurgeDataAsync(CancellationToken ct = default)
    {
        // When the branch flag is off, nothing runs: no dialog is shown and the database is not
        // touched.
        if (!BranchBehaviors.IsLocalDataRemoverEnabled) return;

        await dataActionExecutor.Run(DoExecutePurgeAsync, ct);
    }

    private async Task DoExecutePurgeAsync(DataContext dc, CancellationToken ct)
    {
        // Users whose data loader type is not a contract-loading type have nothing to purge, so
        // the method logs and stops here.
        if (!hasUserSession.UserSession.DataLoaderType.IsContractLoadingType())
        {
            logger.LogInformation("{TypeName} user is not configured for contract loading. No action required ...", GetType().Name);
            return;
        }

        var contractStoreModels = hasUserSession.GetDataLoaderTypeLoadModels();
        await DoExecuteDataPurgeAsync(dc, contractStoreModels, ct);
    }

    private async Task DoExecuteDataPurgeAsync(
        DataContext dc,
        ICollection<ContractStoreModel> contractStoreModels,
        CancellationToken ct)
    {
        // With no stored models there is no sync date to compare, so the method logs and returns.
        if (contractStoreModels.Count == 0)
        {
            logger.LogInformation("{TypeName} no contract synchronization models stored ...", GetType().Name);
            return;
        }

        // The comparison is strict. With a threshold of 30, a contract last synchronized 31 days
        // ago is selected, one from 29 days ago is kept, and one exactly at the cutoff is also
        // kept.
        var purgeDate = DateTime.Now.AddDays(-AppConstants.RemoveContractIfNotSyncedInDays);
        var contractSyncIds = contractStoreModels
            .Where(it => it.LastSynchronizationDate < purgeDate)
            .Select(it => it.ContractSyncId)
            .ToHashSet();
        if (contractSyncIds.Count == 0)
        {
            logger.LogInformation("{TypeName} no contracts meet deletion threshold ...", GetType().Name);
            return;
        }

        // The sync ids may match no local contract, for example when the data was already removed.
        // In that case the method returns without prompting.
        var contractIds = await dc.GetContractIdsForSyncIdsAsync(contractSyncIds, ct);
        if (contractIds.Count == 0) return;

        var contractNames = await dc.Set<Contract>()
            .Where(it => contractIds.Contains(it.Id))
            .Select(it => it.Name)
            .ToHashSetAsync(ct);
        
        contractNames = contractNames
            .OrderBy(name => name, StringComparer.InvariantCultureIgnoreCase)
            .ToHashSet();
    
        var parameter = new MessageViewModel.Parameter
        {
            MessageText = $"Contracts: {string.Join(", ", contractNames)} will be deleted due to no synchronization in the last 30 days.",
            ConfirmationButtonText = AppResources.Delete,
            DismissButtonText = AppResources.Cancel,
            HasConfirmButton = true,
            IsConfirmButtonDestructiveStyle = true
        };
    
        // A null view model or a false result means the user did not confirm, and nothing is
        // deleted.
        var messageVM = await navigator.NavigateMessage(parameter, ct: ct);
        if (messageVM is null) return;
    
        if (!await messageVM.Result) return;

        // The progress context is disposed when the method exits. Deletion runs only if the
        // context is still valid, otherwise the method ends silently.
        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
        if (await pc.IsProgressContextValidAsync(navigator, ct))
        {
            pc?.Report(AppResources.PurgingUnsynchronizedProjects);

            logger.LogInformation("{TypeName} deleting {Count} contract(s) ...", GetType().Name, contractIds.Count);
        
            // Deletion runs on the executor-supplied context, and the progress sink is taken from
            // the displayed progress view model.
            await new DeleteLocalContractDataAction(new DeleteLocalContractDataActionConfiguration
            {
                ContractIds = contractIds,
                ContractIdsBeingLoaded = null,
                FileManager = fileManager,
                DrawingManager = drawingManager,
                ServerUpdateQueueService = serverUpdateQueueService,
                HasUserSession = hasUserSession,
                EventBus = eventBus,
                KeepContract = true,
                ByPassContractStoreModels = false,
                Progress = pc?.ViewModel?.Progress,
            }).Execute(dc, ct);

            logger.LogInformation("{TypeName} finished deleting {Count} contract(s) ...", GetType().Name, contractIds.Count);
        }
    }
}

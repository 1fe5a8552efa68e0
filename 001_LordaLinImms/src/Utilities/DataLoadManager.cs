/*
 * Loads data for a user session through three public entry points. LoadRequiredDataAsync fetches
 * initial static data over the network and waits for the session to finish initializing. It then
 * stores that data, records the first preload time and, when allowed, fetches the user's
 * production cell assignments. LoadDataAsync and SynchronizeDataAsync both go through
 * DoLoadDataAsync, which either loads into the current database or hands the job to
 * DataLoadWithLocalDatabaseDeleteManager. It passes along a completion callback that deletes
 * orphan tasks and, for full synchronizations, also runs post-synchronization cleanup.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.Services;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using LordaLin.Imms.Diagnostics;


namespace LordaLin.Imms.Utilities;

public sealed class DataLoadManager(
    IImmsClientFactory clientFactory,
    IDataActionExecutor dataActionExecutor,
    ILocalSettingManager localSettingManager,
    IDataLoaderFactory dataLoaderFactory,
    IMessagePresenter messagePresenter,
    IEventBus eventBus,
    DataLoadWithLocalDatabaseDeleteManager dataLoadWithLocalDatabaseDeleteManager,
    IFeedbackQueueService feedbackQueueService,
    IUserDataLoaderTypeManager userDataLoaderTypeManager,
    PostSynchronizationCleanUp postSynchronizationCleanUp
    ) : IDataLoadManager
{
    public async Task LoadRequiredDataAsync(UserSession userSession,
        IProgress<ProgressUpdate>? progress,
        CancellationToken ct = default)
    {
        //preconditions...
        ArgumentNullException.ThrowIfNull(userSession);
        
        progress?.Report(AppResources.LoadingColonContracts);
        
        // Throws InvalidOperationException before any network call when the factory returns no
        // client for the session URI.
        var client = GetImmsClient(userSession);

        // Captured before the network fetch, so a first preload saved below records when loading
        // started, not when it finished.
        var now = DateTime.Now;

        var initialStaticDataNetworkAction = new GetInitialStaticDataNetworkAction();

        // The static data is only fetched here; it is written to the database later, inside the
        // data action, after the session has initialized.
        await initialStaticDataNetworkAction.FetchData(client, ct);
        // The five-minute timer and the caller's token are linked. The linked token governs both
        // the initialization wait and the data action below, so the time limit covers the wait and
        // the storing.
        using var cts = new CancellationTokenSource(SessionInitiationWaitTimeout);
        using var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, ct);

        try
        {
            await userSession.WaitUntilInitialized(lts.Token);
        }
        catch when (cts.IsCancellationRequested)
        {
            throw new TimeoutException(AppResources.PreloadSynchronizationTimeout);
        }

        await dataActionExecutor.Run(async (dc, ct) =>
        {
            await initialStaticDataNetworkAction.ProcessData(dc, ct);
            var initialPreload = await localSettingManager.GetInitialPreload(dc, ct);
            // The initial preload time is written only once; later calls keep the first stored
            // value.
            if (initialPreload == null)
            {
                await localSettingManager.SaveInitialPreload(dc, now, ct);
            }

            var loggedInUser = await UserQueries.GetUserForSyncIdAsync(dc, userSession.UserId, ct);
            // If no local user matches the session's user ID, the production cell fetch is
            // skipped.
            if (loggedInUser != null)
            {
                await DoFetchUserProductionCellAssignmentsIfNeededAsync(dc, loggedInUser, userSession, client, ct);
            }

            if (!await userDataLoaderTypeManager.SetUserDataLoaderType(ct: ct))
            {
                // When the loader type cannot be set, the process ends with exit code 0.
                Environment.Exit(0);
            }
        }, lts.Token);
    }

    public async Task LoadDataAsync(DataLoadConfiguration configuration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Taken before the load, so the stored last-sync time is the moment the load started.
        var lastSync = DateTime.Now;
        
        // Not a synchronization, so ShouldDeleteLocalDatabaseBeforeDataSync returns false and the
        // load always runs against the existing database.
        await DoLoadDataAsync(
            configuration: configuration,
            isSynchronizingData: false,
            completeDataLoadAsync: DeleteOrphanImmsTasksAsync,
            ct: ct);

        // Also reached when DoLoadDataAsync returned early because no loader was created, since
        // that path returns normally.
        configuration.HasUserSession.UserSession.HasSynchronized = true;

        await dataActionExecutor.Run((dc, ct) => localSettingManager.SaveLastSync(dc, lastSync, ct), ct);
    }
    public async Task SynchronizeDataAsync(DataLoadConfiguration configuration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var lastSync = DateTime.Now;
        
        // ByProfile and BySpecificTails count as partial. They only delete orphan tasks, skip
        // post-synchronization cleanup and return before the home screen event.
        var isPartialSynchronization = configuration.DataLoaderType is DataLoaderType.ByProfile or DataLoaderType.BySpecificTails;
        await DoLoadDataAsync(
            configuration: configuration,
            isSynchronizingData: true,
            completeDataLoadAsync: isPartialSynchronization
                ? DeleteOrphanImmsTasksAsync
                : async ct =>
                {
                    await DeleteOrphanImmsTasksAsync(ct);
                    await postSynchronizationCleanUp.CleanUpDataAsync(configuration, lastSync, ct);
                },
            ct: ct);
        if (isPartialSynchronization)
        {
            return;
        }

        // Only a non-worker ByAssignment synchronization posts DisplayHomeScreenEvent here.
        if (configuration.DataLoaderType == DataLoaderType.ByAssignment &&
            !App.IsWorker)
            //this is done for byAssignment load Only, other types of loads return to FeedbackScreen immediately... 
        {
            await eventBus.Post(new DisplayHomeScreenEvent(false));
        }
    }

    private async Task DoLoadDataAsync(
        DataLoadConfiguration configuration,
        bool isSynchronizingData,
        Func<CancellationToken, Task> completeDataLoadAsync,
        CancellationToken ct)
    {
        // A null loader shows an invalid-configuration message and returns without calling the
        // completion callback.
        var dataLoader = await dataLoaderFactory.NewDataLoader(configuration, ct);
        if (dataLoader == null)
        {
            await messagePresenter.Present(AppResources.InvalidLoadConfiguration, false, ct: ct);
            return;
        }

        // On the rebuild path, the manager runs the completion callback after the new data is in
        // place and before session services restart. On the other path, the callback runs right
        // after the load.
        if (ShouldDeleteLocalDatabaseBeforeDataSync(isSynchronizingData, dataLoader))
        {
            // Wait for the feedback queue to be empty or blocked
            await feedbackQueueService.WhenQueueIsEmptyOrBlocked(ct);
            // Configure the service
            var dataLoadConfiguration = new DataLoadWithLocalDatabaseDeleteManager.Configuration
            {
                DataLoader = dataLoader,
                DataLoadManager = this,
                BeforeSessionServicesRestartAsync = completeDataLoadAsync
            };
            await dataLoadWithLocalDatabaseDeleteManager.PerformDataLoadAsync(dataLoadConfiguration, ct);
        }
        else
        {
            await dataLoader.LoadDataAsync(ct);

            await completeDataLoadAsync(ct);
        }
    }
    
    private Task DeleteOrphanImmsTasksAsync(CancellationToken ct)
        => dataActionExecutor.Run((dc, ct) => new DeleteOrphanImmsTasksAction().Execute(dc, ct), ct);

    private static bool ShouldDeleteLocalDatabaseBeforeDataSync(
        bool isSynchronizingData, IDataLoader dataLoader)
    {
        // A worker never rebuilds the database, whatever the loader asks.
        if (App.IsWorker)
        {
            return false; //don't clear local database if this is for a worker (i.e. partial synchronization)...
        }
        // Both conditions must hold, so plain loads and synchronizations whose loader does not ask
        // for deletion keep the current database.
        return isSynchronizingData && dataLoader.DeleteLocalDatabaseBeforeSync;
    }

    private ImmsClient GetImmsClient(UserSession userSession)
        => clientFactory.NewImmsClient(userSession.Uri)
            ?? throw new InvalidOperationException("client");

    private static async Task DoFetchUserProductionCellAssignmentsIfNeededAsync(
        DataContext dc,
        User loggedInUser,
        UserSession userSession,
        ImmsClient client,
        CancellationToken ct)
    {
        var contractSyncIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);
        // An empty or null set of visible contracts, or a user without read permission on
        // production cells for those contracts, means no network call is made.
        if (contractSyncIds == null || contractSyncIds.Count <= 0 ||
            !loggedInUser.CanReadProductionCells(contractSyncIds))
        {
            return;
        }

        var getUserProductionCellsAction = new GetUserProductionCellsNetworkAction { UserId = userSession.UserId };
        // Fetched with the session's client and then written with the same data context that the
        // surrounding data action passes in.
        await getUserProductionCellsAction.FetchData(client, ct);
        await getUserProductionCellsAction.ProcessData(dc, ct);
    }

    private static readonly TimeSpan SessionInitiationWaitTimeout = TimeSpan.FromMinutes(5);
}

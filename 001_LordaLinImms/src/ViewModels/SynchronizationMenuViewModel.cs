/*
 * Backs a menu view that shows synchronization status (pending user actions, server host, user
 * name, app and server versions) and offers commands for syncing, creating a case, changing loaded
 * contracts, help, feedback, settings, debug tools and logout. Every command except logout is
 * built through LockableReactiveCommand with one shared gate. The status model is rebuilt when the
 * view appears, when the server update queue changes while the view model is activated, and on
 * each DataSynchronizedEvent received through the event bus between view creation and destruction.
 * Each rebuild also starts a background refresh of the button flags from user and database
 * queries. Changing contracts snapshots the loaded contract ids, opens a picker, compares its
 * result, and starts a data load for the difference.
 */
using System.Collections.Immutable;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using DataLoader = LordaLin.Imms.Utilities.DataLoader;

namespace LordaLin.Imms.ViewModels;

public sealed partial class SynchronizationMenuViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private readonly IDataSynchronizationProvider dataSynchronizationProvider;
    private readonly IEventBus eventBus;
    private readonly IDataLoadExecutor dataLoadExecutor;
    private readonly IServerUpdateQueueService serverUpdateQueueService;
    private readonly IImmsClientFactory clientFactory;
    private readonly IFeedbackQueueService feedbackQueueService;
    private readonly IUserProfileArchiver userProfileArchiver;
    private readonly INetworkActionMonitor networkActionMonitor;
    /// <summary>
    /// Result of the contract picker; null until a picker returns. DoUpdateContractLoadedDataAsync
    /// reads it after DoAddRemoveContractsAsync stores it.
    /// </summary>
    private ISet<long>? selectedContractSyncIds;
    /// <summary>
    /// Snapshot of the contract ids loaded when the picker was opened. It is unset until the first
    /// add/remove run, and the load/delete difference is computed against it.
    /// </summary>
    private ISet<long> currentlySelectedContractSyncIds = default!;
    /// <summary>
    /// Gate shared by every lockable command below. It starts as true, and this class never pushes
    /// another value into it.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    /// <summary>
    /// Replaced as a whole object by UpdateSynchronizationMenuModel rather than mutated.
    /// </summary>
    [Reactive] private SynchronizationMenuModel model = default!;
    [Reactive] private bool canCreateCase;
    [Reactive] private bool displayAddRemoveContractButton;
    [Reactive] private bool displayFeedbackButton;
    [Reactive] private bool displayVideoGuideButton;
    /// <summary>
    /// Two alert flags: the plain logout confirmation and the unsynced-data warning.
    /// DoCheckDataLoss swaps the first for the second.
    /// </summary>
    [Reactive] private bool displayLogoutAlert;
    [Reactive] private bool displayDataLossAlert;
    [Reactive] private bool displayArchiveConfirmToggle;
    public bool DisplayClearHttpCookiesButton => BranchBehaviors.IsDebugBuild;
    public bool DisplayArchiveButton => BranchBehaviors.IsDebugUserProfileArchiverEnabled;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ReactiveCommand<Unit, Unit> SynchronizeDataCommand { get; }

    public ReactiveCommand<Unit, Unit> CreateCaseCommand { get; }

    public ReactiveCommand<Unit, Unit> AddRemoveContractsCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowWhatsNewCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowUserGuideCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowVideoGuideCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowFeedbackCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowSettingsCommand { get; }

    public ReactiveCommand<Unit, Unit> ArchiveCurrentUserProfileCommand { get; }

    public ReactiveCommand<Unit, Unit> ClearHttpCookiesCommand { get; }

    public ReactiveCommand<Unit, Unit> LogoutUserCommand { get; }

    public SynchronizationMenuViewModel(
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IDataSynchronizationProvider dataSynchronizationProvider,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IDataLoadExecutor dataLoadExecutor,
        IServerUpdateQueueService serverUpdateQueueService,
        IImmsClientFactory clientFactory,
        IFeedbackQueueService feedbackQueueService,
        IUserProfileArchiver userProfileArchiver,
        INetworkActionMonitor networkActionMonitor)
        : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.dataSynchronizationProvider = dataSynchronizationProvider ?? throw new ArgumentNullException(nameof(dataSynchronizationProvider));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.dataLoadExecutor = dataLoadExecutor ?? throw new ArgumentNullException(nameof(dataLoadExecutor));
        this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
        this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        this.feedbackQueueService = feedbackQueueService ?? throw new ArgumentNullException(nameof(feedbackQueueService));
        this.userProfileArchiver = userProfileArchiver ?? throw new ArgumentNullException(nameof(userProfileArchiver));
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));

        // Each of these shares canExecuteCommands, so they are all gated by the same observable.
        CloseCommand = LockableReactiveCommand.CreateFromLockableTask(DoCloseAsync, canExecuteCommands);
        SynchronizeDataCommand = LockableReactiveCommand.CreateFromLockableTask(DoSynchronizeDataAsync, canExecuteCommands);
        CreateCaseCommand = LockableReactiveCommand.CreateFromLockableTask(DoCreateCaseAsync, canExecuteCommands);
        AddRemoveContractsCommand = LockableReactiveCommand.CreateFromLockableTask(DoAddRemoveContractsAsync, canExecuteCommands);
        ShowWhatsNewCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowWhatsNewAsync, canExecuteCommands);
        ShowFeedbackCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowFeedbackAsync, canExecuteCommands);
        ShowUserGuideCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowUserGuideAsync, canExecuteCommands);
        ShowVideoGuideCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowVideoGuideAsync, canExecuteCommands);
        ShowSettingsCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowSettingsAsync, canExecuteCommands);
        ArchiveCurrentUserProfileCommand = LockableReactiveCommand.CreateFromLockableTask(DoArchiveCurrentUserProfileAsync, canExecuteCommands);
        ClearHttpCookiesCommand = LockableReactiveCommand.CreateFromLockableTask(DoClearHttpCookiesAsync, canExecuteCommands);
        // Logout uses a plain ReactiveCommand, so the shared gate never disables it.
        LogoutUserCommand = ReactiveCommand.CreateFromTask(DoLogoutUserAsync);
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        // Only the button flags are loaded here; the status model is first built when the view
        // appears.
        await DoRefreshViewModelDataAsync(ct);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Tied to activation: the handler is detached when the activation disposables are
        // disposed, so queue changes are ignored while inactive.
        Observable.FromEventPattern<EventHandler<EventArgs>, EventArgs>(
                eventHandler => serverUpdateQueueService.QueueChanged += eventHandler,
                eventHandler => serverUpdateQueueService.QueueChanged -= eventHandler)
            .Subscribe(_ => UpdateSynchronizationMenuModel())
            .DisposeWith(disposables);
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        // This subscription follows the view's lifetime rather than activation, unlike the queue
        // subscription in OnActivated.
        eventBus.Subscribe(this);
    }

    protected override void OnViewAppearing(ViewStateFlags flags)
    {
        base.OnViewAppearing(flags);

        UpdateSynchronizationMenuModel();
    }

    protected override void OnViewDestroyed(ViewStateFlags flags)
    {
        base.OnViewDestroyed(flags);

        eventBus.Unsubscribe(this);
    }

    /// <summary>
    /// Logs out only when both the server update queue and the feedback queue are empty. With
    /// server jobs 0 and feedback jobs 2, it hides the logout alert, shows the data-loss alert and
    /// returns false without logging out.
    /// </summary>
    public bool DoCheckDataLoss()
    {
        bool hasNoUnsyncedData = serverUpdateQueueService.PendingJobsCount == 0 && feedbackQueueService.PendingJobsCount == 0;

        if (!hasNoUnsyncedData)
        {
            DisplayLogoutAlert = false;
            DisplayDataLossAlert = true;
            return false;
        }

        DoUserLogout();
        return true;
    }

    /// <summary>
    /// Resolves AppModel from the app container and does not wait for the session to end. Callers
    /// continue before logout completes.
    /// </summary>
    public static void DoUserLogout()
    {
        var appModel = App.Services.GetRequiredService<AppModel>();

        appModel.EndUserSessionAsync().RunAndForget();
    }

    public void DoCancelUserLogout()
    {
        // Analytics is posted without waiting, and both alerts are hidden whichever one was
        // showing.
        eventBus.Post(new AnalyticsEvent(new(GetType().Name, "UserLogoutActionCancelled", nameof(DoCancelUserLogout)))).RunAndForget();

        DisplayLogoutAlert = false;
        DisplayDataLossAlert = false;
    }

    public void DoToggleProfileArchive()
    {
        DisplayArchiveConfirmToggle = !DisplayArchiveConfirmToggle;
    }

    /// <summary>
    /// Away from an Android tablet, the navigator closes this view model. On an Android tablet it
    /// instead sets ShouldHideNavigationDrawer on the first MainViewModel in the store. If no store
    /// or no MainViewModel is found, nothing happens.
    /// </summary>
    private async Task DoCloseAsync(CancellationToken ct = default)
    {
        if (!AppDeviceIdiom.IsAndroidPad)
        {
            await Navigator.Close(this, ct: ct);
        }
        else
        {
            var main = App.Services.GetService<IViewModelStore>()?.OfType<MainViewModel>().FirstOrDefault();
            
            if (main is null) return;

            main.ShouldHideNavigationDrawer = true;
        }
    }

    /// <summary>
    /// The menu is closed before synchronization starts, so closing never waits on the sync result.
    /// </summary>
    private async Task DoSynchronizeDataAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "PerformDataSynchronization", nameof(DoSynchronizeDataAsync));
        await DoCloseAsync(ct);

        PendingServerUpdatesSynchronizationResult result;
        try
        {
            result = await dataSynchronizationProvider.SynchronizeDataAsync(ct);
        }
        catch (UnauthorizedOperationCanceledException)
        {
            // As DataLoadExecutor.RunWithAuthenticationHandler: the login screen is shown, and the
            // synchronization runs again once the user has signed in.
            EventHandler<EventArgs>? userAuthenticated = null;
            // The handler removes itself before retrying, so a later sign-in does not start
            // another sync. The retry runs without the original token.
            userAuthenticated = (_, _) =>
            {
                networkActionMonitor.RemoveEventHandler(userAuthenticated!);
                DoSynchronizeDataAsync().RunAndForget(false);
            };
            networkActionMonitor.AddEventHandler(userAuthenticated);
            return;
        }

        // The export display is requested only after a successful sync that did not recover a
        // crash-loop job.
        if (!result.Succeeded || result.RecoveredCrashLoopJob)
        {
            return;
        }

        await eventBus.Post(new DisplayExportEvent(true));
    }

    private async Task DoCreateCaseAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "SynchronizationMenuCreateCase", nameof(DoCreateCaseAsync));
        await DoCloseAsync(ct);

        // The navigator's back stack is used, or an empty stack if it has none. ReturnExisting
        // reuses an already open case editor instead of opening a second one. The method then
        // waits for that editor's initialization.
        var createModalViewModel = Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new() { BackStack = Navigator.GetBackStack(factory: () => ImmutableStack<ViewModelBackStackEntry>.Empty) }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting), ct);

        await createModalViewModel.AwaitInitialization();
    }

    private async Task DoAddRemoveContractsAsync(CancellationToken ct = default)
    {
        // Taken before the picker opens, so the later comparison and load/delete sets use the ids
        // loaded at that moment.
        currentlySelectedContractSyncIds = ResolveCurrentlySelectedContractIdsAsync();
        await eventBus.PostAnalyticsEvent(GetType(), "SynchronizationMenuAddRemoveContracts", nameof(DoAddRemoveContractsAsync));
        var vm = await Navigator.Navigate<ContractPickerViewModel, ContractPickerViewModel.Parameter>(new() { CurrentlySelectedContractIds = currentlySelectedContractSyncIds, BackStack = ToBackStack() }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);

        // With no picker view model there is no result to wait for, and the loaded data stays as
        // it is.
        if (vm is null) return;

        selectedContractSyncIds = await vm.Result;

        // No reload for a null or empty result, or for the same set in another order. With current
        // {1,2} and picked {2,1}, Except is empty and both counts are 2, so it returns. With
        // picked {1}, Except is empty but the counts are 1 and 2, so the update proceeds.
        if (selectedContractSyncIds is null || selectedContractSyncIds.Count == 0 || (!selectedContractSyncIds.Except(currentlySelectedContractSyncIds).Any() && selectedContractSyncIds.Count == currentlySelectedContractSyncIds.Count))
        {
            return;
        }

        await DoUpdateContractLoadedDataAsync(ct);
    }

    private async Task DoShowWhatsNewAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewWhatsNew", nameof(DoShowWhatsNewAsync));
        await DoCloseAsync(ct);

        // Analytics and closing happen even when the What's New screen is disabled.
        if (!BranchBehaviors.IsWhatsNewScreenEnabled)
        {
            return;
        }
        await Navigator.Navigate<WhatsNewViewModel, ViewModelBackStackParameter>(new() { BackStack = Navigator.GetBackStack(factory: () => ImmutableStack<ViewModelBackStackEntry>.Empty) }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    private async Task DoShowFeedbackAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewFeedback", nameof(DoShowFeedbackAsync));
        await DoCloseAsync(ct);

        await Navigator.Navigate<FeedbackViewModel, ViewModelBackStackParameter>(new() { BackStack = Navigator.GetBackStack(factory: () => ImmutableStack<ViewModelBackStackEntry>.Empty) }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    private async Task DoShowUserGuideAsync(CancellationToken ct)
    {
        // The menu is closed before the external browser opens.
        await DoCloseAsync(ct);

        await BrowserUtils.OpenBrowser("https://support.portal.example");
    }

    private async Task DoShowVideoGuideAsync(CancellationToken ct)
    {
        // The dialog's two buttons choose the guide language. Confirm gives English and dismiss
        // gives Spanish.
        MessageViewModel.Parameter parameter = new()
        {
            MessageTitle = AppResources.ZenviVanVideoGuide,
            MessageText = AppResources.PleaseChooseLanguageBelowToAccessVideo,
            HasConfirmButton = true,
            IsConfirmButtonDestructiveStyle = false,
            ConfirmationButtonText = AppResources.EnglishGuide,
            DismissButtonText = AppResources.SpanishGuide
        };

        var vm = await Navigator.NavigateMessage(parameter, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);

        if (vm is null) return;

        // True opens the English page and false opens the Spanish page.
        var useEnglish = await vm.Result;

        // The menu is closed only after a choice is made. If no dialog view model came back, the
        // menu stays open.
        await DoCloseAsync(ct);
        await BrowserUtils.OpenBrowser(useEnglish ? "https://training.portal.example/en" : "https://training.portal.example/es");
    }

    private async Task DoShowSettingsAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewSettings", nameof(DoShowSettingsAsync));
        await DoCloseAsync(ct);

        await Navigator.Navigate<SettingsViewModel, ViewModelBackStackParameter>(new() { BackStack = Navigator.GetBackStack(factory: () => ImmutableStack<ViewModelBackStackEntry>.Empty) }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    private async Task DoArchiveCurrentUserProfileAsync(CancellationToken ct = default)
    {
        await Task.CompletedTask;
    }

    private async Task DoClearHttpCookiesAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ClearHttpCookies", nameof(DoClearHttpCookiesAsync));
        // A new client is created for the session Uri, and each cookie its container returns for
        // that Uri is marked expired.
        var client = clientFactory.NewImmsClient(hasUserSession.UserSession.Uri);

        foreach (Cookie cookie in client.Cookies.GetCookies(hasUserSession.UserSession.Uri).OfType<Cookie>())
        {
            cookie.Expired = true;
        }
    }

    private async Task DoLogoutUserAsync()
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewLogoutAlert", nameof(DoLogoutUserAsync));

        // This only raises the confirmation alert. The logout itself happens in DoCheckDataLoss
        // once the user confirms.
        DisplayLogoutAlert = true;
    }

    private void UpdateSynchronizationMenuModel()
    {
        // The session may be null. In that case host and user name stay null and the server
        // version falls back to Unknown. ActionQueueSize counts only user-initiated pending jobs,
        // while DoCheckDataLoss looks at all pending jobs in both queues.
        var userSession = hasUserSession.UserSession;

        Model = new SynchronizationMenuModel
        {
            ActionQueueSize = serverUpdateQueueService.CountUserInitiatedPendingJobs(),
            ServerHost = userSession?.Uri.Host,
            UserName = userSession?.UserName,
            MobileVersion = App.Essentials.Get<IVersionTracking>().CurrentBuild,
            ServerVersion = userSession?.ServerVersionData?.Version ?? AppResources.Unknown
        };

        // Started without waiting, so the button flags can change after the new model is already
        // shown.
        DoRefreshViewModelDataAsync().RunAndForget();
    }

    private async Task DoRefreshViewModelDataAsync(CancellationToken ct = default)
    {
        // With no user found, all button flags keep their previous values.
        var user = await UserQueries.GetUserAsync(dataActionExecutor, hasUserSession, ct);

        if (user is null)
        {
            return;
        }

        // Both buttons follow the same check on the user's mobile production load type.
        DisplayAddRemoveContractButton = user.MobileProductionLoadType();
        DisplayVideoGuideButton = user.MobileProductionLoadType();

        // Both queries run in one data action and share the same data context and token.
        await dataActionExecutor.Run(async (dc, ct) =>
        {
            var userVisibleContractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);

            CanCreateCase = user.CanCreateCase(userVisibleContractIds);

            var feedbackSetting = await GetFeedbackSettingAsync(dc, ct);
            // A missing setting or a missing feedback section at any level hides the button.
            DisplayFeedbackButton = feedbackSetting?.FeedbackSetting?.JiraFeedbackEnabled == true;

        }, ct);
    }

    private async Task DoUpdateContractLoadedDataAsync(CancellationToken ct = default)
    {
        // A null picker result is treated as an empty selection.
        ISet<long> allSelectedContractSyncIds = selectedContractSyncIds ?? ImmutableHashSet<long>.Empty;
        await DoCloseAsync(ct);

        // A ProductionCell session reloads as ProductionCell, and every other loader type
        // reloads as Contract.
        DataLoader.DataLoaderType dataLoaderType = hasUserSession.UserSession.DataLoaderType switch
        {
            DataLoader.DataLoaderType.ProductionCell => DataLoader.DataLoaderType.ProductionCell,
            _ => DataLoader.DataLoaderType.Contract
        };

        // The difference drives the load. With current {1,2,3} and selected {2,3,4}, contract 4 is
        // loaded and contract 1 is deleted.
        DataLoadConfiguration config = new DataLoadConfiguration
        {
            DataLoaderType = dataLoaderType,
            HasUserSession = hasUserSession,
            AllSelectedContractSyncIds = allSelectedContractSyncIds,
            ContractSyncIdsToLoad = allSelectedContractSyncIds.Except(currentlySelectedContractSyncIds).ToHashSet(),
            ContractSyncIdsToDelete = currentlySelectedContractSyncIds.Except(allSelectedContractSyncIds).ToHashSet()
        };

        // Started without waiting, so this method returns once the load has begun. The
        // authentication handler covers a sign-in that happens during the load.
        dataLoadExecutor.RunWithAuthenticationHandler(config, ct).RunAndForget();
    }

    private static Task<InstanceSetting?> GetFeedbackSettingAsync(DataContext dc, CancellationToken ct)
    {
        return InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
    }

    /// <summary>
    /// Reads the ids synchronously from the user session, with no data-context query.
    /// </summary>
    private ISet<long> ResolveCurrentlySelectedContractIdsAsync()
    {
        return hasUserSession.GetDataLoaderTypeContractSyncIds();
    }

    /// <summary>
    /// Each synchronization posted on the event bus rebuilds the status model, which also refreshes
    /// the button flags.
    /// </summary>
    [Subscribe]
    private void OnDataSynchronized(DataSynchronizedEvent @event)
    {
        UpdateSynchronizationMenuModel();
    }
}

/*
 * View model for a location's detail screen. It loads the location and its custom fields from the
 * local data context, sets the title and the edit permission, and offers commands to edit the
 * location or fetch fresh data from the server. SetParameter supplies the id and a cached title,
 * and Initialize then starts a local reload without awaiting it. A manual refresh stops if local
 * updates are still queued for this location; otherwise it runs the network action behind a
 * progress display and then reloads locally. If that request is interrupted for re-authentication,
 * the refresh is re-run once authentication succeeds.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class LocationDetailsContainerViewModel : RefreshableContainerViewModel<LocationDetailsContainerViewModel.Parameter>,
    ITitleViewModel
{
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IServerUpdateQueueService serverUpdateQueueService;
    private readonly IHasUserSession hasUserSession;
    private readonly INetworkActionMonitor networkActionMonitor;
    /// <summary>
    /// Start time of the current manual refresh. It survives a re-authentication retry so the
    /// retried request carries the first attempt's time, and it is cleared when the refresh ends
    /// without needing re-authentication, when re-authentication is canceled, or on dispose.
    /// </summary>
    private DateTime? manualRefreshStartedAt;

    public long LocationId { get; private set; }

    public LocationDetailsViewModel LocationDetailsViewModel { get; }

    public LocationDetailsCustomFieldsViewModel LocationDetailsCustomFieldsViewModel { get; }

    [Reactive]
    private string title;

    [Reactive]
    private bool canEditLocation;

    public ReactiveCommand<Unit, Unit> EditLocationCommand { get; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public LocationDetailsContainerViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor, IServerUpdateQueueService serverUpdateQueueService,
        IHasUserSession hasUserSession, IEventBus eventBus, INetworkActionMonitor networkActionMonitor)
        : base(dataActionExecutor, navigator, eventBus)
    {
        this.networkActionExecutor = networkActionExecutor ??
                                     throw new ArgumentNullException(nameof(networkActionExecutor));
        this.serverUpdateQueueService = serverUpdateQueueService ??
                                        throw new ArgumentNullException(nameof(serverUpdateQueueService));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
        ShouldDisplayRefreshEntityMenuItem = true;

        LocationDetailsViewModel = this.NewAttached<LocationDetailsViewModel>();
        LocationDetailsCustomFieldsViewModel = this.NewAttached<LocationDetailsCustomFieldsViewModel>();

        EditLocationCommand = LockableReactiveCommand.CreateFromTask(DoEditLocationAsync,
            this.WhenAnyValue(vm => vm.CanEditLocation).ObserveOn(RxApp.MainThreadScheduler));
        RefreshCommand = ReactiveCommand.CreateFromTask(DoRefreshLocationAsync);

        IsTitleCopyable = true;
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        await base.Initialize(ct);

        // The load is discarded rather than awaited, so Initialize returns before the location
        // data arrives.
        _ = DataActionExecutor.Run(RefreshViewModelAsync, ct).RunAndForget();
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        LocationId = parameter.EntityId;

        // Shows the title stored by an earlier refresh right away, before this screen's own load
        // replaces it.
        TitleCache.Apply<Location>(LocationId, cachedTitle =>
        {
            Title = cachedTitle;
        });

        // The custom fields child needs the id before its refresh runs in RefreshViewModelAsync.
        LocationDetailsCustomFieldsViewModel.EntityId = LocationId;
    }

    public Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        return RefreshViewModelAsync(dc, ct);
    }

    protected override void RefreshEntity()
    {
        _ = DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken);
    }

    protected override async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        // A zero timeout makes WaitAsync return false at once if another refresh holds the
        // semaphore, so overlapping refreshes are skipped rather than queued; the finally below
        // releases only after a successful wait.
        if (!await RefreshViewModelSemaphore.WaitAsync(0, ct))
            return;

        try
        {
            await DetailsSectionRefreshHelper.Default.RunAsync(LocationDetailsViewModel, async sectionCt =>
            {
                var user = await UserQueries.GetUserAsync(dc, hasUserSession, sectionCt);

                // With no user or no local location the details section is left as it was, but the
                // custom fields are still refreshed afterward.
                if (user == null)
                    return;

                var action = new GetLocationDetailsAction { LocationId = LocationId };
                var location = await action.Execute(dc, sectionCt);
                if (location == null)
                    return;

                Title = location.Name;
                TitleCache.Store<Location>(LocationId, Title);

                // Edit permission is decided from the ids of the contracts linked to this
                // location.
                CanEditLocation = user.CanUpdateLocation(location.Contracts.Select(contract => contract.Id));

                LocationDetailsViewModel.Set(location);
            }, ct);

            await DetailsSectionRefreshHelper.Default.RefreshAsync(LocationDetailsCustomFieldsViewModel, dc, ct);
        }
        finally
        {
            RefreshViewModelSemaphore.Release();
        }
    }

    private async Task DoEditLocationAsync()
    {
        await EventBus.PostAnalyticsEvent(GetType(), "ViewLocationEdit", nameof(DoEditLocationAsync),
            AnalyticsEventProperties.WithId(LocationDetailsViewModel?.Model?.SyncId, "SyncId"));

        await Navigator.Navigate<LocationUpdateViewModel, LocationUpdateViewModel.Parameter>(new()
        {
            LocationId = LocationId,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty,
        }, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), DisposeToken);
    }

    private async Task DoRefreshLocationAsync()
    {
        await EventBus.PostAnalyticsEvent(GetType(), "RefreshLocation", nameof(DoRefreshLocationAsync),
            AnalyticsEventProperties.WithId(LocationDetailsViewModel?.Model?.SyncId, "SyncId"));

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            var locationSyncId = await dc.Set<Location>()
                .Where(it => it.Id == LocationId)
                .Select(it => it.SyncId)
                .FirstOrDefaultAsync(ct);

            // A null sync id means the location is not in the local store, so there is nothing to
            // request from the server.
            if (locationSyncId == null)
                return;

            // Fetching server data now could conflict with local changes that are still queued for
            // this location, so the user gets a message instead.
            if (serverUpdateQueueService.HasUpdatePendingFor(typeof(Location), LocationId))
            {
                await EventBus.PostAnalyticsEvent(GetType(), "DisplayLocationHasPendingUpdates", nameof(DoRefreshLocationAsync));

                await Navigator.NavigateMessage(AppResources.LocationHasPendingUpdates, AppResources.Cancel,
                    ct: ct);
                return;
            }

            // Tells the finally block whether to undo the handler registration and clear the start
            // time.
            var removeUserAuthenticatedEventHandler = true;

            networkActionMonitor.AddEventHandler(UserAuthenticated);

            // The existing start time is reused if set: a first attempt at 10:00 that needed
            // re-authentication and is retried at 10:02 still sends 10:00.
            var refreshStartedAt = manualRefreshStartedAt ??= DateTime.Now;

            try
            {
                var action = new GetLocationNetworkAction
                {
                    LocationId = locationSyncId.Value,
                    RefreshStartedAt = refreshStartedAt,
                };

                await using var pc = await Navigator.DisplayProgressAsync(ct: ct);
                action.Progress = pc.ViewModel.Progress;
                // The progress display's token lets the user cancel from it, and the display is
                // disposed when this scope ends.
                await networkActionExecutor.Run(action, pc.ViewModel.GetCancellationToken());

                // Reloads from local data so the screen shows what the network action fetched.
                await RefreshViewModelAsync(dc, ct);
            }
            catch (UnauthorizedOperationCanceledException)
            {
                // Keeps the handler and start time so UserAuthenticated can re-run this refresh
                // after login; the exception still propagates.
                removeUserAuthenticatedEventHandler = false;
                throw;
            }
            finally
            {
                if (removeUserAuthenticatedEventHandler)
                {
                    networkActionMonitor.RemoveEventHandler(UserAuthenticated);
                    manualRefreshStartedAt = null;
                }
            }
        }, DisposeToken);
    }

    private void UserAuthenticated(object sender, EventArgs eventArgs)
    {
        // Re-runs the whole manual refresh, including the pending-update check, through the
        // command.
        RefreshCommand.InvokeCommand();
    }

    [Subscribe]
    private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent @event)
    {
        // The next manual refresh gets a new start time.
        manualRefreshStartedAt = null;
    }

    public override void Dispose()
    {
        // Removes a handler that an interrupted refresh may have left registered.
        networkActionMonitor.RemoveEventHandler(UserAuthenticated);
        manualRefreshStartedAt = null;

        base.Dispose();
    }

    [Subscribe]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // Only local update actions on this location trigger a reload; updates to other objects
        // are ignored.
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Location, LocationId,
                actionKind: UpdateActionKind.Local))
        {
            _ = DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
        }
    }

    public sealed class Parameter : SearchableViewModelBackStackParameter;
}

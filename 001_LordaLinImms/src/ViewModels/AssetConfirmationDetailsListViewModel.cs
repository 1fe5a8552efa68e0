/*
 * Shows the confirmation details of one asset inside a host AssetConfirmationDetailsViewModel
 * window and lets the user reset that confirmation. The host passes itself and the asset id
 * through SetParameter, which must run before Initialize and activation, because both read that
 * state. Initialize loads the model through the data action executor. While active, the view's
 * Title follows the host's Title. Resetting and closing both end by asking the host to close its
 * window.
 */
#nullable enable
using System.Reactive.Disposables;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public partial class AssetConfirmationDetailsListViewModel : ViewModel, IViewModelWithParameter<AssetConfirmationDetailsListViewModel.Parameter>
{
    private readonly IViewModelNavigator navigator;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IAssetActionManager assetActionManager;
    private readonly IHasUserSession hasUserSession;
    private readonly IEventBus eventBus;
    private readonly IMessagePresenter messagePresenter;

    private long assetId;
    private long? assetSyncId;
    private AssetConfirmationDetailsViewModel? assetConfirmationDetailsViewModel;

    [Reactive]
    private string title = null!;
    [Reactive]
    private AssetConfirmationDetailsModel model = null!;
    [Reactive]
    private bool canResetAssetConfirmation;
    [Reactive]
    private bool shouldDisplayBackIcon;

    public ReactiveCommand<Unit, Unit> ResetConfirmationCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public AssetConfirmationDetailsListViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IAssetActionManager assetActionManager, IHasUserSession hasUserSession, IEventBus eventBus, IMessagePresenter messagePresenter)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.assetActionManager = assetActionManager ?? throw new ArgumentNullException(nameof(assetActionManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

        // The reset button is enabled only while the loaded model says the confirmation can be
        // reset; that flag is observed on the main thread scheduler.
        ResetConfirmationCommand = ReactiveCommand.CreateFromTask(((Func<CancellationToken, Task>)DoResetConfirmationAsync).SynchronizedTaskNoWait(), this.WhenAnyValue(vm => vm.CanResetAssetConfirmation).ObserveOn(RxApp.MainThreadScheduler));
        CloseCommand = ReactiveCommand.CreateFromTask(((Func<CancellationToken, Task>)DoCloseAsync).SynchronizedTaskNoWait());
    }

    public void SetParameter(AssetConfirmationDetailsListViewModel.Parameter parameter)
    {
        assetId = parameter.AssetId;
        assetConfirmationDetailsViewModel = parameter.AssetConfirmationDetailsViewModel;
        // The back icon copies the host's CanGoBack once, at parameter time, and does not track
        // later changes.
        ShouldDisplayBackIcon = parameter.AssetConfirmationDetailsViewModel.CanGoBack;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Blank or whitespace host titles are filtered out so they never overwrite a title already
        // shown; the binding is disposed when the view deactivates.
        this.WhenAnyValue(vm => vm.assetConfirmationDetailsViewModel!.Title)
            .Where(title => !string.IsNullOrWhiteSpace(title))
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(this, vm => vm.Title)
            .DisposeWith(disposables);
    }

    public sealed class Parameter
    {
        public long AssetId { get; set; }
        public AssetConfirmationDetailsViewModel? AssetConfirmationDetailsViewModel { get; set; }
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        return dataActionExecutor.Run(RefreshModelAsync, ct);
    }

    private async Task DoResetConfirmationAsync(CancellationToken ct)
    {
        // The analytics event is posted before the prompt, so it is sent even when the user
        // cancels; assetSyncId is still null if the refresh has not yet stored it.
        await eventBus.PostAnalyticsEvent(GetType(), "AssetConfirmationDetailsResetConfirmation", nameof(DoResetConfirmationAsync), AnalyticsEventProperties.WithId(assetSyncId, "SyncId"));

        var yesNoViewModel = await messagePresenter.Present(AppResources.ThisWillResetAssetConfirmationAreYouSure, hasConfirmButton: true, AppResources.Reset, AppResources.Cancel, ct: ct);
        // A missing prompt result and a "cancel" answer both end here without changing the asset.
        if (yesNoViewModel is null || await yesNoViewModel.Result is false)
        {
            return;
        }

        // A reset is expressed as an unconfirmed state with no confirmation date.
        var assetConfirmModel = new AssetConfirmModel
        {
            AssetId = assetId,
            IsConfirmed = false,
            ConfirmedDate = null
        };

        await assetActionManager.UpdateAssetConfirmation(assetConfirmModel, ct);

        // The details are closed only after the update call returns, so a failed update leaves the
        // view open.
        await DoCloseAsync(ct);
    }

    private async Task DoCloseAsync(CancellationToken ct)
    {
        // On an Android phone this view is closed first, then the host is asked to close as well.
        if (AppDeviceIdiom.IsAndroidPhone)
        {
            // We have a detail view on mobile, so we need to close it.
            // For other platforms, the detail view is a window that will be closed by assetConfirmationDetailsViewModel.
            await navigator.Close(this, ct: ct);
        }

        await assetConfirmationDetailsViewModel!.CloseWindow();
    }

    /// <summary>
    /// Runs inside the executor's DataContext and fills Model, CanResetAssetConfirmation and the
    /// sync id used for analytics.
    /// </summary>
    private async Task RefreshModelAsync(DataContext dc, CancellationToken ct)
    {
        var assetConfirmationDetailsDataModel = await new GetAssetConfirmationDetailsDataModelAction(assetId, hasUserSession).Execute(dc, ct);
        if (assetConfirmationDetailsDataModel is null)
        {
            // Close the whole window if the asset is no longer in the list.
            // A timing issue on Android where this local asset is deleted but AssetConfirmationDetailsViewModel window is not yet closed.
            DoCloseAsync(ct).RunAndForget();
            return;
        }

        assetSyncId = assetConfirmationDetailsDataModel.AssetSyncId;
        Model = assetConfirmationDetailsDataModel.Model;
        CanResetAssetConfirmation = assetConfirmationDetailsDataModel.CanResetAssetConfirmation;
    }
}

/*
 * Loads a device's asset model when RefreshAsync is called and offers four commands: open asset
 * details, start a device update for a transition, open asset removal and open asset selection.
 * All four commands are built in the constructor against one BehaviorSubject, so a container can
 * enable or disable them together through SetCanExecuteCommands. The details and removal commands
 * read the loaded Model and show a refresh message instead of navigating when a field they need is
 * missing. Each navigation carries DeviceId and BackStack forward.
 */
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceDetailsAssetViewModel
	: ViewModel
	, IRefreshableViewModel
	, IDataLoadTimeoutViewModel
{
	private readonly IViewModelNavigator navigator;
	private readonly IHasUserSession hasUserSession;
	private readonly IDeviceActionManager deviceActionManager;
    private readonly IAnalyticsManager analyticsManager;
    private readonly IEventBus eventBus;

    [Reactive]
    private bool dataLoadTimedOut;

    [Reactive]
	private string sectionHeader;

	[Reactive]
	private DeviceAssetModel model;

	/// <summary>
	/// Must be set before RefreshAsync or any command runs, since the load action and every
	/// navigation parameter read it.
	/// </summary>
	public long DeviceId { get; set; }
	public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }
	public static string LoadingText => AppResources.LoadingColonAssetInformation;
	
	public ReactiveCommand<Unit, Unit> ShowAssetDetailsCommand { get; }
	public ReactiveCommand<long, Unit> ShowDeviceAssetTransitionCommand { get; }
	public ReactiveCommand<Unit, Unit> RemoveAssetCommand { get; }
	public ReactiveCommand<Unit, Unit> SelectAssetCommand { get; }

	/// <summary>
	/// Commands capture this subject when the constructor runs; a replacement set later has its
	/// values forwarded to the captured subject.
	/// </summary>
	private BehaviorSubject<bool> canExecuteCommands = new(true);
	/// <summary>
	/// Keeps the first subject even after canExecuteCommands is overwritten, so
	/// SetCanExecuteCommands pushes into the subject the commands actually observe.
	/// </summary>
	private readonly IObserver<bool> commandsCanExecute;
	/// <summary>
	/// Held so the next SetCanExecuteCommands call can dispose the previous forwarding, which
	/// leaves only the most recently given subject driving the commands.
	/// </summary>
	private IDisposable canExecuteSubscription;
	
	public DeviceDetailsAssetViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IDeviceActionManager deviceActionManager, IAnalyticsManager analyticsManager, IEventBus eventBus)
	{
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
		this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
		commandsCanExecute = canExecuteCommands;
		ShowAssetDetailsCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayAssetDetailsAsync, canExecuteCommands);
		ShowDeviceAssetTransitionCommand = LockableReactiveCommand.CreateFromLockableTask<long>(DoDisplayDeviceAssetTransitionAsync, canExecuteCommands);
		RemoveAssetCommand = LockableReactiveCommand.CreateFromLockableTask(DoRemoveAssetCommandAsync, canExecuteCommands);
		SelectAssetCommand = LockableReactiveCommand.CreateFromLockableTask(DoSelectAssetCommandAsync, canExecuteCommands);
	}

	public Task RefreshAsync(DataContext dc, CancellationToken ct = default)
	{
		return InitializeModelAsync(dc, ct);
	}

	/// <summary>
	/// Swaps the field and forwards the new subject's values to the subject the four commands gate on.
	/// </summary>
	public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
	{
		canExecuteSubscription?.Dispose();
		// A BehaviorSubject replays its current value to a new subscriber, so passing a subject
		// that holds false disables all four commands at once, before any later value arrives.
		canExecuteSubscription = canExecute.Subscribe(commandsCanExecute.OnNext);
		canExecuteCommands = canExecute;
	}

	private async Task InitializeModelAsync(DataContext dc, CancellationToken ct = default)
	{
		// Without an active session the load is skipped and Model keeps whatever it held before.
		// The check also makes the UserSession! dereference below valid.
		if (!hasUserSession.HasActiveUserSession(Logger)) return;
		// The header is set before the await, so it shows while the asset data is still loading.
		SectionHeader = AppResources.AssetInformation;
		var modelData = await new GetDeviceAssetModelAction
		{
			HasUserSession = hasUserSession,
			DeviceId = DeviceId,
			UserId = hasUserSession.UserSession!.UserId
		}.Execute(dc, ct);
		Model = modelData;
	}

	private async Task DoDisplayAssetDetailsAsync(CancellationToken ct = default)
	{
		// A model that has not loaded yet asks the user to refresh.
		if (Model?.AssetDetailsModel == null)
		{
			await navigator.NavigateMessage(AppResources.InvalidAssetInformationPleaseRefresh, AppResources.Dismiss, ViewPresenterOptionsProvider.GetOptions(), ct);
			return;
		}
		await analyticsManager.Add(GetType(), "ViewAssetDetails", nameof(DoDisplayAssetDetailsAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId, nameof(Model.AssetDetailsModel.SyncId)));
		await navigator.Navigate<AssetDetailsViewModel, AssetDetailsViewModel.Parameter>(
			new AssetDetailsViewModel.Parameter
			{
				EntityId = Model.AssetDetailsModel.Id,
				BackStack = BackStack
			}, ViewPresenterOptionsProvider.GetOptions(), ct);
	}

	private Task DoDisplayDeviceAssetTransitionAsync(long transitionId, CancellationToken ct = default)
	{
		// The transition id comes from the command parameter. The backdating flag and the last
		// used effective time are read from the session when the command runs, not when the model
		// loaded.
		return deviceActionManager.CreateDeviceUpdate(new DeviceUpdateModel
		{
			DeviceId = DeviceId,
			TransitionId = transitionId,
			IsBackdatingEnabled = hasUserSession.IsBackdatingEnabled(),
			EffectiveTime = hasUserSession.GetLastUsedEffectiveTime()
		}, null, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnNull), ct);
	}

	private async Task DoRemoveAssetCommandAsync(CancellationToken ct = default)
	{
		// The removal parameter needs the state's Id, so a missing State is handled the same way
		// as a model that has not loaded.
		if (Model?.AssetDetailsModel?.State == null)
		{
			await navigator.NavigateMessage(AppResources.InvalidAssetInformationPleaseRefresh, AppResources.Dismiss, ViewPresenterOptionsProvider.GetOptions(), ct);
			return;
		}
		await eventBus.PostAnalyticsEvent(GetType(), "DeviceAssetDetailsRemoveAsset", nameof(DoRemoveAssetCommandAsync), 
			AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId, nameof(Model.AssetDetailsModel.SyncId)));
		await navigator.Navigate<DeviceRemoveAssetViewModel, DeviceRemoveAssetViewModel.Parameter>(new DeviceRemoveAssetViewModel.Parameter
		{
			DeviceId = DeviceId,
			AssetId = Model.AssetDetailsModel.Id,
			AssetStateId = Model.AssetDetailsModel.State.Id,
			BackStack = BackStack
		}, ViewPresenterOptionsProvider.GetOptions(), ct);
	}

	private async Task DoSelectAssetCommandAsync(CancellationToken ct = default)
	{
		// Selection needs no loaded model, so unlike details and removal it navigates without
		// checking Model.
		await eventBus.PostAnalyticsEvent(GetType(), "DeviceAssetDetailsSelectAsset", nameof(DoSelectAssetCommandAsync));
		await navigator.Navigate<DeviceSelectAssetViewModel, DeviceSelectAssetViewModel.Parameter>(new DeviceSelectAssetViewModel.Parameter
		{
			DeviceId = DeviceId,
			BackStack = BackStack
		}, ViewPresenterOptionsProvider.GetOptions(), ct);
	}
}

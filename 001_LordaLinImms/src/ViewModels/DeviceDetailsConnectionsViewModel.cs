/*
 * Loads a device's connections on RefreshAsync into a new DeviceConnectionsModel, whose
 * ShowConnections flag records whether any were found. Its one command opens the details container
 * for a connected device, passing on this screen's callback, drawing mode and back stack. The
 * command is gated by a BehaviorSubject that SetCanExecuteCommands feeds from an outside subject.
 */
using System.Reactive.Disposables;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceDetailsConnectionsViewModel
		: ViewModel
	, IRefreshableViewModel
	, IDataLoadTimeoutViewModel
{
	private readonly IViewModelNavigator navigator;
	private readonly IAnalyticsManager analyticsManager;
	private readonly IHasUserSession hasUserSession;

    [Reactive]
    private bool dataLoadTimedOut;

    [Reactive]
	private DeviceConnectionsModel model;

	public long DeviceId { get; set; }
	public static string LoadingText => AppResources.LoadingColonConnections;
	/// <summary>
	/// Passed unchanged to each connected device's details container, so nested details screens
	/// report synchronization through the same callback.
	/// </summary>
	public Action<long>? OnDeviceSynchronized { get; set; }
	public bool IsDrawingOwnedDeviceDetails { get; set; }
	public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }
	
	public ReactiveCommand<long, Unit> ShowConnectedDeviceDetailsCommand { get; }

	/// <summary>
	/// Captured when the constructor runs; SetCanExecuteCommands forwards the given subject's
	/// values into it.
	/// </summary>
	private BehaviorSubject<bool> canExecuteCommands = new(true);
	private readonly SerialDisposable canExecuteForwarding = new();

	public DeviceDetailsConnectionsViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IHasUserSession hasUserSession)
	{
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		ShowConnectedDeviceDetailsCommand = LockableReactiveCommand.CreateFromLockableTask<long>(ShowConnectedDeviceDetailsAsync, canExecuteCommands);
	}

	public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
	{
		var connections = await GetDeviceDetailsInfoAsync(dc, ct);
		// A fresh model is built on each refresh and replaces the previous one. With zero
		// connections, ShowConnections is false and the source is set to the empty list.
		Model = new DeviceConnectionsModel
		{
			ShowConnections = connections.Count > 0
		};
		Model.ConnectionsSource.Set(connections);
	}

	public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
	{
		// Assigning to the SerialDisposable disposes the previous forwarding, so only the latest
		// subject drives the command.
		canExecuteForwarding.Disposable = canExecute.Subscribe(canExecuteCommands.OnNext);
	}

	private async Task ShowConnectedDeviceDetailsAsync(long deviceId, CancellationToken ct = default)
	{
		await analyticsManager.Add(GetType(), "DeviceDetailsConnectionsViewShowConnectedDeviceDetails", nameof(ShowConnectedDeviceDetailsAsync));
		var parameter = new DeviceDetailsContainerViewModel.Parameter
		{
			EntityId = deviceId,
			OnDeviceSynchronized = OnDeviceSynchronized,
			IsDrawingOwnedDeviceDetails = IsDrawingOwnedDeviceDetails,
			BackStack = BackStack
		};
		await navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(), ct);
	}
	
	private Task<IList<DeviceConnectionListModel>> GetDeviceDetailsInfoAsync(DataContext dc, CancellationToken ct)
	{
		// Throws before the action is created if the token is already cancelled.
		ct.ThrowIfCancellationRequested();
		var requestHandler = new GetDeviceConnectionsModelAction
		{
			DeviceId = DeviceId,
			HasUserSession = hasUserSession
		};
		return requestHandler.Execute(dc, ct);
	}
}

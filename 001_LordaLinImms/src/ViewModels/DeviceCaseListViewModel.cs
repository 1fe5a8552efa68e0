/*
 * View model for the open cases of one device, identified by DeviceId. RefreshAsync loads the
 * case-type model, and the view refreshes through a toggled flag. Every command is gated by a
 * local subject that forwards whatever subject SetCanExecuteCommands supplies, and the create
 * commands also need a loaded model. Safety-lock events from the event bus keep a set of upstream
 * device ids, which is handed to the case editor when a case is created. Dispose unsubscribes from
 * the bus and ends the forwarding.
 */
namespace LordaLin.Imms.ViewModels;

using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

public sealed partial class DeviceCaseListViewModel : ViewModel, IRefreshableViewModel, IActivatableViewModel, IDataLoadTimeoutViewModel
{
	/// <summary>
	/// Receives the values of the subject passed to SetCanExecuteCommands; commands built in the
	/// constructor use this subject.
	/// </summary>
	private BehaviorSubject<bool> canExecuteCommands = new(true);
	/// <summary>
	/// Assigning a new subscription disposes the previous one, so only the latest subject from
	/// SetCanExecuteCommands feeds canExecuteCommands.
	/// </summary>
	private readonly SerialDisposable canExecuteSubscription = new();
	private readonly IHasUserSession hasUserSession;
	private readonly IViewModelNavigator navigator;
	private readonly IEventBus eventBus;
	private readonly IAnalyticsManager analyticsManager;
	[Reactive] private bool dataLoadTimedOut;
	[Reactive] private DeviceAllCaseTypesModel model;
	[Reactive] private bool refreshUiToggle;
	/// <summary>
	/// Replaced wholesale by the safety-lock handlers below, never edited in place; read when
	/// navigating to case creation.
	/// </summary>
	private HashSet<long> upstreamDeviceIds = [];

	public long DeviceId { get; set; }
	public static string LoadingText => AppResources.LoadingColonCases;

	public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

	public ReactiveCommand<Unit, Unit> CreateCaseCommand { get; }
	public ReactiveCommand<Unit, Unit> CreateLotoCaseCommand { get; }
	public ReactiveCommand<Unit, Unit> CreateNonLotoCaseCommand { get; }
	public ReactiveCommand<long, Unit> CaseClickedCommand { get; }
	public ReactiveCommand<ClosedCasesType, Unit> ClosedCaseClickedCommand { get; }

	public DeviceCaseListViewModel(IHasUserSession hasUserSession, IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IEventBus eventBus)
	{
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
		this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

		// True only while Model is non-null. DistinctUntilChanged stops repeated values, and
		// results are delivered on the main thread for the UI.
		var canCreateCase = this
            .WhenAnyValue(vm => vm.Model)
            .Select(caseTypesModel => caseTypesModel != null)
            .DistinctUntilChanged()
            .ObserveOn(RxApp.MainThreadScheduler);

        // Each create command needs both the shared gate and a loaded model; CreateCaseCommand
        // passes the same scope as CreateNonLotoCaseCommand.
        CreateCaseCommand = LockableReactiveCommand.CreateFromLockableTask(ct => DoCreateCase(CaseCategoryScope.NonLotoOnly, ct), canExecuteCommands, canCreateCase);
		CreateLotoCaseCommand = LockableReactiveCommand.CreateFromLockableTask(ct => DoCreateCase(CaseCategoryScope.LotoOnly, ct), canExecuteCommands, canCreateCase);
		CreateNonLotoCaseCommand = LockableReactiveCommand.CreateFromLockableTask(ct => DoCreateCase(CaseCategoryScope.NonLotoOnly, ct), canExecuteCommands, canCreateCase);
		CaseClickedCommand = LockableReactiveCommand.CreateFromLockableTask<long>(HandleCaseClickedAsync, canExecuteCommands);
        ClosedCaseClickedCommand = LockableReactiveCommand.CreateFromLockableTask<ClosedCasesType>(HandleClosedCasesClickedAsync, canExecuteCommands);

        // Registers the [Subscribe] handlers below; Dispose undoes this.
        this.eventBus.Subscribe(this);
    }
	
	public override void Dispose()
	{
		eventBus.Unsubscribe(this);
		canExecuteSubscription.Dispose();
		base.Dispose();
	}
	
	public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
	{
		// The refresh toggle flips when the scope ends, both after Model is assigned and when
		// Execute throws.
		using var _ = Disposable.Create(SetNeedsUiRefresh);
		Model = await new GetDeviceAllCaseTypesModelAction(hasUserSession) { HasUserSession = hasUserSession, DeviceId = DeviceId }.Execute(dc, ct);
	}
	
	public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
	{
		// Until a subject is supplied, the local subject keeps its initial true, so commands are
		// enabled by default.
		canExecuteSubscription.Disposable = canExecute.Subscribe(value => canExecuteCommands.OnNext(value));
	}

	/// <summary>
	/// The clicked value is sent on as EntityId of the case details container.
	/// </summary>
	private Task HandleCaseClickedAsync(long deviceId, CancellationToken ct) =>
		navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(
			new CaseDetailsTabContainerViewModel.Parameter
			{
				EntityId = deviceId,
				BackStack = BackStack
			}, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);


	private Task HandleClosedCasesClickedAsync(ClosedCasesType closedCasesType, CancellationToken ct) =>
		navigator.Navigate<DeviceClosedCasesContainerViewModel, DeviceClosedCasesContainerViewModel.Parameter>(
			new DeviceClosedCasesContainerViewModel.Parameter
			{
				DeviceId = DeviceId,
				ClosedCasesType = closedCasesType,
				BackStack = BackStack
			}, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);

	private async Task DoCreateCase(CaseCategoryScope caseCategoryScope, CancellationToken ct)
    {
		// The model is read once into a local so that a refresh during the awaits below cannot
		// swap it mid-method.
		var context = Model;

        if (context == null)
            return;

		await analyticsManager.Add(GetType(), "DeviceCaseListViewCreateCase");

		// Defaults to this view's device; the selection step below can replace it or set it to
		// null.
		long? selectedDeviceId = DeviceId;
		if (context.ShowCaseDeviceSelection)
		{
			var selectedDeviceVm = await navigator.Navigate<CaseCreationDeviceSelectionViewModel, CaseCreationDeviceSelectionViewModel.Parameter>(
				new CaseCreationDeviceSelectionViewModel.Parameter
				{
					DeviceId = DeviceId,
					BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
				}, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);

			// If no selection view was returned, nothing is created.
			if (selectedDeviceVm == null)
				return;

			// A null result from the selection view skips case creation; the view is still closed
			// first.
			selectedDeviceId = await selectedDeviceVm.Result;

			await navigator.Close(selectedDeviceVm, ct: ct);
		}

		if (selectedDeviceId.HasValue)
		{
			// ReturnExisting reuses an open case editor rather than opening a second one, and the
			// call waits for its initialization.
			await navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(
				new BaseUpdateViewModel.Parameter
				{
					UpstreamDeviceIds = upstreamDeviceIds,
					CaseDeviceIds = [selectedDeviceId.Value],
					CaseCategoryScope = caseCategoryScope,
					BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
				}, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting), ct)
			.AwaitInitialization();
		}
	}

	private void SetNeedsUiRefresh()
    {
        // Flipping the flag raises a change notification on every call, even when the model values
        // are unchanged.
        RefreshUiToggle = !RefreshUiToggle;
    }

	[Subscribe(EventHandlerType.MainThread)]
	private void OnDeviceResetSafetyLock(DeviceResetSafetyLockEvent @event)
	{
		upstreamDeviceIds = [];
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnSafetyLockUpdated(DeviceSafetyLockUpdatedEvent @event)
     {
         // Ignores a null event, a zero DeviceId or an empty DeviceIds, and leaves the current set
         // as it is in those cases.
         if (@event?.DeviceIds == null || @event.DeviceId == 0 || @event.DeviceIds.Count == 0)
         {
             return;
         }
         
         // Only an enabled, non-downstream lock keeps its ids; any other event clears them. For
         // example, LockEnabled true and IsDownstream false with DeviceIds {5, 7} stores {5, 7},
         // while IsDownstream true stores an empty set.
         var isAnUpstreamSafetyLock = @event.LockEnabled && !@event.IsDownstream;
         upstreamDeviceIds = isAnUpstreamSafetyLock ? @event.DeviceIds : [];
     }
}

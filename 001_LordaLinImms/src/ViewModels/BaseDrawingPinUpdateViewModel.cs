/*
 * Base for letting the user move one entity's drawing pin through a shared reposition manager.
 * Initialization builds Model from subclass hooks, setting the two flags that gate the Begin
 * command: AllowPinReposition and HasUpdatePermissions. Begin hands the manager a new pin for
 * EntityId in the AllowReposition state. Confirm marks it Confirmed, saves it through the
 * subclass's UpdateDrawingPin and resets the manager, and Cancel returns the manager to Default
 * and resets it. Each of the three posts an analytics event. While active, the manager's state
 * changes are mirrored into Model.RepositionState, and deactivation forces both back to Default.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseDrawingPinUpdateViewModel<TUpdateModel> : ViewModel, IRefreshableViewModel
	where TUpdateModel : BaseUpdateModel
{
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly IDrawingPinRepositionManager drawingPinRepositionManager;
	private readonly IEventBus eventBus;

	protected readonly IHasUserSession HasUserSession;
	protected readonly IActionManager<TUpdateModel> ActionManager;

	public long EntityId { get; set; }

	/// <summary>
	/// Read only as the SyncId property of the confirm analytics event; subclasses set it.
	/// </summary>
	protected long? EntitySyncId { get; set; }

	protected abstract DrawingObjectType EntityType { get; }

	[Reactive]
	private BaseDrawingPinUpdateModel model;

	public bool IsRepositioningPin => drawingPinRepositionManager.IsRepositioningPin;

	protected BaseDrawingPinUpdateViewModel(IDataActionExecutor dataActionExecutor, IDrawingPinRepositionManager drawingPinRepositionManager, IEventBus eventBus, IHasUserSession hasUserSession, IActionManager<TUpdateModel> actionManager)
	{
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.drawingPinRepositionManager = drawingPinRepositionManager ?? throw new ArgumentNullException(nameof(drawingPinRepositionManager));
		this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

		HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		ActionManager = actionManager ?? throw new ArgumentNullException(nameof(actionManager));

		// Begin is enabled only when the model has both update permission and reposition allowed;
		// can-execute values are delivered on the main thread scheduler.
		BeginRepositionPinCommand = LockableReactiveCommand.Create(HandleBeginRepositionPinClicked, this.WhenAnyValue(vm => vm.Model.HasUpdatePermissions, vm => vm.Model.AllowPinReposition, (hasUpdatePermissions, allowPinReposition) => hasUpdatePermissions && allowPinReposition).ObserveOn(RxApp.MainThreadScheduler));
		// Confirm requires only update permission, not AllowPinReposition.
		ConfirmRepositionPinCommand = LockableReactiveCommand.CreateFromTask(HandleConfirmRepositionPinClickedAsync, this.WhenAnyValue(vm => vm.Model.HasUpdatePermissions).ObserveOn(RxApp.MainThreadScheduler));
		CancelRepositionPinCommand = LockableReactiveCommand.Create(HandleCancelRepositionPinClicked);
	}

	public ReactiveCommand<Unit, Unit> BeginRepositionPinCommand { get; }

	public ReactiveCommand<Unit, Unit> ConfirmRepositionPinCommand { get; }

	public ReactiveCommand<Unit, Unit> CancelRepositionPinCommand { get; }

	protected abstract Task<bool> GetEditPermissions(DataContext dc, CancellationToken ct);

	protected override void OnActivated(CompositeDisposable disposables)
	{
		base.OnActivated(disposables);

		drawingPinRepositionManager.RepositionStateChanged += OnRepositionStateChanged;
	}

	protected override void OnDeactivated()
	{
		base.OnDeactivated();

		// Leaving the view abandons any reposition in progress. Model is also set to Default
		// directly below, so it does not rely on the state event still being handled.
		drawingPinRepositionManager.SetState(DrawingPinRepositionState.Default);
		drawingPinRepositionManager.RepositionStateChanged -= OnRepositionStateChanged;

		if (Model is null)
			return;

		Model.RepositionState = DrawingPinRepositionState.Default;
	}

	public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
	{
		await InitializeViewModelAsync(dc, ct);
	}

	public override Task Initialize(CancellationToken ct = default)
	{
		// Here the executor supplies the DataContext, while RefreshAsync reuses the caller's.
		return dataActionExecutor.Run(InitializeViewModelAsync, ct);
	}

	protected abstract Task UpdateDrawingPin(DataContext dc, DrawingPinModel drawingPinModel, CancellationToken ct = default);

	protected virtual Task<bool> GetAllowPinReposition(DataContext dc, CancellationToken ct)
	{
		// By default this defers to the manager's own AllowReposition flag; subclasses can
		// override it with entity-specific rules.
		return Task.FromResult(drawingPinRepositionManager.AllowReposition);
	}

	private async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		Model = new BaseDrawingPinUpdateModel
		{
			AllowPinReposition = AppDeviceIdiom.IsNotPhone && await GetAllowPinReposition(dc, ct),
			HasUpdatePermissions = await GetEditPermissions(dc, ct),
			RepositionState = DrawingPinRepositionState.Default,
		};
	}

	private void HandleBeginRepositionPinClicked()
	{
		// Repeats the command's can-execute rule, and also returns while Model is still null,
		// because the property pattern fails on null.
		if (Model is not { AllowPinReposition: true, HasUpdatePermissions: true })
			return;

		eventBus.PostAnalyticsEvent(GetType(), "DrawingPinRepositionBegin", methodName: nameof(HandleBeginRepositionPinClicked))
			.RunAndForget();

		// Only Case entities get a pin. Device throws NotImplementedException, and any other type
		// throws ArgumentOutOfRangeException.
		var pin = EntityType switch
		{
			DrawingObjectType.Device => throw new NotImplementedException(DrawingObjectType.Device.ToString()),
			DrawingObjectType.Case => new CaseDrawingPinModel(EntityId),
			_ => throw new ArgumentOutOfRangeException(nameof(EntityType))
		};

		drawingPinRepositionManager.SetCurrentPin(pin, DrawingPinRepositionState.AllowReposition);
	}

	private async Task HandleConfirmRepositionPinClickedAsync(CancellationToken ct = default)
	{
		// The state moves to Confirmed before the save. CurrentPin is expected to be the pin set
		// by Begin, and if the save throws, the analytics event and Reset below are skipped.
		drawingPinRepositionManager.SetState(DrawingPinRepositionState.Confirmed);

		await dataActionExecutor.Run(async (dc, ct) =>
		{
			await UpdateDrawingPin(dc, drawingPinRepositionManager.CurrentPin!, ct);
		}, ct);

		eventBus.PostAnalyticsEvent(GetType(), "DrawingPinRepositionConfirm", methodName: nameof(HandleConfirmRepositionPinClickedAsync), eventProperties: AnalyticsEventProperties.WithId(EntitySyncId, "SyncId"))
			.RunAndForget();

		drawingPinRepositionManager.Reset();
	}

	private void HandleCancelRepositionPinClicked()
	{
		eventBus.PostAnalyticsEvent(GetType(), "DrawingPinRepositionCancel", methodName: nameof(HandleCancelRepositionPinClicked))
			.RunAndForget();

		drawingPinRepositionManager.SetState(DrawingPinRepositionState.Default);
		drawingPinRepositionManager.Reset();
	}

	private void OnRepositionStateChanged(object? sender, DrawingPinRepositionEventArgs e)
	{
		// The event can arrive before Initialize has built Model.
		if (Model is null)
			return;

		Model.RepositionState = e.State;
	}
}

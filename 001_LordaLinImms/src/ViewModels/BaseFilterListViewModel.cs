/*
 * Base for filter list screens that need the drawing currently shown in the main view. Initialize
 * finds MainViewModel in the presenter's store. If its device container has a valid drawing with a
 * sync id, it loads that drawing's model without the image or extra details. It then copies
 * isolation mode and selected work packages from any open DrawingViewModel; otherwise DrawingModel
 * stays null. Initialized completes when the view first appears and is cancelled if the view model
 * is disposed before that.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseFilterListViewModel : ViewModel, IViewModelMarkInitialization
{
	protected readonly IDataActionExecutor DataActionExecutor;
	protected readonly IEventBus EventBus;
	protected readonly IHasUserSession HasUserSession;
	protected readonly IViewModelNavigator Navigator;

	private readonly IDrawingManager drawingManager;
	private readonly TaskCompletionSource init;

	protected DrawingModel? DrawingModel;

	[Reactive]
	private string title;

	protected BaseFilterListViewModel(IDataActionExecutor dataActionExecutor, IEventBus eventBus, IHasUserSession hasUserSession, IViewModelNavigator navigator, IDrawingManager drawingManager)
	{
		DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
		HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
		// Continuations run asynchronously, so code awaiting Initialized does not run inline
		// inside OnViewAppeared.
		init = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
	}

	public Task Initialized => init.Task;

	/// <summary>
	/// Subclasses override these to leave devices or pins out of the loaded drawing.
	/// </summary>
	protected virtual bool IncludeDrawingDevices => true;
	protected virtual bool IncludeDrawingPins => true;

	protected override void OnViewAppeared(ViewStateFlags flags)
	{
		base.OnViewAppeared(flags);
		// TrySetResult turns later appearances into no-ops.
		init.TrySetResult();
	}

	public override void Dispose()
	{
		if (!init.Task.IsCompleted)
			init.TrySetCanceled();
		base.Dispose();
	}

	public override async Task Initialize(CancellationToken ct = default)
	{
		var mainViewModel = Navigator.ViewPresenter.ViewModelStore.OfType<MainViewModel>().FirstOrDefault();
		if (mainViewModel is null)
			return;

		var deviceContainer = mainViewModel.DeviceContainer;
		if (!deviceContainer.HasDrawings || !deviceContainer.IsValidDrawing)
			return;

		if (deviceContainer.DrawingSyncId == null)
			return;

		DrawingModel = await DataActionExecutor.Run(new GetDrawingModelAction(drawingManager, DataActionExecutor)
		{
			DrawingSyncId = deviceContainer.DrawingSyncId,
			LoadImage = false,
			IncludeDevices = IncludeDrawingDevices,
			IncludeDrawingPins = IncludeDrawingPins,
			IncludeAdditionalDetails = false,
		}, ct);

		var drawingViewModel = Navigator.ViewPresenter.ViewModelStore.OfType<DrawingViewModel>().FirstOrDefault();
		// Without an open drawing view, isolation is off and no work packages are selected.
		DrawingModel.IsIsolationEnabled = drawingViewModel?.IsolationModeEnabled ?? false;
		DrawingModel.SelectedWorkPackageIds = drawingViewModel?.GetSelectedWorkPackageIds() ?? [];
	}
}

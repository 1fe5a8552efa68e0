/*
 * Base view model for a full-screen task details screen that lists the cases created from the task
 * and navigates to the task's device, case, work ticket and related cases. SetParameter stores the
 * task id before Initialize runs. Initialize calls the overridable RefreshViewModelAsync, and
 * derived classes extend it to load their model. When a refresh reaches the base implementation,
 * it completes a private TaskCompletionSource, which CloseIfNeeded hands out and Dispose cancels
 * if it is still pending. Refreshes also run again after each data sync success, failure or
 * cancellation.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseTaskDetailsListViewModel : BaseDetailsFullScreenViewModel<BaseTaskDetailsListViewModel.Parameter>, IDeferredInitializationViewModel
{
	protected readonly IDataActionExecutor DataActionExecutor;
	protected readonly IHasUserSession HasUserSession;
	protected readonly IFormManager FormManager;
	protected readonly IFileManager FileManager;
	protected readonly IMessagePresenter MessagePresenter;
	protected readonly INetworkActionExecutor NetworkActionExecutor;
	protected readonly INetworkActionMonitor NetworkActionMonitor;
	/// <summary>
	/// Backs the public RelatedCases list. UpdateRelatedCases replaces its whole contents on each
	/// call.
	/// </summary>
	protected readonly SourceList<TaskCaseListModel> RelatedCasesSourceList = new();
	/// <summary>
	/// Has an initial and maximum count of 1, so at most one holder can be inside at a time.
	/// </summary>
	protected readonly SemaphoreSlim RefreshViewModelSemaphore = new(1, 1);
	/// <summary>
	/// Copied from the parameter's EntityId in SetParameter. The related-case query filters on it,
	/// and it is passed as RelatedTaskId when a case is created.
	/// </summary>
	protected long TaskId;

	/// <summary>
	/// RunContinuationsAsynchronously stops code awaiting CloseIfNeeded from running inline inside
	/// the TrySetResult call in RefreshViewModelAsync.
	/// </summary>
	private readonly TaskCompletionSource init = new(TaskCreationOptions.RunContinuationsAsynchronously);
	/// <summary>
	/// Starts as true and is shared by all five commands created in the constructor as their common
	/// enable gate.
	/// </summary>
	private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
	/// <summary>
	/// Set to true only for the length of RefreshViewModelWithLoadingOverlayAsync.
	/// </summary>
	[Reactive]
	private bool displayLoadingOverlay;
	[Reactive]
	private bool canCreateCase;
	[Reactive]
	private bool showRelatedCases;
	[Reactive, AllowNull]
	private string createCaseButtonTitle;

	protected BaseTaskDetailsListViewModel(
			IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IFormManager formManager, IFileManager fileManager,
			IEventBus eventBus, IMessagePresenter messagePresenter, INetworkActionExecutor networkActionExecutor, INetworkActionMonitor networkActionMonitor)
		: base(navigator, eventBus)
	{
		DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		FormManager = formManager ?? throw new ArgumentNullException(nameof(formManager));
		FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
		MessagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
		NetworkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
		NetworkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));

		ShowDeviceDetailsCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowDeviceDetailsAsync, canExecuteCommands);
		ShowCaseDetailsCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowCaseDetailsAsync, canExecuteCommands);
		ShowWorkTicketDetailsCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowWorkTicketDetailsAsync, canExecuteCommands);
		// This command also requires CanCreateCase. Its changes are observed on the main thread
		// scheduler so the command's can-execute state updates there.
		CreateRelatedCaseCommand = LockableReactiveCommand.CreateFromLockableTask(CreateRelatedCaseAsync, canExecuteCommands, this.WhenAnyValue(vm => vm.CanCreateCase).ObserveOn(RxApp.MainThreadScheduler));
		ShowRelatedCaseCommand = LockableReactiveCommand.CreateFromLockableTask<TaskCaseListModel>(ShowRelatedCaseAsync, canExecuteCommands);
	}

	public DynamicData.IObservableList<TaskCaseListModel> RelatedCases => RelatedCasesSourceList;

	/// <summary>
	/// Copied from the parameter in SetParameter.
	/// </summary>
	public bool UsesSyntheticTerminationPresentation { get; private set; }

	public ReactiveCommand<Unit, Unit> ResetCommand { get; protected set; } = null!;

	public ReactiveCommand<Unit, Unit> ViewFormCommand { get; protected set; } = null!;

	public ReactiveCommand<Unit, Unit> ShowDeviceDetailsCommand { get; }

	public ReactiveCommand<Unit, Unit> ShowCaseDetailsCommand { get; }

	public ReactiveCommand<Unit, Unit> ShowWorkTicketDetailsCommand { get; }

	public ReactiveCommand<Unit, Unit> CreateRelatedCaseCommand { get; }

	public ReactiveCommand<TaskCaseListModel, Unit> ShowRelatedCaseCommand { get; }

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);
		// Must run before Initialize, because the refresh and the related-case query read TaskId.
		TaskId = parameter.EntityId;
		UsesSyntheticTerminationPresentation = parameter.UseSyntheticTerminationPresentation;
	}

	public override void Dispose()
	{
		// If no refresh completed the source, it is cancelled so anything awaiting CloseIfNeeded
		// ends with a cancellation instead of waiting forever.
		if (init.Task.IsCompleted is false)
		{
			init.TrySetCanceled();
		}
		base.Dispose();
	}

	public override async Task Initialize(CancellationToken ct = default)
	{
		// On Apple devices the refresh runs fire-and-forget behind the loading overlay, so
		// Initialize returns at once. Elsewhere Initialize returns only after the refresh
		// finishes.
		if (AppDeviceIdiom.IsApple)
		{
			RefreshViewModelWithLoadingOverlayAsync(ct).RunAndForget();
		}
		else
		{
			await RefreshViewModelAsync(ct);
		}
	}

	/// <summary>
	/// The passed DataContext is ignored. The refresh loads through its own path.
	/// </summary>
	public virtual Task RefreshAsync(DataContext _, CancellationToken ct = default)
		=> RefreshViewModelAsync(ct);

	protected abstract BaseTaskDetailsModel? GetModel();

	protected abstract Task DoResetAsync(CancellationToken ct = default);

	protected abstract Task DoViewFormAsync(CancellationToken ct = default);

	protected virtual async Task RefreshViewModelWithLoadingOverlayAsync(CancellationToken ct)
	{
		DisplayLoadingOverlay = true;
		await RefreshViewModelAsync(ct);
		DisplayLoadingOverlay = false;
	}

	/// <summary>
	/// The returned task completes after the first refresh reaches the base RefreshViewModelAsync,
	/// or is cancelled by Dispose.
	/// </summary>
	protected virtual Task CloseIfNeeded(CancellationToken ct = default)
		=> init.Task;

	protected virtual Task RefreshViewModelAsync(CancellationToken ct = default)
	{
		// TrySetResult, not SetResult, so the second and later refreshes do nothing here instead
		// of throwing.
		init.TrySetResult();
		return Task.CompletedTask;
	}

	protected async Task UpdateRelatedCases(CancellationToken ct = default)
	{
		// Runs the query through the data action executor, then swaps the result into the source
		// list in one Set call.
		var relatedCases = await DataActionExecutor.Run(GetRelatedCasesAsync, ct);
		RelatedCasesSourceList.Set(relatedCases);
	}

	protected async Task<List<TaskCaseListModel>> GetRelatedCasesAsync(DbContext dc, CancellationToken ct)
	{
		var instanceSetting = await dc.GetInstanceSettingAsync(ct);
		// Selects cases whose CreatedFromTaskId equals TaskId, highest PriorityNum first and
		// newest Created first among equal priorities. For example, priorities 3, 1 and 3 give
		// both priority-3 cases, the newer one first, then the priority-1 case. A case counts as
		// open only when its State is non-null and IsOpen.
		return await dc.Set<SR>()
			.GetDetailsForList()
			.Where(sr => sr.CreatedFromTaskId == TaskId)
			.OrderByDescending(sr => sr.Priority!.PriorityNum)
			.ThenByDescending(sr => sr.Created)
			.AsNoTrackingWithIdentityResolution()
			.Select(sr => sr.ToTaskCaseListModel(sr.State != null && sr.State.IsOpen, true, instanceSetting))
			.ToListAsync(ct);
	}

	protected async Task ShowPowerDbFormAsync(DataContext dc, WorkFormImage? formImage, BaseTaskDetailsModel taskDetailsModel, FileMetaData? file, CancellationToken ct)
	{
		// If any of the five required values is null, the method returns without showing anything
		// or reporting it.
		if (formImage is null || formImage.SyncId is null || formImage.File is null || taskDetailsModel.SyncId is null || file is null)
		{
			return;
		}

		// The image type is always Pdf. The ids come from the task model's and form image's
		// SyncIds, and the size, digest and name come from the file metadata.
		var model = new WorkFormImageDisplayModel
		{
			EntityType = taskDetailsModel.EntityType,
			TaskId = taskDetailsModel.SyncId.Value,
			WorkFormImageId = formImage.SyncId.Value,
			Digest = file.Digest,
			Size = file.Size,
			FileName = file.OriginalName,
			WorkFormImageType = WorkFormImageType.Pdf,
		};

		await FormManager.ShowWorkFormImageAsync(dc, model, ct);
	}

	/// <summary>
	/// The message is awaited first, so the screen closes only after the presentation task
	/// completes.
	/// </summary>
	protected async Task ShowMessageAndClose(string message, CancellationToken ct = default)
	{
		await MessagePresenter.Present(message, ct: ct);
		await GoBack(ct);
	}

	private async Task DoShowDeviceDetailsAsync(CancellationToken ct = default)
	{
		// With no model there is no analytics event and no navigation.
		if (GetModel() is not { } model)
		{
			return;
		}

		await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskDetailsListViewShowDeviceDetails", eventProperties: AnalyticsEventProperties.WithId(model.SyncId, nameof(model.SyncId)).WithId(model.DeviceSyncId, nameof(model.DeviceSyncId)));
		await Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(
			new()
			{
				EntityId = model.DeviceId,
				BackStack = ToBackStack(),
			},
			ViewPresenterOptionsProvider.GetOptions(),
			ct);
	}

	private async Task DoShowCaseDetailsAsync(CancellationToken ct)
	{
		// If there is no model or it has no CaseId, the analytics event is still posted, but
		// without ids, and nothing is opened.
		if (GetModel() is not { CaseId: not null } model)
		{
			await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskDetailsListViewShowCaseDetails");
			return;
		}

		await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskDetailsListViewShowCaseDetails", eventProperties: AnalyticsEventProperties.WithId(model.SyncId, nameof(model.SyncId)).WithId(model.CaseSyncId, nameof(model.CaseSyncId)));
		await ShowCaseDetailsAsync(model.CaseId.Value, ct);
	}

	private async Task DoShowWorkTicketDetailsAsync(CancellationToken ct)
	{
		// This mirrors the case branch: the event is posted without ids and nothing is opened.
		if (GetModel() is not { WorkTicketId: not null } model)
		{
			await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskDetailsListViewShowWorkTicketDetails");
			return;
		}

		await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskDetailsListViewShowWorkTicketDetails", eventProperties: AnalyticsEventProperties.WithId(model.SyncId, nameof(model.SyncId)).WithId(model.WorkTicketSyncId, nameof(model.WorkTicketSyncId)));
		await ShowWorkTicketDetailsAsync(model.WorkTicketId.Value, ct);
	}

	private Task ShowCaseDetailsAsync(long caseId, CancellationToken ct)
		=> Navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(
			new()
			{
				EntityId = caseId,
				BackStack = ToBackStack(),
			},
			ViewPresenterOptionsProvider.GetOptions(),
			ct);

	private Task ShowWorkTicketDetailsAsync(long workTicketId, CancellationToken ct)
		=> Navigator.Navigate<WorkTicketDetailsTabContainerViewModel, WorkTicketDetailsTabContainerViewModel.Parameter>(
			new()
			{
				EntityId = workTicketId,
				BackStack = ToBackStack(),
			},
			ViewPresenterOptionsProvider.GetOptions(),
			ct);

	private async Task CreateRelatedCaseAsync(CancellationToken ct = default)
	{
		if (GetModel() is not { } model)
		{
			return;
		}

		await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskDetailsListViewCreateRelatedCase", eventProperties: AnalyticsEventProperties.WithId(model.SyncId, nameof(model.SyncId)));
		// ReturnExisting reuses an already open case update view model instead of stacking a
		// duplicate. AwaitInitialization waits until the target has initialized.
		await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(
				new()
				{
					CaseDeviceIds = [ model.DeviceId ],
					RelatedTaskId = TaskId,
					ShouldNavigateToObject = false,
					BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty,
				},
				ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting),
				ct)
			.AwaitInitialization();
	}

	private async Task ShowRelatedCaseAsync(TaskCaseListModel model, CancellationToken ct = default)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskDetailsListViewShowRelatedCase");
		await ShowCaseDetailsAsync(model.Id, ct);
	}

	/// <summary>
	/// Both sync handlers run on the main thread and refresh with DisposeToken, so the refresh is
	/// cancelled once the view model is disposed.
	/// </summary>
	[Subscribe(EventHandlerType.MainThread)]
	private void OnDataSynchronized(DataSynchronizedEvent _)
		=> RefreshViewModelAsync(DisposeToken).RunAndForget();

	[Subscribe(EventHandlerType.MainThread)]
	private void OnDataSyncFailedOrCancelled(DataSyncFailedOrCancelledEvent _)
		=> RefreshViewModelAsync(DisposeToken).RunAndForget();

	/// <summary>
	/// Navigation parameter for this screen. EntityId becomes TaskId and
	/// UseSyntheticTerminationPresentation is copied to the matching property.
	/// </summary>
	public sealed class Parameter : SearchableViewModelBackStackParameter
	{
		public Point FormButtonLocation { get; set; }

		public bool UseSyntheticTerminationPresentation { get; set; }
	}
}

/*
 * Drives the details screen for one asset. It loads the asset's list model from local data, shows
 * and caches its title, and reloads whenever local edits, server jobs, data syncs or device syncs
 * touch it. SetParameter must run first: it stores the asset id on the loader and keeps the search
 * context, and only then can Initialize start the first load behind an overlay. Commands post an
 * analytics event and then navigate to related screens, send or copy the asset link, confirm the
 * asset or save custom fields. A manual refresh fetches the asset from the server and deletes the
 * local copy on a 404. If the refresh needs re-authentication, it stays registered so that a later
 * login runs it again.
 */
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Services;
using System.Net;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using JobState = LordaLin.Imms.Services.JobState;

namespace LordaLin.Imms.ViewModels;

public sealed partial class AssetDetailsViewModel : BaseDetailsFullScreenViewModel<AssetDetailsViewModel.Parameter>, ISearchableDetailsViewModel, IHasEmailActionViewModel,
	IHasCopyLinkViewModel
{
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly INetworkActionExecutor networkActionExecutor;
	private readonly IServerUpdateQueueService serverUpdateQueueService;
	private readonly INetworkActionMonitor networkActionMonitor;
	private readonly IAssetActionManager assetActionManager;
	private readonly GetAssetDetailsListModelAction getAssetDetailsListModelAction;
	private readonly IHasUserSession hasUserSession;
	private readonly IClipboard clipboard;
	/// <summary>
	/// Start time of a manual server refresh. It stays set across a re-authentication retry and is
	/// cleared in the refresh's finally block, on ReAuthenticationCanceledEvent and in Dispose.
	/// </summary>
	private DateTime? manualRefreshStartedAt;

	[Reactive] private string title;
	[Reactive] private bool displayLoadingOverlay;
	[Reactive] private AssetDetailsListModel model;
	/// <summary>
	/// The value itself means nothing; SetNeedsUiRefresh flips it so that bound views see a change
	/// and redraw.
	/// </summary>
	[Reactive] private bool refreshUiToggle;
	[Reactive] private bool hasShowMoreSearchResults;

	public ICustomFieldFileManager CustomFieldFileManager { get; }
	public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }
	public string? SearchQuery { get; private set; }
	public IList<BaseSearchListModel> SearchResults { get; private set; }
	public long AssetId { get; private set; }
	public ReactiveCommand<Unit, Unit> EditAssetCommand { get; }
	public ReactiveCommand<Unit, Unit> UpdateAssetCommand { get; }
	public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
	public ReactiveCommand<Unit, Unit> EmailCommand { get; }
	public ReactiveCommand<Unit, Unit> CopyLinkCommand { get; }
	public ReactiveCommand<Unit, Unit> SetConfirmationCommand { get; }
	public ReactiveCommand<Unit, Unit> ShowConfirmationDetailsCommand { get; }
	public ReactiveCommand<Unit, Unit> ShowLocationDetailsCommand { get; }
	public ReactiveCommand<long, Unit> ShowDeviceDetailsCommand { get; }
	public ReactiveCommand<Unit, Unit> ShowMoreSearchResultsCommand { get; }
	public ReactiveCommand<long, Unit> ShowCreateUpdateFormCommand { get; }
	public ReactiveCommand<EntityCustomFieldsModel, Unit> SaveCommand { get; }

	public AssetDetailsViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, INetworkActionExecutor networkActionExecutor, IEventBus eventBus,
		IServerUpdateQueueService serverUpdateQueueService, IAssetActionManager assetActionManager, INetworkActionMonitor networkActionMonitor, IFileManager fileManager,
		ITimeZoneOffsetProvider timeZoneOffsetProvider, ICustomFieldFileManager customFieldFileManager, IHasUserSession hasUserSession, IClipboard clipboard)
		: base(navigator, eventBus)
	{
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
		this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
		this.assetActionManager = assetActionManager ?? throw new ArgumentNullException(nameof(assetActionManager));
		this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
		ArgumentNullException.ThrowIfNull(fileManager);
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
		this.CustomFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
		this.clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
		// The loader is created once, with no asset id; SetParameter assigns its AssetId, so a
		// load before that would not target this asset.
		getAssetDetailsListModelAction = new GetAssetDetailsListModelAction(this.hasUserSession, fileManager);
		EditAssetCommand = LockableReactiveCommand.CreateFromTask(DoEditAssetAsync);
		RefreshCommand = ReactiveCommand.CreateFromTask(DoRefreshAssetAsync);
		EmailCommand = ReactiveCommand.CreateFromTask(DoEmailAsync);
		CopyLinkCommand = ReactiveCommand.CreateFromTask(DoCopyLinkAsync);

		// The command can run only while Model.IsTrackableAsset is true. Its can-execute signal is
		// moved to the main thread so that the bound control updates on the UI thread.
		SetConfirmationCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoSetConfirmationAsync),
			this.WhenAnyValue(vm => vm.Model.IsTrackableAsset).ObserveOn(RxApp.MainThreadScheduler));

		// Confirmation details can open only once the asset is confirmed; the location and device
		// commands below are gated the same way by HasLocation and HasDevice.
		ShowConfirmationDetailsCommand = ReactiveCommand.CreateFromTask(DoShowConfirmationDetailsAsync,
			this.WhenAnyValue(vm => vm.Model.AssetDetailsModel.IsConfirmed).ObserveOn(RxApp.MainThreadScheduler));

		ShowLocationDetailsCommand = ReactiveCommand.CreateFromTask(DoShowLocationDetailsAsync,
			this.WhenAnyValue(vm => vm.Model.AssetDetailsModel.HasLocation).ObserveOn(RxApp.MainThreadScheduler));

		ShowMoreSearchResultsCommand = ReactiveCommand.CreateFromTask(ShowMoreSearchResultsAsync);
		// The device id comes from the command parameter, not from the model.
		ShowDeviceDetailsCommand = ReactiveCommand.CreateFromTask<long>(DoShowDeviceDetailsAsync,
			this.WhenAnyValue(vm => vm.Model.AssetDetailsModel.HasDevice).ObserveOn(RxApp.MainThreadScheduler));

		UpdateAssetCommand = LockableReactiveCommand.CreateFromTask(DoUpdateAssetAsync);
		ShowCreateUpdateFormCommand = LockableReactiveCommand.CreateFromTask<long>(DoShowCreateUpdateFormAsync);
		SaveCommand = ReactiveCommand.CreateFromTask<EntityCustomFieldsModel>(DoSaveAsync);
	}

	private async Task ShowMoreSearchResultsAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewShowMoreSearchResults", nameof(ShowMoreSearchResultsAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		// The cast selects the ISearchableDetailsViewModel member, which takes the navigator and
		// event bus, rather than this private method of the same name.
		await ((ISearchableDetailsViewModel)this).ShowMoreSearchResultsAsync(Navigator, EventBus, ct);
	}

	protected override void OnActivated(CompositeDisposable disposables)
	{
		base.OnActivated(disposables);

		// While the view is active, the view model listens to the server update queue. Only
		// completed jobs whose type string equals EditAssetServerAction's full name pass the
		// filter, and the subscription is removed with the activation disposables.
		Observable.FromEventPattern<JobEventArgs<ServerUpdateJob>>(
				handler => serverUpdateQueueService.JobStateChanged += handler,
				handler => serverUpdateQueueService.JobStateChanged -= handler)
			.Where(e => e.EventArgs.Job?.Type == typeof(EditAssetServerAction).GetFullName() && e.EventArgs.State == JobState.Completed)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				// The reload runs without the overlay, is not awaited, and is cancelled by the
				// view model's DisposeToken rather than by deactivation.
				RefreshViewModelAsync(false, DisposeToken).RunAndForget();
			})
			.DisposeWith(disposables);
	}

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		AssetId = parameter.EntityId;
		// A previously cached title, if any, is shown at once, before the model finishes loading.
		TitleCache.Apply<Asset>(AssetId, cachedTitle => Title = cachedTitle);
		getAssetDetailsListModelAction.AssetId = AssetId;
		var searchResults = parameter.SearchResults;
		// For example, null or one result gives false, and two results give true.
		HasShowMoreSearchResults = searchResults != null && searchResults.Count > 1;
		SearchQuery = parameter.SearchQuery;
		// Null is replaced by an empty list, so SearchResults is never null after this call.
		SearchResults = searchResults ?? new List<BaseSearchListModel>();
	}

	public override Task Initialize(CancellationToken ct = default)
	{
		// Initialize returns at once; the first load runs in the background with the loading
		// overlay.
		RefreshViewModelAsync(true, ct).RunAndForget();

		return Task.CompletedTask;
	}

	/// <summary>
	/// The given DataContext is not used; the reload opens its own data action.
	/// </summary>
	public Task RefreshAsync(DataContext dc, CancellationToken ct = default) => RefreshViewModelAsync(false, ct);

	private async Task DoRefreshAssetAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewRefresh", nameof(DoRefreshAssetAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		// Only an asset with a server SyncId can be refreshed from the server. Otherwise the
		// method ends after posting analytics.
		if (Model.AssetDetailsModel.SyncId != null)
		{
			// When the queue holds updates for this asset, the user sees a message and the method
			// returns before any network call or handler registration.
			if (serverUpdateQueueService.HasUpdatePendingFor(typeof(Asset), AssetId))
			{
				await Navigator.NavigateMessage(AppResources.AssetHasPendingUpdates, AppResources.Cancel, null, ct);

				return;
			}

			var removeEventHandler = true;

			// The handler is registered before the request, so that after a successful
			// re-authentication UserAuthenticated invokes RefreshCommand again.
			networkActionMonitor.AddEventHandler(UserAuthenticated);
			// ??= keeps an earlier start time. On a rerun after re-authentication the field still
			// holds the first attempt's time, because the finally block did not clear it.
			var refreshStartedAt = manualRefreshStartedAt ??= DateTime.Now;

			try
			{
				// The progress display is disposed when the try block ends. The network call is
				// cancelled through the progress view model's token, not through ct.
				await using var context = await Navigator.DisplayProgressAsync(null, ct);

				var networkAction = new GetAssetNetworkAction
				{
					AssetId = Model.AssetDetailsModel.SyncId!.Value,
					RefreshStartedAt = refreshStartedAt,
					Progress = context.ViewModel.Progress
				};

				await networkActionExecutor.Run(networkAction, context.ViewModel.GetCancellationToken());

				// When nothing was imported, the view is not reloaded; the finally block still
				// unregisters the handler.
				if (!networkAction.ImportedData)
					return;

				await RefreshUiAsync(Model.AssetDetailsModel.SyncId!.Value, ct);
			}
			catch (Exception ex)
			{
				// The branch is chosen on the translated root cause, while the original exception
				// is kept for logging and rethrow.
				var exception = ExceptionTranslator.TranslateException(ex.GetExceptionCause());

				// A 404 means the asset no longer exists or is not accessible. The error is
				// tracked, the local copy is deleted by SyncId, and the model is reloaded; a null
				// model closes the view.
				if (exception is HttpStatusCodeException { StatusCode: HttpStatusCode.NotFound })
				{
					CrashHelper.TrackError(ex, new Dictionary<string, string>
					{
						["AssetId"] = Model.AssetDetailsModel.SyncId!.Value.ToString(),
						["AssetName"] = Model.AssetDetailsModel.Name!
					});
					Logger.LogInformation("No access or does not exist Asset: {Name}", Model.AssetDetailsModel.Name);
					await dataActionExecutor.Run(async (dc, ct) =>
						await dc.BatchDeleteObjectsBySyncIdsAsync<Asset>([Model.AssetDetailsModel.SyncId!.Value], ct: ct), ct);
					await RefreshUiAsync(Model.AssetDetailsModel.SyncId!.Value, ct);
				}
				else if (exception is UnauthorizedOperationCanceledException)
				{
					// The handler and start time are kept so that a later login reruns this
					// refresh; Dispose or a cancelled re-authentication clears them.
					removeEventHandler = false;
					throw;
				}
				else if (exception is OperationCanceledException && ex is not TimeoutException)
				{
					throw;
				}
				else
				{
					Logger.LogError(ex, "Asset: {Name} -- refresh failed", Model.AssetDetailsModel.Name);
					await Navigator.NavigateMessage(AppResources.AssetRefreshFailed, null, null, ct);
				}
			}
			finally
			{
				// Cleanup is skipped only in the unauthorized case above.
				if (removeEventHandler)
				{
					networkActionMonitor.RemoveEventHandler(UserAuthenticated);
					manualRefreshStartedAt = null;
				}
			}
		}
	}

	private async Task DoEditAssetAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewEdit", nameof(DoEditAssetAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		var viewModelTracker = ViewPresenterOptionsProvider.GetOptions();

		await Navigator.Navigate<AssetEditViewModel, AssetEditViewModel.Parameter>(new AssetEditViewModel.Parameter
		{
			AssetId = AssetId,
			BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : [],
		}, viewModelTracker, ct);
	}

	private async Task DoEmailAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewEmail", nameof(DoEmailAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		EmailMessage? message;
		// Without a SyncId there is no link to send. The subject uses the serial number, or the
		// tag when the serial number is null.
		if (Model.AssetDetailsModel is not { SyncId: not null }) return;

		message = new EmailMessage(AppResources.Asset + " " + (Model.AssetDetailsModel.SerialNumber ?? Model.AssetDetailsModel.Tag), "\n\n" +
			UrlHelper.EntityDetailsUrl(hasUserSession, "Asset", Model.AssetDetailsModel.SyncId!.Value));

		await EmailUtils.OpenClientAsync(Navigator, message, ct: ct);
	}

	private async Task DoCopyLinkAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewCopyLink", nameof(DoCopyLinkAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		if (Model.AssetDetailsModel is not { SyncId: not null }) return;
		// Copies an Asset detail page's Link 
		await clipboard.SetTextAsync(UrlHelper.EntityDetailsUrl(hasUserSession, "Asset", Model.AssetDetailsModel.SyncId!.Value) ?? "");
		await Navigator.NavigateMessage(AppResources.CopiedLinkToClipboard, ct: ct);
	}

	private async Task DoSetConfirmationAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewSetConfirmation", nameof(DoSetConfirmationAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		// Confirming always sets IsConfirmed to true, stamped with the device's local time.
		var confirmModel = new AssetConfirmModel
		{
			AssetId = AssetId,
			IsConfirmed = true,
			ConfirmedDate = DateTime.Now
		};

		await assetActionManager.UpdateAssetConfirmation(confirmModel, ct);
	}

	private async Task DoUpdateAssetAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewUpdate", nameof(DoUpdateAssetAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		var viewModelTracker = ViewPresenterOptionsProvider.GetOptions();

		await Navigator.Navigate<AssetUpdateViewModel, AssetUpdateViewModel.Parameter>(new AssetUpdateViewModel.Parameter
		{
			AssetId = AssetId,
			BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : [],
		}, viewModelTracker, ct);
	}

	private async Task DoShowCreateUpdateFormAsync(long transitionId, CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewTransition", nameof(DoShowCreateUpdateFormAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		var viewModelTracker = ViewPresenterOptionsProvider.GetOptions();

		await Navigator.Navigate<AssetUpdateViewModel, AssetUpdateViewModel.Parameter>(new AssetUpdateViewModel.Parameter
		{
			AssetId = AssetId, TransitionId = transitionId,
			BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : [],
		}, viewModelTracker, ct);
	}

	/// <summary>
	/// SaveAsync runs inside a data action, so it receives the DataContext it needs to load the
	/// entity.
	/// </summary>
	private Task DoSaveAsync(EntityCustomFieldsModel model, CancellationToken ct)
	{
		return dataActionExecutor.Run(async (dc, ct) =>
			await SaveAsync(dc, model, ct), ct);
	}

	private async Task SaveAsync(DataContext dc, EntityCustomFieldsModel model, CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsSave", nameof(SaveAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		// A missing asset throws. The edit model is built from the stored entity with only its
		// custom fields replaced by the incoming model.
		var entity = await dc.GetAssetAsync(AssetId, ct) ?? throw new InvalidOperationException("asset");
		var assetModel = new AssetEditModel(entity)
		{
			CustomFieldsModel = model
		};

		await assetActionManager.EditAsset(assetModel, ct);
	}

	private async Task DoShowConfirmationDetailsAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewShowConfirmation", nameof(DoShowConfirmationDetailsAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		var viewModelTracker = ViewPresenterOptionsProvider.GetOptions();

		await Navigator.Navigate<AssetConfirmationDetailsViewModel, AssetConfirmationDetailsViewModel.Parameter>(new AssetConfirmationDetailsViewModel.Parameter
		{
			AssetId = AssetId,
			AssetName = Model.AssetDetailsModel.Name,
			BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : [],
		}, viewModelTracker, ct);
	}

	private async Task DoShowLocationDetailsAsync(CancellationToken ct)
	{
		// The analytics properties nest the asset id and add the location's SyncId under
		// "Location".
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewShowLocationDetails", nameof(DoShowLocationDetailsAsync), AnalyticsEventProperties.WithId(
			AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId), Model.AssetDetailsModel.Location.SyncId, "Location"));

		// Location and device screens always get a back stack, while the edit, update and
		// confirmation screens get one only on Android phones.
		await Navigator.Navigate<LocationDetailsContainerViewModel, LocationDetailsContainerViewModel.Parameter>(new LocationDetailsContainerViewModel.Parameter
		{
			EntityId = Model.AssetDetailsModel.Location.Id,
			BackStack = ToBackStack()
		}, ViewPresenterOptionsProvider.GetOptions(), ct);
	}

	private async Task DoShowDeviceDetailsAsync(long deviceId, CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "AssetDetailsViewShowDeviceDetails", nameof(DoShowDeviceDetailsAsync), AnalyticsEventProperties.WithId(Model.AssetDetailsModel.SyncId));

		await Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(new DeviceDetailsContainerViewModel.Parameter
		{
			EntityId = deviceId,
			OnDeviceSynchronized = OnDeviceSynchronized,
			BackStack = ToBackStack()
		}, ViewPresenterOptionsProvider.GetOptions(), ct);
	}

	/// <summary>
	/// The rerun goes through RefreshCommand, so analytics is posted again and the stored start
	/// time is reused.
	/// </summary>
	private void UserAuthenticated(object? sender, EventArgs eventArgs) => RefreshCommand.InvokeCommand(new());

	[Subscribe]
	private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent @event) => manualRefreshStartedAt = null;

	public override void Dispose()
	{
		// The handler may still be registered after an unauthorized cancellation, so it is removed
		// here as well.
		networkActionMonitor.RemoveEventHandler(UserAuthenticated);
		manualRefreshStartedAt = null;

		base.Dispose();
	}

	private async Task RefreshViewModelAsync(bool loadingOverlay = default, CancellationToken ct = default)
	{
		if (loadingOverlay)
		{
			// The overlay is used only for the first load from Initialize; every other reload
			// passes false.
			DisplayLoadingOverlay = true;
		}
		await dataActionExecutor.Run(async (dc, ct) =>
		{
			// The model is assigned before the check. A null result closes the view, and otherwise
			// the title is updated and cached for the next visit.
			Model = await getAssetDetailsListModelAction.Execute(dc, ct);
			if (Model == null)
			{
				await CloseViewModelAsync(ct);
			}
			else if (Model?.AssetDetailsModel != null)
			{
				Title = Model.AssetDetailsModel.Title!;
				TitleCache.Store<Asset>(AssetId, Title!);
			}
			// The UI toggle flips in both cases, including when the view is closing.
			SetNeedsUiRefresh();
		}, ct);

		if (loadingOverlay)
		{
			DisplayLoadingOverlay = false;
		}
	}

	private void OnDeviceSynchronized(long _) => RefreshViewModelAsync(false, DisposeToken).RunAndForget();

	private void SetNeedsUiRefresh() => RefreshUiToggle = !RefreshUiToggle;

	private async Task RefreshUiAsync(long syncId, CancellationToken ct = default)
	{
		await RefreshViewModelAsync(false, ct);
		// After the reload, an EntitySynchronizedEvent for this asset's SyncId is posted without
		// awaiting it.
		EventBus.Post(new EntitySynchronizedEvent(UpdateActionObject.Asset, syncId, false, null)).RunAndForget();
	}

	private async Task CloseViewModelAsync(CancellationToken ct)
	{
		await Navigator.Close(this, ct: ct);
		// The side bar is hidden after the view closes; the post is not awaited.
		EventBus.Post(new DisplaySideBarEvent(false)).RunAndForget();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
	{
		//Reload detail page, if one of the updates contains the asset
		if (!@event.UpdateActionData.ContainsActionData(UpdateActionObject.Asset, AssetId, actionKind: UpdateActionKind.Local))
		{
			// Only local updates that name this asset id trigger a reload; all others are ignored.
			return;
		}

		RefreshViewModelAsync(false, DisposeToken).RunAndForget();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnDataSynchronized(DataSynchronizedEvent @event)
	{
		// Any finished data sync reloads the model, whatever entities it touched.
		RefreshViewModelAsync(false, DisposeToken).RunAndForget();
	}


	[Subscribe(EventHandlerType.MainThread)]
	private void OnDataSyncFailedOrCancelled(DataSyncFailedOrCancelledEvent @event)
	{
		// A failed or cancelled sync reloads the model the same way a finished one does.
		RefreshViewModelAsync(false, DisposeToken).RunAndForget();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnSideBarWidthUpdated(SidebarWidthUpdatedEvent _)
	{
		// A side bar width change only redraws the view, and only on Android; it loads no data.
		if (AppDeviceIdiom.IsAndroid)
		{
			SetNeedsUiRefresh();
		}
	}

	/// <summary>
	/// SetParameter reads EntityId, SearchResults and SearchQuery from this type's base; the type
	/// adds no members of its own.
	/// </summary>
	public sealed class Parameter : SearchableViewModelBackStackParameter;
}

using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.ExceptionServices;
using System.Text;
using Google.Protobuf;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.AppRouter;
using LordaLin.Imms.Utilities.CrashReporting;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Sentry;
using SkiaSharp;
using CrashLog = LordaLin.Imms.Data.Entities.CrashLog;
using User = LordaLin.Imms.Data.Entities.User;
#if __ANDROID__
using Android.OS;
using LordaLin.Imms.Platforms.Android.Utilities;
#endif
#if WINDOWS
using Windows.Graphics.Display;
using LordaLin.Imms.Platforms.Windows.Utilities;
#endif
#if __IOS__
using UIKit;
#endif

namespace LordaLin.Imms.ViewModels;

public sealed partial class MainViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
{
	private readonly IEventBus eventBus;
	private readonly IHasUserSession hasUserSession;
	private readonly IUserSessionManager userSessionManager;
	private readonly ISearchHandler searchHandler;
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly ICrashManager crashManager;
	private readonly IDataSynchronizationProvider dataSynchronizationProvider;
	private readonly IRecentScreenManager recentScreenManager;
	private readonly IMessagePresenter messagePresenter;
	private readonly IButtonStateManager buttonStateManager;
	private readonly IDataLoadManager dataLoadManager;
	private readonly IDeviceDisplayManager deviceDisplayManager;
	private readonly ISessionKeepAliveService sessionKeepAliveService;
	private readonly IDrawingNavigator drawingNavigator;
	private readonly IUserLocationManager userLocationManager;
	private readonly IAppUriHandler appUriHandler;
	private readonly IDataContextManager dataContextManager;
	private readonly BehaviorSubject<bool> canExecuteCommands;

	private readonly ImmutableHashSet<NavigationPoint> nonFullScreenPoints;
#pragma warning disable IDE0044 // Add readonly modifier
	[Reactive] private bool canSelectSystem;
	[Reactive] private bool shouldHideNavigationDrawer;
	[Reactive] private bool toggleNavigationDrawer;
	[Reactive] private DeviceContainer deviceContainer;
	[Reactive] private WorkActivity workActivity;
	[Reactive] private string workActivityName;
	[Reactive] private ButtonState workActivityState;
	[Reactive] private string caseFilterName;
	[Reactive] private ButtonState caseFilterState;
	[Reactive] private SelectedCalendar selectedCalendar;
	[Reactive] private bool isCalendarVisible;
	[Reactive] private bool canChangeSideBarWidth;
	[Reactive] private bool isNavigationMenuExpanded;
	[Reactive] private MainViewSideBarWidth sideBarWidth;
	[Reactive] private bool isFullScreenAllowed;
	[Reactive] private bool isPlaceholderTextVisible;
	[Reactive] private bool shouldExpandNavDrawerOnFirstStart;
	[Reactive] private bool sessionInitiated;
	[Reactive] private string sessionName;
	[Reactive] private int bugReportCount;
	[Reactive] private bool isApplicationPreloading;
	[Reactive] private bool isCalendarFavorite;
	[Reactive] private bool isExportVisible;
	[Reactive] private bool isTopFouoVisible;
	[Reactive] private bool isCenterFouoVisible;
	[Reactive] private string fouoText;
	[Reactive] private int fouoColorArgb;
	[Reactive] private int fouoBackgroundColorArgb;
#pragma warning restore IDE0044 // Add readonly modifier

	private bool initialized;
	private int pendingIntegrityCheckStarted;
	private SearchResultsViewModel searchResultsViewModel;
	private SearchHistoryViewModel searchHistoryViewModel;
	private NavigationPoint currentNavigationPointToSearch;
	private ISearchableListViewModel currentViewModelToSearch;
	private ViewModelRequest previousSidebarRequest;
	private readonly LocalSearchCoordinator localSearchCoordinator;
	private readonly LatestExecutionGate searchSubmissionGate;

	private const int BarcodeQueryMaxCharacters = 50;

	public ReactiveCommand<Unit, Unit> DisplayProjectHierarchyCommand { get; }
	public ReactiveCommand<Unit, Unit> DisplayWorkActivityCommand { get; }
	public ReactiveCommand<Unit, Unit> DisplayCaseFilterCommand { get; }

	public MainViewModel(
		IViewModelNavigator navigator,
		IEventBus eventBus,
		IHasUserSession hasUserSession,
		IUserSessionManager userSessionManager,
		ISearchHandler searchHandler,
		IDataActionExecutor dataActionExecutor,
		ICrashManager crashManager,
		IDataSynchronizationProvider dataSynchronizationProvider,
		IRecentScreenManager recentScreenManager,
		IMessagePresenter messagePresenter,
		IButtonStateManager buttonStateManager,
		IDataLoadManager dataLoadManager,
		IDeviceDisplayManager deviceDisplayManager,
		ISessionKeepAliveService sessionKeepAliveService,
		IDrawingNavigator drawingNavigator,
		IUserLocationManager userLocationManager,
		IAppUriHandler appUriHandler,
		IDataContextManager dataContextManager)
		: base(navigator)
	{
		this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.userSessionManager = userSessionManager ?? throw new ArgumentNullException(nameof(userSessionManager));
		this.searchHandler = searchHandler ?? throw new ArgumentNullException(nameof(searchHandler));
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.crashManager = crashManager ?? throw new ArgumentNullException(nameof(crashManager));
		this.dataSynchronizationProvider = dataSynchronizationProvider ?? throw new ArgumentNullException(nameof(dataSynchronizationProvider));
		this.recentScreenManager = recentScreenManager ?? throw new ArgumentNullException(nameof(recentScreenManager));
		this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
		this.buttonStateManager = buttonStateManager ?? throw new ArgumentNullException(nameof(buttonStateManager));
		this.dataLoadManager = dataLoadManager ?? throw new ArgumentNullException(nameof(dataLoadManager));
		this.deviceDisplayManager = deviceDisplayManager ?? throw new ArgumentNullException(nameof(deviceDisplayManager));
		this.sessionKeepAliveService = sessionKeepAliveService ?? throw new ArgumentNullException(nameof(sessionKeepAliveService));
		this.drawingNavigator = drawingNavigator ?? throw new ArgumentNullException(nameof(drawingNavigator));
		this.userLocationManager = userLocationManager ?? throw new ArgumentNullException(nameof(userLocationManager));
		this.appUriHandler = appUriHandler ?? throw new ArgumentNullException(nameof(appUriHandler));
		this.dataContextManager = dataContextManager ?? throw new ArgumentNullException(nameof(dataContextManager));

		// The side bar may not take the full width over the drawing screens.
		nonFullScreenPoints = [NavigationPoint.Drawing, NavigationPoint.DrawingDevices, NavigationPoint.DrawingSelector];
		canExecuteCommands = new BehaviorSubject<bool>(true);
		localSearchCoordinator = new LocalSearchCoordinator(this.eventBus, () => IsGlobalSearch);
		searchSubmissionGate = new LatestExecutionGate();

		deviceContainer = DeviceContainer.Default;
		workActivity = WorkActivity.AllWork;
		selectedCalendar = SelectedCalendar.DayCalendar;
		caseFilterName = AppResources.CaseFilter;
		isFullScreenAllowed = true;
		isPlaceholderTextVisible = true;

		DisplayProjectHierarchyCommand = LockableReactiveCommand.CreateFromTask(DoShowProjectHierarchyAsync, canExecuteCommands);
		DisplayWorkActivityCommand = LockableReactiveCommand.CreateFromTask(DoShowWorkActivityListAsync, canExecuteCommands);
		DisplayCaseFilterCommand = LockableReactiveCommand.CreateFromTask(DoShowCaseFilterListAsync, canExecuteCommands);
		ActivateSearchCommand = ReactiveCommand.Create<bool>(DoActivateSearch, canExecuteCommands);
		DeactivateSearchCommand = ReactiveCommand.Create(() => DoDeactivateSearch());

		crashManager.CrashCountChanged += OnCrashManagerLogCountChanged;
		buttonStateManager.StateChanged += OnButtonStateChanged;
		this.eventBus.Subscribe(this);
	}

	protected override void OnViewCreated(ViewStateFlags flags)
	{
		base.OnViewCreated(flags);

		if (initialized)
		{
			return;
		}

		SetSideBarWidthPreference(MainViewSideBarWidth.None, false);

		var userSession = hasUserSession.UserSession;
		if (userSession is null)
		{
			Navigator.NavigateLogin(ViewPresenterOptionsProvider.GetOptions()).RunAndForget();
		}
		else if (userSession.HasSynchronized)
		{
			OnSessionInitiated(new(userSession));
		}
		else
		{
			DoUserLogout();
		}

		initialized = true;
	}

	protected override void OnViewAppeared(ViewStateFlags flags)
	{
		base.OnViewAppeared(flags);
		TryPerformPendingIntegrityCheck();
	}

	public override void Dispose()
	{
		localSearchCoordinator.Dispose();
		searchSubmissionGate.Dispose();
		eventBus.Unsubscribe(this);
		crashManager.CrashCountChanged -= OnCrashManagerLogCountChanged;
		buttonStateManager.StateChanged -= OnButtonStateChanged;
		base.Dispose();
	}

	public void DisableFullScreenMode()
	{
		if (SideBarWidth is not ((MainViewSideBarWidth.Full) or (MainViewSideBarWidth.FullHidden)))
		{
			return;
		}

		var backStack = Navigator.ViewPresenter.FindBackStackByTag(ViewPresenterTags.RightFrameTag);
		var width = backStack.IsEmpty ? MainViewSideBarWidth.None : MainViewSideBarWidth.Normal;
		SetSideBarWidthPreference(width, true);
	}

	public void SetSideBarWidthPreference(MainViewSideBarWidth width, bool persist = true)
	{
		if (SideBarWidth == width)
		{
			return;
		}

		SideBarWidth = width;

		if (persist)
		{
			var visible = width is not (MainViewSideBarWidth.None or MainViewSideBarWidth.FullHidden);
			hasUserSession.UserSession.Store.Set(nameof(UserSessionTypeExtensions.MainViewSideBarIsVisible), visible);
			hasUserSession.UserSession.Store.Set(nameof(UserSessionTypeExtensions.MainViewSideBarLastWidth), width);
		}

		eventBus.Post(new MainViewSideBarChangedEvent(width)).RunAndForget();
	}

	public async Task UpdateFouoAsync(DbContext dc, CancellationToken ct)
	{
		var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
		if (instanceSetting?.FouoSetting is not { Enabled: true } || string.IsNullOrEmpty(instanceSetting.FouoSetting.Text))
		{
			IsTopFouoVisible = false;
			IsCenterFouoVisible = false;
			FouoColorArgb = 0;
			FouoBackgroundColorArgb = 0;
			FouoText = null;
			return;
		}
		IsTopFouoVisible = instanceSetting.FouoSetting.Text.Length <= 4;
		IsCenterFouoVisible = !IsTopFouoVisible;
		FouoColorArgb = instanceSetting.FouoSetting.ColorArgb.SetArgbAlphaChannel(1.0);
		FouoBackgroundColorArgb = instanceSetting.FouoSetting.BackgroundColorArgb.SetArgbAlphaChannel(1.0);
		FouoText = instanceSetting.FouoSetting.Text;
	}

	public void DisplayBugReports()
	{
		var crashView = Navigator.ViewPresenter.ViewModelStore.OfType<CrashLogListViewModel>().FirstOrDefault();

		if (crashView is not null)
		{
			return;
		}

		Navigator.Navigate<CrashLogListViewModel, ViewModelBackStackParameter>(new()
		{
			BackStack = AppDeviceIdiom.IsAndroidPhone ? this.ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty,
		}, GetBugReportsPresenterOptions()).RunAndForget();
	}

	public async Task<ExportResult> DisplayExportAsync(CancellationToken ct = default)
	{
		Navigator.ViewPresenter
			.FindViewModelsByTag(ViewPresenterTags.CenterFrameTag)
			.OfType<DrawingViewModel>()
			.FirstOrDefault()?
			.UpdateExportSettings();
		var result = await Navigator.Navigate<ExportViewModel, ViewModelBackStackParameter>(new()
		{
			BackStack = AppDeviceIdiom.IsAndroidPhone ? this.ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty,
		}, ViewPresenterOptionsProvider.GetOptions(), ct);

		if (result is null)
		{
			return null;
		}

		var exportResult = await result.Result;

		if (!exportResult.Success || Path.GetExtension(exportResult.FilePath) != ".pdf")
		{
			return exportResult;
		}

		var pdfParameters = new PdfDisplayViewModel.Parameter
		{
			Name = exportResult.FileName,
			InputFilePath = exportResult.FilePath,
			ShouldAllowExternalSave = true,
			BackStack = Navigator.GetBackStack(false, () => [])
		};

		await Navigator.Navigate<PdfDisplayViewModel, PdfDisplayViewModel.Parameter>(pdfParameters, ViewPresenterOptionsProvider.GetOptions(), ct);
		return null;
	}

	public static async Task ShareAsync(ExportResult exportResult, Rect exportSourceBounds = default)
	{
		if (exportResult is not { Success: true })
		{
			return;
		}

		var share = App.Essentials.Get<IShare>();
		await share.RequestAsync(new ShareFileRequest
		{
			Title = AppResources.Share,
			File = new ShareFile(exportResult.FilePath),
			PresentationSourceBounds = exportSourceBounds
		});
	}

	public async Task ExportAsync()
	{
		var exportResult = await DisplayExportAsync();
		ShareAsync(exportResult).RunAndForget();
	}

	public void SetCalendarType(SelectedCalendar.CalendarType type)
	{
		if (type == SelectedCalendar.Type)
		{
			return;
		}

		SelectedCalendar = SelectedCalendar.CloneWithType(type);
		SelectedCalendar.Save(hasUserSession);
		eventBus.Post(new CalendarDisplayEvent(type)).RunAndForget();
	}

	public void ShowTodayCalendar()
	{
		eventBus.Post(new CalendarTodayDisplayEvent()).RunAndForget();
	}

	public void ShowCalendarFilters()
	{
		Navigator.Navigate<CalendarFiltersViewModel, ViewModelBackStackParameter>(new()
		{
			BackStack = AppDeviceIdiom.IsAndroidPhone ? this.ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty,
		}, ViewPresenterOptionsProvider.GetOptions()).RunAndForget();
	}

	public void CalendarToggleAddToFavorites()
	{
		eventBus.Post(new CalendarToggleAddToFavoritesEvent()).RunAndForget();
	}

	public void OnSideBarUpdated(MainViewSideBarWidth sideBarExpanded)
	{
		eventBus.Post(new SidebarWidthUpdatedEvent(sideBarExpanded)).RunAndForget();
	}

	public void OnNavDrawerUpdated(bool isExpanded)
	{
		eventBus.Post(new NavigationMenuExpandedEvent(isExpanded));
	}

	public void OnSynchronizationMenuUpdated(bool isOpen)
	{
		eventBus.Post(new SynchronizationViewOpenEvent(isOpen));
	}

	public void OnEnterForeground()
	{
		AppRunDiagnosticsRecorder.MarkForegrounded();
		eventBus.Post(new EnterForegroundEvent()).RunAndForget();
	}

	public void OnEnterBackground()
	{
		AppRunDiagnosticsRecorder.MarkBackgrounded();
		eventBus.Post(new EnterBackgroundEvent()).RunAndForget();
	}

	private async Task DoShowProjectHierarchyAsync(CancellationToken ct = default)
	{
		await eventBus.PostAnalyticsEvent(GetType(), "ViewProjectHierarchyList");
		var viewModel = Navigator.Navigate<ProjectHierarchyViewModel, ProjectHierarchyViewModel.Parameter>(new()
		{
			SelectedSystemId = DeviceContainer.SystemId ?? 0,
			BackStack = Navigator.GetBackStack(false, () => [])
		}, ViewPresenterOptionsProvider.GetOptions(), ct);

		await viewModel.AwaitInitialization();

		if (AppDeviceIdiom.IsPhone)
		{
			ShouldHideNavigationDrawer = true;
		}
	}

	private async Task DoShowWorkActivityListAsync(CancellationToken ct = default)
	{
		await eventBus.PostAnalyticsEvent(GetType(), "ViewWorkActivityList");
		var viewModel = Navigator.Navigate<WorkActivityListViewModel, WorkActivityListViewModel.Parameter>(new()
		{
			SelectedSystemId = DeviceContainer.SystemId ?? 0,
			SelectedWorkActivity = WorkActivity,
			BackStack = Navigator.GetBackStack(false, () => [])
		}, ViewPresenterOptionsProvider.GetOptions(), ct);

		await viewModel.AwaitInitialization();

		if (AppDeviceIdiom.IsPhone)
		{
			ShouldHideNavigationDrawer = true;
		}
	}

	private async Task DoShowCaseFilterListAsync(CancellationToken ct = default)
	{
		await eventBus.PostAnalyticsEvent(GetType(), "ViewCaseFilterList");
		var viewModel = Navigator.Navigate<CaseFilterListViewModel>(ViewPresenterOptionsProvider.GetOptions(), ct);
		await viewModel.AwaitInitialization();

		if (AppDeviceIdiom.IsPhone)
		{
			ShouldHideNavigationDrawer = true;
		}
	}

	private async Task DoDisplayInitialViewModelsAsync(CancellationToken ct = default)
	{
		DoSetShouldDownloadPreviousPmResultsIfUpgradingUserAsync();

		if (AppDeviceIdiom.IsAndroidPhone)
		{
			var viewModel = Navigator.ViewPresenter.ViewModelStore.OfType<NavigationPhoneViewModel>().FirstOrDefault();

			if (viewModel is not null)
			{
				return;
			}

			await Navigator.Navigate<NavigationPhoneViewModel, ViewModelBackStackParameter>(new ViewModelBackStackParameter(), null, ct);
		}
		else
		{
			var viewModel = Navigator.ViewPresenter.ViewModelStore.OfType<NavigationViewModel>().FirstOrDefault();

			if (viewModel is not null)
			{
				return;
			}

			await Navigator.Navigate<NavigationViewModel, ViewModelBackStackParameter>(new ViewModelBackStackParameter(), null, ct);
			if (AppDeviceIdiom.IsAndroid)
			{
				await Navigator.Navigate<SynchronizationMenuViewModel, ViewModelBackStackParameter>(new ViewModelBackStackParameter(), null, ct);
			}
		}

		await DoDisplayWhatsNewIfNeededAsync(ct);
	}

	private async Task DoDisplayWhatsNewIfNeededAsync(CancellationToken ct)
	{
		if (!BranchBehaviors.IsWhatsNewScreenEnabled)
		{
			return;
		}

		SemanticVersion.TryParse(WhatsNewModelProvider.Version, out var currentVersion);
		SemanticVersion.TryParse(hasUserSession.GetLastViewedWhatsNewVersion(), out var lastViewedVersion);

		if (currentVersion is null)
		{
			throw new InvalidOperationException("currentVersion == null");
		}

		if (lastViewedVersion is null || currentVersion > lastViewedVersion)
		{
			hasUserSession.SetLastViewedWhatsNewVersion(currentVersion.ToString());

			await Navigator.Navigate<WhatsNewViewModel, ViewModelBackStackParameter>(new()
			{
				// Skip past the initial view model so that when we navigate back from
				// the phone's "whatsnew" view, we don't go back to the initial dummy view.
				BackStack = Navigator.GetBackStack(false, () => [])
			}, ViewPresenterOptionsProvider.GetOptions(), ct);
		}
	}

	private void DoSetShouldDownloadPreviousPmResultsIfUpgradingUserAsync()
	{
		if (hasUserSession.GetHasSetShouldDownloadPreviousPmResultsEnabled())
		{
			return;
		}

		hasUserSession.SetHasSetShouldDownloadPreviousPmResultsEnabled(true);

		if (hasUserSession.UserSession.DataLoaderType.IsContractLoadingType())
		{
			return;
		}

		hasUserSession.SetShouldDownloadPreviousPmResultsEnabled(true);
	}

	private async Task RefreshIfCurrentSystemIsValidAsync(CancellationToken ct = default)
	{
		if (!DeviceContainer.IsValidSystem || DeviceContainer.SystemId is null)
		{
			return;
		}

		var device = await dataActionExecutor.Run((dc, ct2) => GetDeviceAsync(dc, DeviceContainer.SystemSyncId ?? 0, ct2), ct);

		if (device is null)
		{
			// We have a device container set, but the device no longer exists. Clear out the container.
			hasUserSession.ClearSystemStoreData();
			await eventBus.Post(new DeviceContainerDisplayEvent(DeviceContainer.Default, GetType()));
			return;
		}

		DeviceContainer = new DeviceContainer(device.Id, device.SyncId, device.GetParentString(" > "));
	}

	private static Task<Device> GetDeviceAsync(DbContext dc, long deviceSyncId, CancellationToken ct)
	{
		return dc.Set<Device>()
			.NonRefOnly()
			.AsNoTracking()
			.FirstOrDefaultAsync(it => it.SyncId == deviceSyncId && !it.Disabled, ct);
	}

	private void OnCrashManagerLogCountChanged(object sender, CrashLogsChangedEventArgs args)
	{
		BugReportCount = args.CrashLogCount;
	}

	private async Task GetCrashLogsCountAsync(CancellationToken ct = default)
	{
		BugReportCount = await crashManager.CountCrashLogsAsync(ct);
	}

	private static void DoUserLogout()
	{
		var appModel = App.Services.GetRequiredService<AppModel>();
		appModel.EndUserSessionAsync(CancellationToken.None).RunAndForget();
	}

	private async Task DoLocalDataPreloadAsync(DataLoadConfiguration configuration, CancellationToken ct)
	{
		await using var pc = await Navigator.DisplayProgressAsync(ct: ct);
		configuration.Progress = pc.ViewModel.Progress;
		await dataLoadManager.LoadDataAsync(configuration, pc.ViewModel.GetCancellationToken());
	}

	private async Task PerformPendingIntegrityCheckAsync(CancellationToken ct)
	{
		var maintenanceSession = hasUserSession.UserSession;
		using var maintenanceCts = CancellationTokenSource.CreateLinkedTokenSource(ct);

		ProgressContext progressContext = null;
		Task<IntegrityMaintenanceOutcome> maintenanceTask = null;

		try
		{
			progressContext = await Navigator.DisplayProgressAsync(ct: ct);

			var isProgressStillAvailable = await progressContext.IsProgressContextValidAsync(Navigator, ct);

			if (!isProgressStillAvailable)
			{
				Interlocked.Exchange(ref pendingIntegrityCheckStarted, 0);
				return;
			}

			progressContext.Report(AppResources.ValidatingDatabaseIntegrity);
			maintenanceTask = Task.Run(() => dataContextManager.PerformPendingIntegrityCheckAsync(maintenanceCts.Token), maintenanceCts.Token);

			while (!maintenanceTask.IsCompleted)
			{
				await Task.WhenAny(maintenanceTask, Task.Delay(TimeSpan.FromMilliseconds(250), ct));
				ct.ThrowIfCancellationRequested();

				if (maintenanceTask.IsCompleted || Navigator.ViewPresenter.ViewModelStore.Contains(progressContext.ViewModel))
				{
					continue;
				}

				await progressContext.DisposeAsync();
				progressContext = await Navigator.DisplayProgressAsync(ct: ct);

				isProgressStillAvailable = await progressContext.IsProgressContextValidAsync(Navigator, ct);

				if (isProgressStillAvailable)
				{
					progressContext.Report(AppResources.ValidatingDatabaseIntegrity);
					continue;
				}

				await maintenanceCts.CancelAsync();

				try
				{
					var staleOutcome = await maintenanceTask;
					await HandleIntegrityMaintenanceOutcomeAsync(staleOutcome, maintenanceSession);
				}
				catch (OperationCanceledException) when (maintenanceCts.IsCancellationRequested)
				{
					Interlocked.Exchange(ref pendingIntegrityCheckStarted, 0);
				}

				return;
			}

			var outcome = await maintenanceTask;
			await progressContext.DisposeAsync();
			progressContext = null;

			await HandleIntegrityMaintenanceOutcomeAsync(outcome, maintenanceSession);
		}
		catch (OperationCanceledException) when (ct.IsCancellationRequested)
		{
			await maintenanceCts.CancelAsync();

			if (maintenanceTask is not null)
			{
				await AwaitCanceledMaintenanceAsync(maintenanceTask);
			}

			throw;
		}
		finally
		{
			if (progressContext is not null)
			{
				await progressContext.DisposeAsync();
			}
		}
	}

	private async Task HandleIntegrityMaintenanceOutcomeAsync(IntegrityMaintenanceOutcome outcome, UserSession maintenanceSession)
	{
		if (!ReferenceEquals(hasUserSession.UserSession, maintenanceSession))
		{
			return;
		}

		switch (outcome)
		{
			case IntegrityMaintenanceOutcome.RequiresFullSync:
				await ShowIntegrityMaintenanceMessageAndEndSessionAsync(AppResources.DatabaseResetLoginAgainFullSyncRequired, maintenanceSession);
				break;
			case IntegrityMaintenanceOutcome.RequiresSessionReset:
				await ShowIntegrityMaintenanceMessageAndEndSessionAsync(AppResources.TheStorageHasBecomeCorrupt, maintenanceSession);
				break;
		}
	}

	private async Task ShowIntegrityMaintenanceMessageAndEndSessionAsync(string message, UserSession maintenanceSession)
	{
		if (!ReferenceEquals(hasUserSession.UserSession, maintenanceSession))
		{
			return;
		}

		try
		{
			var presentation = await messagePresenter.Present(message, false, null, AppResources.Ok);

			if (presentation is not null)
			{
				await presentation.Result;
			}
		}
		finally
		{
			if (ReferenceEquals(hasUserSession.UserSession, maintenanceSession))
			{
				var appModel = App.Services.GetRequiredService<AppModel>();
				await appModel.EndUserSessionAsync(maintenanceSession, CancellationToken.None);
			}
		}
	}

	private static async Task AwaitCanceledMaintenanceAsync(Task maintenanceTask)
	{
		try
		{
			await maintenanceTask;
		}
		catch (OperationCanceledException)
		{
		}
	}

	private void TryPerformPendingIntegrityCheck()
	{
		if (((IViewModel)this).Metadata.ViewState != ViewState.Appeared || !dataContextManager.HasPendingIntegrityCheck)
		{
			return;
		}

		if (Interlocked.Exchange(ref pendingIntegrityCheckStarted, 1) == 1)
		{
			return;
		}

		PerformPendingIntegrityCheckAsync(DisposeToken).RunAndForget();
	}

	private async Task PreloadAsync(UserSession userSession, CancellationToken ct)
	{
		await sessionKeepAliveService.Start(ct);
		deviceDisplayManager.SetScreenLockDisabled(true);
		object dataException = null;

		try
		{
			while (!await DoPreloadAsync(userSession, ct))
			{
				// loop until all data is loaded
			}
		}
		catch (Exception ex)
		{
			dataException = ex;
		}

		deviceDisplayManager.SetScreenLockDisabled(false);
		await sessionKeepAliveService.Stop(ct);

		if (dataException is not null)
		{
			ExceptionDispatchInfo.Capture((Exception)dataException).Throw();
		}

		if (userSession.HasSynchronized)
		{
			eventBus.Post(new DataSynchronizedEvent()).RunAndForget();
			await DoDisplayInitialViewModelsAsync(ct);
			ShouldExpandNavDrawerOnFirstStart = App.Essentials.Get<IDeviceInfo>().Idiom == DeviceIdiom.Phone;
			userLocationManager.UpdateUserLocationPull(CancellationToken.None).RunAndForget();
		}
		else
		{
			DoUserLogout();
		}
	}

	/// <summary>
	/// One pass of the first download: the required data, the previous-PM-results choice, the
	/// contracts to load and the load itself. Returns false when the pass must run again (its
	/// progress view was closed before the load started), true when the preload is over; the
	/// session counts as loaded only if the load completed (it sets HasSynchronized).
	/// </summary>
	private async Task<bool> DoPreloadAsync(UserSession userSession, CancellationToken ct)
	{
		IsApplicationPreloading = true;
		canExecuteCommands.OnNext(false);

		try
		{
			await using (var pc = await Navigator.DisplayProgressAsync(ct: ct))
			{
				if (!await pc.IsProgressContextValidAsync(Navigator, ct))
				{
					return false;
				}

				await dataLoadManager.LoadRequiredDataAsync(userSession, pc.ViewModel.Progress, pc.ViewModel.GetCancellationToken());
			}

			await DoSetupDownloadPreviousPmResultsAsync(ct);

			var configuration = await LoadConfigurationProvider.GetInitialLoadConfigurationAsync(Navigator, dataActionExecutor, hasUserSession, this, ct);
			if (configuration is null)
			{
				return true;
			}

			await DoLocalDataPreloadAsync(configuration, ct);
			return true;
		}
		catch (OperationCanceledException) when (!ct.IsCancellationRequested)
		{
			// The user cancelled the download: the preload is over, not synchronized.
			return true;
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			ExceptionHandler.OnIgnoredException(ex);
			await DoDisplayResultErrorAsync($"{AppResources.PreloadFailedDueToAnErrorColon} {ex.Message}", ct);
			return true;
		}
		finally
		{
			canExecuteCommands.OnNext(true);
			IsApplicationPreloading = false;
		}
	}

	private async Task DoSetupDownloadPreviousPmResultsAsync(CancellationToken ct)
	{
		var user = await UserQueries.GetUserAsync(dataActionExecutor, hasUserSession, ct) ?? throw new InvalidOperationException("user");

		if (hasUserSession.UserSession.DataLoaderType == DataLoaderType.ByAssignment)
		{
			var mobileSustainmentAssignedWork = user.MobileSustainmentAssignedWork();
			var mobileSustainmentAllWork = user.MobileSustainmentAllWork();

			if (mobileSustainmentAssignedWork && !mobileSustainmentAllWork)
			{
				hasUserSession.SetShouldDownloadPreviousPmResultsEnabled(true);
			}
			else if (mobileSustainmentAllWork)
			{
				var message = await messagePresenter.Present(
					AppResources.DownloadPreviousPMResults,
					AppResources.DownloadForDisplayAsReferencePreviousPmResults,
					true,
					AppResources.Yes,
					AppResources.No,
					false,
					false,
					null,
					ct);

				if (message is null)
				{
					return;
				}

				hasUserSession.SetShouldDownloadPreviousPmResultsEnabled(await message.Result);
			}
		}

		hasUserSession.SetHasSetShouldDownloadPreviousPmResultsEnabled(true);
	}

	private ViewPresenterOptions GetBugReportsPresenterOptions()
	{
		if (Navigator.ViewPresenter.ViewModelStore.Any(it => it.GetType().IsSubclassOf(typeof(TaskFormViewModel))))
		{
			return new() { Tag = nameof(TaskFormViewModel) };
		}

		return null;
	}

	private static async Task StartCrashReporting(UserSession userSession)
	{
		var userSessionHost = userSession.Uri.Host;
		var whitelist = new CrashReportingWhiteListBuilder();
		var isEnabledForHost = whitelist.AddDefaultDomains().Build().EnableCrashReportingForDomain(userSessionHost);

		if (BranchBehaviors.IsSentryCrashReportingEnabled)
		{
			await SetSentryEnabledAsync(isEnabledForHost);
		}
	}

	private static async Task StopCrashReporting()
	{
		if (BranchBehaviors.IsSentryCrashReportingEnabled)
		{
			await SetSentryEnabledAsync(false);
		}
	}

	private static async Task SetSentryEnabledAsync(bool isEnabled)
	{
		if (isEnabled == false)
		{
			if (SentrySdk.IsEnabled)
			{
				await SentrySdk.FlushAsync();
				SentrySdk.Close();
			}
		}
		else if (!SentrySdk.IsEnabled)
		{
			SentrySdk.Init(App.ConfigureSentryOptions);
		}
	}

	private async Task DisplayExportButton(bool isVisible)
	{
		if (!Navigator.ViewPresenter.ViewModelStore.OfType<IExportableListViewModel>().Any() &&
		    !Navigator.ViewPresenter.ViewModelStore.Any(it => it.Metadata.AttachedViewModels is not null && it.Metadata.AttachedViewModels.OfType<IExportableListViewModel>().Any()))
		{
			IsExportVisible = false;
			return;
		}

		var user = await UserQueries.GetUserAsync(dataActionExecutor, hasUserSession, DisposeToken);
		if (user is null)
		{
			IsExportVisible = false;
			return;
		}

		IsExportVisible = user.CanExportGrids() && isVisible;
	}

	private void OnButtonStateChanged(object sender, ButtonStateChangedEventArgs e)
	{
		switch (e.Identifier)
		{
			case ButtonIdentifier.WorkActivity:
				WorkActivityState = e.State;
				break;
			case ButtonIdentifier.CaseFilter:
				CaseFilterState = e.State;
				break;

			default:
				throw new ArgumentOutOfRangeException(nameof(e.Identifier));
		}
	}

	private Task DoDisplayResultErrorAsync(string messageText, CancellationToken ct)
	{
		var messageParameters = new MessageViewModel.Parameter
		{
			MessageText = messageText
		};
		return Navigator.NavigateMessage(messageParameters, ct: ct);
	}

	private async Task DoDisplayApplicationIncompatibleMessageAsync(string messageText, CancellationToken ct = default)
	{
		if (AppDeviceIdiom.IsApple)
		{
			await messagePresenter.Present(messageText, ct: ct);
		}
		else
		{
			var messageViewModel = await messagePresenter.Present(messageText, true, AppResources.Upgrade, ct: ct);

			if (messageViewModel is null || !await messageViewModel.Result)
			{
				return;
			}

			if (AppDeviceIdiom.IsAndroid)
			{
				await BrowserUtils.OpenBrowser("https://play.google.com/store/apps/details?id=YOUR_APP_ID");
			}
			else if (AppDeviceIdiom.IsWindows)
			{
				await BrowserUtils.OpenBrowser("https://downloads.example/download-for-windows.html");
			}
			else
			{
				throw new InvalidOperationException("App Device Idiom unknown");
			}
		}
	}

	private static string DoGetApplicationIncompatibleMessage(string mobileBuildVersion, string serverVersion)
	{
		var message = new StringBuilder(string.Format(AppResources.TheCurrentVersionOfTheMobileApplicationIsIncompatible, mobileBuildVersion, serverVersion));

		if (AppDeviceIdiom.IsApple)
		{
			message.Append(AppResources.PleaseUpgradeTheApplicationViaCompanyPortal);
		}

		if (AppDeviceIdiom.IsAndroid)
		{
			message.Append(AppResources.PleaseUpgradeTheApplicationViaGooglePlayStore);
		}

		if (AppDeviceIdiom.IsWindows)
		{
			message.Append(AppResources.PleaseUpgradeTheApplicationViaZenviVanWebsite);
		}

		return message.ToString();
	}

	private void SetFullScreenAvailable(NavigationPointChangeEvent @event)
	{
		IsFullScreenAllowed = !nonFullScreenPoints.Contains(@event.NavigationPoint);

		var sideBarFullScreen = SideBarWidth is MainViewSideBarWidth.Full or MainViewSideBarWidth.FullHidden;

		if (!IsFullScreenAllowed && sideBarFullScreen)
		{
			DisableFullScreenMode();
		}
		else if (SideBarWidth == MainViewSideBarWidth.Full)
		{
			SetSideBarWidthPreference(MainViewSideBarWidth.FullHidden, false);
		}
	}

	private async Task SetBackdatingEnabled()
	{
		if (!BranchBehaviors.IsBackdatingForSustainmentUserEnabled)
		{
			return;
		}

		var user = await dataActionExecutor.Run((dc, ct) => UserQueries.GetUserAsync(dc, hasUserSession, ct));

		if (user?.MobileSustainmentLoadType() != true)
		{
			return;
		}

		hasUserSession.SetBackdatingEnabled(true);
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnDeviceContainerSelected(DeviceContainerDisplayEvent @event)
	{
		DeviceContainer = @event.DeviceContainer;
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnWorkActivitySelected(WorkActivityDisplayEvent @event)
	{
		WorkActivity = @event.WorkActivity;
		WorkActivityName = null;
		WorkActivityName = !string.IsNullOrWhiteSpace(@event.Title)
			? @event.Title
			: !string.IsNullOrWhiteSpace(@event.CustomColoringModel?.Name)
				? @event.CustomColoringModel.Name
				: @event.WorkActivity.Name;
	}

	[Subscribe(EventHandlerType.Default)]
	private void OnCaseFilterDisplayEvent(CaseFilterDisplayEvent @event)
	{
		if (string.IsNullOrWhiteSpace(@event.CaseFilterListModel?.Name))
		{
			return;
		}

		CaseFilterName = @event.CaseFilterListModel.Name;
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnSessionInitiated(SessionInitiatedEvent @event)
	{
		if (!ReferenceEquals(hasUserSession.UserSession, @event.Session))
		{
			return;
		}
		if (!@event.Session.Resumed)
		{
			return;
		}
		// A first download cancelled before its session was made current (at its first overlay, the session's
		// database still initializing) has ended without the logout reaching the session: it ends now.
		if (!@event.Session.HasSynchronized && !IsApplicationPreloading)
		{
			DoUserLogout();
			return;
		}

		var profile = hasUserSession.UserSession.UserProfile;
		var navigationPoint = hasUserSession.GetNavigationPoint();

		if (profile.LastSessionCrashed)
		{
			profile.LastSessionCrashed = false;
			var systemId = hasUserSession.UserSession.Store.Get("SelectedSystemId", 0L);

			if (navigationPoint == NavigationPoint.Drawing)
			{
				// establish what drawing we were viewing when the app crashed
				var drawingId = hasUserSession.UserSession.Store.Get("SelectedDrawingId", 0L);
				recentScreenManager.MarkInaccessible(systemId, drawingId);
				hasUserSession.ClearSystemStoreData();
			}
			else if (navigationPoint != NavigationPoint.None)
			{
				var screenType = NavigationViewModel.NavigationPointToScreenType(navigationPoint);
				recentScreenManager.MarkInaccessible(screenType, systemId);
				hasUserSession.ClearSystemStoreData();
			}

			NavigationViewModel.ClearNavigationPoint(hasUserSession, eventBus);
			hasUserSession.SetNavDrawerExpanded(false);
			WorkActivity.AllWork.Save(hasUserSession);
			SelectedCalendar.DayCalendar.Save(hasUserSession);
		}

		if (navigationPoint == NavigationPoint.Drawing)
		{
			if (recentScreenManager.GetLast() is DrawingViewModel.Parameter drawingParameter)
			{
				drawingParameter.SceneCenter = SKPoint.Empty;
				drawingParameter.SceneScale = 1;
				recentScreenManager.Save(drawingParameter, true);
			}
		}

		var existingLog = profile.LastSessionCrashLog;
		if (existingLog is not null)
		{
			profile.LastSessionCrashLog = null;
			crashManager.AddAsync(existingLog).RunAndForget();
		}

		var userSession = @event.Session;
		if (!userSession.Store.ContainsKey(nameof(NavigationViewModel.NavigationMenuExpandedKey)))
		{
			hasUserSession.SetNavDrawerExpanded(true);
		}
		IsNavigationMenuExpanded = hasUserSession.IsNavDrawerExpanded();

		var lastScreen = recentScreenManager.GetLast();
		var lastScreenAccessible = lastScreen is not null && lastScreen.IsAccessible;

		DeviceContainer = lastScreenAccessible ? lastScreen.DeviceContainer : DeviceContainer.Default;
		WorkActivity = WorkActivity.Get(hasUserSession);
		SelectedCalendar = SelectedCalendar.Get(hasUserSession);

		if (hasUserSession.IsNavigationPointSet() && lastScreenAccessible)
		{
			IsCalendarVisible = navigationPoint == NavigationPoint.Calendar;
		}

		if (lastScreen is BaseTaskListViewModel.Parameter baseTaskListParameter)
		{
			baseTaskListParameter.LoadedFromRecentOrFavorites = true;
		}

		SessionInitiated = true;
		SessionName = userSession.Name;

		var caseFilterName = hasUserSession.UserSession.Store.Get<string>("SelectedCaseFilterName", null);
		CaseFilterName = string.IsNullOrWhiteSpace(caseFilterName) ? AppResources.CaseFilter : caseFilterName;

		GetCrashLogsCountAsync().RunAndForget();
		StartCrashReporting(userSession).RunAndForget();
		userLocationManager.UpdateUserLocationPull().RunAndForget();

		if (@event.Session.HasSynchronized)
		{
			DoDisplayInitialViewModelsAsync().RunAndForget();
		}

		TryPerformPendingIntegrityCheck();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnSessionTerminated(SessionTerminatedEvent @event)
	{
		StopCrashReporting().RunAndForget();
		Navigator.Navigate<MainViewModel, ViewModelBackStackParameter>(new ViewModelBackStackParameter()).RunAndForget();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnDataSynchronized(DataSynchronizedEvent @event)
	{
		RefreshIfCurrentSystemIsValidAsync().RunAndForget();
		SetBackdatingEnabled().RunAndForget();
		var rulesOfBehaviorManager = new RulesOfBehaviorManager(Navigator, dataActionExecutor, hasUserSession);
		rulesOfBehaviorManager.DisplayIfRequiredAsync().RunAndForget();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnNavigationMenuExpanded(NavigationMenuExpandedEvent @event)
	{
		IsNavigationMenuExpanded = @event.IsExpanded;
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnNavigationDrawerStateChangeEvent(NavigationDrawerStateChangeEvent @event)
	{
		ShouldHideNavigationDrawer = !@event.IsExpanded;
		ToggleNavigationDrawer = !ToggleNavigationDrawer;
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnDisplaySideBar(DisplaySideBarEvent @event)
	{
		var sideBarWidthPreference = @event.SideBarWidth ?? hasUserSession.UserSession.Store.Get(nameof(UserSessionTypeExtensions.MainViewSideBarLastWidth), MainViewSideBarWidth.Normal);

		if (!IsFullScreenAllowed)
		{
			sideBarWidthPreference = sideBarWidthPreference.StandardSideBar();
		}

		if (@event.IsVisible && SideBarWidth == MainViewSideBarWidth.None)
		{
			SetSideBarWidthPreference(sideBarWidthPreference != MainViewSideBarWidth.None ? sideBarWidthPreference : MainViewSideBarWidth.Normal);
		}
		else
		{
			SetSideBarWidthPreference(@event.IsVisible ? sideBarWidthPreference : sideBarWidthPreference == MainViewSideBarWidth.Full ? MainViewSideBarWidth.FullHidden : MainViewSideBarWidth.None, false);
		}
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnNavigationPointChange(NavigationPointChangeEvent @event)
	{
		SetFullScreenAvailable(@event);
		IsPlaceholderTextVisible = @event.NavigationPoint == NavigationPoint.None;
		ShouldExpandNavDrawerOnFirstStart = false;
		IsCalendarVisible = @event.NavigationPoint == NavigationPoint.Calendar;

		if (@event.NavigationPoint != NavigationPoint.SearchResults && @event.NavigationPoint != currentNavigationPointToSearch)
		{
			if (AppDeviceIdiom.IsPhone)
			{
				currentNavigationPointToSearch = @event.NavigationPoint;
			}

			DoDeactivateSearch(@event.NavigationPoint, false);

			if (!NavigationViewModel.IsDrawingAndDevicesNavigationPoint(@event.NavigationPoint))
			{
				previousSidebarRequest = null;
			}
		}
		else if (@event.NavigationPoint == currentNavigationPointToSearch)
		{
			HideSearchResultsIfNeeded(false);
		}
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnUserAuthenticationRequired(AuthenticationRequiredEvent @event)
	{
		if (!@event.Interactive || Navigator.ViewPresenter.ViewModelStore.OfType<LoginViewModel>().Any())
		{
			return;
		}

		if (AppDeviceIdiom.IsPhone)
		{
			ShouldHideNavigationDrawer = true;
		}

		Navigator.NavigateLogin(ViewPresenterOptionsProvider.GetOptions()).RunAndForget();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnNetworkUnavailable(NetworkUnavailableEvent @event)
	{
		if (@event.Interactive && !Navigator.ViewPresenter.ViewModelStore.OfType<MessageViewModel>().Any())
		{
			Navigator.NavigateMessage(AppResources.OfflineCheckConnection).RunAndForget();
		}
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnServerIncompatibleEvent(ServerCompatibilityEvent @event)
	{
		if (!@event.Interactive || @event.CompatibilityResult.Status != ServerCompatibilityStatus.Incompatible || Navigator.ViewPresenter.ViewModelStore.OfType<MessageViewModel>().Any())
		{
			return;
		}

		var mobileBuildVersion = App.Essentials.Get<IVersionTracking>().CurrentBuild;
		var serverVersion = @event.CompatibilityResult.ServerVersion;
		var messageText = DoGetApplicationIncompatibleMessage(mobileBuildVersion, serverVersion);
		DoDisplayApplicationIncompatibleMessageAsync(messageText).RunAndForget();
	}

	[Subscribe(EventHandlerType.Default)]
	private void OnDataContextInitializationStarted(DataContextInitializationStartedEvent @event)
	{
		if (@event.Session.HasSynchronized)
		{
			return;
		}

		PreloadAsync(@event.Session, DisposeToken).RunAndForget();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnCalendarSetFavoriteEvent(CalendarSetFavoriteEvent @event)
	{
		IsCalendarFavorite = @event.IsFavorite;
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnTaskListModeChangeEvent(TaskListModeChangeEvent @event)
	{
		IsCalendarVisible = Navigator.ViewPresenter
			.FindViewModelsByTag(ViewPresenterTags.CenterFrameTag)
			.OfType<CalendarViewModel>()
			.Any();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnReadyForSearchEvent(ReadyForSearchEvent @event)
	{
		localSearchCoordinator.ReplayPendingQuery();
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnDisplayExportEvent(DisplayExportEvent @event)
	{
		DisplayExportButton(@event.IsVisible).RunAndForget();
	}
}

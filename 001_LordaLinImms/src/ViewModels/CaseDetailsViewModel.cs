/*
 * Shows one case's details and its drawing list, and takes the user from the case to its location
 * screen or to a drawing viewer. RefreshAsync loads the case model and RefreshDrawingListAsync
 * loads the drawing list through action objects run against a DataContext; thumbnails are then
 * loaded one at a time. The commands' can-execute states follow Model and DrawingListModel, and
 * the cached location target is recomputed on each of those changes, on refresh and on tap. When a
 * case's drawing is not stored locally, a download job is queued under a progress display, and the
 * download manager's job-state event, handled only while the view exists, closes the progress
 * display and retries navigation. While the view model is active, network status changes re-format
 * the refresh status text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using JobState = LordaLin.Imms.Services.JobState;

namespace LordaLin.Imms.ViewModels
{
    public sealed partial class CaseDetailsViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
    {
        private readonly IViewModelNavigator navigator;
        private readonly IAnalyticsManager analyticsManager;
        private readonly IDrawingNavigator drawingNavigator;
        private readonly IDrawingManager drawingManager;
        private readonly IDownloadManager downloadManager;
        private readonly INetworkStatusMonitor networkStatusMonitor;
        private readonly IMessagePresenter messagePresenter;
        /// <summary>
        /// Closes the progress display opened for a drawing download; OnJobStateChanged invokes it
        /// once a matching job reaches Completed or a later state.
        /// </summary>
        private Action? cancelProgress;
        /// <summary>
        /// Kept so a network status change can re-format the status text without a new refresh.
        /// </summary>
        private DateTime? lastRefreshAt;
        /// <summary>
        /// CaseId of the last model that loaded as non-null, or null after a null load;
        /// ShouldClearDrawingList compares it with the current CaseId to detect a switch to another
        /// case.
        /// </summary>
        private long? loadedCaseId;
        /// <summary>
        /// Rewritten on every call to UpdateCachedLocationNavigationTarget, so it always reflects
        /// the most recent model passed there.
        /// </summary>
        private LocationNavigationTarget? cachedLocationNavigationTarget;

        /// <summary>
        /// These fields back the generated properties used below (Model, DrawingListModel,
        /// RefreshStatusText, IsCheckingForUpdates), whose change notifications feed WhenAnyValue.
        /// </summary>
        [Reactive]
        private bool dataLoadTimedOut;

        [Reactive]
        private CaseDetailsModel model;

        [Reactive]
        private CaseDrawingListModel drawingListModel;

        [Reactive]
        private string refreshStatusText;

        [Reactive]
        private bool isCheckingForUpdates;

        public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }

        public long CaseId { get; set; }

        public static string LoadingText => AppResources.LoadingColonDetails;

        public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

        /// <summary>
        /// Defaults to empty so GetSourceCaseListParameterJson only has to test IsEmpty.
        /// </summary>
        public IImmutableStack<ViewModelBackStackEntry> SourceCaseListBackStack { get; set; } = ImmutableStack<ViewModelBackStackEntry>.Empty;

        public ReactiveCommand<Unit, Unit> ShowRefreshInfoCommand { get; }

        public ReactiveCommand<Unit, Unit> ShowLocationCommand { get; }

        public ReactiveCommand<Unit, Unit> NavigateDrawingCommand { get; }

        public ReactiveCommand<CaseDrawingListItemModel, Unit> NavigateApplicableDrawingCommand { get; }

        public CaseDetailsViewModel(
            IViewModelNavigator navigator,
            IAnalyticsManager analyticsManager,
            ITimeZoneOffsetProvider timeZoneOffsetProvider,
            IDrawingManager drawingManager,
            IDownloadManager downloadManager,
            IDrawingNavigator drawingNavigator,
            INetworkStatusMonitor networkStatusMonitor,
            IMessagePresenter messagePresenter)
        {
            this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
            this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
            TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
            this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
            this.downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
            this.drawingNavigator = drawingNavigator ?? throw new ArgumentNullException(nameof(drawingNavigator));
            this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
            this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
            ShowRefreshInfoCommand = ReactiveCommand.CreateFromTask(async ct =>
            {
                await ShowRefreshInfoAsync(ct);
                return Unit.Default;
            });

            // Can-execute is recomputed on the main thread whenever Model changes; the selector
            // also refreshes the location cache. For example, a model with a visible location
            // whose Id is 0 disables the command.
            ShowLocationCommand = LockableReactiveCommand.CreateFromTask(
                DoShowLocationAsync,
                this.WhenAnyValue(vm => vm.Model)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Select(UpdateCachedLocationNavigationTargetAndCanShowLocation));

            // Enabled only while the current drawing list has a DisplayDrawing.
            NavigateDrawingCommand = LockableReactiveCommand.CreateFromTask(
                DoNavigateToDisplayDrawingAsync,
                this.WhenAnyValue(vm => vm.DrawingListModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Select(model => model?.DisplayDrawing != null));

            // Has no can-execute condition; a null item is ignored inside
            // DoNavigateApplicableDrawingAsync.
            NavigateApplicableDrawingCommand = LockableReactiveCommand.CreateFromTask<CaseDrawingListItemModel>(DoNavigateApplicableDrawingAsync);
        }

        public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
        {
            var action = new GetCaseDetailsModelAction(CaseId, TimeZoneOffsetProvider);
            var model = await action.Execute(dc, ct);
            AppRunDiagnosticsRecorder.RecordActivity(
                "CaseDetails",
                "CaseDetailsViewModel.Refresh",
                AnalyticsEventProperties.WithId(AnalyticsEventProperties.WithId(CaseId, nameof(CaseId)), model?.SyncId, nameof(model.SyncId)),
                AppRunActivityPersistence.Immediate);
            // The drawing list is cleared before Model is assigned, so observers of Model never
            // see the new case paired with the previous case's drawings.
            UpdateCachedLocationNavigationTarget(model);

            if (ShouldClearDrawingList(model))
                DrawingListModel = CaseDrawingListModel.Empty;

            Model = model;
            // Example: case 5 was loaded, CaseId becomes 7, and the next refresh clears the list;
            // a null result resets this to null, so the following load does not clear.
            loadedCaseId = model == null ? default(long?) : CaseId;
        }

        public async Task RefreshDrawingListAsync(DataContext dc, CancellationToken ct = default)
        {
            // Checked before the query, so a cancelled call leaves DrawingListModel untouched.
            ct.ThrowIfCancellationRequested();
            var action = new GetCaseDrawingListModelAction(CaseId);
            var model = await action.Execute(dc, ct);

            // The list is published before thumbnails arrive, so items show at once and thumbnails
            // fill in; cancellation during loading leaves the list set with only some thumbnails.
            DrawingListModel = model;
            await LoadThumbnailsAsync(model.Drawings, ct);
        }

        public void UpdateRefreshStatus(DateTime? refreshedAt, bool isRefreshing)
        {
            lastRefreshAt = refreshedAt;
            IsCheckingForUpdates = isRefreshing;
            // Formatting depends on the current time and on whether the server connection is
            // ready.
            RefreshStatusText = DeviceDetailsRefreshStatusFormatter.Format(refreshedAt, isRefreshing, networkStatusMonitor.IsServerConnectionReady(), DateTime.Now);
        }

        protected override void OnViewCreated(ViewStateFlags flags)
        {
            base.OnViewCreated(flags);
            // The download event handler lives exactly as long as the view; it is removed before
            // base teardown.
            downloadManager.JobStateChanged += OnJobStateChanged;
        }

        protected override void OnViewDestroyed(ViewStateFlags flags)
        {
            downloadManager.JobStateChanged -= OnJobStateChanged;
            base.OnViewDestroyed(flags);
        }

        protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            // Disposed with the activation, so status updates stop when the view model is
            // deactivated; they reuse the stored lastRefreshAt and IsCheckingForUpdates.
            Observable
                .FromEventPattern<NetworkStatusEventArgs>(handler => networkStatusMonitor.StatusChanged += handler, handler => networkStatusMonitor.StatusChanged -= handler)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => RefreshStatusText = DeviceDetailsRefreshStatusFormatter.Format(lastRefreshAt, IsCheckingForUpdates, networkStatusMonitor.IsServerConnectionReady(), DateTime.Now))
                .DisposeWith(disposables);
        }

        private async Task DoShowLocationAsync(CancellationToken ct = default)
        {
            // Snapshot so that analytics and navigation use the same model even if Model changes
            // during an await.
            var model = Model;
            // Recomputes the target instead of trusting the cache, and stops if the location is
            // hidden or has no positive Id.
            var navigationTarget = UpdateCachedLocationNavigationTarget(model);
            if (navigationTarget == null)
                return;

            await analyticsManager.Add(
                GetType(),
                "ViewLocationDetails",
                nameof(DoShowLocationAsync),
                AnalyticsEventProperties.WithId(
                    AnalyticsEventProperties.WithId(model?.SyncId, nameof(model.SyncId)),
                    navigationTarget.Value.SyncId ?? model?.Location?.SyncId,
                    nameof(model.Location)));
            var parameter = new LocationDetailsContainerViewModel.Parameter
            {
                EntityId = navigationTarget.Value.Id,
                BackStack = BackStack
            };
            await navigator.Navigate<LocationDetailsContainerViewModel, LocationDetailsContainerViewModel.Parameter>(
                parameter,
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
                ct);
        }

        private async Task DoNavigateToDrawingAsync(CancellationToken ct = default)
        {
            var caseDetails = Model;
            await analyticsManager.Add(
                GetType(),
                "ViewDrawing",
                nameof(DoNavigateToDrawingAsync),
                AnalyticsEventProperties.WithId(
                    AnalyticsEventProperties.WithId(caseDetails.SyncId, nameof(caseDetails.SyncId)),
                    caseDetails.Drawing?.SyncId,
                    nameof(caseDetails.Drawing)));
            // Analytics is recorded first, so the event is logged even when the case has no
            // drawing.
            if (caseDetails.Drawing is not Drawing drawing)
                return;

            // A drawing without a SyncId throws InvalidOperationException here, before any viewer
            // or download work.
            _ = drawing.SyncId ?? throw new InvalidOperationException(nameof(drawing.SyncId));
            var drawingViewModel = drawingNavigator.GetCurrentDrawingViewModel();
            // When a drawing viewer is already open, the case's pin is zoomed in that viewer
            // instead of opening a new one.
            if (drawingViewModel != null)
            {
                drawingViewModel.ZoomToPin(DrawingObjectType.Case, CaseId);
                return;
            }

            // A drawing not yet stored needs its file metadata to build the download; without it
            // nothing happens. After queuing, this method returns and OnJobStateChanged resumes
            // navigation.
            if (!drawingManager.Exists(drawing.SyncId.Value))
            {
                if (drawing.FileMetaData is not FileMetaData fileMetaData)
                    return;

                var pc = await navigator.DisplayProgressAsync(ct: ct);
                pc.Report(AppResources.DownloadingDrawing);
                cancelProgress = () => pc.Dispose();
                await downloadManager.Add(new DownloadJob
                {
                    Type = DownloadType.Drawing,
                    EntityId = drawing.SyncId.Value,
                    Digest = fileMetaData.Digest,
                    FileSize = fileMetaData.Size
                }, ct);
                return;
            }

            // The device container comes from the first MainViewModel in the view model store;
            // without one, navigation is skipped.
            var mainViewModel = navigator.ViewPresenter.ViewModelStore.OfType<MainViewModel>().FirstOrDefault();
            if (mainViewModel == null)
                return;

            var deviceConfiguration = mainViewModel.DeviceContainer;
            await drawingNavigator.DisplayDrawingViewerAsync(drawing.Id, deviceConfiguration, CreateDrawingNavigationOptions(), ct);
        }

        private Task DoNavigateToDisplayDrawingAsync(CancellationToken ct = default) =>
            DoNavigateApplicableDrawingAsync(DrawingListModel?.DisplayDrawing, ct);

        private async Task DoNavigateApplicableDrawingAsync(CaseDrawingListItemModel? drawing, CancellationToken ct = default)
        {
            // Nothing happens when no item is given or the viewer already shows that drawing.
            // Unlike DoNavigateToDrawingAsync, no device configuration is passed.
            if (drawing == null || drawingNavigator.IsDisplayingDrawing(drawing.DrawingId))
                return;

            var caseDetails = Model;
            await analyticsManager.Add(
                GetType(),
                "ViewDrawing",
                nameof(DoNavigateApplicableDrawingAsync),
                AnalyticsEventProperties.WithId(
                    AnalyticsEventProperties.WithId(caseDetails?.SyncId, nameof(caseDetails.SyncId)),
                    drawing.DrawingSyncId,
                    nameof(drawing.DrawingSyncId)));
            await drawingNavigator.DisplayDrawingViewerAsync(drawing.DrawingId, null, CreateDrawingNavigationOptions(), ct);
        }

        /// <summary>
        /// The viewer zooms to this case's pin and receives the source case id and the serialized
        /// case-list parameter.
        /// </summary>
        private DrawingNavigationOptions CreateDrawingNavigationOptions() => new()
        {
            ZoomToPin = true,
            ObjectType = DrawingObjectType.Case,
            Id = CaseId,
            SourceCaseId = CaseId,
            SourceCaseListParameterJson = GetSourceCaseListParameterJson()
        };

        private string? GetSourceCaseListParameterJson()
        {
            // Uses the request parameter at the top of the source back stack only if it is a
            // BaseCaseListParameter; otherwise, or for an empty stack, the result is null. A clone
            // is serialized rather than the stored parameter.
            var sourceParameter = SourceCaseListBackStack.IsEmpty ? null : SourceCaseListBackStack.Peek().Request?.Parameter as BaseCaseListParameter;
            return sourceParameter is null ? null : ScreenParameterJsonSerializer.Serialize(sourceParameter.Clone<BaseCaseListParameter>());
        }

        private void OnJobStateChanged(object sender, JobEventArgs<DownloadJob> e)
        {
            var drawing = Model?.Drawing;
            // Only drawing download jobs for the current model's drawing SyncId are handled.
            if (e.Job.Type != DownloadType.Drawing || drawing == null || e.Job.EntityId != drawing.SyncId)
                return;

            // States ordered before Completed are still in progress; Completed and any later state
            // close the progress display.
            if (e.State < JobState.Completed)
                return;

            cancelProgress?.Invoke();
            // Only Completed retries navigation, which checks drawingManager.Exists again; the
            // event handler is synchronous, so the task is started and not awaited.
            if (e.State == JobState.Completed)
                DoNavigateToDrawingAsync().RunAndForget();
        }

        private Task ShowRefreshInfoAsync(CancellationToken ct = default) => messagePresenter.Present(AppResources.DeviceDetailsRefreshStatusInfo, ct: ct);

        private async Task LoadThumbnailsAsync(IEnumerable<CaseDrawingListItemModel> drawings, CancellationToken ct)
        {
            // Thumbnails load sequentially, each awaited before the next, with the same
            // cancellation token.
            foreach (var drawing in drawings)
                await LoadThumbnailAsync(drawing, ct);
        }

        private async Task LoadThumbnailAsync(CaseDrawingListItemModel drawing, CancellationToken ct)
        {
            // Null items and items without a DrawingSyncId keep their current thumbnail.
            if (drawing?.DrawingSyncId is not { } drawingSyncId)
                return;

            drawing.Thumbnail = await drawingManager.LoadThumbnail(drawingSyncId, ct);
        }

        private bool UpdateCachedLocationNavigationTargetAndCanShowLocation(CaseDetailsModel caseDetails)
            => UpdateCachedLocationNavigationTarget(caseDetails) != null;

        private bool ShouldClearDrawingList(CaseDetailsModel? nextModel)
        {
            // A null load clears the list only if it currently has drawings; for example, an
            // already empty list is left as is.
            if (nextModel is null)
                return DrawingListModel?.HasDrawings ?? false;

            // The first successful load (loadedCaseId null) never clears; reloading the same case
            // keeps the list.
            return loadedCaseId is not null && loadedCaseId.Value != CaseId;
        }

        /// <summary>
        /// Returns the location target for this model. The cache is set only when the location is
        /// visible and has a positive Id, and is cleared otherwise. A null model or a hidden
        /// location therefore yields null.
        /// </summary>
        private LocationNavigationTarget? UpdateCachedLocationNavigationTarget(CaseDetailsModel? caseDetails)
        {
            cachedLocationNavigationTarget = null;
            if (caseDetails?.IsLocationVisible == true)
            {
                if (caseDetails.Location is { Id: > 0 } location)
                    cachedLocationNavigationTarget = new LocationNavigationTarget(location.Id, location.SyncId);
            }

            return cachedLocationNavigationTarget;
        }

        /// <summary>
        /// A value type, so callers reach Id and SyncId through .Value on the nullable result.
        /// </summary>
        private readonly record struct LocationNavigationTarget(long Id, long? SyncId);
    }
}

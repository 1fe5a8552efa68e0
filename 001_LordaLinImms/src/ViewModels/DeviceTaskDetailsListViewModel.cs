/*
 * Drives the device task details screen: it loads the task through a data action, publishes it as
 * Model, and routes the reset, form, actions, 3D model and BTE wrench commands from it. The wrench
 * coordinator is given delegates rather than values, so it always reads the current Model, logger
 * and dispose token, and it calls back into PublishBtePresentation and the push and complete
 * commands. Two counters, updated with Interlocked, tell the coordinator's gates when a push or a
 * direct completion is running. A refresh runs when the view model activates after the session's
 * BTE setting changed, when local updates touch this task or any device, and when a PDF download
 * for this task finishes. Each refresh may also start background PDF downloads.
 */
using System;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels
{
    public sealed partial class DeviceTaskDetailsListViewModel : BaseTaskDetailsListViewModel
    {
        private readonly IDeviceTaskActionManager deviceTaskActionManager;
        private readonly INetworkStatusMonitor networkStatusMonitor;
        private readonly ISnapOnWrenchConnectionService wrenchConnectionService;
        private readonly SnapOnWrenchConnectionSwitcher connectionSwitcher;
        private readonly DeviceTaskWrenchCoordinator wrenchCoordinator;
        private readonly IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard;
        /// <summary>
        /// Number of DoPushToWrenchAsync runs in progress. The coordinator's auto-complete delegate
        /// reads it with Volatile.Read and completes the task only while it is zero.
        /// </summary>
        private int pushToWrenchExecutions;
        /// <summary>
        /// Number of DoCompleteBteTaskAsync completions in progress. The coordinator's second gate
        /// delegate treats any value above zero as a reason to hold off.
        /// </summary>
        private int directCompletionExecutions;
        /// <summary>
        /// The session's BTE torque flag as of the last refresh, or null before the first one.
        /// OnActivated compares it with the current flag to decide whether a reload is needed.
        /// </summary>
        private bool? bteActiveAtLastLoad;

        /// <summary>
        /// Raised only when the coordinator grants a Connect presentation request in
        /// DoConnectBteDeviceAsync.
        /// </summary>
        public event EventHandler<BteTaskDetailsPresentationRequestedEventArgs>? BtePresentationRequested;

        /// <summary>
        /// Replaced by each refresh and null once the task is gone from the client.
        /// PublishBtePresentation compares publications against this instance by reference.
        /// </summary>
        [Reactive]
        private DeviceTaskDetailsModel model;

        /// <summary>
        /// Flipped by SetNeedsUiRefresh after BtePresentation is changed on the existing Model.
        /// Model itself is not replaced in that case, so this gives bound views a changed value to
        /// react to.
        /// </summary>
        [Reactive]
        private bool refreshUiToggle;

        public ReactiveCommand<Unit, Unit> ShowActionsCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowAccModelCommand { get; }
        public ReactiveCommand<Unit, Unit> ConnectBteDeviceCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowConnectedBteDeviceCommand { get; }

        public ReactiveCommand<Unit, Unit> PushToWrenchCommand { get; }

        public ReactiveCommand<Unit, Unit> ClearCapturedTorqueCommand { get; }

        public ReactiveCommand<Unit, Unit> CompleteBteTaskCommand { get; }

        public ReactiveCommand<Unit, Unit> EditManualExpectedTorqueCommand { get; }

        public DeviceTaskDetailsListViewModel(
            IDataActionExecutor dataActionExecutor,
            IViewModelNavigator navigator,
            IHasUserSession hasUserSession,
            IFormManager formManager,
            IFileManager fileManager,
            IEventBus eventBus,
            IDeviceTaskActionManager deviceTaskActionManager,
            IMessagePresenter messagePresenter,
            INetworkActionExecutor networkActionExecutor,
            INetworkActionMonitor networkActionMonitor,
            INetworkStatusMonitor networkStatusMonitor,
            ISnapOnWrenchConnectionService wrenchConnectionService,
            ISnapOnWrenchDiagnosticsService snapOnWrenchDiagnosticsService,
            ISnapOnWrenchPushHistoryRepository pushHistoryRepository,
            ISnapOnWrenchPresetScanCache presetScanCache,
            ISnapOnTorqueCaptureSession torqueCaptureSession,
            SnapOnWrenchConnectionSwitcher connectionSwitcher,
            IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard)
            : base(navigator, dataActionExecutor, hasUserSession, formManager, fileManager, eventBus, messagePresenter, networkActionExecutor, networkActionMonitor)
        {
            this.deviceTaskActionManager = deviceTaskActionManager ?? throw new ArgumentNullException(nameof(deviceTaskActionManager));
            this.bteMissingTorqueCompletionGuard = bteMissingTorqueCompletionGuard ?? throw new ArgumentNullException(nameof(bteMissingTorqueCompletionGuard));
            this.connectionSwitcher = connectionSwitcher ?? throw new ArgumentNullException(nameof(connectionSwitcher));
            this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
            this.wrenchConnectionService = wrenchConnectionService ?? throw new ArgumentNullException(nameof(wrenchConnectionService));
            // The getters and callbacks are evaluated lazily. The first predicate is true while a
            // message or manual-torque-entry view is open. Pushes go through PushToWrenchCommand,
            // so its counter applies. The long predicate is true during a direct completion or
            // while the actions, form, preconditions, update or progress view is open. The last
            // delegate runs CompleteBteTaskCommand only when the presentation shows an enabled
            // Complete, no coordinator push is running and the push counter is zero; otherwise it
            // returns a completed task. The commands are assigned below and are read only when the
            // delegates run.
            wrenchCoordinator = new DeviceTaskWrenchCoordinator(wrenchConnectionService, snapOnWrenchDiagnosticsService, pushHistoryRepository, presetScanCache, torqueCaptureSession, messagePresenter, () => Logger, () => Model, () => DisposeToken, PublishBtePresentation, () => Navigator.IsAnyOpen<MessageViewModel>() || Navigator.IsAnyOpen<BteManualTorqueEntryViewModel>(), ct => PushToWrenchCommand.Execute().ToTask(ct), Navigator,
                () => Volatile.Read(ref directCompletionExecutions) > 0 || Navigator.IsAnyOpen<DeviceTaskActionsViewModel>() || Navigator.IsAnyOpen<TaskFormViewModel>() || Navigator.IsAnyOpen<DeviceTaskPreconditionsViewModel>() || Navigator.IsAnyOpen<TaskUpdateViewModel>() || Navigator.IsAnyOpen<ProgressViewModel>(),
                ct => Model?.BtePresentation is { ShowComplete: true, IsCompleteEnabled: true } && !wrenchCoordinator.IsPushInProgress && Volatile.Read(ref pushToWrenchExecutions) == 0 ? CompleteBteTaskCommand.Execute().ToTask(ct) : Task.CompletedTask);
            // The can-execute stream re-evaluates whenever Model is replaced or its CanBeReset
            // changes, and ObserveOn delivers it on the main thread for the bound button.
            ResetCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoResetAsync), this.WhenAnyValue(vm => vm.Model.CanBeReset).ObserveOn(RxApp.MainThreadScheduler));
            ShowActionsCommand = ReactiveCommand.CreateFromTask(DoShowActionsAsync, this.WhenAnyValue(vm => vm.Model.IsActionsButtonVisible).ObserveOn(RxApp.MainThreadScheduler));
            ShowAccModelCommand = ReactiveCommand.CreateFromTask(DoShowAccModelAsync, this.WhenAnyValue(vm => vm.Model.HasAccModel).ObserveOn(RxApp.MainThreadScheduler));
            ViewFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoViewFormAsync), this.WhenAnyValue(vm => vm.Model.ShowForm).ObserveOn(RxApp.MainThreadScheduler));
            // These commands have no can-execute stream. Their handlers check the coordinator and
            // presentation state themselves and return early when the action is not allowed.
            ConnectBteDeviceCommand = ReactiveCommand.CreateFromTask(DoConnectBteDeviceAsync);
            ShowConnectedBteDeviceCommand = ReactiveCommand.CreateFromTask(DoShowConnectedBteDeviceAsync);
            PushToWrenchCommand = ReactiveCommand.CreateFromTask(DoPushToWrenchAsync);
            ClearCapturedTorqueCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoClearCapturedTorqueAsync));
            CompleteBteTaskCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCompleteBteTaskAsync));
            EditManualExpectedTorqueCommand = ReactiveCommand.CreateFromTask(DoEditManualExpectedTorqueAsync);
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
            wrenchCoordinator.BeginActivation();
            // This check is skipped on the first activation, because bteActiveAtLastLoad is still
            // null. After that, a change to the session's BTE setting made while the screen was
            // inactive forces a reload, so the BTE parts match the setting.
            if (bteActiveAtLastLoad is { } wasBteActive &&
                wasBteActive != HasUserSession.IsBteTorqueFunctionalityActive())
            {
                RefreshViewModelAsync(DisposeToken).RunAndForget();
            }
            // Called after BeginActivation, so the coordinator follows Model changes, including
            // the current value, for as long as the disposables live.
            wrenchCoordinator.ObserveActivation(this.WhenAnyValue(vm => vm.Model), disposables);
        }

        protected override async Task RefreshViewModelAsync(CancellationToken ct = default)
        {
            // A zero timeout means a refresh that starts while another is running returns at once.
            // The refresh is dropped, not queued.
            if (!await RefreshViewModelSemaphore.WaitAsync(0, ct))
            {
                return;
            }
            try
            {
                var containerModel = await DataActionExecutor.Run(GetDeviceTaskDetailsAsync, ct);
                Model = containerModel.Model;
                // Recorded before the null check, so even a load that finds no task updates the
                // flag OnActivated compares against.
                bteActiveAtLastLoad = HasUserSession.IsBteTorqueFunctionalityActive();

                if (Model is null)
                {
                    // The return inside try still releases the semaphore through finally. The PDF
                    // download and the base refresh are then skipped.
                    await CloseIfNeeded(ct);
                    return;
                }

                RelatedCasesSourceList.Set(containerModel.RelatedCases);
            }
            finally
            {
                // The semaphore is released before the downloads and the base refresh, so those
                // steps run outside the exclusive section.
                RefreshViewModelSemaphore.Release();
            }

            DownloadPdfRevisionAndDataIfNeeded();
            await base.RefreshViewModelAsync(ct);
        }

        protected override void OnViewAppeared(ViewStateFlags flags)
        {
            base.OnViewAppeared(flags);
            // Checked each time the view appears, so a task removed while the view was hidden
            // closes the screen.
            CloseIfNeeded().RunAndForget();
        }

        protected override BaseTaskDetailsModel? GetModel() => Model;

        protected override async Task GoBackCore(CancellationToken ct = default)
        {
            var torqueManagement = model?.TorqueManagementDetails;
            // The disconnect prompt is shown only when BTE torque is on without the termination
            // UI, the session asks for the prompt, and the current wrench connection is Connected.
            if (torqueManagement is { IsBteTorqueEnabled: true, UsesTerminationUi: false } &&
                HasUserSession.GetShouldPromptToDisconnectBteDevice() &&
                wrenchConnectionService.Current?.State == SnapOnWrenchTaskConnectionState.Connected)
            {
                var confirmation = await MessagePresenter.Present(AppResources.DisconnectBteDeviceMessage, true, AppResources.Disconnect, AppResources.Cancel, ct: ct);
                // A null confirmation, which means no prompt was shown, counts as a cancel. In
                // every case navigation continues to base.GoBackCore.
                if (confirmation is not null && await confirmation.Result)
                {
                    try
                    {
                        // A disconnect that fails or throws is only logged, so leaving the screen
                        // never depends on the wrench.
                        var disconnectResult = await connectionSwitcher.DisconnectAsync(ct);
                        if (!disconnectResult.Succeeded)
                        {
                            Logger.LogWarning("Failed to disconnect BTE device when leaving task details: {Message}", disconnectResult.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex, "Failed to disconnect BTE device when leaving task details");
                    }
                }
            }

            await base.GoBackCore(ct);
        }

        protected override async Task DoResetAsync(CancellationToken ct = default)
        {
            if (model is null)
            {
                return;
            }

            await EventBus.PostAnalyticsEvent(GetType(), "DeviceTaskDetailsListViewReset", nameof(DoResetAsync), AnalyticsEventProperties.WithId(model.SyncId));

            // Non-PDF forms can't be reset without a local form revision, so the screen shows an
            // error and closes. A task without a form is reset as its actions reset it.
            if (model.HasForm && model.FormType != WorkFormType.Pdf)
            {
                if (!model.HasFormRevision)
                {
                    ShowMessageAndClose(AppResources.DeviceTaskFormDisplayError, ct).RunAndForget();
                    return;
                }
            }

            // A PDF whose revision or data is not local yet is downloaded first. That path shows
            // the confirmation itself or offers an offline reset, so this method returns.
            if (Model?.FormRevisionFormType == WorkFormType.Pdf && !Model.RevisionAndDataDownloaded)
            {
                await DownloadPdfRevisionAndDataForResetAsync(ct);
                return;
            }

            await ShowResetConfirmationAsync(ct);
        }

        protected override async Task DoViewFormAsync(CancellationToken ct = default)
        {
            await EventBus.PostAnalyticsEvent(GetType(), "DeviceTaskDetailsListViewViewForm", nameof(DoViewFormAsync), AnalyticsEventProperties.WithId(Model.SyncId));

            // PowerDb forms open from the task's form image file. Every other form type goes
            // through the form manager.
            if (Model.FormType == WorkFormType.PowerDb)
            {
                await ShowPowerDbFormAsync(ct);
            }
            else
            {
                await ShowFormAsync(ct);
            }
        }

        protected override async Task CloseIfNeeded(CancellationToken ct = default)
        {
            // The base check runs first. A null model then shows the task-missing message and
            // closes the screen without waiting for it.
            await base.CloseIfNeeded(ct);
            if (model is null)
            {
                ShowMessageAndClose(AppResources.DeviceTaskNoLongerExistsOnClient, ct).RunAndForget();
            }
        }

        private async Task<DeviceTaskDetailsContainerModel> GetDeviceTaskDetailsAsync(DataContext dc, CancellationToken ct)
        {
            var containerModel = await new GetDeviceTaskDetailsContainerModelAction(TaskId, HasUserSession, FileManager).Execute(dc, ct);
            // An empty result is returned at once and leaves the case-related properties as they
            // were.
            if (containerModel == DeviceTaskDetailsContainerModel.Empty)
            {
                return containerModel;
            }

            CanCreateCase = containerModel.CanCreateCase;
            ShowRelatedCases = containerModel.ShowRelatedCases;
            // Falls back to the short add-case text when the container has no button title.
            CreateCaseButtonTitle = containerModel.CreateCaseButtonTitle ?? AppResources.AddCaseShort;
            return containerModel;
        }

        private bool PublishBtePresentation(DeviceTaskWrenchPublication publication)
        {
            // Publications are dropped when they carry no model, when their model is not the
            // current instance (for example, one captured before a refresh replaced Model), or
            // when the presentation equals the current one and ForceRefresh is off.
            if (publication.Model is null ||
                !ReferenceEquals(Model, publication.Model) ||
                (!publication.ForceRefresh &&
                    Equals(publication.Model.BtePresentation, publication.Presentation)))
            {
                return false;
            }

            // The presentation is set on the existing model instance, so the UI toggle is flipped
            // to make views redraw.
            publication.Model.BtePresentation = publication.Presentation;
            SetNeedsUiRefresh();
            return true;
        }

        private void SetNeedsUiRefresh()
        {
            RefreshUiToggle = !RefreshUiToggle;
        }

        private async Task DoConnectBteDeviceAsync(CancellationToken ct = default)
        {
            if (DisposeToken.IsCancellationRequested ||
                !wrenchCoordinator.IsActive ||
                !wrenchCoordinator.IsRequestEligible(BteTaskDetailsPresentationRequestType.Connect))
            {
                return;
            }

            // The event is raised only if the coordinator grants the request. Navigation to the
            // connect view happens either way once the guards above pass.
            if (wrenchCoordinator.TryRequestPresentation(BteTaskDetailsPresentationRequestType.Connect))
            {
                BtePresentationRequested?.Invoke(
                    this,
                    new BteTaskDetailsPresentationRequestedEventArgs(BteTaskDetailsPresentationRequestType.Connect));
            }

            await Navigator.Navigate<ConnectBteDeviceViewModel, ConnectBteDeviceViewModel.Parameter>(CreateConnectBteDeviceParameter(), ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnNull), ct);
        }

        private async Task DoShowConnectedBteDeviceAsync(CancellationToken ct = default)
        {
            if (DisposeToken.IsCancellationRequested ||
                !wrenchCoordinator.IsActive ||
                model?.BtePresentation is not { State: BteTaskDetailsPresentationState.Connected } ||
                wrenchCoordinator.IsPushInProgress)
            {
                return;
            }

            await Navigator.Navigate<ConnectBteDeviceViewModel, ConnectBteDeviceViewModel.Parameter>(CreateConnectBteDeviceParameter(), ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnNull), ct);
        }

        private ConnectBteDeviceViewModel.Parameter CreateConnectBteDeviceParameter()
        {
            // An expected torque is passed on only when the selector reports a Selected entry. Any
            // other kind leaves it null, so the connect view starts with no target.
            var selection = SnapOnExpectedTorqueSelector.Select(model?.TorqueManagementDetails?.ExpectedTorqueEntries);
            return new ConnectBteDeviceViewModel.Parameter
            {
                ExpectedTorque = selection.Kind == SnapOnExpectedTorqueSelectionKind.Selected ? selection.Entry : null
            };
        }

        private Task DoClearCapturedTorqueAsync(CancellationToken ct = default)
        {
            return wrenchCoordinator.ClearCapturedTorqueAsync(ct);
        }

        private async Task DoPushToWrenchAsync(CancellationToken ct = default)
        {
            // The counter is raised before any check and lowered in finally. The manual prompt
            // path therefore also counts as a running push, which blocks auto-completion.
            Interlocked.Increment(ref pushToWrenchExecutions);
            try
            {
                // With a null model, the null PushButtonMode differs from SetActive, so this takes
                // the prompt path, whose own guards then decide. A push from the SetActive mode
                // skips the prompt even when manual torque is required.
                if (wrenchCoordinator.RequiresManualExpectedTorque &&
                    model?.BtePresentation.PushButtonMode != BtePushButtonMode.SetActive)
                {
                    await PromptAndPushManualExpectedTorqueAsync(ct);
                    return;
                }

                await wrenchCoordinator.PushAsync(ct);
            }
            finally
            {
                Interlocked.Decrement(ref pushToWrenchExecutions);
            }
        }

        private Task DoEditManualExpectedTorqueAsync(CancellationToken ct = default)
        {
            // The edit button has no can-execute stream, so the presentation flag is checked here.
            if (model?.BtePresentation is not { CanEditManualExpectedTorque: true })
            {
                return Task.CompletedTask;
            }

            return PromptAndPushManualExpectedTorqueAsync(ct);
        }

        private async Task PromptAndPushManualExpectedTorqueAsync(CancellationToken ct)
        {
            // The same eligibility checks as a push apply, plus the coordinator must allow
            // entering an expected torque.
            if (DisposeToken.IsCancellationRequested ||
                !wrenchCoordinator.IsActive ||
                !wrenchCoordinator.CanEnterExpectedTorque ||
                !wrenchCoordinator.IsRequestEligible(BteTaskDetailsPresentationRequestType.Push))
            {
                return;
            }

            var prompt = await Navigator.Navigate<BteManualExpectedTorqueViewModel, BteManualExpectedTorqueViewModel.Parameter>(new BteManualExpectedTorqueViewModel.Parameter
            {
                InitialValue = wrenchCoordinator.GetExpectedTorqueEntryInitialValue(),
                WrenchRange = wrenchCoordinator.GetKnownWrenchRange(),
                ReplacesExpectedTorque = !wrenchCoordinator.RequiresManualExpectedTorque
            }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnNull), ct);
            // A null prompt (the dialog was not opened) and a null result (the dialog was
            // dismissed) both end here without pushing.
            var manualExpectedTorque = prompt is null ? null : await prompt.Result;
            if (manualExpectedTorque is null)
            {
                return;
            }

            await wrenchCoordinator.PushAsync(manualExpectedTorque, ct);
        }

        private async Task DoCompleteBteTaskAsync(CancellationToken ct = default)
        {
            // Snapshot of the model taken at the start, so a refresh during the awaits does not
            // change which task is completed.
            var snapshot = model;
            if (snapshot is null || !snapshot.CompletesWithoutActions)
            {
                // Tasks that need actions to complete go to the actions screen instead of being
                // completed here.
                await DoShowActionsAsync(ct);
                return;
            }

            try
            {
                // Incremented inside try so the finally always balances it. While it is above
                // zero, the coordinator's gate holds off.
                Interlocked.Increment(ref directCompletionExecutions);
                await EventBus.PostAnalyticsEvent(GetType(), "DeviceTaskDetailsListViewComplete", nameof(DoCompleteBteTaskAsync), AnalyticsEventProperties.WithId(snapshot.SyncId));
                var result = await bteMissingTorqueCompletionGuard.EvaluateAsync(snapshot.Id, null, ct);
                // GoBack leaves the task unchanged. Any other decision continues to completion
                // with the guard's comment.
                if (result.Decision == BteMissingTorqueDecision.GoBack)
                {
                    return;
                }

                var manualActual = result.ManualActual;
                // A manual actual value is staged for this task only for the duration of
                // UpdateTask. The using disposes the registration once the update returns or
                // throws.
                using var manualEntryRegistrationToken = manualActual is null
                    ? null
                    : bteMissingTorqueCompletionGuard.StageManualEntry(snapshot.Id, manualActual);
                await deviceTaskActionManager.UpdateTask(snapshot.Id, TaskStatus.Completed, null, result.CompletionComment, ct);
            }
            finally
            {
                Interlocked.Decrement(ref directCompletionExecutions);
            }
        }

        private async Task DoShowActionsAsync(CancellationToken ct = default)
        {
            if (model is null)
            {
                return;
            }

            await EventBus.PostAnalyticsEvent(GetType(), "DeviceTaskDetailsListViewShowActions", nameof(DoShowActionsAsync), AnalyticsEventProperties.WithId(model.SyncId));

            // Android phones pass this screen's back stack to the actions screen. Other devices
            // pass an empty stack.
            var backStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty;
            var parameter = new DeviceTaskActionsViewModel.Parameter
            {
                TaskId = TaskId,
                BackStack = backStack
            };
            await Navigator.Navigate<DeviceTaskActionsViewModel, DeviceTaskActionsViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
        }

        private async Task DoShowAccModelAsync(CancellationToken ct = default)
        {
            // The pattern rejects a null, zero or negative DeviceId.
            if (model?.DeviceId is not > 0)
            {
                return;
            }

            // The 3D view needs the network. Without it, a message is shown and nothing opens.
            if (!networkStatusMonitor.IsNetworkConnectionReady())
            {
                await MessagePresenter.Present(AppResources.UnableToLoad3DViewCheckConnectivity, ct: ct);
                return;
            }

            await AccModelViewModel.OpenAsync(Navigator, DataActionExecutor, HasUserSession, MessagePresenter, model.DeviceId, ToBackStack(), ct, model.AccModelViewerUrl);
        }

        private async Task ShowFormAsync(CancellationToken ct)
        {
            if (model is null)
            {
                return;
            }

            await DataActionExecutor.Run(async (dc, ct) =>
            {
                // The form is editable only while the task is not completed and can still be
                // updated. Otherwise it opens read-only.
                var formDisplayType = Model.Completed is null && Model.CanBeUpdated
                    ? FormDisplayType.Editable
                    : FormDisplayType.ReadOnly;
                await FormManager.ShowDeviceTaskForm(dc, TaskId, null, formDisplayType, false, false, ct);
            }, ct);
        }

        private async Task ShowPowerDbFormAsync(CancellationToken ct)
        {
            // Needs both sync ids and a file reference. The file's metadata is then looked up by
            // id, and a missing record silently shows nothing.
            if (Model?.SyncId is null || Model.FormImage?.SyncId is null || Model.FormImage.File is null)
            {
                return;
            }

            await DataActionExecutor.Run(async (dc, ct) =>
            {
                var fileMetaData = await dc.Set<FileMetaData>().FirstOrDefaultAsync(it => it.Id == Model.FormImage.File.Id, ct);
                if (fileMetaData is null)
                {
                    return;
                }

                await ShowPowerDbFormAsync(dc, Model.FormImage, Model, fileMetaData, ct);
            }, ct);
        }

        private async Task ShowResetConfirmationAsync(CancellationToken ct = default)
        {
            if (model is null)
            {
                return;
            }

            // A completed task is reset to in progress, and any other task to new, so the message
            // text follows the status.
            var alert = await MessagePresenter.Present(model.Status == TaskStatus.Completed ? AppResources.ResetDeviceTaskToInProgress : AppResources.ResetDeviceTaskToNew,
                true,
                AppResources.Reset,
                AppResources.Cancel, ct: ct);
            if (alert is null || !await alert.Result)
            {
                return;
            }

            // The second argument is false here and true in ResetWithoutFormDataAsync, the
            // offline-reset path.
            await deviceTaskActionManager.ResetTask(TaskId, false, ct);
        }

        private async Task DownloadPdfRevisionAndDataForResetAsync(CancellationToken ct)
        {
            // Without a form revision, nothing is downloaded and no confirmation is shown.
            if (!Model.HasFormRevision)
            {
                return;
            }

            await DataActionExecutor.Run(async (dc, ct) =>
            {
                await DoDownloadPdfRevisionAndDataForResetAsync(dc, ct);
            }, ct);
        }

        private async Task DoDownloadPdfRevisionAndDataForResetAsync(DataContext dc, CancellationToken ct)
        {
            var formRevision = await dc.Set<WorkFormPDFRevision>().Include(it => it.FileMetaData).FirstOrDefaultAsync(it => it.Id == Model.FormRevisionId, ct);
            // The revision file is downloaded only when the record has a sync id and digest and
            // the file is missing locally. A failed download shows an error and ends the reset.
            if (formRevision is not null &&
                formRevision.SyncId is not null &&
                formRevision.FileMetaData is not null &&
                formRevision.FileMetaData.Digest is not null &&
                !FileManager.Exists(FileManagerType.File, formRevision.FileMetaData.Digest) &&
                !await DownloadWorkFormPdfRevisionAsync(formRevision, true, ct))
            {
                await Navigator.NavigateMessage(AppResources.PdfFormFailedToDownload, ct: ct);
                return;
            }

            var formRevisionData = await dc.Set<WorkFormPDFData>().Include(it => it.File).FirstOrDefaultAsync(it => it.RevisionId == Model.FormRevisionId && it.TaskId == Model.Id, ct);
            // The data file follows the same test. If its download fails, the user is offered a
            // reset without form data instead of the normal confirmation.
            if (formRevisionData is not null &&
                formRevisionData.SyncId is not null &&
                formRevisionData.File is not null &&
                formRevisionData.File.Digest is not null &&
                !FileManager.Exists(FileManagerType.File, formRevisionData.File.Digest) &&
                !await DownloadWorkFormPdfDataAsync(formRevisionData, true, ct))
            {
                await ResetWithoutFormDataAsync(ct);
                return;
            }

            // Reached when both files are local or downloaded, or when a record or its file fields
            // are missing.
            await ShowResetConfirmationAsync(ct);
        }

        private async Task<bool> DownloadWorkFormPdfRevisionAsync(WorkFormPDFRevision revision, bool isInteractive, CancellationToken ct)
        {
            // Returns false without any network call when the revision has no sync id or no file
            // metadata.
            if (revision.SyncId is null || revision.FileMetaData is null)
            {
                return false;
            }

            return
                await FileDownloadManager.DownloadFileAsync(
                    new DownloadWorkFormRevisionFile(
                        FileManager,
                        revision.SyncId.Value,
                        revision.FileMetaData.Digest,
                        NetworkActionType.Interactive),
                    revision.FileMetaData.Size,
                    isInteractive ? AppResources.DownloadingPdfForm : null,
                    Navigator,
                    NetworkActionExecutor,
                    NetworkActionMonitor,
                    EventBus,
                    ct);
        }

        private async Task<bool> DownloadWorkFormPdfDataAsync(WorkFormPDFData data, bool isInteractive, CancellationToken ct)
        {
            // Returns false without any network call when the data has no sync id or no file
            // record.
            if (data.SyncId is null || data.File is null)
            {
                return false;
            }

            return
                await FileDownloadManager.DownloadFileAsync(
                    new DownloadWorkFormDataFileByWorkFormType(
                        FileManager,
                        data.SyncId.Value,
                        data.File.Digest,
                        WorkFormDataType.DeviceTaskPdf,
                        NetworkActionType.Interactive),
                    data.File.Size,
                    isInteractive ? AppResources.DownloadingPdfData : null,
                    Navigator,
                    NetworkActionExecutor,
                    NetworkActionMonitor,
                    EventBus,
                    ct);
        }

        private async Task ResetWithoutFormDataAsync(CancellationToken ct)
        {
            // A destructive-style confirmation. Only an explicit confirm leads to the reset below.
            var parameter = new MessageViewModel.Parameter
            {
                MessageText = AppResources.ResetOfflineTask,
                HasConfirmButton = true,
                IsConfirmButtonDestructiveStyle = true,
                ConfirmationButtonText = AppResources.ResetTask,
                DismissButtonText = AppResources.Cancel
            };
            var presenter = await Navigator.NavigateMessage(parameter, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
            if (presenter is null || !await presenter.Result)
            {
                return;
            }

            await deviceTaskActionManager.ResetTask(TaskId, true, ct);
        }

        private void DownloadPdfRevisionAndDataIfNeeded()
        {
            // Skipped when the files are already downloaded, when there is no form revision, or
            // when the network is not ready. Otherwise the download runs in the background without
            // being awaited.
            if (Model.RevisionAndDataDownloaded ||
                !Model.HasFormRevision ||
                !networkStatusMonitor.IsNetworkConnectionReady())
            {
                return;
            }

            DataActionExecutor.Run(DoDownloadPdfRevisionAndDataIfNeededAsync).RunAndForget();
        }

        private async Task DoDownloadPdfRevisionAndDataIfNeededAsync(DataContext dc, CancellationToken ct)
        {
            var formRevision = await dc.Set<WorkFormPDFRevision>().Include(it => it.FileMetaData).FirstOrDefaultAsync(it => it.Id == Model.FormRevisionId, ct);
            // The background variant: if the revision download fails, it stops quietly, with no
            // message.
            if (formRevision is not null &&
                formRevision.SyncId is not null &&
                formRevision.FileMetaData is not null &&
                formRevision.FileMetaData.Digest is not null &&
                !FileManager.Exists(FileManagerType.File, formRevision.FileMetaData.Digest) &&
                !await DownloadWorkFormPdfRevisionAsync(formRevision, false, ct))
            {
                return;
            }

            // Form data is fetched only for a task that has been started.
            if (!Model.IsStarted)
            {
                return;
            }

            var formRevisionData = await dc.Set<WorkFormPDFData>().Include(it => it.File).FirstOrDefaultAsync(it => it.RevisionId == Model.FormRevisionId && it.TaskId == Model.Id, ct);
            if (formRevisionData is not null &&
                formRevisionData.SyncId is not null &&
                formRevisionData.File is not null &&
                formRevisionData.File.Digest is not null &&
                !FileManager.Exists(FileManagerType.File, formRevisionData.File.Digest))
            {
                // The result is ignored. A failed data download is tried again on a later refresh.
                await DownloadWorkFormPdfDataAsync(formRevisionData, false, ct);
            }
        }

        [Subscribe(EventHandlerType.MainThread)]
        private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
        {
            // A local update to this task, or to any device, reloads everything. Because of the
            // else-if, case updates reload only the related cases, and only when no full reload
            // was started.
            if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.DeviceTask, TaskId, actionKind: UpdateActionKind.Local) ||
                @event.UpdateActionData.ContainsActionData(UpdateActionObject.Device, actionKind: UpdateActionKind.Local))
            {
                RefreshViewModelAsync(DisposeToken).RunAndForget();
            }
            else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Case, actionKind: UpdateActionKind.Local))
            {
                UpdateRelatedCases(DisposeToken).RunAndForget();
            }
        }

        [Subscribe(EventHandlerType.MainThread)]
        private void OnPdfDownloadEvent(PdfFormDownloadEvent @event)
        {
            // Reloads only for PDF downloads of a device task entity whose id is this task.
            if (@event.EntityPdfFormModel?.Entity is DeviceTaskPdfFormEntity entity && entity.EntityId == TaskId)
            {
                RefreshViewModelAsync(DisposeToken).RunAndForget();
            }
        }
    }
}

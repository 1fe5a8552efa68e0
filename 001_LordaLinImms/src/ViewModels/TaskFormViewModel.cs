/*
 * Base view model for a task's form. It holds the form model and exposes commands that save the
 * form under a task status, reset it, show related cases or data actions, and close the view. Most
 * commands first record an analytics event. The saving commands then run the protected
 * SaveFormAsync inside DataActionExecutor, which supplies the DbContext. SetParameter must run
 * before Initialize and before any command, because Model, DisplayType and FormManager come from
 * it. Initialize starts a periodic auto-save timer, and Dispose stops it and completes Result with
 * the last status that a save or reset stored.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels
{
    public abstract partial class TaskFormViewModel : FormViewModelWithLockableSaveButton<TaskFormViewModel.Parameter>
    {
        /// <summary>
        /// Completed only in Dispose. RunContinuationsAsynchronously keeps code awaiting Result
        /// from running inline inside the TrySetResult call.
        /// </summary>
        private readonly TaskCompletionSource<TaskStatus?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly IFormActionManager formActionManager;
        private readonly IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard;
        /// <summary>
        /// Period between timer ticks after the first tick, which waits AutoSaveInitialBuffer.
        /// </summary>
        private readonly TimeSpan autoSaveTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Set by ConfirmBteCompletionAsync and used only by a save with TaskStatus.Completed. That
        /// save also clears it; any other status leaves it pending.
        /// </summary>
        private string? pendingBteManualCompletionComment;
        /// <summary>
        /// Staged with the guard during a Completed save and cleared afterwards. Other statuses
        /// ignore it and leave it pending.
        /// </summary>
        private SnapOnManualActualTorque? pendingBteManualActual;

        protected readonly IFormAutoSaveManager FormAutoSaveManager;
        protected readonly IAutoCompleteProvider AutoCompleteProvider;
        protected readonly IDataActionExecutor DataActionExecutor;
        protected readonly IHasUserSession HasUserSession;

        /// <summary>
        /// Null until SetParameter assigns it from the parameter.
        /// </summary>
        protected IFormManager FormManager = null!;
        /// <summary>
        /// Stays null unless a save got update data back or a reset succeeded. Dispose passes it to
        /// Result, so a form closed without saving yields null.
        /// </summary>
        private TaskStatus? resultTaskStatus;
        private Timer? timer;
        /// <summary>
        /// The Reactive attribute generates the Model property with change notification from this
        /// field.
        /// </summary>
        [Reactive] private EntityBaseFormModel model = null!;
        
        /// <summary>
        /// Delay before the first auto-save tick. Each derived form supplies its own.
        /// </summary>
        protected abstract TimeSpan AutoSaveInitialBuffer { get; }
        public Task<TaskStatus?> Result => result.Task;
        public FormDisplayType DisplayType { get; private set; }
        public ReactiveCommand<Unit, Unit> ShowFormSaveCommand { get; }
        public ReactiveCommand<Unit, Unit> CompleteFormCommand { get; }
        public ReactiveCommand<Unit, Unit> UnableToPerformFormCommand { get; } 
        public ReactiveCommand<Unit, Unit> SaveFormCommand { get; }
        public ReactiveCommand<Unit, Unit> ClearFormCommand { get; }
        public ReactiveCommand<Unit, Unit> CopyFromPreviousCommand { get; }
        public ReactiveCommand<Unit, Unit> PauseFormCommand { get; }
        public ReactiveCommand<Unit, Unit> ResumeFormCommand { get; }
        public ReactiveCommand<Unit, Unit> ResetFormCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowCasesCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowFormDataActionsCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public bool IsEditable => DisplayType == FormDisplayType.Editable;

        protected TaskFormViewModel(
            IDataActionExecutor dataActionExecutor,
            IHasUserSession hasUserSession,
            IEventBus eventBus,
            IFormActionManager formActionManager,
            IViewModelNavigator navigator,
            IAnalyticsManager analyticsManager,
            IFormAutoSaveManager formAutoSaveManager,
            IAutoCompleteProvider autoCompleteProvider,
            IMessagePresenter messagePresenter,
            IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard) : base(navigator, analyticsManager, messagePresenter, eventBus)
        {
            DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
            HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.formActionManager = formActionManager ?? throw new ArgumentNullException(nameof(formActionManager));
            FormAutoSaveManager = formAutoSaveManager ?? throw new ArgumentNullException(nameof(formAutoSaveManager));
            AutoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
            this.bteMissingTorqueCompletionGuard = bteMissingTorqueCompletionGuard ?? throw new ArgumentNullException(nameof(bteMissingTorqueCompletionGuard));
            
            // This command, ShowCasesCommand and ShowFormDataActionsCommand are enabled only while
            // CanSave is true. The change is observed on the main thread scheduler so CanExecute
            // updates on the UI thread. The other commands have no such gate.
            ShowFormSaveCommand = ReactiveCommand.CreateFromTask(
                FuncDecorator.SynchronizedTaskNoWait(ShowFormSaveAsync),
                this.WhenAnyValue(vm => vm.CanSave).ObserveOn(RxApp.MainThreadScheduler));
            CompleteFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(CompleteFormAsync));
            UnableToPerformFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(UnableToPerformFormAsync));
            SaveFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(SaveFormAsync));
            ClearFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(ClearFormAsync));
            CopyFromPreviousCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(CopyFromPreviousAsync));
            ResetFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(ResetFormAsync));
            PauseFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(PauseFormAsync));
            ResumeFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(ResumeFormAsync));
            ShowCasesCommand = ReactiveCommand.CreateFromTask(
                FuncDecorator.SynchronizedTaskNoWait(ShowCasesAsync),
                this.WhenAnyValue(vm => vm.CanSave).ObserveOn(RxApp.MainThreadScheduler));
            ShowFormDataActionsCommand =ReactiveCommand.CreateFromTask(
                FuncDecorator.SynchronizedTaskNoWait(ShowFormDataActionsAsync),
                this.WhenAnyValue(vm => vm.CanSave).ObserveOn(RxApp.MainThreadScheduler));
            // The only command not wrapped by FuncDecorator.SynchronizedTaskNoWait.
            CloseCommand = ReactiveCommand.CreateFromTask(CloseAsync);
        }

        /// <summary>
        /// Copies the form state out of the parameter. The concrete FormManager is stored behind
        /// the IFormManager field.
        /// </summary>
        public override void SetParameter(Parameter parameter)
        {
            base.SetParameter(parameter);
            Model = parameter.Model;
            DisplayType = parameter.DisplayType;
            FormManager = parameter.FormManager;
        }

        /// <summary>
        /// Only creates the timer; nothing is loaded here. Ticks run on thread-pool threads, first
        /// after AutoSaveInitialBuffer and then every autoSaveTimeout.
        /// </summary>
        public override Task Initialize(CancellationToken ct = default)
        {
            // Initialize the auto-save timer
            timer = new Timer(AutoSaveTimerCallback, null, AutoSaveInitialBuffer, autoSaveTimeout);

            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Callback to be executed by the auto-save timer.
        /// Runs asynchronously and fire-and-forget style using <see cref="TaskExtensions.RunAndForget"/>.
        /// </summary>
        /// <param name="state">Optional state object passed by the timer, unused here.</param>
        private void AutoSaveTimerCallback(object? state)
        {
            // DisposeToken lets a store still running at disposal observe cancellation.
            AutoSave(DisposeToken).RunAndForget();
        }

        public override void Dispose()
        {
            // TrySetResult, unlike SetResult, does not throw if Dispose runs more than once.
            result.TrySetResult(resultTaskStatus);
            if (timer != null)
            {
                timer.Change(Timeout.Infinite, Timeout.Infinite); // Disable auto-save before disposal  
                timer.Dispose();
                timer = null;
            }
            base.Dispose();
        }
                       
        /// <summary>
        /// Chooses how to close. With no back stack it uses the base close. On an Android phone it
        /// closes this view and replays the top back-stack entry. Otherwise it invokes
        /// GoBackCommand and returns without awaiting navigation.
        /// </summary>
        protected override Task DoCloseWindow(CancellationToken ct = default)
        {
            if (!CanGoBack)
                return base.DoCloseWindow(ct);

            if (AppDeviceIdiom.IsAndroidPhone)
                return CloseCurrentViewAndReplayBackStackAsync(ct);

            GoBackCommand.InvokeCommand();
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Saves the form under taskStatus and then closes. For a Completed save, a pending guard
        /// comment is appended to UpdateComments only while UpdateFormData runs. For example,
        /// "Loose bolt" plus a pending "X" is sent as "Loose bolt X", and the finally block
        /// restores "Loose bolt" whether the update returns or throws. If UpdateFormData returns
        /// null, nothing is persisted, but the window close is still attempted.
        /// </summary>
        protected virtual async Task SaveFormAsync(DbContext dc, TaskStatus taskStatus, CancellationToken ct = default)
        {
            string? originalUpdateComments = Model.UpdateComments;
            bool appliesBteComment = taskStatus == TaskStatus.Completed && !string.IsNullOrEmpty(pendingBteManualCompletionComment);
            if (appliesBteComment)
            {
                Model.UpdateComments = string.IsNullOrEmpty(originalUpdateComments)
                    ? pendingBteManualCompletionComment
                    : originalUpdateComments + " " + pendingBteManualCompletionComment;
            }

            // Only a Completed save uses the pending manual actual.
            SnapOnManualActualTorque? manualActual = taskStatus == TaskStatus.Completed ? pendingBteManualActual : null;
            IDisposable? stagedManualEntry = null;
            List<UpdateActionData>? result;
            try
            {
                if (manualActual != null)
                    stagedManualEntry = bteMissingTorqueCompletionGuard.StageManualEntry(Model.BaseEntity.EntityId, manualActual);
                result = await formActionManager.UpdateFormData(Model, taskStatus, ct: ct);
            }
            finally
            {
                stagedManualEntry?.Dispose();
                if (appliesBteComment)
                {
                    Model.UpdateComments = originalUpdateComments;
                    pendingBteManualCompletionComment = null;
                }
                if (manualActual != null)
                    pendingBteManualActual = null;
            }
            // A non-null list means update actions were created, so they are announced and the
            // page is persisted.
            if (result != null)
            {
                await EventBus.Post(new UpdatesCreatedEvent(result));
                Model.DisableChangeMonitoring();
                // A Completed form stores page 0. Any other status keeps the current page; for
                // example, pausing on page 3 stores 3.
                await Model.BaseEntity.SaveFormPageAsync(dc, taskStatus == TaskStatus.Completed ? 0 : Model.PageNumber, ct);
                // The auto-save snapshot is dropped once the form is persisted through the normal
                // path.
                FormAutoSaveManager.Clear(Model);
                PersistSuggestions();
                // Recorded only on success, so Dispose reports this status through Result.
                resultTaskStatus = taskStatus;
                ForceClose = true;
            }
            // Runs whether or not the update produced data.
            await DoCloseWindow(ct);
        }
        
        /// <summary>
        /// Default only auto-saves. Overrides can call ClearFormConfirmAsync first.
        /// </summary>
        protected virtual Task ClearFormAsync(CancellationToken ct = default) => AutoSave(ct);
        
        /// <summary>
        /// Default only auto-saves. Overrides can call CopyFromPreviousConfirmAsync first.
        /// </summary>
        protected virtual Task CopyFromPreviousAsync(CancellationToken ct = default) => AutoSave(ct);
        
        /// <summary>
        /// True only when a message was shown and the user picked Clear. A null presenter result
        /// counts as cancel.
        /// </summary>
        protected async Task<bool> ClearFormConfirmAsync(CancellationToken ct = default)
        {
            var messageViewModel = await MessagePresenter.Present(AppResources.ClearForm, true, AppResources.Clear, AppResources.Cancel,
                GetViewPresenterOptions(), ct);
            return messageViewModel != null && await messageViewModel.Result;
        }

        /// <summary>
        /// Returns true without asking once the user has chosen DoNotShow. That choice is stored on
        /// the session and then treated as Copy. Any other result value throws.
        /// </summary>
        protected async Task<bool> CopyFromPreviousConfirmAsync(CancellationToken ct = default)
        {
            if (HasUserSession.ShouldHideFormDataCopyConfirmation())
                return true;

            var messageViewModel = await Navigator.Navigate<FormDataCopyMessageViewModel>(
                ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
            if (messageViewModel == null)
                return false;

            var result = await messageViewModel.Result;
            switch (result)
            {
                 case FormDataCopyOptions.Cancel:
                     return false;
                 case FormDataCopyOptions.Copy:
                     return true;
                 case FormDataCopyOptions.DoNotShow:
                     HasUserSession.SetHideFormDataCopyConfirmation(true);
                     return true;
                 default:
                     throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }
        
        /// <summary>
        /// Runs the reset inside DataActionExecutor so DoResetFormAsync gets a DbContext.
        /// </summary>
        protected async Task ResetFormAsync(CancellationToken ct = default)
        {
            await AnalyticsManager.Add(GetType(), "TaskFormViewReset", nameof(ResetFormAsync),
                AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
            
            await DataActionExecutor.Run(async (dc, ct) =>
                {
                    await DoResetFormAsync(dc, ct);
                }, ct);
        }        

        /// <summary>
        /// Resets only after the user confirms an entity-specific message. The entity cache is
        /// invalidated first so CanResetFormAsync and GetTaskAsync read fresh state. The status
        /// comes from the task's GetStatusToResetTask. If ResetFormData reports failure, nothing is
        /// saved and the view stays open. On success the page goes back to 0 and the status is
        /// recorded for Result.
        /// </summary>
        private async Task DoResetFormAsync(DbContext dc, CancellationToken ct)
        {
            if (!(await MessagePresenter.Present(await Model.BaseEntity.GetResetConfirmationMessageAsync(dc, ct), true, AppResources.Reset,
                        AppResources.Cancel, GetViewPresenterOptions(), ct) is { } messageViewModel)
                || !await messageViewModel.Result)
            {
                return;
            }

            Model.BaseEntity.InvalidateCache();
            if (!await Model.BaseEntity.CanResetFormAsync(dc, ct))
                return;

            var taskStatus = (await Model.BaseEntity.GetTaskAsync(dc, ct)).GetStatusToResetTask();

            if (!await formActionManager.ResetFormData(Model, taskStatus, ct))
                return;

            await Model.BaseEntity.SaveFormPageAsync(dc, 0, ct);
            resultTaskStatus = taskStatus;
            ForceClose = true;
            await DoCloseWindow(ct);
        }

        /// <summary>
        /// SetCanSave(false) runs before the save so the CanSave-gated commands are disabled while
        /// it is in progress. No path here sets it back to true.
        /// </summary>
        private async Task PauseFormAsync(CancellationToken ct = default)
        {
            await AnalyticsManager.Add(GetType(), "TaskFormViewPause", nameof(PauseFormAsync), AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
            SetCanSave(false);
            await DataActionExecutor.Run(async (dc, ct) => await SaveFormAsync(dc, TaskStatus.Paused, ct), ct);
        }

        private async Task ResumeFormAsync(CancellationToken ct = default)
        {
            await AnalyticsManager.Add(GetType(), "TaskFormViewResume", nameof(ResumeFormAsync), AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
            SetCanSave(false);
            await DataActionExecutor.Run(async (dc, ct) => await SaveFormAsync(dc, TaskStatus.InProgress, ct), ct);
        }
        
        /// <summary>
        /// The guard runs before SetCanSave(false), so choosing GoBack leaves the form saveable and
        /// unsaved.
        /// </summary>
        private async Task CompleteFormAsync(CancellationToken ct = default)
        {
            await AnalyticsManager.Add(GetType(), "TaskFormViewCompleteForm", nameof(CompleteFormAsync), AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
            if (!await ConfirmBteCompletionAsync(ct))
                return;
            SetCanSave(false);
            await DataActionExecutor.Run(async (dc, ct) => await SaveFormAsync(dc, TaskStatus.Completed, ct), ct);
        }

        /// <summary>
        /// Stores the guard's comment and manual actual even when the decision is GoBack. Returns
        /// false only for GoBack, so every other decision proceeds with completion.
        /// </summary>
        private async Task<bool> ConfirmBteCompletionAsync(CancellationToken ct)
        {
            var result = await bteMissingTorqueCompletionGuard.EvaluateAsync(Model.BaseEntity.EntityId, GetViewPresenterOptions(), ct);
            pendingBteManualCompletionComment = result.CompletionComment;
            pendingBteManualActual = result.ManualActual;
            return result.Decision != BteMissingTorqueDecision.GoBack;
        }

        private async Task UnableToPerformFormAsync(CancellationToken ct = default)
        {
            await AnalyticsManager.Add(GetType(), "TaskFormViewUnableToPerformForm", nameof(UnableToPerformFormAsync), AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
            SetCanSave(false);
            await DataActionExecutor.Run(async (dc, ct) => await SaveFormAsync(dc, TaskStatus.UnableToPerform, ct), ct);
        }

        /// <summary>
        /// An explicit save keeps the task InProgress.
        /// </summary>
        private async Task SaveFormAsync(CancellationToken ct = default)
        {
            await AnalyticsManager.Add(GetType(), "TaskFormViewSaveForm", nameof(SaveFormAsync), AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
            SetCanSave(false);
            await DataActionExecutor.Run(async (dc, ct) => await SaveFormAsync(dc, TaskStatus.InProgress, ct), ct);
        }

        /// <summary>
        /// Lets the user choose a status in a separate view. Passes the back stack only on Android
        /// phones. A null view or a null status means the user backed out and nothing is saved. A
        /// Completed choice goes through the same guard as CompleteFormAsync; other statuses save
        /// directly.
        /// </summary>
        private async Task ShowFormSaveAsync(CancellationToken ct = default)
        {
            await AnalyticsManager.Add(GetType(), "TaskFormViewShowFormSave", nameof(ShowFormSaveAsync), AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
            var vm = await Navigator.Navigate<FormSaveViewModel, FormSaveViewModel.Parameter>(
                new FormSaveViewModel.Parameter
                {
                    Model = Model,
                    BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
                }, GetViewPresenterOptions(), ct);
            if (vm == null)
                return;

            var status = await vm.Result;
            if (status == null)
                return;
            if (status == TaskStatus.Completed && !await ConfirmBteCompletionAsync(ct))
                return;

            SetCanSave(false);
            await DataActionExecutor.Run(async (dc, ct) => await SaveFormAsync(dc, status.Value, ct), ct);
        }
        
        private async Task ShowCasesAsync(CancellationToken ct = default)
        {
            await AnalyticsManager.Add(GetType(), "TaskFormViewShowCases", nameof(ShowCasesAsync), AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
            // Runs inside DataActionExecutor because refreshing related cases needs a DbContext.
            await DataActionExecutor.Run(async (dc, ct) => {
                await DoShowCasesAsync(dc, ct);
            }, ct);
        }
        
        /// <summary>
        /// ForceClose is set before any prompt. A read-only or unchanged form closes at once.
        /// Otherwise the user is asked: Discard, or a dismissed prompt (null), closes without
        /// saving. Save runs the InProgress save, which closes the view itself.
        /// </summary>
        private async Task CloseAsync(CancellationToken ct = default)
        {
            ForceClose = true;

            if (!IsEditable || !Model.HasChanges)
            {
                await DoCloseWindow(ct);
                return;
            }

            var messageViewModel = await MessagePresenter.Present(AppResources.ChangesWereNotSaved, true, AppResources.Discard, AppResources.Save, ct: ct);
            if (messageViewModel == null || await messageViewModel.Result)
            {
                await DoCloseWindow(ct);
                return;
            }

            await SaveFormAsync(ct);
        }

        private async Task DoShowCasesAsync(DbContext dc, CancellationToken ct = default)
        {
            // Related cases are refreshed before the cases view opens so it shows current data.
            await Model.UpdateRelatedCasesAsync(dc, ct);
            
            await Navigator.Navigate<FormCasesViewModel, FormCasesViewModel.Parameter>(
                new FormCasesViewModel.Parameter
                {
                    Model = Model,
                    ViewPresenterTag = nameof(TaskFormViewModel),
                    BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
                }, GetViewPresenterOptions(), ct);
        }

        /// <summary>
        /// Opens the data-actions view and runs the chosen overridable action. A null result does
        /// nothing, and an unknown action throws.
        /// </summary>
        private async Task ShowFormDataActionsAsync(CancellationToken ct = default)
        {
            await AnalyticsManager.Add(GetType(), "TaskFormViewShowFormDataActions", nameof(ShowFormDataActionsAsync), AnalyticsEventProperties.WithId(Model?.Id, "SyncId"));
            var vm = await Navigator.Navigate<FormDataActionsViewModel, FormDataActionsViewModel.Parameter>(
                new FormDataActionsViewModel.Parameter
                {
                    Model = Model,
                    BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
                }, GetViewPresenterOptions(), ct);
            if (vm == null)
                return;

            switch (await vm.Result)
            {
                case null:
                    break;
                case FormDataActionsViewModel.FormAction.Copy:
                    await CopyFromPreviousAsync(ct);
                    break;
                case FormDataActionsViewModel.FormAction.Clear:
                    await ClearFormAsync(ct);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Tags views with this class name and allows duplicate view models. It is shared by the
        /// form's dialogs and child views.
        /// </summary>
        private static IViewPresenterOptions GetViewPresenterOptions()
        {
            return ViewPresenterOptionsProvider.GetOptions(nameof(TaskFormViewModel), null,
                DuplicateViewModelPolicy.Allow);
        }

        /// <summary>
        /// Closes this view using the options of the request that opened it. Returns whether the
        /// navigator closed it.
        /// </summary>
        protected virtual Task<bool> CloseCurrentTaskFormAsync(CancellationToken ct = default)
        {
            return Navigator.Close(this, ViewModelRequest?.Options, ct);
        }

        /// <summary>
        /// Replays a recorded navigation by invoking the entry's action with this view's navigator.
        /// </summary>
        protected virtual Task ReplayBackStackEntryAsync(ViewModelBackStackEntry backStackEntry, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(backStackEntry);
            return backStackEntry.Action(Navigator, ct);
        }

        /// <summary>
        /// Called by the timer and by the clear and copy defaults. The first call marks the model
        /// as initialised. The model is stored only when it asks for it and the build is not an
        /// automated-testing build, and the flag is then reset so the next tick skips an unchanged
        /// model. A null Model matches neither pattern, so nothing happens.
        /// </summary>
        protected virtual async Task AutoSave(CancellationToken ct = default)
        {
            if (Model is { AutoSaveInitialized: false })
            {
                // Proper auto-save initialization on the first start.
                Model.AutoSaveInitialized = true;
            }
            
            if (!BranchBehaviors.IsAutomatedTestingBuild && Model is { ShouldAutoSave: true })
            {
                await FormAutoSaveManager.Store(Model, ct);
                Model.ShouldAutoSave = false;
            }
        }

        /// <summary>
        /// Hook called after a successful save. The default does nothing.
        /// </summary>
        protected virtual void PersistSuggestions() {}
        
        /// <summary>
        /// Reads the top back-stack entry without popping it, then closes this view. If the close
        /// fails, the replay is skipped with a warning and the view stays open. Otherwise the entry
        /// is replayed to restore the previous screen.
        /// </summary>
        private async Task CloseCurrentViewAndReplayBackStackAsync(CancellationToken ct)
        {
            var backStackEntry = BackStack.Peek();
            Logger.LogInformation(
                "Closing Android phone task form before replay. CurrentViewModelType: {CurrentViewModelType}, ReplayViewModelType: {ReplayViewModelType}",
                GetType().FullName,
                backStackEntry.Request.ViewModelType?.FullName);

            var closeSucceeded = await CloseCurrentTaskFormAsync(ct);
            Logger.LogInformation(
                "Android phone task form close completed. CurrentViewModelType: {CurrentViewModelType}, CloseSucceeded: {CloseSucceeded}",
                GetType().FullName,
                closeSucceeded);

            if (!closeSucceeded)
            {
                Logger.LogWarning(
                    "Android phone task form close failed. Replay skipped. CurrentViewModelType: {CurrentViewModelType}, ReplayViewModelType: {ReplayViewModelType}",
                    GetType().FullName,
                    backStackEntry.Request.ViewModelType?.FullName);
                return;
            }

            await ReplayBackStackEntryAsync(backStackEntry, ct);
            Logger.LogInformation(
                "Android phone task form replay completed. CurrentViewModelType: {CurrentViewModelType}, ReplayViewModelType: {ReplayViewModelType}",
                GetType().FullName,
                backStackEntry.Request.ViewModelType?.FullName);
       }
        
        /// <summary>
        /// Input for SetParameter. Model and FormManager are null-forgiven, so callers must set
        /// them.
        /// </summary>
        public sealed class Parameter : ViewModelBackStackParameter
        {
            public EntityBaseFormModel Model { get; init; } = null!;
            public FormDisplayType DisplayType { get; init; }
            public FormManager FormManager { get; init; } = null!;
        }
    }
}

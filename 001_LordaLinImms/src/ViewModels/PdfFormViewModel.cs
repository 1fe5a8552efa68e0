/*
 * Runs a PDF task form as a chain of request-and-reply steps. The view model sets a reactive flag.
 * Each flag-gated command can execute only while its flag is true. Its handler clears the flag,
 * stores the reply and raises the next flag. Saving as in progress, paused or unable to perform
 * goes: autocomplete export, persisting suggestions, XFDF export, then storing the XFDF file and
 * the base save. Completion walks FormCompletionSteps in declared order through
 * PerformCompletionNextStep, skipping steps whose conditions fail, and also ends with the XFDF
 * export and base save. Autosave requests its own XFDF export and runs the base autosave only when
 * that export reports success.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.ViewModels;

public sealed partial class PdfFormViewModel : TaskFormViewModel
{
    /// <summary>
    /// Used only by SaveFile to log hashing and rewind failures.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<PdfFormViewModel>();
    /// <summary>
    /// Hashes, stores and sizes the exported files in SaveFile; the constructor rejects null.
    /// </summary>
    private readonly IFileManager fileManager;

    /// <summary>
    /// Each flag below is a request. It gates the command of the same name through WhenAnyValue, so
    /// a reply is accepted only while its request is open. The handler that takes the reply sets
    /// the flag back to false.
    /// </summary>
    [Reactive]
    private bool shouldExportAutocompleteForInProgress;

    [Reactive]
    private bool shouldExportXfdfForInProgress;

    [Reactive]
    private bool shouldExportAutocompleteForPaused;

    [Reactive]
    private bool shouldExportXfdfForPaused;

    [Reactive]
    private bool shouldExportAutocompleteForUnableToPerform;

    [Reactive]
    private bool shouldExportXfdfForUnableToPerform;

    [Reactive]
    private bool shouldExportXfdfForCompleted;

    /// <summary>
    /// Raised only by AutoSave, and only when the model asks for an autosave and the target folder
    /// exists.
    /// </summary>
    [Reactive]
    private bool shouldExportXfdfForAutoSave;

    /// <summary>
    /// The completion flags from here down are raised one at a time by PerformCompletionNextStep.
    /// </summary>
    [Reactive]
    private bool shouldValidateForm;

    [Reactive]
    private bool shouldGetOverallResult;

    [Reactive]
    private bool shouldExportFields;

    [Reactive]
    private bool shouldExportAutocompleteForCompleted;

    [Reactive]
    private bool shouldExportPdf;

    public PdfFormViewModel(
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IEventBus eventBus,
        IFileManager fileManager,
        IViewModelNavigator navigator,
        IFormActionManager formActionManager,
        IAnalyticsManager analyticsManager,
        IFormAutoSaveManager formAutoSaveManager,
        IAutoCompleteProvider autoCompleteProvider,
        IMessagePresenter messagePresenter,
        IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard)
        : base(
            dataActionExecutor,
            hasUserSession,
            eventBus,
            formActionManager,
            navigator,
            analyticsManager,
            formAutoSaveManager,
            autoCompleteProvider,
            messagePresenter,
            bteMissingTorqueCompletionGuard)
    {
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));

        // These three failure commands have no canExecute observable, so they can run at any time
        // and need no flag.
        NotSupportedDeviceCommand = ReactiveCommand.CreateFromTask(
            NotSupportedDeviceAsync);

        XfdfImportFailedCommand = ReactiveCommand.CreateFromTask(
            XfdfImportFailedAsync);

        XfdfExportFailedCommand = ReactiveCommand.CreateFromTask(
            XfdfExportFailedAsync);

        // ObserveOn moves each change of the flag, and so of the command's availability, onto the
        // main thread scheduler.
        AutocompleteExportedForInProgressCommand = ReactiveCommand
            .Create<IDictionary<string, string>>(
                AutocompleteExportedForInProgress,
                this.WhenAnyValue(vm => vm.ShouldExportAutocompleteForInProgress).ObserveOn(RxApp.MainThreadScheduler));

        XfdfExportedForInProgressCommand = ReactiveCommand.CreateFromTask(
            XfdfExportedForInProgressAsync, this.WhenAnyValue(
                    vm => vm.ShouldExportXfdfForInProgress)
                .ObserveOn(RxApp.MainThreadScheduler));

        AutocompleteExportedForPausedCommand = ReactiveCommand
            .Create<IDictionary<string, string>>(
                AutocompleteExportedForPaused,
                this.WhenAnyValue(vm => vm.ShouldExportAutocompleteForPaused).ObserveOn(RxApp.MainThreadScheduler));

        XfdfExportedForPausedCommand = ReactiveCommand
            .CreateFromTask(XfdfExportedForPausedAsync,
                this.WhenAnyValue(vm => vm.ShouldExportXfdfForPaused).ObserveOn(RxApp.MainThreadScheduler));

        AutocompleteExportedForUnableToPerformCommand = ReactiveCommand
            .Create<IDictionary<string, string>>(
                AutocompleteExportedForUnableToPerform,
                this.WhenAnyValue(vm => vm.ShouldExportAutocompleteForUnableToPerform)
                    .ObserveOn(RxApp.MainThreadScheduler));

        XfdfExportedForUnableToPerformCommand = ReactiveCommand
            .CreateFromTask(XfdfExportedForUnableToPerformAsync,
                this.WhenAnyValue(vm => vm.ShouldExportXfdfForUnableToPerform)
                    .ObserveOn(RxApp.MainThreadScheduler));

        // The bool parameter is the validation outcome: true when the form is valid.
        FormValidatedCommand = ReactiveCommand
            .CreateFromTask<bool>(
                FormValidatedAsync,
                this.WhenAnyValue(vm => vm.ShouldValidateForm).ObserveOn(RxApp.MainThreadScheduler));

        OverallResultExtractedCommand = ReactiveCommand
            .CreateFromTask<FormResult>(
                OverallResultExtractedAsync,
                this.WhenAnyValue(vm => vm.ShouldGetOverallResult).ObserveOn(RxApp.MainThreadScheduler));

        FieldsExportedCommand = ReactiveCommand
            .Create<IDictionary<string, string>>(
            FieldsExported,
            this.WhenAnyValue(vm => vm.ShouldExportFields).ObserveOn(RxApp.MainThreadScheduler));

        AutocompleteExportedForCompletedCommand = ReactiveCommand
            .Create<IDictionary<string, string>>(
                AutocompleteExportedForCompleted,
                this.WhenAnyValue(vm => vm.ShouldExportAutocompleteForCompleted).ObserveOn(RxApp.MainThreadScheduler));

        // The bool parameter tells whether the PDF export succeeded; false skips storing the PDF
        // but continues the chain.
        PdfExportedCommand = ReactiveCommand
            .CreateFromTask<bool>(
                PdfExportedAsync,
                this.WhenAnyValue(vm => vm.ShouldExportPdf).ObserveOn(RxApp.MainThreadScheduler));

        XfdfExportedForCompletedCommand = ReactiveCommand.CreateFromTask(
            XfdfExportedForCompletedAsync,
            this.WhenAnyValue(vm => vm.ShouldExportXfdfForCompleted)
                .ObserveOn(RxApp.MainThreadScheduler));

        // The bool parameter is the export's success. On false, no base autosave is run for that
        // pass.
        XfdfExportedForAutoSaveCommand = ReactiveCommand
            .CreateFromTask<bool>(XfdfExportedForAutoSaveAsync,
                this.WhenAnyValue(vm => vm.ShouldExportXfdfForAutoSave)
                    .ObserveOn(RxApp.MainThreadScheduler));

        XfdfRestoreFailedCommand = ReactiveCommand.CreateFromTask(
            XfdfRestoreFailedAsync);
    }

    /// <summary>
    /// The delay before autosave starts is 20 seconds on Windows and 5 seconds on other platforms.
    /// </summary>
    protected override TimeSpan AutoSaveInitialBuffer =>
        TimeSpan.FromSeconds(!AppDeviceIdiom.IsWindows ? 5 : 20);

    /// <summary>
    /// A direct cast, so it throws InvalidCastException if Model is any other model type.
    /// </summary>
    public EntityPdfFormModel PdfFormModel => (EntityPdfFormModel)Model;

    /// <summary>
    /// A fixed data.xfdf inside the current user session folder; OnDeactivated removes it.
    /// </summary>
    private string XfdfLocalPath => Path.Combine(HasUserSession.UserSession.Path, "data.xfdf");

    public ReactiveCommand<Unit, Unit> NotSupportedDeviceCommand { get; }

    public ReactiveCommand<Unit, Unit> XfdfImportFailedCommand { get; }

    public ReactiveCommand<Unit, Unit> XfdfExportFailedCommand { get; }

    public ReactiveCommand<IDictionary<string, string>, Unit> AutocompleteExportedForInProgressCommand { get; }

    public ReactiveCommand<Unit, Unit> XfdfExportedForInProgressCommand { get; }

    public ReactiveCommand<IDictionary<string, string>, Unit> AutocompleteExportedForPausedCommand { get; }

    public ReactiveCommand<Unit, Unit> XfdfExportedForPausedCommand { get; }

    public ReactiveCommand<IDictionary<string, string>, Unit>
        AutocompleteExportedForUnableToPerformCommand { get; }

    public ReactiveCommand<Unit, Unit> XfdfExportedForUnableToPerformCommand { get; }

    public ReactiveCommand<bool, Unit> FormValidatedCommand { get; }

    public ReactiveCommand<FormResult, Unit> OverallResultExtractedCommand { get; }

    public ReactiveCommand<IDictionary<string, string>, Unit> FieldsExportedCommand { get; }

    public ReactiveCommand<IDictionary<string, string>, Unit> AutocompleteExportedForCompletedCommand { get; }

    public ReactiveCommand<bool, Unit> PdfExportedCommand { get; }

    public ReactiveCommand<Unit, Unit> XfdfExportedForCompletedCommand { get; }

    public ReactiveCommand<bool, Unit> XfdfExportedForAutoSaveCommand { get; }

    public ReactiveCommand<Unit, Unit> XfdfRestoreFailedCommand { get; }

    /// <summary>
    /// Any exception from the delete is swallowed so that base.OnDeactivated always runs.
    /// </summary>
    protected override void OnDeactivated()
    {
        try
        {
            File.Delete(XfdfLocalPath);
        }
        catch
        {
        }
        
        base.OnDeactivated();
    }

    /// <summary>
    /// Dirty state comes only from the model's own change tracking.
    /// </summary>
    protected override bool IsFormDirty() => Model.HasChanges;

    public override void SetParameter(TaskFormViewModel.Parameter parameter)
    {
        base.SetParameter(parameter);
    }

    /// <summary>
    /// For the non-Open statuses this method saves nothing itself and ignores dc. It only raises
    /// the first flag of a chain, and the real save happens later in SaveFormDataAsync with its own
    /// DbContext. Statuses not listed in the switch do nothing.
    /// </summary>
    protected override async Task SaveFormAsync(
        DbContext dc,
        Client.TaskStatus taskStatus,
        CancellationToken ct = new())
    {
        switch (taskStatus)
        {
            case Client.TaskStatus.Open:
                // Open resets the form at once, with no export or stored file.
                await ResetFormAsync(ct);
                break;
            case Client.TaskStatus.InProgress:
                ShouldExportAutocompleteForInProgress = true;
                break;
            case Client.TaskStatus.Paused:
                ShouldExportAutocompleteForPaused = true;
                break;
            case Client.TaskStatus.UnableToPerform:
                ShouldExportAutocompleteForUnableToPerform = true;
                break;
            case Client.TaskStatus.Completed:
                // Starting from Start makes ValidateForm the first step tried.
                PerformCompletionNextStep(FormCompletionSteps.Start);
                break;
        }
    }

    /// <summary>
    /// Returns without change if the user declines. A null model means the task is no longer
    /// available. The user is then told to refresh, and Model and the base clear are left
    /// untouched. Model is replaced before base.ClearFormAsync so the base works on the emptied
    /// model.
    /// </summary>
    protected override async Task ClearFormAsync(CancellationToken ct = new())
    {
        if (!await ClearFormConfirmAsync(ct))
        {
            return;
        }

        var newModel = await DataActionExecutor.Run(async (dc, ct2) =>
        {
            return await FormManager.GetModelWithDataRemovedAsync(dc, Model, ct2);
        }, ct);

        if (newModel == null)
        {
            await MessagePresenter.Present(AppResources.TaskIsNotAvailablePleaseRefresh,
                ct: ct, options: ViewPresenterOptionsProvider.GetOptions(nameof(TaskFormViewModel)));
            return;
        }

        Model = newModel;
        await base.ClearFormAsync(ct);
    }

    /// <summary>
    /// Mirrors ClearFormAsync: confirm, fetch a copy with the previous data in a fresh DbContext,
    /// and stop with a refresh message on null. Model is replaced before base.CopyFromPreviousAsync
    /// runs.
    /// </summary>
    protected override async Task CopyFromPreviousAsync(CancellationToken ct = new())
    {
        if (!await CopyFromPreviousConfirmAsync(ct))
        {
            return;
        }

        var newModel = await DataActionExecutor.Run(async (dc, ct2) =>
        {
            return await FormManager.GetFormModelWithDataCopiedAsync(dc, Model, ct2);
        }, ct);

        if (newModel == null)
        {
            await MessagePresenter.Present(AppResources.TaskIsNotAvailablePleaseRefresh,
                ct: ct, options: ViewPresenterOptionsProvider.GetOptions(nameof(TaskFormViewModel)));
            return;
        }

        Model = newModel;
        await base.CopyFromPreviousAsync(ct);
    }

    /// <summary>
    /// Throws if the model is not a PDF model, and does nothing in automated testing builds. The
    /// returned task completes at once; the base autosave runs later in
    /// XfdfExportedForAutoSaveAsync.
    /// </summary>
    protected override Task AutoSave(CancellationToken ct = new())
    {
        if (Model is not EntityPdfFormModel pdfFormModel)
        {
            throw new InvalidOperationException(nameof(pdfFormModel));
        }

        if (BranchBehaviors.IsAutomatedTestingBuild)
        {
            return Task.CompletedTask;
        }

        // The first call only marks the model initialized and clears ShouldAutoSave. Because the
        // check below then sees false, that first pass never requests an export.
        if (!pdfFormModel.AutoSaveInitialized)
        {
            pdfFormModel.AutoSaveInitialized = true;
            pdfFormModel.ShouldAutoSave = false;
        }

        var autoSaveXfdfPath = pdfFormModel.AutoSaveXfdfPath;

        // The old autosave file is deleted before the export is requested. The export is skipped
        // if the folder for the path cannot be ensured.
        if (pdfFormModel.ShouldAutoSave && DirectoryUtils.EnsureDirectoryExistsForFile(autoSaveXfdfPath))
        {
            autoSaveXfdfPath.SafeDelete();
            ShouldExportXfdfForAutoSave = true;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Tries the steps after the given one in enum order and stops at the first whose flag it
    /// raises. For example, called with GetOverallResult, it tries ExportFields next. If
    /// FormSaveData is null or has no field save configurations, it moves on to ExportAutocomplete,
    /// which is always raised. ExportXfdf is unconditional, so any call made before that step ends
    /// at the XFDF export and the Completed save. Called with ExportXfdf, nothing is raised.
    /// </summary>
    void PerformCompletionNextStep(FormCompletionSteps step = FormCompletionSteps.Start)
    {
        // Enum.GetValues returns the members sorted by value, which here is their declared order 0
        // to 6.
        var steps = ((FormCompletionSteps[])Enum.GetValues(typeof(FormCompletionSteps))).ToList();

        foreach (var completionSteps in steps.Skip(steps.IndexOf(step) + 1))
        {
            var isPerformingNextStep = false;

            switch (completionSteps)
            {
                case FormCompletionSteps.ValidateForm:
                    isPerformingNextStep = true;
                    ShouldValidateForm = true;
                    break;
                case FormCompletionSteps.GetOverallResult:
                    // Skipped when the form does not show a result, so Model.Result is not set by
                    // this chain.
                    if (PdfFormModel.IsFormResultVisible)
                    {
                        isPerformingNextStep = true;
                        ShouldGetOverallResult = true;
                    }

                    break;
                case FormCompletionSteps.ExportFields:
                {
                    if (PdfFormModel.FormSaveData?.FieldSaveConfigurations.Any() == true)
                    {
                        isPerformingNextStep = true;
                        ShouldExportFields = true;
                    }

                    break;
                }
                case FormCompletionSteps.ExportAutocomplete:
                    isPerformingNextStep = true;
                    ShouldExportAutocompleteForCompleted = true;
                    break;
                case FormCompletionSteps.ExportPdf:
                    // Skipped when there is no PDF save configuration, so no PDF is stored.
                    if (PdfFormModel.FormSaveData?.PdfFormSaveData is not null)
                    {
                        isPerformingNextStep = true;
                        ShouldExportPdf = true;
                    }

                    break;
                case FormCompletionSteps.ExportXfdf:
                {
                    ShouldExportXfdfForCompleted = true;
                    isPerformingNextStep = true;
                    break;
                }
            }

            if (isPerformingNextStep)
            {
                return;
            }
        }
    }

    /// <summary>
    /// All three failure handlers log analytics, close the window first and then show the message.
    /// They do not touch the save flags.
    /// </summary>
    async Task NotSupportedDeviceAsync(CancellationToken ct = new())
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewNotSupportedDevice", nameof(NotSupportedDeviceAsync));

        await DoCloseWindow(ct);
        await ShowMessageAsync(AppResources.ThisDeviceDoesNotSupportPdfForms, ct);
    }

    async Task XfdfImportFailedAsync(CancellationToken ct = new())
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewXfdfImportFailed", nameof(XfdfImportFailedAsync));

        await DoCloseWindow(ct);
        await ShowMessageAsync(AppResources.PdfFormDataFailedToLoad, ct);
    }

    async Task XfdfExportFailedAsync(CancellationToken ct = new())
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewXfdfExportFailed", nameof(XfdfExportFailedAsync));

        await DoCloseWindow(ct);
        await ShowMessageAsync(AppResources.PdfFormDataFailedToSave, ct);
    }

    Task ShowMessageAsync(string message, CancellationToken ct) =>
        Navigator.NavigateMessage(message, ct: ct);

    /// <summary>
    /// The analytics call runs fire-and-forget so the handler stays synchronous. Suggestions are
    /// stored under the "PDF_" prefix, then the XFDF export is requested.
    /// </summary>
    void AutocompleteExportedForInProgress(IDictionary<string, string> autocompleteMap)
    {
        _ = AnalyticsManager.Add(GetType(), "PdfFormViewAutocompleteExportedForInProgress", nameof(AutocompleteExportedForInProgress)).RunAndForget();

        ShouldExportAutocompleteForInProgress = false;

        AutoCompleteProvider.PersistSuggestions(autocompleteMap, "PDF_");
        ShouldExportXfdfForInProgress = true;
    }

    /// <summary>
    /// Clears the request before the save so a second reply cannot run while the save is in
    /// progress.
    /// </summary>
    async Task XfdfExportedForInProgressAsync(CancellationToken ct)
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewXfdfForInProgress", nameof(XfdfExportedForInProgressAsync));

        ShouldExportXfdfForInProgress = false;
        await SaveFormDataAsync(Client.TaskStatus.InProgress, ct);
    }

    /// <summary>
    /// Same sequence as the in-progress case, leading to a Paused save.
    /// </summary>
    void AutocompleteExportedForPaused(IDictionary<string, string> autocompleteMap)
    {
        _ = AnalyticsManager.Add(GetType(), "PdfFormViewAutocompleteExportedForPaused", nameof(AutocompleteExportedForPaused)).RunAndForget();

        ShouldExportAutocompleteForPaused = false;
        AutoCompleteProvider.PersistSuggestions(autocompleteMap, "PDF_");
        ShouldExportXfdfForPaused = true;
    }

    async Task XfdfExportedForPausedAsync(CancellationToken ct)
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewXfdfForPaused", nameof(XfdfExportedForPausedAsync));

        ShouldExportXfdfForPaused = false;
        await SaveFormDataAsync(Client.TaskStatus.Paused, ct);
    }

    /// <summary>
    /// Same sequence as the in-progress case, leading to an UnableToPerform save.
    /// </summary>
    void AutocompleteExportedForUnableToPerform(IDictionary<string, string> autocompleteMap)
    {
        _ = AnalyticsManager.Add(GetType(), "PdfFormViewAutocompleteExportedForUnableToPerform", nameof(AutocompleteExportedForUnableToPerform)).RunAndForget();

        ShouldExportAutocompleteForUnableToPerform = false;
        AutoCompleteProvider.PersistSuggestions(autocompleteMap, "PDF_");
        ShouldExportXfdfForUnableToPerform = true;
    }

    async Task XfdfExportedForUnableToPerformAsync(CancellationToken ct)
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewXfdfExportForUnableToPerform", nameof(XfdfExportedForUnableToPerformAsync));

        ShouldExportXfdfForUnableToPerform = false;
        await SaveFormDataAsync(Client.TaskStatus.UnableToPerform, ct);
    }

    /// <summary>
    /// A valid form continues the chain at once. An invalid form continues only if the model allows
    /// completion without required fields and the user confirms. If the dialog is dismissed or
    /// declined, or if continuing is not allowed, SetCanSave(true) is called and the chain stops.
    /// </summary>
    async Task FormValidatedAsync(bool isValid, CancellationToken ct)
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewFormValidated", nameof(FormValidatedAsync));

        ShouldValidateForm = false;

        if (!isValid)
        {
            if (PdfFormModel.ShouldAllowCompletionWithoutRequiredFields)
            {
                var viewModel = await MessagePresenter.Present(
                        AppResources.PleaseCompleteTheRequiredFieldsWithContinue,
                        true,
                        AppResources.Continue,
                        ct: ct);

                // A null view model means the dialog could not be shown, and it is treated as a
                // refusal.
                if (viewModel is null || !await viewModel.Result)
                {
                    SetCanSave(true);
                    return;
                }
            }
            else
            {
                await ShowMessageAsync(AppResources.PleaseCompleteTheRequiredFields, ct);
                SetCanSave(true);
                return;
            }
        }

        PerformCompletionNextStep(FormCompletionSteps.ValidateForm);
    }

    async Task OverallResultExtractedAsync(FormResult result, CancellationToken ct)
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewOverallResultExtracted", nameof(OverallResultExtractedAsync));

        ShouldGetOverallResult = false;

        // When the PDF yields no result, the user is asked to pick one. Closing the picker or
        // choosing Undefined again re-enables saving and stops the chain, and Model.Result is left
        // unchanged.
        if (result == FormResult.NotSet)
        {
            // On Android phones the current back stack is passed along; elsewhere an empty one is
            // used. DuplicateViewModelPolicy.Allow lets the picker open even if one is already
            // present.
            var viewModel =
                await Navigator.Navigate<FormResultViewModel, ViewModelBackStackParameter>(
                    new ViewModelBackStackParameter
                    {
                        BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
                    },
                    ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
                    ct);

            if (viewModel is null)
            {
                SetCanSave(true);
                return;
            }

            result = await viewModel.Result;

            if (result == FormResult.NotSet)
            {
                SetCanSave(true);
                return;
            }
        }

        // Set only here, and only with a value other than NotSet.
        Model.Result = result;

        PerformCompletionNextStep(FormCompletionSteps.GetOverallResult);
    }

    /// <summary>
    /// The view's field map replaces ExportedFormFields as a whole, then the chain continues.
    /// </summary>
    void FieldsExported(IDictionary<string, string> exportedFieldMap)
    {
        _ = AnalyticsManager.Add(GetType(), "PdfFormViewFieldsExported", nameof(FieldsExported)).RunAndForget();

        ShouldExportFields = false;

        PdfFormModel.ExportedFormFields = exportedFieldMap;

        PerformCompletionNextStep(FormCompletionSteps.ExportFields);
    }

    void AutocompleteExportedForCompleted(IDictionary<string, string> autocompleteMap)
    {
        _ = AnalyticsManager.Add(GetType(), "PdfFormViewAutocompleteExportedForCompleted", nameof(AutocompleteExportedForCompleted)).RunAndForget();

        ShouldExportAutocompleteForCompleted = false;
        AutoCompleteProvider.PersistSuggestions(autocompleteMap, "PDF_");
        PerformCompletionNextStep(FormCompletionSteps.ExportAutocomplete);
    }

    /// <summary>
    /// The file is stored only when FormSaveData exists and the export succeeded. Otherwise
    /// ExportedPdfFileMetaData keeps its earlier value, and the chain still goes on to the next
    /// step.
    /// </summary>
    async Task PdfExportedAsync(bool isSuccess, CancellationToken ct)
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewPdfExported", nameof(PdfExportedAsync));

        ShouldExportPdf = false;

        if (PdfFormModel.FormSaveData is not null && isSuccess)
        {
            PdfFormModel.ExportedPdfFileMetaData =
                await SaveFile(PdfFormModel.ExportedPdfPath, "application/pdf", "form.pdf", ct);
        }

        PerformCompletionNextStep(FormCompletionSteps.ExportPdf);
    }

    /// <summary>
    /// Last step of completion: stores the XFDF and runs the base save with Completed.
    /// </summary>
    async Task XfdfExportedForCompletedAsync(CancellationToken ct)
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewXfdfExportedForCompleted", nameof(XfdfExportedForCompletedAsync));
        ShouldExportXfdfForCompleted = false;
        await SaveFormDataAsync(Client.TaskStatus.Completed, ct);
    }

    /// <summary>
    /// No analytics here. A failed export ends the autosave pass without running the base autosave.
    /// </summary>
    async Task XfdfExportedForAutoSaveAsync(bool isSuccess, CancellationToken ct)
    {
        ShouldExportXfdfForAutoSave = false;

        if (!isSuccess)
        {
            return;
        }

        await base.AutoSave(ct);
    }

    /// <summary>
    /// Drops the model's stored autosave state before telling the user it could not be restored.
    /// </summary>
    async Task XfdfRestoreFailedAsync(CancellationToken ct = new())
    {
        await AnalyticsManager.Add(GetType(), "PdfFormViewXfdfRestoreFailed", nameof(XfdfRestoreFailedAsync));

        FormAutoSaveManager.Clear(Model);
        await ShowMessageAsync(AppResources.PdfFormAutoSaveFailedToRestore, ct);
    }

    /// <summary>
    /// The XFDF metadata is stored even when SaveFile returns null after a hash or rewind failure,
    /// and the base save still runs. That save uses a fresh DbContext from DataActionExecutor.
    /// </summary>
    async Task SaveFormDataAsync(Client.TaskStatus taskStatus, CancellationToken ct)
    {
        PdfFormModel.ExportedXfdfFileMetaData =
            await SaveFile(PdfFormModel.ExportedXfdfPath, "application/vnd.adobe.xfdf", "data.pdf", ct);

        await DataActionExecutor.Run(async (dc, ct2) => { await base.SaveFormAsync(dc, taskStatus, ct2); }, ct);
    }

    /// <summary>
    /// Reads the exported file and hashes it. The stream is rewound and stored through the file
    /// manager under that hash. If a FileMetaData row with the same digest exists, the one with the
    /// lowest Id is returned. Otherwise a new, unsaved record is built, with its size taken from
    /// the stored file. Returns null if hashing or rewinding fails.
    /// </summary>
    async Task<FileMetaData?> SaveFile(
        string filePath,
        string contentType,
        string fileName,
        CancellationToken ct)
    {
        try
        {
            // Opening fails if the file does not exist. That exception propagates after the
            // finally block has run.
            await using var stream = File.Open(filePath, FileMode.Open);
            var fileHash = fileManager.GetFileHash(stream);

            if (fileHash == null)
            {
                logger.LogWarning("Failed to compute file hash for {FilePath}", filePath);
                await ShowMessageAsync(AppResources.FailedToSave, ct);
                return null;
            }

            // Hashing reads the stream, so it is moved back to the start before storing when the
            // stream supports seeking.
            if (stream.CanSeek)
            {
                try
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception e) when (e is IOException or ObjectDisposedException)
                {
                    logger.LogWarning(e, "Failed to reset stream position for {FilePath}", filePath);
                    await ShowMessageAsync(AppResources.FailedToSave, ct);
                    return null;
                }
            }

            await fileManager.Save(FileManagerType.File, stream, fileHash, ct);

            var model = await DataActionExecutor.Run(async (dc, ct2) =>
            {
                return await dc.FindFileMetaDataByDigest(fileHash)
                    .OrderBy(it => it.Id)
                    .FirstOrDefaultAsync(ct2);
            }, ct);

            // LastModified uses local time from DateTime.Now.
            return model ?? new FileMetaData
            {
                ContentType = contentType,
                Digest = fileHash,
                LastModified = DateTime.Now,
                OriginalName = fileName,
                Size = fileManager.GetFileSize(FileManagerType.File, fileHash)
            }.SetThumbnailSupported();
        }
        finally
        {
            // The local export is removed on every path, including failures and early null
            // returns.
            File.Delete(filePath);
        }
    }

    /// <summary>
    /// The declared order is the completion order that PerformCompletionNextStep follows. Start has
    /// no step of its own and only marks the point before ValidateForm.
    /// </summary>
    enum FormCompletionSteps
    {
        Start,
        ValidateForm,
        GetOverallResult,
        ExportFields,
        ExportAutocomplete,
        ExportPdf,
        ExportXfdf,
    }
}

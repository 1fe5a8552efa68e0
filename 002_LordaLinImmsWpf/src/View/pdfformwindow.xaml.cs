/*
 * Shows a PDF form in an embedded Chromium browser inside a modal window and passes work between
 * the view model and the page. When the view model's Model is set, UpdatePdfAsync acquires a file
 * session, copies the PDF into it, patches the session's index page with the export name, author,
 * saved XFDF and preload values, and then loads a new browser. A semaphore lets only one rebuild
 * run at a time. The page replies through JSON messages: instanceLoaded creates the manager, a few
 * actions update the model, and the rest raise ActionCompleted. True view-model flags start
 * manager calls whose results go back through view-model commands, and closing cancels any rebuild
 * before the browser and session are disposed.
 */
using CefSharp;
using CefSharp.Wpf;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View
{
    /// <summary>
    /// Interaction logic for PdfFormWindow.xaml
    /// </summary>
    [WindowPresentation(WindowId = nameof(PdfFormWindow), Modal = true, OwnerId = nameof(MainWindow))]
    public sealed partial class PdfFormWindow : BaseFormWindow<PdfFormViewModel>
    {
        /// <summary>
        /// Name of the page the file session is acquired for; the browser then navigates to the
        /// session's IndexFileUrl for it.
        /// </summary>
        private const string IndexFileName = "index.html";

        /// <summary>
        /// Initial and maximum count of 1, so only one UpdatePdfAsync rebuild runs at a time. A
        /// rebuild that starts while another runs waits, then disposes the browser and session the
        /// first one created and builds its own.
        /// </summary>
        private readonly SemaphoreSlim updatePdfSemaphore = new(1, 1);
        /// <summary>
        /// Cancelled in OnClosed so that a waiting or running rebuild stops. Only UpdatePdfAsync
        /// receives its token; the export helpers run with default tokens.
        /// </summary>
        private readonly CancellationTokenSource windowLifetimeCancellationTokenSource = new();

        /// <summary>
        /// Browser for the current rebuild. It is replaced on each rebuild and set to null by
        /// CleanupWebBrowser.
        /// </summary>
        private ChromiumWebBrowser? webBrowser;
        /// <summary>
        /// Created lazily by OnInstanceLoadedAsync once the page reports it has loaded, and reset
        /// to null by CleanupWebBrowser. Every export, validate and close helper returns without
        /// effect while it is null.
        /// </summary>
        private IPdfFormManager? manager;

        /// <summary>
        /// Owns the files the current browser reads. It is set only after a rebuild succeeds, and
        /// it is disposed on the next rebuild and on close.
        /// </summary>
        private IPdfFileSession? pdfFileSession;

        /// <summary>
        /// When true, UpdateUi returns at once, so a new Model neither rebuilds the PDF nor sets
        /// the buttons through that path. The second subscription in OnViewModelChanged still
        /// updates buttons when its five values change.
        /// </summary>
        public bool IsBulk { get; set; }

        /// <summary>
        /// Raised on the WPF dispatcher for each page message whose action is not handled in the
        /// switch, and directly by InvokeCompletionAction.
        /// </summary>
        public event EventHandler<ActionEventArgs>? ActionCompleted;

        /// <summary>
        /// The actions bar's Cancel: closes as the window's own close does, reading the page's
        /// dirty state before CloseCommand runs.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public PdfFormWindow()
        {
            InitializeComponent();

            // Created after InitializeComponent; UpdateActionButtons hands it to FormActions on
            // each refresh.
            CancelCommand = ReactiveCommand.CreateFromTask(() => CloseWindow());
        }

        /// <summary>
        /// Every subscription is added to the given disposables, so replacing the view model drops
        /// the old bindings. The flag subscriptions act only when a flag becomes true. ObserveOn
        /// moves the work to the UI thread, because the browser, the manager and FormActions are
        /// used there.
        /// </summary>
        protected override void OnViewModelChanged(CompositeDisposable disposables)
        {
            base.OnViewModelChanged(disposables);

            // Rebuild the PDF whenever a model is assigned
            ViewModel?.WhenAnyValue(vm => vm.Model)
                .Where(model => model != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateUi())
                .DisposeWith(disposables);

            // A change in any of these five model values refreshes the buttons. WhenAnyValue also
            // emits the current values when it subscribes, so the buttons are set once at binding
            // even before anything changes.
            ViewModel?.WhenAnyValue(
                    vm => vm.Model.CanFormBeReset,
                    vm => vm.Model.CanFormBeUpdated,
                    vm => vm.Model.CanFormBeUnableToPerform,
                    vm => vm.Model.FormSavedUser,
                    vm => vm.Model.FormSavedDate)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateActionButtons())
                .DisposeWith(disposables);

            // Shortcuts for commands
            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportAutocompleteForInProgress)
                .Where(shouldExportAutocompleteForInProgress => shouldExportAutocompleteForInProgress)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportAutocompleteForInProgressAsync().RunAndForget())
                .DisposeWith(disposables);

            // Each XFDF export for a status writes to ExportedXfdfPath and reports success or
            // failure through separate commands.
            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportXfdfForInProgress)
                .Where(shouldExportXfdfForInProgress => shouldExportXfdfForInProgress)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportXfdfForInProgressAsync().RunAndForget())
                .DisposeWith(disposables);

            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportAutocompleteForPaused)
                .Where(shouldExportAutocompleteForPaused => shouldExportAutocompleteForPaused)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportAutocompleteForPausedAsync().RunAndForget())
                .DisposeWith(disposables);

            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportXfdfForPaused)
                .Where(shouldExportXfdfForPaused => shouldExportXfdfForPaused)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportXfdfForPausedAsync().RunAndForget())
                .DisposeWith(disposables);

            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportAutocompleteForUnableToPerform)
                .Where(shouldExportAutocompleteForUnableToPerform => shouldExportAutocompleteForUnableToPerform)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportAutocompleteForUnableToPerformAsync().RunAndForget())
                .DisposeWith(disposables);

            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportXfdfForUnableToPerform)
                .Where(shouldExportXfdfForUnableToPerform => shouldExportXfdfForUnableToPerform)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportXfdfForUnableToPerformAsync().RunAndForget())
                .DisposeWith(disposables);

            // The page's validation result is passed to FormValidatedCommand.
            ViewModel?
                .WhenAnyValue(vm => vm.ShouldValidateForm)
                .Where(shouldValidateForm => shouldValidateForm)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ValidateFormAsync().RunAndForget())
                .DisposeWith(disposables);

            ViewModel?
                .WhenAnyValue(vm => vm.ShouldGetOverallResult)
                .Where(shouldGetOverallResult => shouldGetOverallResult)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => GetOverallResultAsync().RunAndForget())
                .DisposeWith(disposables);

            // This export also needs FormSaveData on the PdfFormModel; without it the request is
            // ignored.
            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportFields)
                .Where(shouldExportFields => shouldExportFields)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportFieldsAsync().RunAndForget())
                .DisposeWith(disposables);

            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportAutocompleteForCompleted)
                .Where(shouldExportAutocompleteForCompleted => shouldExportAutocompleteForCompleted)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportAutocompleteForCompletedAsync().RunAndForget())
                .DisposeWith(disposables);

            // The PDF is exported to the PdfFormModel's ExportedPdfPath, and the result goes to
            // PdfExportedCommand.
            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportPdf)
                .Where(shouldExportPdf => shouldExportPdf)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportPdfAsync().RunAndForget())
                .DisposeWith(disposables);

            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportXfdfForCompleted)
                .Where(shouldExportXfdfForCompleted => shouldExportXfdfForCompleted)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportXfdfForCompletedAsync().RunAndForget())
                .DisposeWith(disposables);

            // The autosave export writes to AutoSaveXfdfPath and not to ExportedXfdfPath, and it
            // passes its result as the command parameter.
            ViewModel?
                .WhenAnyValue(vm => vm.ShouldExportXfdfForAutoSave)
                .Where(shouldExportXfdfForAutoSave => shouldExportXfdfForAutoSave)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ExportXfdfForAutoSaveAsync().RunAndForget())
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Lets other code raise ActionCompleted with its own arguments, in the same form as page
        /// messages that fall through the switch.
        /// </summary>
        public void InvokeCompletionAction(ActionEventArgs eventArgs)
        {
            ActionCompleted?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Action holds the page's "action" string. Data holds its "data" string when the message
        /// had one, and is null otherwise.
        /// </summary>
        public sealed class ActionEventArgs(string action, string? data = null)
        {
            public string Action { get; } = action;
            public string? Data { get; } = data;
        }

        /// <summary>
        /// Cancellation comes first, so a rebuild waiting on the semaphore or the session returns
        /// quietly instead of building a browser for a closed window. The browser is disposed
        /// before the session whose files it loaded.
        /// </summary>
        protected override void OnClosed(WindowClosedEventArgs args)
        {
            windowLifetimeCancellationTokenSource.Cancel();
            CleanupWebBrowser();
            ReleasePdfFileSession();

            base.OnClosed(args);
        }

        /// <summary>
        /// Returns early when ForceClose is set, so a close from HandlePreparationFailureAsync
        /// passes straight through. Otherwise it cancels the close only when CanClose is false. In
        /// both cases it starts CloseWindow, which records the page's dirty state and then invokes
        /// CloseCommand.
        /// </summary>
        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            if (ViewModel == null || ViewModel.ForceClose)
            {
                return;
            }

            if (!ViewModel.CanClose)
            {
                args.Cancel = true;
            }

            CloseWindow().RunAndForget();
        }

        /// <summary>
        /// Starts the PDF rebuild without waiting for it, then sets the buttons at once from the
        /// model already present.
        /// </summary>
        private void UpdateUi()
        {
            if (IsBulk)
            {
                return;
            }

            UpdatePdfAsync(windowLifetimeCancellationTokenSource.Token).RunAndForget();
            UpdateActionButtons();
        }

        /// <summary>
        /// Builds a fresh browser for the current model. On cancellation it exits silently; any
        /// other failure is reported, and the window is closed with a message.
        /// </summary>
        private async Task UpdatePdfAsync(CancellationToken ct = default)
        {
            if (ViewModel == null)
            {
                return;
            }

            try
            {
                // If the window closes while this call waits, the call returns before the
                // semaphore is acquired, so there is nothing to release.
                await updatePdfSemaphore.WaitAsync(ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return;
            }

            try
            {
                try
                {
                    var fileHandler = Imms.App.Services.GetRequiredService<IPdfFileHandler>();
                    // The previous browser and session are removed before a new session is
                    // acquired, so the old page stops reading files that are about to be released.
                    CleanupWebBrowser();
                    ReleasePdfFileSession();

                    IPdfFileSession? session = await fileHandler.AcquireSessionAsync(IndexFileName, ct);

                    try
                    {
                        // The files are written into the session before the browser is created, so
                        // the browser loads the prepared index and PDF.
                        await PrepareFilesAsync(session, ct);

                        // A close during preparation stops here, before a browser is added to a
                        // window that is going away.
                        ct.ThrowIfCancellationRequested();

                        // Create a web browser for the pdf
                        webBrowser = NutrientBrowserFactory.Create(session.IndexFileUrl);
                        // DownloadPdfWithoutPrompt will obtain a hook to download files without a prompt
                        webBrowser.DownloadHandler = new PdfDownloadHandler(Imms.App.Services.GetRequiredService<WinFileShareHelper>());
                        // When index.html sends a javascript message, call handle message.
                        webBrowser.JavascriptMessageReceived += OnBrowserJavascriptMessageReceived;
                        // Add the browser container to this window
                        this.WebBrowserContainer.Children.Add(webBrowser);

                        // Ownership passes to the field. Clearing the local keeps the finally
                        // block from disposing the session now in use. On any failure before this
                        // point, the finally block disposes it.
                        pdfFileSession = session;
                        session = null;
                    }
                    finally
                    {
                        session?.Dispose();
                    }
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // Update can be cancelled when the window closes.
                    return;
                }
                catch (Exception ex)
                {
                    // Any failure other than window-close cancellation ends the window, because
                    // the form cannot be shown.
                    ExceptionHandler.OnUnhandledException(ex);

                    await HandlePreparationFailureAsync();
                }
            }
            finally
            {
                // Runs on every path after the wait succeeds, including cancellation and failure,
                // so the next rebuild can proceed.
                updatePdfSemaphore.Release();
            }
        }

        /// <summary>
        /// Waits one second, then opens Chromium's developer tools for whatever browser exists at
        /// that moment. It does nothing if there is none, and it throws if the token is cancelled
        /// during the delay.
        /// </summary>
        private async Task ShowDevToolsAsync(CancellationToken ct)
        {
            await Task.Delay(1000, ct);
            webBrowser?.ShowDevTools();
        }

        /// <summary>
        /// The PDF is copied before the index is prepared. Both steps write through the given
        /// session.
        /// </summary>
        public async Task PrepareFilesAsync(IPdfFileSession session, CancellationToken ct)
        {
            await CopyPdfAsync(session, ct);
            await WritePreparedIndexAsync(session, ct);
        }

        private async Task CopyPdfAsync(
            IPdfFileSession session,
            CancellationToken ct)
        {
            // A blank path or a path with no file skips the copy without error, and the index is
            // still prepared.
            var path = ViewModel?.PdfFormModel.PdfPath;
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return;
            }

            await session.CopyPdfFileAsync(path, ct);
        }

        private async Task WritePreparedIndexAsync(
            IPdfFileSession session,
            CancellationToken ct)
        {
            // If the session has no index file, nothing is written, and the browser still
            // navigates to IndexFileUrl.
            if (!File.Exists(session.IndexFilePath))
            {
                return;
            }

            // Reads the session's index from disk, applies the template, and writes the result
            // back through the session.
            var index = await File.ReadAllTextAsync(session.IndexFilePath, ct);
            index = await ApplyIndexTemplateAsync(index, ct);
            await session.WriteIndexFileAsync(index, ct);
        }

        /// <summary>
        /// ForceClose is set before Close so that OnPreviewClosed returns early and does not start
        /// CloseWindow. The failure message is shown after the window has closed.
        /// </summary>
        private async Task HandlePreparationFailureAsync()
        {
            ViewModel!.ForceClose = true;
            CanClose = true;

            Close();

            await 
                Imms.App.Services
                .GetRequiredService<IViewModelNavigator>()
                .NavigateMessage(AppResources.PdfFormDataFailedToLoad);
        }

        /// <summary>
        /// Each step is a literal text replacement of a placeholder in the index; if a placeholder
        /// is absent, the text is left unchanged. Values become script literals through
        /// JavaScriptDataLiteral.FromValue. Only an EntityPdfFormModel is applied; any other model
        /// returns the index as read.
        /// </summary>
        private async Task<string> ApplyIndexTemplateAsync(string index, CancellationToken ct)
        {
            if (ViewModel == null)
            {
                return index;
            }

            var baseModel = ViewModel.Model;

            if (baseModel is EntityPdfFormModel pdfFormModel)
            {
                if (!string.IsNullOrWhiteSpace(pdfFormModel.ExportFileName))
                {
                    var exportFileName = pdfFormModel.ExportFileName;
                    // For example, "Report" becomes "Report.pdf", "Report.PDF" is kept as it is
                    // because the comparison ignores case, and "Report.txt" becomes
                    // "Report.txt.pdf".
                    if (!string.Equals(Path.GetExtension(exportFileName), ".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        exportFileName += ".pdf";
                    }

                    var exportFileNameLiteral = JavaScriptDataLiteral.FromValue(exportFileName);
                    index = index.Replace(
                        "const exportFileName = null",
                        $"const exportFileName = {exportFileNameLiteral}");
                }

                if (!string.IsNullOrWhiteSpace(pdfFormModel.AuthorName))
                {
                    var authorNameLiteral = JavaScriptDataLiteral.FromValue(pdfFormModel.AuthorName);
                    // Replaces the commented-out call with a live one, so the page sets the author
                    // name on annotations.
                    index = index.Replace(
                        "//instance.setAnnotationCreatorName('')",
                        $"instance.setAnnotationCreatorName({authorNameLiteral})");
                }

                // Saved XFDF is inlined only when the model asks for it and the file exists.
                // File.Exists returns false for a null path.
                if (pdfFormModel.ShouldLoadXfdf && File.Exists(pdfFormModel.XfdfPath))
                {
                    var xfdfContent = await File.ReadAllTextAsync(pdfFormModel.XfdfPath, ct);
                    var xfdfLiteral = JavaScriptDataLiteral.FromValue(xfdfContent);
                    index = index.Replace("//XFDF: null", $"XFDF: {xfdfLiteral}");
                }

                if (pdfFormModel.PreloadData is { } preloadData && preloadData.Any())
                {
                    var preload = new Dictionary<string, string?>();

                    // A string value is kept as it is. A DateTime becomes two-digit month/day/year
                    // text with slashes in the invariant culture. Any other type becomes null, and
                    // its key is still sent. A repeated key keeps its last value.
                    foreach (var (key, rawValue) in preloadData)
                    {
                        var stringValue = rawValue switch
                        {
                            string s => s,
                            DateTime dateTime => dateTime.ToString("MM/dd/yy", CultureInfo.InvariantCulture),
                            _ => null
                        };

                        preload[key] = stringValue;
                    }

                    if (preload.Count > 0)
                    {
                        var literal = JavaScriptDataLiteral.FromValue(preload);
                        index = index.Replace(
                            "const preloadData = null",
                            $"const preloadData = {literal}");
                    }
                }

            }

            return index;
        }

        private void CleanupWebBrowser()
        {
            var browser = webBrowser;
            // The manager is cleared even when there is no browser, because it wraps the browser
            // being removed.
            manager = null;

            if (browser == null)
            {
                return;
            }

            // Unsubscribed before Dispose so that a late message from the old page cannot reach
            // the new state.
            browser.JavascriptMessageReceived -= OnBrowserJavascriptMessageReceived;

            if (WebBrowserContainer.Children.Contains(browser))
            {
                WebBrowserContainer.Children.Remove(browser);
            }

            browser.Dispose();
            webBrowser = null;
        }

        private void ReleasePdfFileSession()
        {
            // Safe to call repeatedly, because the field is cleared after Dispose.
            pdfFileSession?.Dispose();
            pdfFileSession = null;
        }

        //MenuResetButton/MenuActionsButtons/MenuCasesButton/CopyFromPreviousFormCommand/UnableToPerformFormCommand/ResetFormCommand/ShowCasesCommand
        private void UpdateActionButtons()
        {
            // Nothing is set until a view model exists.
            if (ViewModel == null)
            {
                return;
            }

            FormActions.CancelCommand = CancelCommand;

            // ReadOnlyNoActions hides the actions and returns early, leaving every other
            // FormActions command as it was last set.
            FormActions.IsActionsVisible =
                ViewModel.DisplayType != FormDisplayType.ReadOnlyNoActions &&
                ViewModel.Model.ShowMenuActionsButton;

            if (ViewModel.DisplayType == FormDisplayType.ReadOnlyNoActions)
            {
                return;
            }
                
            // The menu reset and the status reset both use ResetFormCommand but are gated by
            // different model flags, ShowMenuResetButton and CanFormBeReset.
            FormActions.MenuResetCommand = ViewModel.Model.ShowMenuResetButton ? ViewModel.ResetFormCommand : null;
            FormActions.ShowCasesCommand = ViewModel.Model.ShowMenuCasesButton ? ViewModel.ShowCasesCommand : null;
            FormActions.CopyFromPreviousCommand = ViewModel.Model.CanCopyFromPrevious ? ViewModel.CopyFromPreviousCommand : null;
            // Clear is offered whenever the actions bar is visible, with no editability check.
            FormActions.ClearCommand = FormActions.IsActionsVisible ? ViewModel.ClearFormCommand : null;
            FormActions.UnableToPerformCommand = ViewModel.Model.CanFormBeUnableToPerform ? ViewModel.UnableToPerformFormCommand : null;
            FormActions.ResetCommand = ViewModel.Model.CanFormBeReset ? ViewModel.ResetFormCommand : null;
            FormActions.IsResetSectionVisible = FormActions.ResetCommand != null;

            // Save and the statuses in its menu are offered on an editable form only; the menu
            // also opens for the reset alone (the menu reset of a form that can no longer be
            // updated, which is therefore shown read-only).
            var isEditable = ViewModel.IsEditable;
            // && binds before ||, so Save shows when the form is editable and has
            // ShowMenuSaveButton, or when a menu reset exists. For example, a read-only form with
            // ShowMenuResetButton still shows it.
            FormActions.IsSaveVisible = isEditable && ViewModel.Model.ShowMenuSaveButton || FormActions.MenuResetCommand != null;
            FormActions.CompleteCommand = isEditable && ViewModel.Model.CanFormBeUpdated ? ViewModel.CompleteFormCommand : null;
            FormActions.IsInProgressVisible = isEditable && ViewModel.Model.CanFormBeUpdated && ViewModel.Model.CanFormBeInProgress;
            // The in-progress status saves through SaveFormCommand, and only when it is visible.
            FormActions.InProgressCommand = FormActions.IsInProgressVisible ? ViewModel.SaveFormCommand : null;
            FormActions.IsPauseVisible = isEditable && ViewModel.Model.CanFormBePaused;
            FormActions.PauseCommand = FormActions.IsPauseVisible ? ViewModel.PauseFormCommand : null;
            FormActions.IsResumeVisible = isEditable && ViewModel.Model.CanFormBeResumed;
            FormActions.ResumeCommand = FormActions.IsResumeVisible ? ViewModel.ResumeFormCommand : null;
            FormActions.IsUnableToPerformVisible = isEditable && ViewModel.Model.CanFormBeUnableToPerform;
            // UnableToPerformCommand was already set above from CanFormBeUnableToPerform alone,
            // while its visibility here also requires an editable form.
            FormActions.UnableToPerformText = AppResources.UnableToPerform;
        }

        /// <summary>
        /// Expects a JSON object with string values and an "action" key. Empty messages, a null
        /// result or a missing action are ignored. Handled work is queued to the WPF dispatcher,
        /// because it touches the view model and the browser.
        /// </summary>
        private void OnBrowserJavascriptMessageReceived(object? sender, JavascriptMessageReceivedEventArgs e)
        {
            var message = e.Message as string;
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // Deserialize JSON string to dictionary
            var jsonMessage = JsonConvert.DeserializeObject<Dictionary<string, string>>(message);
            if (jsonMessage == null)
            {
                return; // Exit if deserialization failed
            }

            // Access the "action" key from the dictionary
            if (!jsonMessage.TryGetValue("action", out string? action))
            {
                return; // Exit if "action" key is not present
            }

            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                // Throws when there is no WPF application dispatcher, because none of the actions
                // below can be queued without one.
                throw new InvalidOperationException();
            }

            // Branch on message action
            switch (action)
            {
                case "instanceLoaded":
                    _ = dispatcher.BeginInvoke(async () => await OnInstanceLoadedAsync());
                    break;
                // When the when clause fails because there is no "data", the switch falls to
                // default, so ActionCompleted is raised with "pageChanged". Data that is not an
                // integer is dropped.
                case "pageChanged" when jsonMessage.TryGetValue("data", out string? pageIndexString):
                    if (int.TryParse(pageIndexString, out int pageIndex))
                    {
                        _ = dispatcher.BeginInvoke(() => PageChanged(pageIndex));
                    }
                    break;
                case "annotationsChanged":
                    _ = dispatcher.BeginInvoke(AnnotationsChanged);
                    break;
                default:
                    // Any other action is passed to listeners with its "data" string when present,
                    // and otherwise with null Data.
                    _ = dispatcher.BeginInvoke(() => ActionCompleted?.Invoke(this, jsonMessage.TryGetValue("data", out string? data) ? new ActionEventArgs(action, data) :
                    new ActionEventArgs(action)));
                    break;
            }
        }

        /// <summary>
        /// Stores the index exactly as the page sent it. OnInstanceLoadedAsync sends it back to the
        /// page on the next load.
        /// </summary>
        private void PageChanged(int pageIndex)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.Model.PageNumber = pageIndex;
        }

        /// <summary>
        /// Only raises the model's autosave flag.
        /// </summary>
        private void AnnotationsChanged()
        {
            if (ViewModel?.Model == null)
            {
                return;
            }

            ViewModel.Model.ShouldAutoSave = true;
        }

        /// <summary>
        /// Runs on each instanceLoaded message. The ??= reuses the manager for the same browser,
        /// while CleanupWebBrowser clears it so that a new browser gets a new manager. Read-only
        /// mode is applied before the saved page number is restored.
        /// </summary>
        private async Task OnInstanceLoadedAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || webBrowser == null)
            {
                return;
            }

            // The manager gets both the browser and this window, and it is created only after the
            // page reports it has loaded.
            manager ??= new WinPdfFormManager(webBrowser, this);

            if (!ViewModel.Model.CanFormBeUpdated)
            {
                await manager.MakeReadOnly(ct);
            }

            await manager.SetPageNumber(ViewModel.Model.PageNumber, false, ct);
        }

        /// <summary>
        /// The command is read before the await, so the result goes to the view model that was
        /// current when the export started.
        /// </summary>
        private async Task ExportAutocompleteForInProgressAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            var command = ViewModel.AutocompleteExportedForInProgressCommand;
            var result = await manager.ExportAutocomplete(ct);

            command.InvokeCommand(result);
        }

        private async Task ExportXfdfForInProgressAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            // Unlike the autocomplete exports, this reads ViewModel after the await, so the
            // outcome goes to whichever view model is current then.
            var result = await manager.ExportXfdf(ViewModel.PdfFormModel.ExportedXfdfPath, ct);

            if (result)
            {
                ViewModel.XfdfExportedForInProgressCommand.InvokeCommand();
                return;
            }

            ViewModel.XfdfExportFailedCommand.InvokeCommand();
        }

        private async Task ExportAutocompleteForPausedAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            // Same pattern as the in-progress export; only the receiving command differs.
            var command = ViewModel.AutocompleteExportedForPausedCommand;
            var result = await manager.ExportAutocomplete(ct);

            command.InvokeCommand(result);
        }

        private async Task ExportXfdfForPausedAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            // The path comes from PdfFormModel, and a false result goes to the shared
            // XfdfExportFailedCommand.
            var result = await manager.ExportXfdf(ViewModel.PdfFormModel.ExportedXfdfPath, ct);

            if (result)
            {
                ViewModel.XfdfExportedForPausedCommand.InvokeCommand();
                return;
            }

            ViewModel.XfdfExportFailedCommand.InvokeCommand();
        }

        private async Task ExportAutocompleteForUnableToPerformAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            // The result is passed unchanged as the command parameter.
            var command = ViewModel.AutocompleteExportedForUnableToPerformCommand;
            var result = await manager.ExportAutocomplete(ct);

            command.InvokeCommand(result);
        }

        private async Task ExportXfdfForUnableToPerformAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            // Success and failure go to separate commands; failure uses the same command as every
            // other status.
            var result = await manager.ExportXfdf(ViewModel.PdfFormModel.ExportedXfdfPath, ct);

            if (result)
            {
                ViewModel.XfdfExportedForUnableToPerformCommand.InvokeCommand();
                return;
            }

            ViewModel.XfdfExportFailedCommand.InvokeCommand();
        }

        private async Task ValidateFormAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            // The command is taken before awaiting the page's validation.
            var command = ViewModel.FormValidatedCommand;
            var result = await manager.ValidateForm(ct);

            command.InvokeCommand(result);
        }

        private async Task GetOverallResultAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            var command = ViewModel.OverallResultExtractedCommand;
            // Asks the page for its overall result and passes it to the view model unchanged.
            var result = await manager.GetOverallResult(ct);

            command.InvokeCommand(result);
        }

        private async Task ExportFieldsAsync(CancellationToken ct = default)
        {
            // A missing view model, PdfFormModel save data or field map all produce null, and
            // nothing is sent.
            var formData = ViewModel?.PdfFormModel.FormSaveData?.GetFormFieldMap();

            if (formData == null || manager == null)
            {
                return;
            }

            // ViewModel cannot be null here, because formData was read through it just above.
            var command = ViewModel!.FieldsExportedCommand;
            var result = await manager.ExportFields(formData, ct);

            command.InvokeCommand(result);
        }

        private async Task ExportAutocompleteForCompletedAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            var command = ViewModel.AutocompleteExportedForCompletedCommand;
            // The completed-status autocomplete export follows the same pattern as the other
            // statuses.
            var result = await manager.ExportAutocomplete(ct);

            command.InvokeCommand(result);
        }

        private async Task ExportPdfAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            var command = ViewModel.PdfExportedCommand;
            // The result is passed as the command parameter whatever its value.
            var result = await manager.ExportPdf(ViewModel.PdfFormModel.ExportedPdfPath, ct);

            command.InvokeCommand(result);
        }

        private async Task ExportXfdfForCompletedAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            // A false result reports failure through the shared failure command.
            var result = await manager.ExportXfdf(ViewModel.PdfFormModel.ExportedXfdfPath, ct);

            if (result)
            {
                ViewModel.XfdfExportedForCompletedCommand.InvokeCommand();
                return;
            }

            ViewModel.XfdfExportFailedCommand.InvokeCommand();
        }

        private async Task ExportXfdfForAutoSaveAsync(CancellationToken ct = default)
        {
            if (ViewModel == null || manager == null)
            {
                return;
            }

            var command = ViewModel.XfdfExportedForAutoSaveCommand;
            // The result is passed to the command in both cases, instead of branching on success
            // as the status exports do.
            var result = await manager.ExportXfdf(ViewModel.PdfFormModel.AutoSaveXfdfPath, ct);

            command.InvokeCommand(result);
        }

        /// <summary>
        /// The dirty flag is read from the page only once a manager exists; otherwise IsFormDirty
        /// keeps its old value. CloseCommand runs after that in every case where a view model
        /// exists.
        /// </summary>
        private async Task CloseWindow(CancellationToken ct = default)
        {
            if (ViewModel != null && manager != null)
            {
                var entity = ViewModel.PdfFormModel;
                entity.IsFormDirty = await manager.IsFormDirty(ct);
            }

            ViewModel?.CloseCommand.InvokeCommand();
        }
    }
}

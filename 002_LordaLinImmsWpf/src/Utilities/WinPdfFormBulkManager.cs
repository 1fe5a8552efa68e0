/*
 * Fills and exports a PDF form without user interaction by running a hidden PDF form window on the
 * WPF UI thread. CopyData builds the model and view model, marshals the work to the dispatcher and
 * limits the whole run to CopyTimeout. CopyDataOnUiThreadAsync acquires a file session and hosts a
 * browser on the session's index URL. It waits for the viewer's "instanceLoaded" message, then
 * drives WinPdfFormManager through template import, preload, optional field and PDF export, and
 * XFDF export. Its finally block always tears down the browser, the session and the window. The
 * result is the exported fields, or null on timeout, dispatcher shutdown or failed XFDF export.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CefSharp;
using CefSharp.Wpf;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class WinPdfFormBulkManager : IPdfFormBulkManager {

    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private readonly IEventBus eventBus;
    private readonly IFileManager fileManager;
    private readonly IViewModelNavigator navigator;
    private readonly IFormActionManager formActionManager;
    private readonly IAnalyticsManager analyticsManager;
    private readonly IFormAutoSaveManager formAutoSaveManager;
    private readonly IAutoCompleteProvider autoCompleteProvider;
    private readonly IMessagePresenter messagePresenter;
    private readonly IPdfFileHandler pdfFileHandler;
    private readonly IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard;
    private readonly Microsoft.Extensions.Logging.ILogger logger;
    /// <summary>
    /// Captured once. The constructor throws when no WPF Application is running.
    /// </summary>
    private readonly System.Windows.Threading.Dispatcher dispatcher;

    /// <summary>
    /// The load timeout covers only the wait for "instanceLoaded". The copy timeout covers the
    /// whole UI-thread run, including any wait for the file handler's session gate.
    /// </summary>
    private static readonly TimeSpan PdfLoadTimeout = TimeSpan.FromSeconds(180);
    private static readonly TimeSpan CopyTimeout = TimeSpan.FromSeconds(300);

    public WinPdfFormBulkManager(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IEventBus eventBus, IFileManager fileManager, IViewModelNavigator navigator, IFormActionManager formActionManager, IAnalyticsManager analyticsManager, IFormAutoSaveManager formAutoSaveManager, IAutoCompleteProvider autoCompleteProvider, IMessagePresenter messagePresenter, IPdfFileHandler pdfFileHandler, IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard) {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.formActionManager = formActionManager ?? throw new ArgumentNullException(nameof(formActionManager));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.formAutoSaveManager = formAutoSaveManager ?? throw new ArgumentNullException(nameof(formAutoSaveManager));
        this.autoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.pdfFileHandler = pdfFileHandler ?? throw new ArgumentNullException(nameof(pdfFileHandler));
        this.bteMissingTorqueCompletionGuard = bteMissingTorqueCompletionGuard ?? throw new ArgumentNullException(nameof(bteMissingTorqueCompletionGuard));
        logger = Logging.GetLogger<WinPdfFormBulkManager>();

        dispatcher = Application.Current?.Dispatcher ?? throw new InvalidOperationException(nameof(dispatcher));

    }

    public async Task<IDictionary<string, string>?> CopyData(string pdfPath, string templateXfdfPath, string xfdfPath, IDictionary<string, object> importFormFieldMap, IDictionary<string, IList<string>>? exportFormFieldMap, string? exportPdfPath, CancellationToken ct = default) {
        ArgumentException.ThrowIfNullOrWhiteSpace(pdfPath, nameof(pdfPath));
        ArgumentException.ThrowIfNullOrWhiteSpace(templateXfdfPath, nameof(templateXfdfPath));
        ArgumentException.ThrowIfNullOrWhiteSpace(xfdfPath, nameof(xfdfPath));
        ArgumentNullException.ThrowIfNull(importFormFieldMap, nameof(importFormFieldMap));

        // Points the model at the local PDF and the template XFDF, marks both as already
        // downloaded, and carries the import map as PreloadData.
        var model = new EntityPdfFormModel {
            PdfPath = pdfPath,
            IsPdfDownloaded = true,
            XfdfPath = templateXfdfPath,
            IsXfdfDownloaded = true,
            PreloadData = importFormFieldMap
        };
        var viewModel = new PdfFormViewModel(dataActionExecutor, hasUserSession, eventBus, fileManager, navigator, formActionManager, analyticsManager, formAutoSaveManager, autoCompleteProvider, messagePresenter, bteMissingTorqueCompletionGuard) {
            Model = model,
            ForceClose = true
        };

        // Linked source, so the caller's token still cancels the run while a timeout here can
        // cancel it too.
        using var copyCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        try {
            // InvokeAsync yields an operation whose result is the async task. Unwrap makes the
            // timeout cover that task's full run, not just its start on the dispatcher.
            return await dispatcher.InvokeAsync(
                () => CopyDataOnUiThreadAsync(
                    viewModel,
                    templateXfdfPath,
                    xfdfPath,
                    importFormFieldMap,
                    exportFormFieldMap,
                    exportPdfPath,
                    copyCts.Token)).Task.Unwrap().TimeoutAfter(CopyTimeout, "copy");
        }
        catch (TimeoutException ex) {
            // Cancelling stops the UI-thread run at its next token check, so its finally block
            // tears down the browser, session and window. Only timeouts become null here; other
            // exceptions, including caller cancellation, propagate.
            copyCts.Cancel();
            logger.LogError("PDF copy timeout");
            ExceptionHandler.OnIgnoredException(ex);
            return null;
        }

    }

    /// <summary>
    ///     Owns the whole UI-thread lifetime (create → wire → show → load → manager calls → detach/dispose → close) so that
    ///     mid-flight cancellation tears down through <c>finally</c>.
    /// </summary>
    private async Task<IDictionary<string, string>?> CopyDataOnUiThreadAsync(PdfFormViewModel viewModel, string templateXfdfPath, string xfdfPath, IDictionary<string, object> importFormFieldMap, IDictionary<string, IList<string>>? exportFormFieldMap, string? exportPdfPath, CancellationToken ct) {

        var currentDispatcher = Application.Current?.Dispatcher;
        // Checked again on the UI thread, because the queued call may run after shutdown has
        // begun. In that case it returns null before any window exists.
        if (currentDispatcher is null || currentDispatcher.HasShutdownStarted || currentDispatcher.HasShutdownFinished) return null;

        var window = new PdfFormWindow {
            ViewModel = viewModel,
            IsBulk = true,
            Visibility = Visibility.Hidden
        };

        IDictionary<string, string>? exportedFormFields = null;
        // Asynchronous continuations keep TrySetResult from running the awaiting code inline
        // inside the dispatcher callback.
        var loadTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Expects a JSON object of string values with an "action" key. Empty, non-string or
        // action-less messages are ignored, and "annotationsChanged" is dropped. Any other action
        // is posted to the window through BeginInvoke with its "data" value when present, for
        // example {"action":"x","data":"y"} becomes ActionEventArgs("x", "y").
        void OnJavascriptMessageReceived(object? sender, JavascriptMessageReceivedEventArgs e) {
            if (e.Message is not string jsonMessage || string.IsNullOrEmpty(jsonMessage)) return;
            var message = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonMessage);
            if (message is null || !message.TryGetValue("action", out var action)) return;

            switch (action) {
                case "instanceLoaded":
                    _ = dispatcher.BeginInvoke(() => loadTcs.TrySetResult(true));
                    break;
                case "annotationsChanged":
                    break;
                default:
                    _ = dispatcher.BeginInvoke(() => {
                        if (message.TryGetValue("data", out var data)) {
                            window.InvokeCompletionAction(new PdfFormWindow.ActionEventArgs(action, data));
                        }
                        else {
                            window.InvokeCompletionAction(new PdfFormWindow.ActionEventArgs(action));
                        }
                    });
                    break;
            }
        }

        ChromiumWebBrowser? webBrowser = null;
        IPdfFileSession? pdfFileSession = null;
        try {
            // May wait on the file handler's single-session gate, so runs sharing one handler are
            // serialized.
            pdfFileSession = await pdfFileHandler.AcquireSessionAsync("index.html", ct);
            await window.PrepareFilesAsync(pdfFileSession, ct);

            webBrowser = NutrientBrowserFactory.Create(pdfFileSession.IndexFileUrl);
            webBrowser.JavascriptMessageReceived += OnJavascriptMessageReceived;

            window.WebBrowserContainer.Children.Add(webBrowser);

            // An owner is optional, and assignment can still throw if the candidate closed after
            // the check.
            if (TryGetValidOwnerWindow(out var ownerWindow)) {
                try {
                    window.Owner = ownerWindow;
                }
                catch (InvalidOperationException ex) {
                    logger.LogWarning(ex, "Skipping window owner assignment; owner window has already closed");
                }
            }

            try {
                // If Show fails with an owner set, the owner is cleared and Show is tried once
                // more. A second failure propagates to the finally block.
                window.Show();
            }
            catch (InvalidOperationException ex) {
                logger.LogWarning(ex, "Retrying PDF window show without an owner window");
                window.Owner = null;
                window.Show();
            }

            try {
                // WaitAsync lets cancellation end the wait. A timeout returns null and the finally
                // block still tears everything down.
                await loadTcs.Task.WaitAsync(ct).TimeoutAfter(PdfLoadTimeout, "load");
            }
            catch (TimeoutException ex) {
                logger.LogError("PDF load timeout");
                ExceptionHandler.OnIgnoredException(ex);
                return null;
            }

            var manager = new WinPdfFormManager(webBrowser, window);
            // Template import comes before preload, so the preloaded values are applied to a form
            // that already holds the template's fields.
            await manager.ImportXfdf(templateXfdfPath, ct);
            await manager.PreloadData(importFormFieldMap, ct);

            if (exportFormFieldMap is not null) {
                exportedFormFields = await manager.ExportFields(exportFormFieldMap, ct);
            }

            if (exportPdfPath is not null) {
                await manager.ExportPdf(exportPdfPath, ct);
            }

            var exportXfdfSucceeded = await manager.ExportXfdf(xfdfPath, ct);
            // A failed XFDF export discards any fields already exported, so the caller gets null.
            if (!exportXfdfSucceeded) {
                exportedFormFields = null;
            }

            return exportedFormFields;
        }
        finally {
            // Unsubscribing first stops late messages from posting actions to a window that is
            // closing. The browser is removed from the container before it is disposed. Disposing
            // the session deletes its folder and frees the handler's gate.
            if (webBrowser is not null) webBrowser.JavascriptMessageReceived -= OnJavascriptMessageReceived;
            if (webBrowser is not null && window.WebBrowserContainer.Children.Contains(webBrowser)) {
                window.WebBrowserContainer.Children.Remove(webBrowser);
            }

            webBrowser?.Dispose();
            pdfFileSession?.Dispose();

            try {
                // CanClose is set before Close.
                window.CanClose = true;
                window.Close();
            }
            catch (InvalidOperationException) {
                // Dispatcher has shutdown; nothing to close.
            }
        }

    }

    /// <summary>
    /// Picks an owner only if it is loaded, has a presentation source, has a live dispatcher and
    /// already has a native window handle. Otherwise the bulk window is shown unowned.
    /// </summary>
    private static bool TryGetValidOwnerWindow(out Window? ownerWindow) {
        ownerWindow = null;
        var app = Application.Current;
        if (app is null) return false;
        if (app.Dispatcher.HasShutdownStarted || app.Dispatcher.HasShutdownFinished) return false;

        // Owner preference: the top-most visible window first (current modal/dialog),
        // falling back to the main window.
        var candidate = app.GetActiveWindow() ?? app.MainWindow;
        if (candidate is null) return false;
        if (!candidate.IsLoaded) return false;
        if (candidate.Dispatcher.HasShutdownStarted || candidate.Dispatcher.HasShutdownFinished) return false;
        if (PresentationSource.FromVisual(candidate) is null) return false;

        var nativeHandle = new System.Windows.Interop.WindowInteropHelper(candidate).Handle;
        // A zero handle means no native window exists yet to act as owner.
        if (nativeHandle == IntPtr.Zero) return false;

        ownerWindow = candidate;
        return true;
    }
}

/*
 * Shows an image file in an embedded Chromium editor page and writes the edited result back over
 * the same file. Each non-null FilePath from the view model triggers a full rebuild: the old
 * browser and file session are disposed, then a new session is acquired, the file at FilePath is
 * copied into it, and a browser is opened on the session's IndexFileUrl. Export runs a script in
 * the page, and the page's JSON reply carries base64 PDF data. The first page of that PDF is
 * rendered to a bitmap, saved over FilePath in the format chosen from ContentType, and then
 * SaveCommand runs. A one-slot semaphore serializes rebuilds, and a window-lifetime cancellation
 * source stops them once the window closes.
 */
using System.IO;
using CefSharp;
using CefSharp.Wpf;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PdfLibCore;
using PdfLibCore.Enums;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "PhotoEditWindow", Modal = true, OwnerId = "MainWindow")]
public sealed partial class PhotoEditWindow
{
    /// <summary>
    /// Name handed to the file handler when a session is acquired; the browser then opens the
    /// session's IndexFileUrl, not this name directly.
    /// </summary>
    private const string IndexFileName = "index_image.html";
    /// <summary>
    /// Initial and maximum count of 1, so only one rebuild can tear down and recreate the browser
    /// at a time, even if FilePath changes in quick succession.
    /// </summary>
    private readonly SemaphoreSlim updatePdfSemaphore = new(1, 1);
    /// <summary>
    /// Cancelled only in OnClosed; every rebuild started from UpdateUi runs on its token.
    /// </summary>
    private readonly CancellationTokenSource windowLifetimeCancellationTokenSource = new();
    /// <summary>
    /// Set together with pdfFileSession by a successful rebuild, and null when no editor page is
    /// shown.
    /// </summary>
    private ChromiumWebBrowser? webBrowser;
    /// <summary>
    /// Owned by the window once assigned and disposed by ReleasePdfFileSession.
    /// </summary>
    private IPdfFileSession? pdfFileSession;

    public ReactiveCommand<Unit, Unit> ExportPdfCommand { get; }

    public PhotoEditWindow()
    {
        InitializeComponent();
        // ExportPdf only asks the page to export; the edited image arrives later through
        // OnBrowserJavascriptMessageReceived.
        ExportPdfCommand = ReactiveCommand.Create(ExportPdf);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        if (ViewModel is { } viewModel)
        {
            // WhenAnyValue also emits the current value, so an already-set FilePath builds the
            // editor as soon as the view model is attached.
            viewModel.WhenAnyValue(vm => vm.FilePath)
                .Where(model => model != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateUi())
                .DisposeWith(disposables);

            // Cancel closes the editor through the view model, as its title-bar close does.
            this.BindCommand(viewModel, vm => vm.CloseCommand, v => v.CancelButton)
                .DisposeWith(disposables);
        }
    }

    protected override void OnClosed(Telerik.Windows.Controls.WindowClosedEventArgs args)
    {
        // Cancel first, so a rebuild still awaiting the session or the file copy stops at its next
        // check instead of creating a browser after cleanup.
        windowLifetimeCancellationTokenSource.Cancel();
        CleanupWebBrowser();
        ReleasePdfFileSession();
        base.OnClosed(args);
    }

    [SuppressMessage("Roslynator", "RCS1046:Asynchronous method name should end with 'Async'.")]
    private void UpdateUi()
    {
        // The task is not awaited; cancellation caused by closing the window is absorbed inside
        // UpdatePdfAsync.
        UpdatePdfAsync(windowLifetimeCancellationTokenSource.Token).RunAndForget();
    }

    private async Task UpdatePdfAsync(CancellationToken ct = default)
    {
        if (ViewModel is null)
        {
            return;
        }
        ct.ThrowIfCancellationRequested();
        try
        {
            // If the token is cancelled while waiting, WaitAsync throws before the inner try, so
            // Release is reached only after a successful wait.
            await updatePdfSemaphore.WaitAsync(ct);
            try
            {
                // Checked again because the window may have closed while this call waited behind
                // another rebuild.
                ct.ThrowIfCancellationRequested();
                var fileHandler = Imms.App.Services.GetRequiredService<IPdfFileHandler>();
                // The old browser and session are released before the new session is acquired; if
                // acquiring or copying fails, the window is left with no browser.
                CleanupWebBrowser();
                ReleasePdfFileSession();
                var session = await fileHandler.AcquireSessionAsync(IndexFileName, ct);
                try
                {
                    // An empty FilePath copies nothing, but the browser is still created.
                    await PrepareFilesAsync(session, ct);
                    // Prevents a window closed during the copy from receiving a new browser.
                    ct.ThrowIfCancellationRequested();
                    webBrowser = NutrientBrowserFactory.Create(session.IndexFileUrl);
                    webBrowser.DownloadHandler = new PdfDownloadHandler(
                        Imms.App.Services.GetRequiredService<WinFileShareHelper>());
                    webBrowser.JavascriptMessageReceived += OnBrowserJavascriptMessageReceived;
                    WebBrowserContainer.Children.Add(webBrowser);
                    pdfFileSession = session;
                    // Clearing the local hands ownership to the field, so the finally block
                    // disposes the session only when an earlier step threw.
                    session = null;
                }
                finally
                {
                    session?.Dispose();
                }
            }
            finally
            {
                updatePdfSemaphore.Release();
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Window is being closed; ignore expected cancellation.
        }
    }

    private async Task PrepareFilesAsync(IPdfFileSession session, CancellationToken ct)
    {
        var path = ViewModel?.FilePath;
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        await session.CopyPdfFileAsync(path, ct);
    }

    private void ExportPdf()
    {
        // Does nothing when no browser exists; the same literal is the action the message handler
        // looks for.
        webBrowser?.ExecuteScriptAsync("window.page.exportPdf('exportPdf');");
    }

    private void OnBrowserJavascriptMessageReceived(object? sender, JavascriptMessageReceivedEventArgs e)
    {
        // The payload is read as a JSON object of string values, such as
        // {"action":"exportPdf","data":"<base64 PDF>"}, and a non-string message fails this cast.
        var message = (string)e.Message;
        if (string.IsNullOrEmpty(message))
        {
            return;
        }
        var dictData = JsonConvert.DeserializeObject<Dictionary<string, string>>(message);
        if (dictData == null || !dictData.TryGetValue("action", out var action))
        {
            return;
        }
        // The conversion touches the view model and saves a file, so it is queued on the
        // application dispatcher; with no Application this throws.
        var dispatcher = Application.Current?.Dispatcher ?? throw new InvalidOperationException();
        if (action == "exportPdf" && dictData.TryGetValue("data", out var pdfString))
        {
            // Any other action, or an exportPdf message without "data", is ignored.
            dispatcher.BeginInvoke(() => ConvertPdfToImage(pdfString));
        }
    }

    private void ConvertPdfToImage(string pdfString)
    {
        if (ViewModel is null)
        {
            return;
        }
        // An unsupported ContentType ends here, so nothing is saved and SaveCommand is not
        // invoked.
        var format = GetImageFormat();
        if (format is null)
        {
            return;
        }
        // Convert.FromBase64String throws FormatException if the data is not valid base64.
        using var document = new PdfDocument(Convert.FromBase64String(pdfString), 0, -1);
        // Only the first page is rendered; a document with no pages saves nothing.
        using var page = document.Pages.FirstOrDefault();
        if (page is null)
        {
            return;
        }
        // The page size is truncated to whole pixels, for example 595.3 by 841.9 becomes 595 by
        // 841.
        using var bitmap = new PdfiumBitmap((int)page.Width, (int)page.Height, true);
        page.Render(bitmap, PageOrientations.Normal);
        // The BMP stream lets System.Drawing load the render so it can be re-encoded in the target
        // format.
        using var stream = bitmap.AsBmpStream();
        using var image = new Bitmap(stream);
        // This overwrites the file the editor was opened on; SaveCommand runs only after the write
        // succeeds.
        image.Save(ViewModel.FilePath, format);
        ViewModel.SaveCommand.InvokeCommand();
    }

    private ImageFormat? GetImageFormat()
    {
        // The match is on exact strings, so a null view model or a type such as "image/webp"
        // yields null, which ConvertPdfToImage treats as "do not save".
        return ViewModel?.ContentType switch
        {
            "image/bmp" => System.Drawing.Imaging.ImageFormat.Bmp,
            "image/gif" => System.Drawing.Imaging.ImageFormat.Gif,
            "image/x-icon" => System.Drawing.Imaging.ImageFormat.Icon,
            "image/jpeg" => System.Drawing.Imaging.ImageFormat.Jpeg,
            "image/png" => System.Drawing.Imaging.ImageFormat.Png,
            "image/tiff" => System.Drawing.Imaging.ImageFormat.Tiff,
            "image/wmf" => System.Drawing.Imaging.ImageFormat.Wmf,
            _ => null
        };
    }

    private void CleanupWebBrowser()
    {
        if (webBrowser is null)
        {
            return;
        }
        // Unsubscribing first stops messages from a browser that is being discarded from reaching
        // the export handler.
        webBrowser.JavascriptMessageReceived -= OnBrowserJavascriptMessageReceived;
        // The field is assigned before the browser is added to the container, so it may not be a
        // child yet.
        if (WebBrowserContainer.Children.Contains(webBrowser))
        {
            WebBrowserContainer.Children.Remove(webBrowser);
        }
        webBrowser.Dispose();
        // Clearing the field makes repeated calls from OnClosed and UpdatePdfAsync no-ops.
        webBrowser = null;
    }

    private void ReleasePdfFileSession()
    {
        // The null check and reset let both closing and rebuilding call this without double
        // disposal.
        pdfFileSession?.Dispose();
        pdfFileSession = null;
    }
}

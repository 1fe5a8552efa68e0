namespace LordaLin.Imms.Wpf.View {
    [LordaLin.Imms.Wpf.Utilities.WindowPresentation(WindowId = "PdfDisplayWindow", Modal = true, OwnerId = "MainWindow")]
    public sealed partial class PdfDisplayWindow : WindowView<LordaLin.Imms.ViewModels.PdfDisplayViewModel> {
        /// <summary>
        /// The page the session serves; the browser loads it through session.IndexFileUrl.
        /// </summary>
        private const string IndexFileName = "index_image.html";
        private CefSharp.Wpf.ChromiumWebBrowser webBrowser;
        private LordaLin.Imms.Wpf.Utilities.IPdfFileSession pdfFileSession;
        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ExportPdfCommand {
            get;
        }
        /// <summary>
        /// Allows one update at a time, so two path changes in a row cannot build two browsers
        /// together.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim updatePdfSemaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Cancelled on close, which stops updates that are waiting or copying.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource windowLifetimeCancellationTokenSource = new System.Threading.CancellationTokenSource();
        public PdfDisplayWindow() {
            InitializeComponent();
            ExportPdfCommand = ReactiveUI.ReactiveCommand.Create(new System.Action(ExportPdf), (System.IObservable<bool>)null, (System.Reactive.Concurrency.IScheduler)null);
        }
        protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables) {
            base.OnViewModelChanged(disposables);
            LordaLin.Imms.ViewModels.PdfDisplayViewModel viewModel = ViewModel;
            if (viewModel == null) {
                return;
            }
            // Every non-null FilePath, including the value already set when subscribing, rebuilds
            // the browser on the main thread, because that touches WPF controls.
            System.Reactive.Disposables.DisposableMixins.DisposeWith<System.IDisposable>(System.ObservableExtensions.Subscribe<string>(System.Reactive.Linq.Observable.ObserveOn<string>(System.Reactive.Linq.Observable.Where<string>(ReactiveUI.WhenAnyMixin.WhenAnyValue<LordaLin.Imms.ViewModels.PdfDisplayViewModel, string>(viewModel, (System.Linq.Expressions.Expression<System.Func<LordaLin.Imms.ViewModels.PdfDisplayViewModel, string>>)(vm => vm.FilePath)), new System.Func<string, bool>((string model) => {
                return model != null;
            } )), ReactiveUI.RxApp.MainThreadScheduler), new System.Action<string>((string _) => {
                UpdateUi();
                return;
            } )), disposables);
        }
        protected override void OnClosed(Telerik.Windows.Controls.WindowClosedEventArgs args) {
            // Cancelling first makes an update that is still waiting stop instead of adding a
            // browser afterwards.
            windowLifetimeCancellationTokenSource.Cancel();
            CleanupWebBrowser();
            ReleasePdfFileSession();
            ViewModel?.CleanupDisplayedFile();
            base.OnClosed(args);
        }
        private void UpdateUi() {
            // Not awaited; overlapping calls are ordered by the semaphore.
            LordaLin.Imms.Utilities.TaskExtensions.RunAndForget(UpdatePdfAsync(windowLifetimeCancellationTokenSource.Token), false);
        }
        private async System.Threading.Tasks.Task UpdatePdfAsync(System.Threading.CancellationToken ct = default) {
            if (ViewModel == null) {
                return;
            }
            try
            {
                // If cancelled while waiting, this throws before the semaphore is taken, so the
                // Release below is not reached.
                await updatePdfSemaphore.WaitAsync(ct);
                try
                {
                    LordaLin.Imms.Wpf.Utilities.IPdfFileSession session = null;
                    try
                    {
                        LordaLin.Imms.Wpf.Utilities.IPdfFileHandler pdfFileHandler = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<LordaLin.Imms.Wpf.Utilities.IPdfFileHandler>(LordaLin.Imms.App.Services);
                        // The old browser and session go before a new session is taken.
                        CleanupWebBrowser();
                        ReleasePdfFileSession();
                        session = await pdfFileHandler.AcquireSessionAsync(IndexFileName, ct);
                        {
                            await PrepareFilesAsync(session, ct);
                            // Checked after the copy, so a window closed during the copy gets no
                            // browser.
                            ct.ThrowIfCancellationRequested();
                            webBrowser = LordaLin.Imms.Wpf.Utilities.NutrientBrowserFactory.Create(session.IndexFileUrl);
                            webBrowser.DownloadHandler = new LordaLin.Imms.Wpf.Utilities.PdfDownloadHandler(Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<LordaLin.Imms.Wpf.Utilities.WinFileShareHelper>(LordaLin.Imms.App.Services));
                            webBrowser.JavascriptMessageReceived += OnBrowserJavascriptMessageReceived;
                            WebBrowserContainer.Children.Add(webBrowser);
                            // The field now owns the session. Clearing the local keeps the finally
                            // block from disposing it.
                            pdfFileSession = session;
                            session = null;
                        }
                    }
                    finally
                    {
                        // Reached with a session only when setup failed or was cancelled before
                        // the handover.
                        if (session != null)
                        {
                            session.Dispose();
                        }
                    }
                }
                finally
                {
                    updatePdfSemaphore.Release();
                }
            }
            catch (System.OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return;
            }
        }
        private async System.Threading.Tasks.Task PrepareFilesAsync(LordaLin.Imms.Wpf.Utilities.IPdfFileSession session, System.Threading.CancellationToken ct) {
            string filePath = ViewModel?.FilePath;
            // Without a path no PDF is copied, but the page is still loaded.
            if (string.IsNullOrWhiteSpace(filePath)) {
                return;
            }
            await session.CopyPdfFileAsync(filePath, ct);
        }
        private void ExportPdf() {
            // The file is written when the page sends an exportPdf message; see SavePdfFile.
            TryExecuteJavaScript(webBrowser, "window.page.exportPdf('exportPdf');");
        }
        private void AddImageAnnotations() {
            System.Collections.Generic.IEnumerable<System.IO.FileInfo> annotationFiles = ViewModel?.GetAnnotationFiles(LordaLin.Imms.Utilities.AnnotationType.Image);
            if (annotationFiles == null) {
                return;
            }
            // Images are laid side by side: each one's Left is the sum of the widths before it, so
            // widths 200 and 300 give 0 and 200.
            int left = 0;
            foreach (System.IO.FileInfo item in annotationFiles) {
                string fullName = item?.FullName;
                // The first missing file ends the loop, and the files after it are not added.
                if (!System.IO.File.Exists(fullName)) {
                    break;
                }
                string arg;
                try {
                    string defaultMimeType = SixLabors.ImageSharp.Image.DetectFormat(fullName).DefaultMimeType;
                    SixLabors.ImageSharp.IImageInfo imageInfo = SixLabors.ImageSharp.Image.Identify(fullName);
                    // Bounding box and model are init-only, so both are built in their initializers.
                    LordaLin.Imms.Models.WinPSPDFKitBaseAnnotationModel.BoundingBox boundingBox = new LordaLin.Imms.Models.WinPSPDFKitBaseAnnotationModel.BoundingBox {
                        Top = string.Empty,
                        Left = left.ToString(),
                        Width = ((imageInfo != null) ? imageInfo.Width.ToString() : null) ?? "0",
                        Height = ((imageInfo != null) ? imageInfo.Height.ToString() : null) ?? "0"
                    };
                    LordaLin.Imms.Models.WinPSPDFKitImageAnnotationModel winPSPDFKitImageAnnotationModel = new LordaLin.Imms.Models.WinPSPDFKitImageAnnotationModel {
                        Base64Image = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(fullName)),
                        Description = AppResources.CustomZenviVanAnnotation,
                        ContentType = (defaultMimeType ?? "image/*"),
                        Rect = boundingBox
                    };
                    arg = Newtonsoft.Json.JsonConvert.SerializeObject(winPSPDFKitImageAnnotationModel);
                    left += ((imageInfo != null) ? imageInfo.Width : 0);
                } catch (System.Exception exception) {
                    // Any failure is logged and ends the loop; annotations already added stay.
                    LordaLin.Imms.Diagnostics.ExceptionHandler.OnIgnoredException(exception);
                    break;
                }
                // The method name is also passed as the first argument, giving
                // window.page.addImageAnnotation('addImageAnnotation', {json}).
                string script = System.FormattableString.Invariant($"'{"addImageAnnotation"}', {arg}");
                TryExecuteJavaScript(webBrowser, System.FormattableString.Invariant($"window.page.{"addImageAnnotation"}({script});"));
            }
        }
        private void AddFreeTextAnnotations((float pageWidth, float pageHeight) pageDimensions) {
            System.Collections.Generic.IEnumerable<System.IO.FileInfo> annotationFiles = ViewModel?.GetAnnotationFiles(LordaLin.Imms.Utilities.AnnotationType.TextFile);
            // A zero dimension skips all text annotations, because nothing can be laid out on the
            // page.
            if (annotationFiles == null || pageDimensions.pageWidth == 0f || pageDimensions.pageHeight == 0f) {
                return;
            }
            // Height is passed before width.
            LordaLin.Imms.Utilities.AnnotationsLayoutHelper annotationsLayoutHelper = new LordaLin.Imms.Utilities.AnnotationsLayoutHelper(pageDimensions.pageHeight, pageDimensions.pageWidth);
            foreach (System.IO.FileInfo item in annotationFiles) {
                string label = LordaLin.Imms.Utilities.FileInfoExtensions.TryReadAllText(item);
                // Blank or unread files are skipped without moving the layout point.
                if (!string.IsNullOrWhiteSpace(label)) {
                    (float x, float y) currentPoint = annotationsLayoutHelper.GetCurrentPoint();
                    string arg;
                    try {
                        LordaLin.Imms.Models.WinPSPDFKitFreeTextAnnotationModel winPSPDFKitFreeTextAnnotationModel = new LordaLin.Imms.Models.WinPSPDFKitFreeTextAnnotationModel {
                            Contents = label,
                            Rect = new LordaLin.Imms.Models.WinPSPDFKitBaseAnnotationModel.BoundingBox {
                                Top = currentPoint.y.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                Left = currentPoint.x.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                Width = 150f.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                Height = 40f.ToString(System.Globalization.CultureInfo.InvariantCulture)
                            }
                        };
                        arg = Newtonsoft.Json.JsonConvert.SerializeObject(winPSPDFKitFreeTextAnnotationModel);
                        annotationsLayoutHelper.NextPoint();
                    } catch (System.Exception exception) {
                        LordaLin.Imms.Diagnostics.ExceptionHandler.OnIgnoredException(exception);
                        break;
                    }
                    string script = System.FormattableString.Invariant($"'{"addTextAnnotation"}', {arg}");
                    TryExecuteJavaScript(webBrowser, System.FormattableString.Invariant($"window.page.{"addTextAnnotation"}({script});"));
                }
            }
        }
        /// <summary>
        /// Returns false instead of throwing when the browser is gone or its main frame cannot run
        /// scripts yet.
        /// </summary>
        private static bool TryExecuteJavaScript(CefSharp.Wpf.ChromiumWebBrowser browser, string script) {
            if (!CanExecuteJavaScript(browser)) {
                return false;
            }
            try {
                // ExecuteScriptAsync does not wait for the script's result.
                CefSharp.WebBrowserExtensions.ExecuteScriptAsync(browser, script);
                return true;
            } catch (System.Exception exception) when (IsJavaScriptDispatchUnavailableException(exception)) {
                LordaLin.Imms.Diagnostics.ExceptionHandler.OnIgnoredException(exception);
                return false;
            }
        }
        private static bool CanExecuteJavaScript(CefSharp.Wpf.ChromiumWebBrowser browser) {
            if (browser == null) {
                return false;
            }
            try {
                return !browser.IsDisposed && browser.CanExecuteJavascriptInMainFrame;
            } catch (System.Exception exception) when (IsJavaScriptDispatchUnavailableException(exception)) {
                LordaLin.Imms.Diagnostics.ExceptionHandler.OnIgnoredException(exception);
                return false;
            }
        }
        /// <summary>
        /// Only ObjectDisposedException, or CefSharp's throw from
        /// ThrowExceptionIfCanExecuteJavascriptInMainFrameFalse (matched by declaring type and
        /// method name), count as "cannot run now". Anything else propagates.
        /// </summary>
        private static bool IsJavaScriptDispatchUnavailableException(System.Exception e) {
            if (!(e is System.ObjectDisposedException)) {
                System.Reflection.MethodBase? targetSite = e.TargetSite;
                if (string.Equals(((targetSite != null) ? targetSite.DeclaringType?.FullName : null), "CefSharp.WebBrowserExtensions", System.StringComparison.Ordinal)) {
                    return string.Equals(e.TargetSite.Name, "ThrowExceptionIfCanExecuteJavascriptInMainFrameFalse", System.StringComparison.Ordinal);
                }
                return false;
            }
            return true;
        }
        private void OnBrowserJavascriptMessageReceived(object? sender, CefSharp.JavascriptMessageReceivedEventArgs e) {
            // Raised off the WPF thread, so work that touches controls is posted to the
            // dispatcher. The message is a JSON object of strings, for example
            // {"action":"instanceLoaded","data":"612,792"}.
            string message = (string)e.Message;
            if (string.IsNullOrEmpty(message)) {
                return;
            }
            System.Collections.Generic.Dictionary<string, string>? dictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(message);
            if (dictionary == null || !dictionary.TryGetValue("action", out string action)) {
                return;
            }
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null) {
                return;
            }
            // Only instanceLoaded and exportPdf are handled; every other action is ignored.
            if (!(action == "instanceLoaded")) {
                if (!(action == "exportPdf")) {
                    return;
                }
            } else {
                // The data is "width,height" in invariant culture, so "612,792" gives 612 by 792.
                // Images are always added, but text only when both numbers parse.
                if (!dictionary.TryGetValue("data", out string pageDimensions)) {
                    return;
                }
                dispatcher.BeginInvoke(new System.Action(delegate {
                    AddImageAnnotations();
                    string[] parts = pageDimensions.Split(',');
                    if (parts != null && parts.Length == 2) {
                        string widthText = parts[0];
                        string heightText = parts[1];
                        if (float.TryParse(widthText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float pageWidth) && float.TryParse(heightText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float pageHeight)) {
                            AddFreeTextAnnotations((pageWidth, pageHeight));
                        }
                    }
                }), System.Array.Empty<object?>());
                return;
            }
            // For exportPdf, the data is the exported PDF as base64.
            if (dictionary.TryGetValue("data", out string pdfString)) {
                dispatcher.BeginInvoke(new System.Action(delegate {
                    SavePdfFile(pdfString);
                }), System.Array.Empty<object?>());
            }
        }
        private void SavePdfFile(string pdfString) {
            if (ViewModel == null || string.IsNullOrWhiteSpace(pdfString)) {
                return;
            }
            byte[] pdfBytes = System.Convert.FromBase64String(pdfString);
            try {
                // The displayed file is overwritten with the export. Sharing is preferred to a
                // local save when both are allowed.
                System.IO.File.WriteAllBytes(ViewModel.FilePath, pdfBytes);
                if (ViewModel.ShouldAllowExternalSave) {
                    LordaLin.Imms.Utilities.ReactiveCommandExtensions.InvokeCommand<System.Reactive.Unit, System.Reactive.Unit>(ViewModel.ShareCommand, default(System.Reactive.Unit));
                } else if (ViewModel.ShouldAllowLocalSave) {
                    LordaLin.Imms.Utilities.ReactiveCommandExtensions.InvokeCommand<System.Reactive.Unit, System.Reactive.Unit>(ViewModel.SaveCommand, default(System.Reactive.Unit));
                }
            } catch (System.Exception exception) {
                LordaLin.Imms.Diagnostics.ExceptionHandler.OnIgnoredException(exception);
            }
        }
        private void CleanupWebBrowser() {
            if (webBrowser == null) {
                return;
            }
            // Detached before Dispose, so no message reaches this window from a browser being torn
            // down.
            webBrowser.JavascriptMessageReceived -= OnBrowserJavascriptMessageReceived;
            if (WebBrowserContainer.Children.Contains(webBrowser)) {
                WebBrowserContainer.Children.Remove(webBrowser);
            }
            webBrowser.Dispose();
            webBrowser = null;
        }
        private void ReleasePdfFileSession() {
            // Safe to call again; the field is cleared after disposal.
            pdfFileSession?.Dispose();
            pdfFileSession = null;
        }
    }
}

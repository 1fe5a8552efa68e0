/*
 * Drives a PDF form page hosted in a CefSharp browser by calling functions on window.page and
 * awaiting replies that arrive through the window's ActionCompleted event. Each call stores a
 * TaskCompletionSource under its action name in a shared dictionary, and ActionCompleted removes
 * it and completes it with the reply text. A timeout, a browser that cannot run script, or a
 * second call for an action that is still pending yields null instead. The public methods
 * interpret that text as a validation flag, a pass or fail result, field JSON, base64 PDF bytes or
 * XFDF text, and they turn parse and save failures into empty or false results.
 */
using System.Collections;
using System.Globalization;
using CefSharp;
using CefSharp.Wpf;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.View;
using Newtonsoft.Json;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Manages interactions with a PDF form in a web browser, providing functionality for form field manipulation,
/// validation, and data export.
/// </summary>
/// <remarks>This class implements the <see cref="IPdfFormManager"/> interface and provides methods for
/// interacting with PDF forms rendered in a web browser. It supports operations such as importing XFDF files,
/// validating form data, exporting form fields, and saving the form as a PDF. All methods are asynchronous and accept
/// a <see cref="CancellationToken"/> to support cancellation.  The class communicates with the web browser by executing
/// JavaScript functions and handling responses through a task-based mechanism. Ensure that the web browser is properly
/// initialized before using this class.</remarks>
public sealed class WinPdfFormManager : IPdfFormManager
{
    public static class JavaScriptBackActions
    {
        public const string InstanceLoaded = "instanceLoaded";

        public const string PageChanged = "pageChanged";

        public const string AnnotationsChanged = "annotationsChanged";

        public const string ExportPdf = "exportPdf";
    }

    public static class JavaScriptBackMessage
    {
        public const string Action = "action";

        public const string Data = "data";
    }

    /// <summary>
    /// Names of the functions invoked on window.page. Each name is also the key under which a
    /// pending reply is tracked, so a reply completes a call only when it carries the same name.
    /// </summary>
    public static class JavaScriptActions
    {
        public const string PreloadData = "preloadData";

        public const string MakeReadOnly = "makeReadOnly";

        public const string SetPage = "setPage";

        public const string ValidateForm = "validateForm";

        public const string GetOverallResult = "getOverallResult";

        public const string ExportFields = "exportFields";

        public const string ExportPdf = "exportPdf";

        public const string ExportXfdf = "exportXfdf";

        public const string AddTextAnnotation = "addTextAnnotation";
    }

    private static class JavaScriptResult
    {
        /// <summary>
        /// ValidateForm treats only this exact reply text as success; any other reply, including
        /// null, means the form is invalid.
        /// </summary>
        public const string True = "true";
    }

    /// <summary>
    /// Upper bound on how long ExecuteJavaScriptAsync waits for a reply before giving up and
    /// returning null.
    /// </summary>
    private static readonly TimeSpan JavaScriptTimeout = TimeSpan.FromSeconds(15);

    private readonly ChromiumWebBrowser webBrowser;

    /// <summary>
    /// Pending calls keyed by action name, so at most one call per action can await a reply.
    /// Entries leave either through ActionCompleted when the reply arrives or through the finally
    /// block in ExecuteJavaScriptAsync.
    /// </summary>
    private readonly Dictionary<string, TaskCompletionSource<string?>> taskCompletionSources = [];

    public WinPdfFormManager(ChromiumWebBrowser webBrowser, PdfFormWindow window)
    {
        this.webBrowser = webBrowser ?? throw new ArgumentNullException(nameof(webBrowser));
        ArgumentNullException.ThrowIfNull(window);
        // Routes every reply the window reports to ActionCompleted, which resolves the matching
        // pending call.
        window.ActionCompleted += (_, args) => ActionCompleted(args.Action, args.Data);
    }

    public Task<bool> ImportXfdf(string xfdf, CancellationToken ct = default)
    {
        return Task.FromResult(true);
    }

    public async Task PreloadData(IDictionary<string, object> formFieldMap, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(formFieldMap);
        if (!formFieldMap.Any())
        {
            return;
        }

        Dictionary<string, string?> data = [];
        foreach ((string field, object value) in formFieldMap)
        {
            // Only strings and DateTime values carry data. A DateTime becomes invariant text with
            // a two-digit month, a two-digit day and a four-digit year, and any other type,
            // including null, is sent as null for that field.
            string? valueString = value switch
            {
                string stringValue => stringValue,
                DateTime dateTimeValue => dateTimeValue.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
                _ => null
            };
            data[field] = valueString;
        }

        if (data.Count == 0)
        {
            return;
        }

        // The whole map goes to the page as a single data argument following the action name.
        await ExecuteJavaScriptAsync(JavaScriptActions.PreloadData, data, ct);
    }

    public Task MakeReadOnly(CancellationToken ct = default) =>
        ExecuteJavaScriptAsync(JavaScriptActions.MakeReadOnly, ct: ct);

    /// <summary>
    /// The page number is passed as the data argument.
    /// </summary>
    public Task SetPageNumber(int page, bool isAnimated = false, CancellationToken ct = default) =>
        ExecuteJavaScriptAsync(JavaScriptActions.SetPage, page, ct);

    public Task SaveInitialAnnotations(CancellationToken ct = default) =>
        Task.CompletedTask;

    public Task<bool> IsFormDirty(CancellationToken ct = default) =>
        Task.FromResult(true);

    public async Task<bool> ValidateForm(CancellationToken ct = default)
    {
        string? result = await ExecuteJavaScriptAsync(JavaScriptActions.ValidateForm, ct: ct);
        return result == JavaScriptResult.True;
    }

    public async Task<FormResult> GetOverallResult(CancellationToken ct = default)
    {
        string? result = await ExecuteJavaScriptAsync(JavaScriptActions.GetOverallResult, "_OverallResult_", ct);
        // Anything but exact "Pass" or "Fail", including null, maps to NotSet.
        return result switch
        {
            "Pass" => FormResult.Pass,
            "Fail" => FormResult.Fail,
            _ => FormResult.NotSet
        };
    }

    public async Task<Dictionary<string, string?>> ExportFields(
        IDictionary<string, IList<string>> formFieldMap, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(formFieldMap);
        // An empty request map returns an empty dictionary without contacting the page.
        if (!formFieldMap.Any())
        {
            return [];
        }

        // The reply should be a JSON object mapping field names to values. A null or blank reply,
        // from a timeout, a busy action or an unavailable browser, gives an empty result.
        string? json = await ExecuteJavaScriptAsync(JavaScriptActions.ExportFields, formFieldMap, ct);
        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        try
        {
            // Malformed JSON is reported and swallowed, so callers get an empty dictionary rather
            // than an exception.
            return JsonConvert.DeserializeObject<Dictionary<string, string?>>(json)!;
        }
        catch (Exception exception)
        {
            ExceptionHandler.OnIgnoredException(exception);
            return [];
        }
    }

    public Task<Dictionary<string, string>> ExportAutocomplete(CancellationToken ct = default) =>
        /* Not supported in Win. See: https://github.com/cefsharp/CefSharp/issues/3978. */
        Task.FromResult<Dictionary<string, string>>([]);

    public async Task<bool> ExportPdf(string path, CancellationToken ct = default)
    {
        // The page replies with the PDF as base64 text, which SavePdfAsync decodes before writing
        // the bytes.
        string? result = await ExecuteJavaScriptAsync(JavaScriptActions.ExportPdf, ct: ct);
        if (string.IsNullOrWhiteSpace(result))
        {
            return false;
        }

        return await SavePdfAsync(path, result, ct);
    }

    public async Task<bool> ExportXfdf(string path, CancellationToken ct = default)
    {
        // The XFDF reply is text and goes to XfdfFileWriter unchanged.
        string? result = await ExecuteJavaScriptAsync(JavaScriptActions.ExportXfdf, ct: ct);
        if (string.IsNullOrWhiteSpace(result))
        {
            return false;
        }

        return await SaveXfdfAsync(path, result, ct);
    }

    public void RestoreAnnotations(IEnumerable annotations)
    {
    }
    public void RestoreFormFields(IEnumerable formFields)
    {
    }

    /// <summary>
    /// Sends one action to window.page and waits for its reply. The action name is always the first
    /// argument and the data, when present, the second, each formatted by JavaScriptDataLiteral.
    /// For example, SetPageNumber(3) calls window.page.setPage with the literal of "setPage" and
    /// then the literal of 3. The method returns the reply text, or null when the action is already
    /// pending, the browser cannot run script, dispatch fails or the timeout passes.
    /// </summary>
    private async Task<string?> ExecuteJavaScriptAsync(
        string action,
        object? data = null,
        CancellationToken ct = default)
    {
        // A second call for an action that is still awaiting a reply returns null at once instead
        // of replacing the first call's completion source.
        if (taskCompletionSources.TryGetValue(action, out TaskCompletionSource<string?>? existingTcs) && existingTcs != null)
        {
            return null;
        }

        if (!CanExecuteJavaScript())
        {
            return null;
        }

        // RunContinuationsAsynchronously stops the awaiting code from running inline inside the
        // event handler that calls TrySetResult.
        TaskCompletionSource<string?> tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
        // The source is registered before the script runs, so even an immediate reply finds it.
        taskCompletionSources[action] = tcs;
        string actionLiteral = data == null
            ? JavaScriptDataLiteral.FromValue(action)
            : $"{JavaScriptDataLiteral.FromValue(action)}, {JavaScriptDataLiteral.FromValue(data)}";
        try
        {
            // The script's own task is discarded; the result arrives only through ActionCompleted.
            _ = webBrowser.ExecuteScriptAsync($"window.page.{action}({actionLiteral});");
            return await tcs.Task.TimeoutAfter(JavaScriptTimeout, action);
        }
        catch (Exception exception) when (IsJavaScriptDispatchUnavailableException(exception))
        {
            ExceptionHandler.OnIgnoredException(exception);
            return null;
        }
        catch (TimeoutException exception)
        {
            ExceptionHandler.OnIgnoredException(exception);
            return null;
        }
        finally
        {
            // Cleanup runs on every exit path, but it removes the entry only if the entry is still
            // this call's source.
            RemoveTaskCompletionSource(action, tcs);
        }
    }

    /// <summary>
    /// Returns false when the browser is disposed or its main frame cannot run JavaScript. It also
    /// returns false when the check itself throws one of the dispatch exceptions.
    /// </summary>
    private bool CanExecuteJavaScript()
    {
        try
        {
            return !webBrowser.IsDisposed && webBrowser.CanExecuteJavascriptInMainFrame;
        }
        catch (Exception exception) when (IsJavaScriptDispatchUnavailableException(exception))
        {
            ExceptionHandler.OnIgnoredException(exception);
            return false;
        }
    }

    /// <summary>
    /// Recognizes exceptions meaning the browser cannot take script: any ObjectDisposedException,
    /// or one thrown by CefSharp's main-frame JavaScript check, matched by the declaring type and
    /// method name of the throwing site.
    /// </summary>
    private static bool IsJavaScriptDispatchUnavailableException(Exception exception)
    {
        if (exception is ObjectDisposedException)
        {
            return true;
        }

        return
            string.Equals(
                exception.TargetSite?.DeclaringType?.FullName,
                "CefSharp.WebBrowserExtensions",
                StringComparison.Ordinal)
            && string.Equals(
                exception.TargetSite.Name,
                "ThrowExceptionIfCanExecuteJavascriptInMainFrameFalse",
                StringComparison.Ordinal);
    }

    /// <summary>
    /// Removes the entry only when it is the same instance, so cleanup for one call cannot delete a
    /// newer call's source registered under the same action.
    /// </summary>
    private void RemoveTaskCompletionSource(string action, TaskCompletionSource<string?> tcs)
    {
        if (!taskCompletionSources.TryGetValue(action, out TaskCompletionSource<string?>? currentTcs)
            || !ReferenceEquals(currentTcs, tcs))
        {
            return;
        }

        taskCompletionSources.Remove(action);
    }

    private void ActionCompleted(string? action, string? data)
    {
        // Replies with no action name, or for an action with nothing pending because it already
        // timed out or was never sent, are dropped.
        if (action == null || !taskCompletionSources.Remove(action, out TaskCompletionSource<string?>? tcs))
        {
            return;
        }
        // TrySetResult does not throw if the source is already completed.
        tcs.TrySetResult(data);
    }

    private static async Task<bool> SaveXfdfAsync(string path, string xfdf, CancellationToken ct)
    {
        try
        {
            await XfdfFileWriter.WriteAsync(path, xfdf, ct);
            return true;
        }
        catch (Exception exception)
        {
            ExceptionHandler.OnIgnoredException(exception);
            return false;
        }
    }

    private static async Task<bool> SavePdfAsync(string path, string pdf, CancellationToken ct)
    {
        try
        {
            // Invalid base64 throws here and, like any write failure, is caught and turned into
            // false.
            await File.WriteAllBytesAsync(path, Convert.FromBase64String(pdf), ct);
            return true;
        }
        catch (Exception exception)
        {
            ExceptionHandler.OnIgnoredException(exception);
            return false;
        }
    }
}

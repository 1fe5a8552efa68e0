/*
 * Creates a fresh directory for each export under the user session's export folder, after pruning
 * subdirectories there older than one day, then loads the instance FOUO setting onto the model and
 * builds a file name template from it. The directory and name are published through an async-local
 * context, so the derived GenerateExportFile can read FilePath only while it runs. Cancellation,
 * direct or wrapped as an exception's cause, deletes the new directory and rethrows the
 * OperationCanceledException. Any other failure is reported to ExceptionHandler, deletes the
 * directory and returns ExportResult.Failure.
 */
using System.Text;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Provides a base implementation that writes an export file and returns
/// information about the generated file.
/// </summary>
public abstract class BaseExportWriter : IExportWriter
{
    private const string ExportWriterPath = "ExportWriter";
    private static readonly TimeSpan ExportDirectoryRetention = TimeSpan.FromDays(1);
    /// <summary>
    /// AsyncLocal gives each asynchronous flow its own context, so concurrent WriteAsync calls on
    /// one instance do not see each other's paths.
    /// </summary>
    private readonly AsyncLocal<ExportWriteContext> currentExportContext = new();
    protected readonly IHasUserSession HasUserSession;
    protected readonly IDataActionExecutor DataActionExecutor;

    private sealed record ExportWriteContext(string ExportDirectory, string FileName)
    {
        public string FilePath => Path.Combine(ExportDirectory, FileName);
    }

    /// <param name="hasUserSession">Provides access to the current user path.</param>
    /// <param name="dataActionExecutor">Executes cancellation-aware data actions.</param>
    protected BaseExportWriter(IHasUserSession hasUserSession, IDataActionExecutor dataActionExecutor)
    {
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    }

    /// <inheritdoc />
    ///
    /// <remarks>
    /// Derived classes retrieve this path with <see cref="FilePath" /> while
    /// generating the file.
    /// </remarks>
    public async Task<ExportResult> WriteAsync(BaseExportModel exportModel, ExportConfiguration exportConfig, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(exportModel);
        ArgumentNullException.ThrowIfNull(exportConfig);

        var result = new ExportResult();
        // Starts empty so the catch blocks can tell whether a directory path was assigned before
        // the failure and only then try to delete it.
        string exportDirectory = string.Empty;
        ExportWriteContext context;

        try
        {
            DeleteStaleExportDirectories();
            // The "N" format yields 32 hex digits without hyphens, giving each call its own
            // subdirectory.
            exportDirectory = Path.Combine(ExportRootDirectory, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(exportDirectory);
            // Must run before GenerateFileName, which reads FouoSetting from the model.
            exportModel.FouoSetting = await GenerateCuiMarkup(ct);
            context = new ExportWriteContext(exportDirectory, GenerateFileName(exportModel));
            result.FileName = context.FileName;
        }
        catch (OperationCanceledException)
        {
            if (!string.IsNullOrEmpty(exportDirectory))
            {
                DeleteExportDirectory(exportDirectory);
            }

            throw;
        }
        catch (Exception ex) when (ex.GetExceptionCause() is OperationCanceledException operationCanceled)
        {
            if (!string.IsNullOrEmpty(exportDirectory))
            {
                DeleteExportDirectory(exportDirectory);
            }

            // Capture(...).Throw() keeps the inner exception's original stack trace; the throw
            // after it is never reached.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(operationCanceled).Throw();
            throw;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            if (!string.IsNullOrEmpty(exportDirectory))
            {
                DeleteExportDirectory(exportDirectory);
            }

            return ExportResult.Failure;
        }

        // The previous value is kept and restored in finally, so an enclosing WriteAsync in the
        // same flow gets its own context back.
        var previousContext = currentExportContext.Value;
        currentExportContext.Value = context;

        try
        {
            await GenerateExportFile(exportModel, result, ct);
        }
        catch (OperationCanceledException)
        {
            DeleteExportDirectory(context.ExportDirectory);
            throw;
        }
        catch (Exception ex) when (ex.GetExceptionCause() is OperationCanceledException operationCanceled)
        {
            DeleteExportDirectory(context.ExportDirectory);
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(operationCanceled).Throw();
            throw;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            DeleteExportDirectory(context.ExportDirectory);
            return ExportResult.Failure;
        }
        finally
        {
            currentExportContext.Value = previousContext;
        }

        // A message set by the derived class means no file path is reported, even though the file
        // may exist.
        if (string.IsNullOrWhiteSpace(result.Message))
        {
            result.FilePath = context.FilePath;
        }

        return result;
    }

    /// <summary>
    /// Valid only inside GenerateExportFile during WriteAsync; anywhere else the context is null
    /// and this throws.
    /// </summary>
    protected string FilePath => currentExportContext.Value?.FilePath
        ?? throw new InvalidOperationException($"{nameof(FilePath)} is only available during {nameof(WriteAsync)}.");

    private string ExportRootDirectory => Path.Combine(HasUserSession.UserSession.Path, ExportWriterPath);

    /// <summary>
    /// Generates export data and writes it to the export file.
    /// </summary>
    ///
    /// <param name="exportModel">Data and metadata used to generate the export.</param>
    /// <param name="exportResult">Result object to populate if additional success
    /// information is available. When a message is set here, the generated export
    /// file path is not assigned.</param>
    /// <param name="ct">Cancellation token used by long-running work.</param>
    protected abstract Task GenerateExportFile(BaseExportModel exportModel, ExportResult exportResult, CancellationToken ct);

    /// <summary>
    /// Generates an export file name that matches the designated FOUO markup.
    /// </summary>
    ///
    /// <remarks>
    /// When no designated CUI/FOUO markup is enabled, the result is the format
    /// string <c>{0}</c>.
    /// Empty customized FOUO text resolves to <c>{0}</c> as well.
    /// </remarks>
    protected virtual string GenerateFileName(BaseExportModel exportModel)
    {
        var fouoSetting = exportModel.FouoSetting;

        // Returns the bare "{0}" template when there is no setting, its text is blank, or neither
        // affix is enabled.
        if (string.IsNullOrWhiteSpace(fouoSetting?.Text) || (!fouoSetting.AppendFilenamePrefix && !fouoSetting.AppendFilenameSuffix))
        {
            return "{0}";
        }

        StringBuilder fileNameTemplate = new StringBuilder();

        if (fouoSetting.AppendFilenamePrefix)
        {
            // With Text "CUI" and only the prefix enabled the template is "CUI_{0}"; with both
            // enabled it is "CUI_{0}_CUI".
            fileNameTemplate.Append($"{fouoSetting.Text}_");
        }

        fileNameTemplate.Append("{0}");

        if (fouoSetting.AppendFilenameSuffix)
        {
            fileNameTemplate.Append($"_{fouoSetting.Text}");
        }

        return fileNameTemplate.ToString();
    }

    private async Task<Data.Entities.FouoSetting?> GenerateCuiMarkup(CancellationToken ct)
    {
        var instanceSetting = await DataActionExecutor.Run(
            InstanceSettingQueries.GetInstanceSettingAsync,
            ct);

        var fouoSetting = instanceSetting?.FouoSetting;

        // Yields the setting only when Enabled is true; a missing instance setting, a missing FOUO
        // setting or a disabled one all give null.
        return fouoSetting?.Enabled == true
            ? instanceSetting!.FouoSetting
            : null;
    }

    private void DeleteStaleExportDirectories()
    {
        try
        {
            // A missing root just means no export has created it yet, so there is nothing to
            // prune.
            if (!Directory.Exists(ExportRootDirectory))
            {
                return;
            }

            // With a one-day retention, any directory last written more than 24 hours before now
            // is deleted.
            var cutoffUtc = DateTime.UtcNow - ExportDirectoryRetention;

            foreach (var exportDirectory in Directory.EnumerateDirectories(ExportRootDirectory))
            {
                // Each directory has its own catch so one that is locked or already gone does not
                // stop the rest from being pruned.
                try
                {
                    if (Directory.GetLastWriteTimeUtc(exportDirectory) < cutoffUtc)
                    {
                        Directory.Delete(exportDirectory, recursive: true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.OnIgnoredException(ex);
                }
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    /// <summary>
    /// Cleanup is best effort: errors are reported rather than thrown, so they never replace the
    /// original failure or cancellation.
    /// </summary>
    private static void DeleteExportDirectory(string exportDirectory)
    {
        try
        {
            if (Directory.Exists(exportDirectory))
            {
                Directory.Delete(exportDirectory, recursive: true);
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }
}

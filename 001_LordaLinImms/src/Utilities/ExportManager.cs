using LordaLin.Imms.Data;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Exports the rows of the list that the configuration names: the list builds its export model
/// inside a data action, and the writer that matches the configuration (CSV, CSV with custom
/// fields, PDF) writes the file.
/// </summary>
public sealed class ExportManager : IExportManager
{
    private readonly IHasUserSession hasUserSession;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IFileManager fileManager;

    public ExportManager(IHasUserSession hasUserSession, IDataActionExecutor dataActionExecutor, IFileManager fileManager)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    }

    public async Task<ExportResult> ExportAsync(ExportConfiguration configuration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var viewModel = configuration.ViewModel
            ?? throw new InvalidOperationException("The export configuration names no list to export.");
        var writer = CreateWriter(configuration);

        var exportModel = await dataActionExecutor.Run((dc, token) => viewModel.DoExportItemsAsync(dc, configuration, token), ct);

        try
        {
            return await writer.WriteAsync(exportModel, configuration, ct);
        }
        finally
        {
            // A PDF model holds the drawing image; it is freed once the file is written.
            (exportModel as IDisposable)?.Dispose();
        }
    }

    private IExportWriter CreateWriter(ExportConfiguration configuration) => configuration switch
    {
        CsvExportConfiguration { IncludeCustomFields: true } => new CustomFieldsCsvExportWriter(hasUserSession, fileManager, dataActionExecutor),
        CsvExportConfiguration => new CsvExportWriter(hasUserSession, dataActionExecutor),
        PdfExportConfiguration => new PdfExportWriter(hasUserSession, dataActionExecutor),
        _ => throw new NotSupportedException(configuration.GetType().Name),
    };
}

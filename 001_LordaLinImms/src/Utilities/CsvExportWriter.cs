/*
 * Writes a CSV export. GenerateExportFile requires a CsvExportModel and returns early with an
 * empty-export message when there are no items. Otherwise it writes a header block (timestamp,
 * user name if any, optional FOUO text, blank line) straight through the StreamWriter, and then
 * CsvHelper writes the rows under the first item's class map. GenerateFileName fills the base file
 * name pattern with the title or a default name plus a local timestamp.
 */
using CsvHelper;
using CsvHelper.Configuration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public class CsvExportWriter : BaseExportWriter
{
    public CsvExportWriter(IHasUserSession hasUserSession, IDataActionExecutor dataActionExecutor) : base(hasUserSession, dataActionExecutor)
    {
    }

    protected override async Task GenerateExportFile(BaseExportModel exportModel, ExportResult exportResult, CancellationToken ct)
    {
        var csvExportModel = exportModel as CsvExportModel;

        if (csvExportModel == null)
        {
            throw new InvalidOperationException(nameof(exportModel));
        }

        // With no items the method returns before the stream is opened, so no file content is
        // written and the result only carries the ExportEmpty message.
        if (csvExportModel.Items.Count == 0)
        {
            exportResult.Message = AppResources.ExportEmpty;
            return;
        }

        // The Escape injection option makes CsvHelper escape field values that a spreadsheet could
        // read as formulas.
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            InjectionOptions = InjectionOptions.Escape
        };

        await using var writer = new StreamWriter(FilePath);
        await using var csv = new CsvWriter(writer, config);

        // The header lines go directly to the StreamWriter rather than through CsvWriter, so they
        // are not quoted or split into fields.
        await writer.WriteLineAsync(DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"));

        var userName = HasUserSession?.UserSession?.UserName;
        if (!string.IsNullOrWhiteSpace(userName))
        {
            await writer.WriteLineAsync(userName);
        }

        // The FOUO text is written only when PrintBeforeAfterDataRows is set and Text is not null;
        // the same test guards the copy after the rows.
        if(exportModel.FouoSetting is { } fouo && fouo.PrintBeforeAfterDataRows && fouo.Text != null)
        {
            await writer.WriteLineAsync(exportModel.FouoSetting.Text);
        }

        await writer.WriteLineAsync(); // Empty line

        // The class map is taken from the first item only. Because an empty list has already
        // returned, the throw covers a null first item or a null class map.
        var classMap = csvExportModel.Items.FirstOrDefault()?.ClassMap() ?? throw new Exception("null class map type");
	
        csv.Context.RegisterClassMap(classMap);
        await WriteRecordsAsync(csv, csvExportModel.Items, ct);

        if (exportModel.FouoSetting is { } fouo2 && fouo2.PrintBeforeAfterDataRows && fouo2.Text != null)
        {
            // CsvWriter buffers its output, so it is flushed first; otherwise the trailing text
            // could land in the file before the last rows.
            await csv.FlushAsync();
            await writer.WriteLineAsync(); // Empty line
            await writer.WriteLineAsync(exportModel.FouoSetting.Text);
        }

        await writer.FlushAsync(ct);
    }

    protected virtual Task WriteRecordsAsync(IWriter writer, ICollection<BaseExportableItemModel> items, CancellationToken ct)
    {
        // Written as untyped records, so each row takes its own type's registered class map.
        return writer.WriteRecordsAsync((System.Collections.IEnumerable)items, ct);
    }

    protected override string GenerateFileName(BaseExportModel exportModel)
    {
        var listName = !string.IsNullOrWhiteSpace(exportModel.Title) ? exportModel.Title : AppResources.ExportedList;

        // The base name acts as a format string whose {0} receives the list name, an underscore
        // and the local time as MM-dd-yyyy_hh-mm-tt. The result is then sanitized and given a .csv
        // extension.
        var fileName = string.Format(base.GenerateFileName(exportModel), $"{listName}_{DateTime.Now:MM-dd-yyyy_hh-mm-tt}");

        return $"{FileNameValidator.GetSafeFilename(fileName)}.csv";
    }
}

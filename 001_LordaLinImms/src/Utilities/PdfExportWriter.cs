/*
 * Produces a PDF export by building a DrawingExport layout from the PdfExportModel and rendering
 * it with QuestPDF to the FilePath provided by the base export writer. The file name fills the
 * base pattern with the drawing title or a default report name plus a local timestamp, then
 * sanitizes it and adds .pdf.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using QuestPDF.Fluent;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public sealed class PdfExportWriter(IHasUserSession hasUserSession, IDataActionExecutor dataActionExecutor) : BaseExportWriter(hasUserSession, dataActionExecutor)
{
    protected override Task GenerateExportFile(BaseExportModel exportModel, ExportResult exportResult, CancellationToken ct)
    {
        if (exportModel is not PdfExportModel pdfExportModel)
        {
            throw new InvalidOperationException(nameof(exportModel));
        }

        // These are process-wide QuestPDF settings assigned again on every export, so they also
        // apply to any other QuestPDF document the app generates.
        QuestPDF.Settings.DocumentLayoutExceptionThreshold = 1000;
        QuestPDF.Settings.CheckIfAllTextGlyphsAreAvailable = false;

        // Rendering runs synchronously on the calling thread, so the task returned below is
        // already completed.
        new PdfGenerator.Layouts.DrawingExport(pdfExportModel).GeneratePdf(FilePath);

        return Task.CompletedTask;
    }
    
    protected override string GenerateFileName(BaseExportModel exportModel)
    {
        if (exportModel is not PdfExportModel pdfExportModel)
        {
            throw new InvalidOperationException(nameof(exportModel));
        }

        // A null DrawingExport or a blank title falls back to the default DrawingReport name.
        var reportName = !string.IsNullOrWhiteSpace(pdfExportModel.DrawingExport?.Title) ? pdfExportModel.DrawingExport.Title : AppResources.DrawingReport;

        var fileName = string.Format(base.GenerateFileName(exportModel), $"{reportName}_{DateTime.Now:MM-dd-yyyy_hh-mm-tt}");

        return $"{FileNameValidator.GetSafeFilename(fileName)}.pdf";
    }
}

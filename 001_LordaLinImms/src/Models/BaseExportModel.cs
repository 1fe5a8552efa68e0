/*
 * Defines export payloads that share a title and a FOUO setting; CSV exports carry item models,
 * while PDF exports carry a drawing whose image is released on disposal.
 */
using LordaLin.Imms.Data.Entities;
using System;
using System.Collections.Generic;
using LordaLin.Imms.Utilities.PdfGenerator;

namespace LordaLin.Imms.Models;

public sealed class CsvExportModel : BaseExportModel
{
    public ICollection<BaseExportableItemModel> Items { get; set; }
}

public sealed class PdfExportModel : BaseExportModel, IDisposable
{
    public DrawingExportModel DrawingExport { get; set; }

    public void Dispose() => DrawingExport?.Image?.Dispose();
}

public abstract class BaseExportModel
{
    public string Title { get; set; }

    public FouoSetting FouoSetting { get; set; }
}

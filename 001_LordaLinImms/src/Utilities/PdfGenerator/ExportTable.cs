using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities.PdfGenerator;

/// <summary>
/// Common header data for every table kind; each subclass adds its own row collection through
/// IHasTable.
/// </summary>
public abstract class ExportTable
{
    /// <summary>
    /// Header row title of the table.
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// Default status color of the top left circle.
    /// </summary>
    public int? TitleCircleColor { get; set; }

    /// <summary>
    /// Determines whether the table should start on a new page.
    /// </summary>
    public virtual bool BeginOnNextPage => false;
}

/// <summary>
/// Rows are filter states shown as a legend.
/// </summary>
public sealed class ExportLegendTable : ExportTable, IHasTable<BaseFilterStateModel>
{
    public ICollection<BaseFilterStateModel>? Table { get; set; }
}

/// <summary>
/// The two flags decide whether the units and completed-date columns appear.
/// </summary>
public sealed class ExportItemTable : ExportTable, IHasTable<ExportItem>
{
    public bool ShowUnitsColumn { get; set; }

    public bool ShowCompletedColumn { get; set; }

    public ICollection<ExportItem>? Table { get; set; }
}

public sealed class ExportCaseTable : ExportTable, IHasTable<ExportCase>
{
    /// <summary>
    /// Indicates whether to display a leading status circle in each row.
    /// </summary>
    public bool DisplayItemStatusCircle { get; set; }

    public ICollection<ExportCase>? Table { get; set; }
}

/// <summary>
/// Slip sheets always start a new page, regardless of what precedes them.
/// </summary>
public sealed class ExportSlipSheetTable : ExportTable, IHasTable<DeviceListModel>
{
    /// <summary>
    /// Force the table to always begin on a new page.
    /// </summary>
    public override bool BeginOnNextPage => true;

    public ICollection<DeviceListModel>? Table { get; set; }
}

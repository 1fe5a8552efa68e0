using QuestPDF.Helpers;

namespace LordaLin.Imms.Utilities.PdfGenerator;

/// <summary>
/// Input for one drawing export: title, snapshot image, page size, tables and branding.
/// </summary>
public sealed class DrawingExportModel
{
    public string? Title { get; set; }

    public DrawingSnapshotArtifact? Image { get; set; }

    /// <summary>
    /// Null leaves the page size choice to the consumer of this model.
    /// </summary>
    public PageSize? PageSize { get; set; }

    /// <summary>
    /// Tables are rendered in enumeration order; null means no tables.
    /// </summary>
    public IEnumerable<ExportTable>? Tables { get; set; }

    /// <summary>
    /// Indicates whether a sidebar should be included in the document.
    /// </summary>
    public bool UseSidebar { get; set; }

    /// <summary>
    /// The creator, which in this case should be the
    /// product <c>AppConstants.AppNameShort</c> string.
    /// </summary>
    public string? Creator { get; set; }

    /// <summary>
    /// The version string for the copyright, which can be obtained
    /// from <c>VersionTracking.CurrentVersion</c>.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// The logo icon image as a byte array (PNG format).
    /// </summary>
    public byte[]? LogoIcon { get; set; }
}

/*
 * Holds the paper size and orientation shared by the PDF export configurations and round-trips
 * them through the user session store. Derived classes extend Save and Restore with their own keys
 * and call these base versions.
 */
using System;
using LordaLin.Imms.Utilities.PdfGenerator;

namespace LordaLin.Imms.Models;

public abstract class PdfExportConfiguration
    : ExportConfiguration
{
    /// <summary>
    /// A new configuration defaults to Letter in portrait, and Restore falls back to the same
    /// values.
    /// </summary>
    public PaperSize PaperSize { get; set; } = PaperSizes.Letter;

    public bool IsPortrait { get; set; } = true;



    /// <summary>
    /// Localized label for the current orientation, taken from the app resources rather than
    /// stored.
    /// </summary>
    public string OrientationString {
        get {
            return this.IsPortrait
                ? AppResources.Portrait
                : AppResources.Landscape;
        }
    }



    public override void Save(IHasUserSession hasUserSession) {
        ArgumentNullException.ThrowIfNull(hasUserSession);

        hasUserSession.UserSession.Store.Set(
                "ExportPdfPaperSize",
                this.PaperSize
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfIsPortrait",
                this.IsPortrait
                );
    }

    public override void Restore(IHasUserSession hasUserSession) {
        ArgumentNullException.ThrowIfNull(hasUserSession);

        // Reading with a null default and then applying ?? means a missing or null stored paper
        // size restores as Letter, matching the initializer.
        this.PaperSize = hasUserSession.UserSession.Store.Get<PaperSize>(
                "ExportPdfPaperSize",
                null
                ) 
            ?? PaperSizes.Letter;
        // A missing key restores as portrait, the same as the initializer.
        this.IsPortrait = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfIsPortrait",
                true
                );
    }
}

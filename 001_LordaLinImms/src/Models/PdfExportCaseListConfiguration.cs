/*
 * Adds a single case-list flag to the paper settings of the base PDF export configuration. It
 * saves the flag to the user session store before the base settings, and restores it after the
 * base settings.
 */
using System;

namespace LordaLin.Imms.Models;

public sealed class PdfExportCaseListConfiguration
    : PdfExportConfiguration
{
    public bool GenerateCaseList { get; set; }

    public override void Save(IHasUserSession hasUserSession) {
        ArgumentNullException.ThrowIfNull(hasUserSession);

        hasUserSession.UserSession.Store.Set(
                "ExportPdfGenerateCaseList",
                this.GenerateCaseList
                );

        base.Save(hasUserSession);
    }

    public override void Restore(IHasUserSession hasUserSession) {
        ArgumentNullException.ThrowIfNull(hasUserSession);

        base.Restore(hasUserSession);

        // When the key is absent this falls back to false, so a new session starts with the case
        // list off.
        this.GenerateCaseList = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfGenerateCaseList",
                false
                );
    }
}

/*
 * Base for CSV export settings that persists the include-custom-fields flag in the user session
 * store under a fixed key.
 */
using System;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Models
{
    public abstract class CsvExportConfiguration : ExportConfiguration
    {
        public bool IncludeCustomFields { get; set; }

        public override void Save(IHasUserSession hasUserSession)
        {
            if (hasUserSession == null)
                throw new ArgumentNullException(nameof(hasUserSession));
            // Save and Restore must use the same key for the flag to round-trip.
            hasUserSession.UserSession.Store.Set("ExportCsvIncludeCustomFields", IncludeCustomFields);
        }

        public override void Restore(IHasUserSession hasUserSession)
        {
            if (hasUserSession == null)
                throw new ArgumentNullException(nameof(hasUserSession));
            // Defaults to false when the key has never been saved.
            IncludeCustomFields = hasUserSession.UserSession.Store.Get("ExportCsvIncludeCustomFields", false);
        }
    }
}

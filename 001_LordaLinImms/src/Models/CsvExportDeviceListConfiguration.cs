/*
 * Device-list CSV settings that add an only-selected-items flag, persisted under its own key
 * alongside the inherited custom-fields flag.
 */
using System;

namespace LordaLin.Imms.Models
{
    public sealed class CsvExportDeviceListConfiguration : CsvExportConfiguration
    {
        public bool OnlySelectedItems { get; set; }

        public override void Save(IHasUserSession hasUserSession)
        {
            if (hasUserSession == null)
                throw new ArgumentNullException(nameof(hasUserSession));
            hasUserSession.UserSession.Store.Set("ExportCsvOnlySelectedItems", OnlySelectedItems);
            // Without this call the custom-fields flag would not be saved for device exports.
            base.Save(hasUserSession);
        }

        public override void Restore(IHasUserSession hasUserSession)
        {
            if (hasUserSession == null)
                throw new ArgumentNullException(nameof(hasUserSession));
            // False when absent; base.Restore then loads the custom-fields flag.
            OnlySelectedItems = hasUserSession.UserSession.Store.Get("ExportCsvOnlySelectedItems", false);
            base.Restore(hasUserSession);
        }
    }
}

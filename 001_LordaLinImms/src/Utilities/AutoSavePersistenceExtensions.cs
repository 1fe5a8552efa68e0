/*
 * Deletes every auto save whose save date is at or before a cutoff of KeepAutoSavedDataDays days
 * before the current local time. It walks the ids the persistence facade reports and asks it for
 * each one's save date.
 */
using System;

namespace LordaLin.Imms.Utilities;

public static class AutoSavePersistenceExtensions
{
    /// <summary>
    /// Remove any outdated auto saved information.
    /// </summary>
    public static void RemoveOutdatedAutoSaves(this IAutoSavePersistenceFacade persistence)
    {
        var minimumSaveDate = DateTime.Now.AddDays(-AppConstants.KeepAutoSavedDataDays);

        foreach (var autoSavedId in persistence.GetAutoSavedIds())
        {
            var saveDate = persistence.GetSaveDate(autoSavedId);

            // Ids with no save date are kept. The comparison is inclusive, so with a 7 day window
            // a save dated exactly 7 days before the cutoff is computed is removed.
            if (saveDate.HasValue && saveDate.Value <= minimumSaveDate)
            {
                persistence.Remove(autoSavedId);
            }
        }
    }
}

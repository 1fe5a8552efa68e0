/*
 * Adds an extension that builds the Xfdf file path inside a restorable's autosave directory,
 * returning null when the manager reports no directory.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Utilities;

public static class FormAutoSaveManagerExtensions
{
    private const string XfdfFileName = "Xfdf";

    public static string? XfdfFilePath(this IFormAutoSaveManager formAutoSaveManager, string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId)) throw new InvalidOperationException("restorableId");
        var path = formAutoSaveManager.GetAutoSavePath(restorableId);
        return string.IsNullOrEmpty(path) ? null : Path.Combine(path, XfdfFileName);
    }
}

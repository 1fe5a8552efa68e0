using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

public static class DirectoryUtils
{
    /// <summary>
    /// Ensures the parent directory of a file path exists.
    /// </summary>
    /// <param name="filePath">The file path whose parent directory should exist.</param>
    /// <returns>True if the directory exists or was created successfully; false if it could not be created.</returns>
    public static bool EnsureDirectoryExistsForFile(string filePath)
    {
        try
        {
            var directory = Path.GetDirectoryName(filePath);

            // A root path or a bare file name has no parent directory and returns false.
            if (string.IsNullOrWhiteSpace(directory))
                return false;

            if (Directory.Exists(directory))
                return true;

            Directory.CreateDirectory(directory);
            return true;
        }
        catch (Exception exception)
        {
            // A failure is reported as ignored and turned into false instead of thrown.
            ExceptionHandler.OnIgnoredException(exception);
            return false;
        }
    }

    /// <summary>
    /// Recursively copies the <paramref name="source"/> directory into <paramref name="destination"/>,
    /// optionally including subdirectories.
    /// </summary>
    /// <param name="source">Source directory path (must exist).</param>
    /// <param name="destination">Destination directory path (will be created if needed).</param>
    /// <param name="recursive">
    /// If true, also copies subdirectories under <paramref name="source"/> recursively.
    /// If false, copies only files directly under <paramref name="source"/> (no subdirectories).
    /// </param>
    /// <param name="ct">Cancellation token to stop the operation mid-way; the destination may be partially populated.</param>
    /// <remarks>
    /// Overwrite behavior: existing destination files with the same name are overwritten.
    /// The method does not delete extra files in <paramref name="destination"/>.
    /// </remarks>
    public static void CopyDirectory(
        string source,
        string destination,
        bool recursive,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(source);
        ArgumentException.ThrowIfNullOrWhiteSpace(destination);

        // Checked before any work, so an already cancelled call leaves the destination untouched.
        ct.ThrowIfCancellationRequested();

        var sourceDir = new DirectoryInfo(source);

        if (!sourceDir.Exists)
            throw new DirectoryNotFoundException($"Source directory not found: {sourceDir.FullName}");

        // Cache children before creating destination (so we don't get into weird enumeration loops when dest is inside source)
        var subDirs = sourceDir.GetDirectories();

        // Creates the destination even when the source has no files, and succeeds if it already
        // exists.
        Directory.CreateDirectory(destination);

        // Copy files (overwrite if exists)
        foreach (var file in sourceDir.GetFiles())
        {
            ct.ThrowIfCancellationRequested();

            var targetFilePath = Path.Combine(destination, file.Name);
            // Subdirectories are listed before the destination exists, but the file list is taken
            // now. Files already in the destination keep their names and are replaced.
            file.CopyTo(targetFilePath, overwrite: true);
        }

        if (!recursive)
            return;

        // Recurse into child directories
        foreach (var subDir in subDirs)
        {
            var nextTargetSubDir = Path.Combine(destination, subDir.Name);
            // Cancellation is checked again at the start of each nested copy.
            CopyDirectory(subDir.FullName, nextTargetSubDir, recursive: true, ct);
        }
    }
}

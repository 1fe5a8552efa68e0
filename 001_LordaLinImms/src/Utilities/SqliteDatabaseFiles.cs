/*
 * Moves or deletes a SQLite database together with its -wal and -shm files as one set, with
 * rollback. A move first renames any existing destination files, including the integrity-check
 * sidecar, to backups under a per-call suffix, then moves the source files across. Each rename is
 * recorded as a FileMove whose SourcePath is where the file now sits and whose DestinationPath is
 * where it came from. On failure RestoreFilesAsync replays those records in reverse; on success
 * the backups are deleted.
 */
namespace LordaLin.Imms.Utilities;

internal static class SqliteDatabaseFiles
{
    private static readonly ILogger Logger = Diagnostics.Logging.GetLogger(typeof(SqliteDatabaseFiles));

    private sealed record FileMove(string SourcePath, string DestinationPath);

    internal static async Task<bool> MoveWithRetryAsync(
        string sourceDatabasePath,
        string destinationDatabasePath,
        int retryCount = 5,
        int retryDelayMs = 1000,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(sourceDatabasePath) || !File.Exists(sourceDatabasePath))
            return false;

        if (string.IsNullOrWhiteSpace(destinationDatabasePath))
            return false;

        // A fresh GUID per call keeps backup names apart from leftovers of earlier moves, e.g.
        // app.db becomes app.db.sqlite-move-backup- followed by 32 hex digits.
        var backupSuffix = $".sqlite-move-backup-{Guid.NewGuid():N}";
        var destinationBackups = new List<FileMove>();
        var movedSourceFiles = new List<FileMove>();

        if (!await StageDestinationFilesAsync(destinationDatabasePath, backupSuffix, destinationBackups, retryCount, retryDelayMs, ct))
        {
            // Staging can stop part way, so any files already renamed to backups are put back.
            await RestoreFilesAsync(destinationBackups, retryCount, retryDelayMs, ct);
            return false;
        }

        // The && chain stops at the first failed move; a missing -wal or -shm counts as success,
        // so a database without journal files still moves.
        var moved = await MoveDatabaseFileAsync(sourceDatabasePath, destinationDatabasePath, movedSourceFiles, retryCount, retryDelayMs, ct)
            && await MoveDatabaseFileAsync(sourceDatabasePath + "-wal", destinationDatabasePath + "-wal", movedSourceFiles, retryCount, retryDelayMs, ct)
            && await MoveDatabaseFileAsync(sourceDatabasePath + "-shm", destinationDatabasePath + "-shm", movedSourceFiles, retryCount, retryDelayMs, ct);

        if (!moved)
        {
            // Source files go back first because they occupy the destination paths that the backup
            // restores need.
            await RestoreFilesAsync(movedSourceFiles, retryCount, retryDelayMs, ct);
            await RestoreFilesAsync(destinationBackups, retryCount, retryDelayMs, ct);
            return false;
        }

        // Sidecars are not moved: the source one is deleted and the destination one invalidated
        // before the staged backups are discarded.
        FileExtensions.SafeDelete(IntegrityCheckSidecar.GetSidecarPath(sourceDatabasePath));
        IntegrityCheckSidecar.Invalidate(IntegrityCheckSidecar.GetSidecarPath(destinationDatabasePath), null);
        DeleteBackups(destinationBackups);
        return true;
    }

    /// <summary>
    /// A blank path does nothing; otherwise the database, -wal and -shm files are deleted and the
    /// sidecar invalidated.
    /// </summary>
    internal static void Delete(string? databasePath)
    {
        if (string.IsNullOrWhiteSpace(databasePath))
            return;

        FileExtensions.SafeDelete(databasePath);
        FileExtensions.SafeDelete($"{databasePath}-wal");
        FileExtensions.SafeDelete($"{databasePath}-shm");
        IntegrityCheckSidecar.Invalidate(IntegrityCheckSidecar.GetSidecarPath(databasePath), null);
    }

    private static async Task<bool> StageDestinationFilesAsync(
        string destinationDatabasePath,
        string backupSuffix,
        ICollection<FileMove> destinationBackups,
        int retryCount,
        int retryDelayMs,
        CancellationToken ct)
    {
        foreach (var path in DatabaseSetPaths(destinationDatabasePath, includeSidecar: true))
        {
            if (!File.Exists(path))
                continue;

            var backupPath = path + backupSuffix;
            if (!await path.SafeMoveWithRetryAsync(backupPath, retryCount, retryDelayMs, ct))
                return false;

            // Recorded as backup-to-original so that rollback moves the file back onto the
            // destination path.
            destinationBackups.Add(new FileMove(backupPath, path));
        }

        return true;
    }

    private static async Task<bool> MoveDatabaseFileAsync(
        string sourcePath,
        string destinationPath,
        ICollection<FileMove> movedFiles,
        int retryCount,
        int retryDelayMs,
        CancellationToken ct)
    {
        if (!File.Exists(sourcePath))
            return true;

        if (!await sourcePath.SafeMoveWithRetryAsync(destinationPath, retryCount, retryDelayMs, ct))
            return false;

        // Stored reversed, destination-to-source, so RestoreFilesAsync undoes it with the same
        // logic it uses for backups.
        movedFiles.Add(new FileMove(destinationPath, sourcePath));
        return true;
    }

    private static async Task RestoreFilesAsync(
        IList<FileMove> moves,
        int retryCount,
        int retryDelayMs,
        CancellationToken ct)
    {
        // Walks newest first to undo renames in the opposite order, skipping entries whose file is
        // already gone.
        for (var i = moves.Count - 1; i >= 0; i--)
        {
            var move = moves[i];
            if (!File.Exists(move.SourcePath))
                continue;

            // CancellationToken.None lets rollback finish even after the caller's token is
            // cancelled; a failed restore is only logged and leaves that file at its moved path.
            if (!await move.SourcePath.SafeMoveWithRetryAsync(
                    move.DestinationPath,
                    retryCount,
                    retryDelayMs,
                    CancellationToken.None))
            {
                Logger.LogWarning(
                    "Failed to restore SQLite database file during rollback from {SourcePath} to {DestinationPath}",
                    move.SourcePath,
                    move.DestinationPath);
            }
        }
    }

    private static void DeleteBackups(IEnumerable<FileMove> destinationBackups)
    {
        foreach (var backup in destinationBackups)
            FileExtensions.SafeDelete(backup.SourcePath);
    }

    /// <summary>
    /// Yields the database, -wal and -shm paths in that order, plus the sidecar path only when
    /// includeSidecar is true.
    /// </summary>
    private static IEnumerable<string> DatabaseSetPaths(string databasePath, bool includeSidecar)
    {
        yield return databasePath;
        yield return $"{databasePath}-wal";
        yield return $"{databasePath}-shm";

        if (includeSidecar)
            yield return IntegrityCheckSidecar.GetSidecarPath(databasePath);
    }
}

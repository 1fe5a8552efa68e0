using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Removes FileMetaData rows no foreign key refers to, keeps any whose digest is still in the
/// upload queue, then deletes the file and thumbnail stored under each remaining digest.
/// </summary>
public class DeleteOrphanFilesAction(IFileManager fileManager, IServerUpdateQueueService serverUpdateQueueService) : IDataAction
{
    private readonly IFileManager fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    private readonly ILogger logger = Logging.GetLogger<DeleteOrphanFilesAction>();
    private readonly IServerUpdateQueueService serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
    private const string TypeName = nameof(DeleteOrphanFilesAction);

    public async Task Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var executeStopwatch = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // File objects which are eligible to be deleted, from a foreign key perspective. But these
        // files may be queued to be uploaded to the server. We want to request those digest to not
        // be deleted.
        var filesPendingDeletion = await dc.Set<FileMetaData>()
            .FromSqlRaw(GetOrphanFilesSqlQuery(dc))
            .Select(file => new FileToDelete(file.Id, file.Digest))
            .ToListAsync(ct);
        if (filesPendingDeletion.Count == 0)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(executeStopwatch));
            return;
        }

        var uploadQueueDigests = await serverUpdateQueueService.GetUploadQueueFileDigestsAsync(ct);
        if (uploadQueueDigests.Count > 0)
        {
            // Byte arrays compare by reference by default, so the set needs a structural comparer
            // or no queued digest would ever match.
            var uploadQueueDigestSet = new HashSet<byte[]>(uploadQueueDigests, StructuralEqualityComparer<byte[]>.Default);
            // Rows with a null digest have nothing to upload, so they stay eligible for deletion.
            filesPendingDeletion = [.. filesPendingDeletion.Where(it => it.Digest == null || !uploadQueueDigestSet.Contains(it.Digest))];
            if (filesPendingDeletion.Count == 0)
            {
                logger.LogInformation("{TypeName} completed. All orphan files are queued for upload. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(executeStopwatch));
                return;
            }
        }

        var databaseStopwatch = Stopwatch.GetTimestamp();
        var idsToBeDeleted = filesPendingDeletion.Select(it => it.Id).ToArray();
        logger.LogInformation("{TypeName} number of files to be deleted. {Length}", TypeName, idsToBeDeleted.Length);
        try
        {
            // Foreign key checks are switched off only for the batch delete, and the finally block
            // turns them back on even if the delete throws or is cancelled.
            await dc.ExecuteSqlRawAsync("PRAGMA foreign_keys=off;", ct);
            await dc.BatchDeleteObjectsByIdsAsync<FileMetaData>(idsToBeDeleted, false, ct);
        }
        finally
        {
            await dc.RestoreForeignKeysWithVerificationAsync(ct);
        }

        logger.LogInformation("{TypeName} completed removing FileMetaData objects. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(databaseStopwatch));
        databaseStopwatch = Stopwatch.GetTimestamp();
        // Only rows with a digest have anything on disk, so this list can be shorter than the
        // number of deleted rows.
        var filesToBeDeleted = filesPendingDeletion.Where(it => it.Digest != null).ToList();
        var errors = new ConcurrentBag<Exception>();
        // Disk deletes run on at most eight threads, or fewer on machines with fewer cores.
        await Parallel.ForEachAsync(filesToBeDeleted, new ParallelOptions
        {
            MaxDegreeOfParallelism = Math.Min(Environment.ProcessorCount, 8),
            CancellationToken = ct
        }, (file, cancellationToken) =>
        {
            try
            {
                // Each file is checked before it is deleted, so a digest whose file or thumbnail
                // is already gone is skipped rather than treated as an error.
                if (fileManager.Exists(FileManagerType.File, file.Digest!))
                {
                    fileManager.Delete(FileManagerType.File, file.Digest!);
                }
                if (fileManager.Exists(FileManagerType.Thumbnail, file.Digest!))
                {
                    fileManager.Delete(FileManagerType.Thumbnail, file.Digest!);
                }
            }
            catch (Exception ex)
            {
                // Errors are collected and logged but not rethrown, so one failed delete does not
                // stop the others; the database rows are already gone by this point.
                errors.Add(ex);
                // Don't throw an exception.
                // No biggy if we cant delete the file, it is an orphan, the file manager with just overwrite it in the future if encountered again.
                logger.LogError(ex, "Error deleting file with ID {Id}", file.Id);
            }
            return ValueTask.CompletedTask;
        });
        if (!errors.IsEmpty)
        {
            logger.LogWarning("{TypeName} completed with {Count} errors during file deletion", TypeName, errors.Count);
        }

        logger.LogInformation("{TypeName} completed removing {Count} file and thumbnail objects. Elapsed: {Elapsed}", TypeName, filesToBeDeleted.Count, StopwatchUtils.GetElapsedTime(databaseStopwatch));

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(executeStopwatch));
    }

    /// <summary>
    /// Generate a raw SQL query to find file meta data objects which should be deleted.
    /// Objects are designated for deletion if the object has not yet been synced with the server
    /// and if object is not reference by any foreign key relationship.
    /// </summary>
    private static string GetOrphanFilesSqlQuery(DataContext dc)
    {
        // FromSqlRaw needs the mapped table name, so an unmapped FileMetaData stops here instead
        // of producing broken SQL.
        var entityType = dc.Model.FindEntityType(typeof(FileMetaData)) ?? throw new InvalidOperationException("entityType");

        var sql = new System.Text.StringBuilder()
            .Append("SELECT *\n")
            .Append($"  FROM {entityType.GetTableName()}\n")
            // Unknown if batch delete (unsynced) or failed upload attempt
            .Append($" WHERE {nameof(FileMetaData.SyncStatus)} & {1} != 0\n");

        // Get all foreign keys that reference FileMetaData if any exist, otherwise there are no orphaned
        // files because there are no relations for FileMetaData objects.
        var foreignKeys = entityType.GetReferencingForeignKeys().ToArray();
        if (foreignKeys.Length != 0)
        {
            foreach (var foreignKey in foreignKeys)
            {
                // "The last solution (Switch to sub-select) fixed the issue and reduced the query time to 0.73s (a 17.6x speedup). The SQL query plan is significantly different when using sub-selects"
                var declaringTable = foreignKey.DeclaringEntityType.GetTableName();
                // Single() assumes every referencing key has exactly one column; a composite key
                // would throw here.
                var declaringProperty = foreignKey.Properties.Single().Name;

                // Each referencing table adds its own NOT IN filter, so a row is selected only
                // when no table refers to it. The IS NOT NULL filter matters because NOT IN
                // against a list holding NULL matches nothing.
                sql.Append($"   AND Id NOT IN (")
                    .Append($"SELECT {declaringProperty} FROM {declaringTable}")
                    .Append($" WHERE {declaringProperty} IS NOT NULL)\n");
            }
        }
        else
        {
            // If there are no foreign keys, we should not delete any files
            // as this would mean all files are orphaned.
            sql.Append("   AND 1 = 0");
        }

        return sql.ToString();
    }

    private record FileToDelete(long Id, byte[]? Digest);
}

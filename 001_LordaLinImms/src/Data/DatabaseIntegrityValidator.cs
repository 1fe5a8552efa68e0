using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data;

/// <summary>
/// Validates and recovers corrupted SQLite databases.
/// Provides detection and repair strategies without modifying application startup logic.
/// </summary>
public sealed class DatabaseIntegrityValidator : IDatabaseIntegrityValidator
{
    private readonly string connectionString;
    private readonly ILogger logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseIntegrityValidator"/> class.
    /// </summary>
    /// <param name="connectionString">SQLite connection string.</param>
    /// <param name="logger">Logger instance for diagnostics.</param>
    public DatabaseIntegrityValidator(string connectionString, ILogger logger)
    {
        this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Validates database integrity and identifies corruption severity.
    /// Uses quick_check first, escalating to integrity_check if corruption detected.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Integrity validation result with corruption details.</returns>
    public async Task<DatabaseIntegrityResult> ValidateDatabaseAsync(CancellationToken ct = default)
    {
        // Only SqliteException is caught. Cancellation and other errors reach the caller.
        try
        {
            // Quick check for obvious corruption
            bool quickCheckPassed = await RunQuickCheckAsync(ct);
            // A passing quick_check returns straight away, so the slower integrity_check only runs
            // when the quick one reports a problem.
            if (!quickCheckPassed)
            {
                logger.LogWarning("Quick check failed, running full integrity check");
                return await RunFullIntegrityCheckAsync(ct);
            }

            return new DatabaseIntegrityResult
            {
                IsValid = true,
                CorruptionLevel = DatabaseCorruptionLevel.None,
                ErrorMessage = "Database integrity verified"
            };
        }
        catch (SqliteException ex)
        {
            // An error while opening or checking the file counts as corruption rather than being
            // rethrown, so callers always get a result.
            logger.LogError(ex, "Database validation failed with error code {ErrorCode}", ex.SqliteErrorCode);
            return new DatabaseIntegrityResult
            {
                IsValid = false,
                CorruptionLevel = ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_CORRUPT ? DatabaseCorruptionLevel.Catastrophic : DatabaseCorruptionLevel.Severe,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Attempts to recover a corrupted database using various strategies.
    /// Tries vacuum first (fast, preserves all data), then export, then suggests deletion.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Recovery operation result.</returns>
    public async Task<DatabaseRecoveryResult> RecoverDatabaseAsync(CancellationToken ct = default)
    {
        // The strategies run in order of how much they keep, and each one runs only if the one
        // before it fails.
        logger.LogInformation("Attempting database recovery");

        // Strategy 1: Try VACUUM first (fastest, preserves all data)
        var vacuumResult = await VacuumDatabaseAsync(ct);
        if (vacuumResult.RecoverySuccessful)
        {
            return vacuumResult;
        }

        // Strategy 2: Try exporting to new database
        logger.LogWarning("VACUUM failed, attempting export to new database");
        var exportResult = await ExportToNewDatabaseAsync(ct);
        if (exportResult.RecoverySuccessful)
        {
            return exportResult;
        }

        // Strategy 3: Force deletion and suggest full resync
        ct.ThrowIfCancellationRequested();
        logger.LogError("Export failed, forcing database deletion and re-sync");
        return DeleteAndResync();
    }

    /// <summary>
    /// Runs SQLite quick check - fast validation of basic database integrity.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if quick check passes, false if corruption detected.</returns>
    private async Task<bool> RunQuickCheckAsync(CancellationToken ct)
    {
        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(ct);

        await using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA quick_check;";

        // quick_check returns a single row with "ok" when the file is healthy. A null result or
        // any other text counts as a failure.
        var result = await command.ExecuteScalarAsync(ct) as string;
        return string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Runs full integrity check to identify specific corruption locations.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Integrity validation result with corrupted table details.</returns>
    private async Task<DatabaseIntegrityResult> RunFullIntegrityCheckAsync(CancellationToken ct)
    {
        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(ct);

        await using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA integrity_check;";

        // integrity_check returns one row per problem found, up to SQLite's default limit, so
        // these entries are error messages rather than table names.
        var corruptedTables = new List<string>();
        await using var reader = await command.ExecuteReaderAsync(ct);
        
        while (await reader.ReadAsync(ct))
        {
            var result = reader.GetString(0);
            if (!string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase))
            {
                corruptedTables.Add(result);
            }
        }

        // The severity comes from the problem count. For example, 2 problems is Minor, 7 is
        // Moderate, 15 is Severe and 21 or more is Catastrophic.
        var corruptionLevel = corruptedTables.Count switch
        {
            0 => DatabaseCorruptionLevel.None,
            <= 3 => DatabaseCorruptionLevel.Minor,
            <= 10 => DatabaseCorruptionLevel.Moderate,
            <= 20 => DatabaseCorruptionLevel.Severe,
            _ => DatabaseCorruptionLevel.Catastrophic
        };

        return new DatabaseIntegrityResult
        {
            IsValid = corruptedTables.Count == 0,
            CorruptionLevel = corruptionLevel,
            ErrorMessage = corruptedTables.Count > 0 
                ? $"Found {corruptedTables.Count} corrupted table(s)" 
                : "Database integrity verified",
            CorruptedTables = corruptedTables
        };
    }

    /// <summary>
    /// Attempts recovery by running VACUUM, which rebuilds the database file.
    /// This is the safest recovery method as it preserves all data if possible.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Recovery operation result.</returns>
    private async Task<DatabaseRecoveryResult> VacuumDatabaseAsync(CancellationToken ct)
    {
        try
        {
            await using var connection = new SqliteConnection(connectionString);
            await connection.OpenAsync(ct);

            await using var command = connection.CreateCommand();
            command.CommandText = "VACUUM;";
            await command.ExecuteNonQueryAsync(ct);

            // Verify recovery by running quick check
            var isValid = await RunQuickCheckAsync(ct);
            
            return new DatabaseRecoveryResult
            {
                RecoverySuccessful = isValid,
                StrategyUsed = RecoveryStrategy.Vacuum,
                Message = isValid 
                    ? "Database successfully rebuilt with VACUUM" 
                    : "VACUUM completed but corruption remains",
                RequiresFullSync = false
            };
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only cancellation of this token is rethrown. Other cancellations are treated as
            // ordinary failures below.
            throw;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "VACUUM recovery failed");
            return new DatabaseRecoveryResult
            {
                RecoverySuccessful = false,
                StrategyUsed = RecoveryStrategy.Vacuum,
                Message = $"VACUUM failed: {ex.Message}",
                RequiresFullSync = false
            };
        }
    }

    /// <summary>
    /// Attempts recovery by exporting data to a new database file.
    /// Creates backup first, then recreates database structure.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Recovery operation result.</returns>
    private async Task<DatabaseRecoveryResult> ExportToNewDatabaseAsync(CancellationToken ct)
    {
        try
        {
            var builder = new SqliteConnectionStringBuilder(connectionString);
            // A connection string without a file path, such as an in-memory database, has no file
            // to copy.
            if (string.IsNullOrWhiteSpace(builder.DataSource))
            {
                return new DatabaseRecoveryResult
                {
                    RecoverySuccessful = false,
                    StrategyUsed = RecoveryStrategy.Export,
                    Message = "No database path provided",
                    RequiresFullSync = false
                };
            }

            var databasePath = builder.DataSource;
            var backupPath = $"{databasePath}.backup";
            // The backup and work copies sit next to the database and are overwritten on each
            // attempt. The .backup file is kept after success.
            var newPath = $"{databasePath}.new";

            // Create backup of corrupted database
            System.IO.File.Copy(databasePath, backupPath, overwrite: true);
            logger.LogInformation("Created backup at {BackupPath}", backupPath);

            // The new connection string uses only the path, so other settings from the original
            // string do not carry over.
            var newConnectionString = $"Data Source={newPath}";

            // Export to new database
            await using (var sourceConnection = new SqliteConnection(connectionString))
            {
                await sourceConnection.OpenAsync(ct);

                await using var destConnection = new SqliteConnection(newConnectionString);
                await destConnection.OpenAsync(ct);

                // SQLite backup API for safe copy
                sourceConnection.BackupDatabase(destConnection);
            }

            // Verify new database
            var validator = new DatabaseIntegrityValidator(newConnectionString, this.logger);
            // The copy is checked by a separate validator pointed at the new file before it
            // replaces the original.
            var integrityResult = await validator.ValidateDatabaseAsync(ct);

            if (integrityResult.IsValid)
            {
                // Replace old database with new one
                SqliteConnection.ClearAllPools();
                System.IO.File.Delete(databasePath);
                System.IO.File.Move(newPath, databasePath);

                logger.LogInformation("Successfully exported to new database");
                return new DatabaseRecoveryResult
                {
                    RecoverySuccessful = true,
                    StrategyUsed = RecoveryStrategy.Export,
                    Message = "Exported to new database successfully",
                    RequiresFullSync = false
                };
            }

            return new DatabaseRecoveryResult
            {
                RecoverySuccessful = false,
                StrategyUsed = RecoveryStrategy.Export,
                Message = "New database also corrupted",
                RequiresFullSync = false
            };
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Export recovery failed");
            return new DatabaseRecoveryResult
            {
                RecoverySuccessful = false,
                StrategyUsed = RecoveryStrategy.Export,
                Message = $"Export failed: {ex.Message}",
                RequiresFullSync = false
            };
        }
    }

    /// <summary>
    /// Last resort recovery: deletes the corrupted database file entirely.
    /// Caller must perform full API resync after database recreation.
    /// </summary>
    /// <returns>Recovery operation result indicating full sync required.</returns>
    private DatabaseRecoveryResult DeleteAndResync()
    {
        // There is no cancellation token and no await here, so once this step starts it runs to
        // completion.
        try
        {
            var builder = new SqliteConnectionStringBuilder(connectionString);
            if (string.IsNullOrWhiteSpace(builder.DataSource))
            {
                return new DatabaseRecoveryResult
                {
                    RecoverySuccessful = false,
                    StrategyUsed = RecoveryStrategy.DeleteAndResync,
                    Message = "No database path provided",
                    RequiresFullSync = true
                };
            }

            var databasePath = builder.DataSource;
            // A file that is already missing still counts as success, so repeating this step
            // returns the same result.
            if (System.IO.File.Exists(databasePath))
            {
                SqliteConnection.ClearAllPools();
                System.IO.File.Delete(databasePath);
                logger.LogInformation("Deleted corrupted database at {Path}", databasePath);
            }

            // RequiresFullSync is true on every path out of this method, so callers must reload
            // data even when the delete fails.
            return new DatabaseRecoveryResult
            {
                RecoverySuccessful = true,
                StrategyUsed = RecoveryStrategy.DeleteAndResync,
                Message = "Database deleted, full sync required",
                RequiresFullSync = true
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Delete and resync failed");
            return new DatabaseRecoveryResult
            {
                RecoverySuccessful = false,
                StrategyUsed = RecoveryStrategy.DeleteAndResync,
                Message = $"Failed to delete database: {ex.Message}",
                RequiresFullSync = true
            };
        }
    }
}

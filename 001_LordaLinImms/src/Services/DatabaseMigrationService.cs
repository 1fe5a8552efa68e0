using System.Linq;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Services
{
    /// <summary>
    /// Service for migrating databases from plaintext to encrypted format.
    /// </summary>
    public sealed class DatabaseMigrationService : IDatabaseMigrationService
    {
        private readonly Microsoft.Extensions.Logging.ILogger<DatabaseMigrationService> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseMigrationService"/> class.
        /// </summary>
        /// <param name="logger">The logger for diagnostic information.</param>
        public DatabaseMigrationService(
            Microsoft.Extensions.Logging.ILogger<DatabaseMigrationService> logger)
        {
            this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc/>
        public async System.Threading.Tasks.Task<bool> NeedsMigrationAsync(string databasePath, System.Threading.CancellationToken ct = default)
        {
            if (!System.IO.File.Exists(databasePath))
            {
                return false;
            }

            try
            {
                // Try to open without encryption key
                // If it's plaintext, we can access sqlite_master
                // If it's encrypted, we'll get an error
                await using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={databasePath};Pooling=False");
                await connection.OpenAsync(ct);

                await using var command = connection.CreateCommand();
                command.CommandText = "SELECT count(*) FROM sqlite_master;";

                // This will succeed if the database is plaintext
                await command.ExecuteScalarAsync(ct);

                this.logger.LogDebug("Database is plaintext and needs migration");
                return true;
            }
            catch (Microsoft.Data.Sqlite.SqliteException ex) when (ex.Message.Contains("file is not a database") || ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_NOTADB)
            {
                // Error code 26 = SQLITE_NOTADB, indicates encrypted database
                this.logger.LogDebug("Database appears to be encrypted or corrupted (does not need migration)");
                return false;
            }
            catch (System.Exception ex)
            {
                // Any other failure also returns false, so an unknown state never triggers a
                // migration.
                this.logger.LogWarning(ex, "Could not determine if database needs migration");
                return false;
            }
        }

        /// <inheritdoc/>
        public async System.Threading.Tasks.Task MigratePlaintextToEncryptedAsync(
            string databasePath,
            string encryptionKey,
            bool deleteOldOnSuccess = true,
            System.Threading.CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                throw new System.ArgumentException(AppResources.DatabasePathCannotBeNullOrWhitespace, nameof(databasePath));
            }

            if (string.IsNullOrWhiteSpace(encryptionKey))
            {
                throw new System.ArgumentException(AppResources.EncryptionKeyCannotBeNullOrWhitespace, nameof(encryptionKey));
            }

            // Validate that encryption key is a valid hex string
            // This prevents SQL injection through the key value
            if (!IsValidHexKey(encryptionKey))
            {
                throw new System.ArgumentException("Encryption key must contain only hexadecimal characters (0-9, A-F)", nameof(encryptionKey));
            }

            if (!System.IO.File.Exists(databasePath))
            {
                this.logger.LogInformation("No plaintext database found at {Path}, skipping migration", databasePath);
                return;
            }

            // The export goes to a side file so that the original stays untouched until the copy
            // is verified.
            var tempEncryptedPath = databasePath + ".encrypted";

            try
            {
                this.logger.LogInformation("Starting database encryption migration for {Path}", databasePath);
                await using (var sourceConnection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={databasePath};Pooling=False"))
                {
                    await sourceConnection.OpenAsync(ct);

                    // Attach a new encrypted database
                    await using var attachCommand = sourceConnection.CreateCommand();

                    // Escape single quotes in the path for the SQL string literal
                    var escapedPath = tempEncryptedPath.Replace("'", "''");
                    // The key is checked as 64 hex characters before it goes into the SQL, and
                    // quotes in the path are doubled, because ATTACH cannot take these as
                    // parameters.
                    attachCommand.CommandText = $"ATTACH DATABASE '{escapedPath}' AS encrypted KEY {FormatRawEncryptionKey(encryptionKey)};";
                    await attachCommand.ExecuteNonQueryAsync(ct);

                    // Export data to encrypted database
                    await using var exportCommand = sourceConnection.CreateCommand();
                    // sqlcipher_export copies the schema and data from main into the attached
                    // encrypted database.
                    exportCommand.CommandText = "SELECT sqlcipher_export('encrypted');";
                    await exportCommand.ExecuteNonQueryAsync(ct);

                    // Detach
                    await using var detachCommand = sourceConnection.CreateCommand();
                    detachCommand.CommandText = "DETACH DATABASE encrypted;";
                    await detachCommand.ExecuteNonQueryAsync(ct);
                }

                // CRITICAL: Verify the encrypted database can be accessed with the key
                // before we delete/replace the original. If the key is wrong or the export
                // failed silently, this will prevent data loss.
                await VerifyEncryptedDatabaseAsync(tempEncryptedPath, encryptionKey, ct);

                // Backup or delete old database
                var backupPath = databasePath + ".plaintext.backup";
                // Removing the plaintext before the move means a crash between the two steps
                // leaves only the encrypted copy at its temporary path.
                if (deleteOldOnSuccess)
                {
                    System.IO.File.Delete(databasePath);
                    this.logger.LogInformation("Deleted plaintext database");
                }
                else
                {
                    System.IO.File.Move(databasePath, backupPath, true);
                    this.logger.LogInformation("Backed up plaintext database to {Path}", backupPath);
                }

                // Move encrypted database to original location (atomic operation)
                System.IO.File.Move(tempEncryptedPath, databasePath, true);

                // Clean up WAL and SHM files for the old plaintext database
                var walPath = databasePath + "-wal";
                // The leftover WAL and SHM files belong to the plaintext file and would not match
                // the new encrypted database.
                var shmPath = databasePath + "-shm";

                if (System.IO.File.Exists(walPath))
                {
                    System.IO.File.Delete(walPath);
                }

                if (System.IO.File.Exists(shmPath))
                {
                    System.IO.File.Delete(shmPath);
                }

                this.logger.LogInformation("Successfully migrated database to encrypted format");
            }
            catch (System.Exception ex)
            {
                this.logger.LogError(ex, "Failed to migrate database to encrypted format");

                // Clean up temp file, but only while the original database is still in place
                if (System.IO.File.Exists(tempEncryptedPath) && System.IO.File.Exists(databasePath))
                {
                    try
                    {
                        System.IO.File.Delete(tempEncryptedPath);
                        this.logger.LogInformation("Cleaned up temporary encrypted database file after migration failure: {Path}", tempEncryptedPath);
                    }
                    catch (System.Exception cleanupEx)
                    {
                        this.logger.LogWarning(
                            cleanupEx,
                            "Failed to clean up temporary encrypted database file after migration failure. File may need manual cleanup: {Path}",
                            tempEncryptedPath);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Verifies that an encrypted database can be accessed with the provided key.
        /// This is a critical safety check to prevent data loss if encryption failed silently.
        /// </summary>
        /// <param name="databasePath">Path to the encrypted database file.</param>
        /// <param name="encryptionKey">Hex-encoded 256-bit encryption key.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <exception cref="System.Exception">Thrown if the database cannot be accessed with the key.</exception>
        private async System.Threading.Tasks.Task VerifyEncryptedDatabaseAsync(string databasePath, string encryptionKey, System.Threading.CancellationToken ct)
        {
            // Pooling is turned off so that no pooled handle keeps the temporary file open when it
            // is moved afterwards.
            await using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={databasePath};Pooling=False");
            await connection.OpenAsync(ct);

            await ApplyEncryptionKeyAsync(connection, encryptionKey, ct);

            await using var verifyCommand = connection.CreateCommand();
            verifyCommand.CommandText = "SELECT count(*) FROM sqlite_master;";
            await verifyCommand.ExecuteScalarAsync(ct);

            this.logger.LogDebug("Encrypted database verification succeeded");
        }

        private static bool IsValidHexKey(string key)
        {
            return !string.IsNullOrEmpty(key) && key.All(char.IsAsciiHexDigit);
        }

        private static async System.Threading.Tasks.Task ApplyEncryptionKeyAsync(
            Microsoft.Data.Sqlite.SqliteConnection connection,
            string encryptionKey,
            System.Threading.CancellationToken ct)
        {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                await connection.OpenAsync(ct);
            }

            await using var command = connection.CreateCommand();
            // The key is passed as a raw hex key literal, so SQLCipher uses it directly instead of
            // deriving a key from a passphrase.
            command.CommandText = $"PRAGMA key = {FormatRawEncryptionKey(encryptionKey)};";
            await command.ExecuteNonQueryAsync(ct);
        }

        private static string FormatRawEncryptionKey(string encryptionKey)
        {
            // The whole check is repeated here, so every SQL statement that embeds the key is
            // guarded on its own.
            if (!IsValidHexKey(encryptionKey) || encryptionKey.Length != 64)
            {
                throw new System.ArgumentException("Encryption key must be a 64-character hexadecimal string.", nameof(encryptionKey));
            }

            return $"\"x'{encryptionKey}'\"";
        }
    }
}

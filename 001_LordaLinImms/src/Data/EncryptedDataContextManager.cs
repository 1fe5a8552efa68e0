using DbUp;
using DbUp.Engine;
using DbUp.Engine.Output;
using DbUp.Sqlite;
using DbUp.Sqlite.Helpers;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data;

/// <summary>
/// Exception thrown when a database encryption key cannot be decrypted with the provided key.
/// This typically happens when the database was encrypted with a different key than the one
/// currently stored in the device keystore.
/// </summary>
public sealed class DatabaseEncryptionKeyException : Exception
{
    public DatabaseEncryptionKeyException()
    {
    }

    public DatabaseEncryptionKeyException(string message) : base(message)
    {
    }

    public DatabaseEncryptionKeyException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

/// <summary>
/// Non-singleton encrypted data context manager that creates a new instance per profile.
/// Handles SQLCipher encryption/decryption transparently.
/// </summary>
public sealed class EncryptedDataContextManager : IDataContextManager
{
    // Thread-safe lazy initialization pattern using Interlocked
    private int dataModelInitialized;

    private readonly ILogger logger;
    private readonly DbContextOptions<DataContext> sharedOptions;
    private readonly IScriptProvider scriptProvider;
    private readonly Services.IDatabaseEncryptionKeyService? keyService;
    private readonly Services.IDatabaseMigrationService? migrationService;
    private readonly IBackupExclusionService backupExclusionService;

    /// <summary>
    /// These locks are static and keyed by database path, so every manager instance writing the
    /// same file shares one semaphore; entries are never removed.
    /// </summary>
    private static readonly Dictionary<string, SemaphoreSlim> DatabaseLocks = new();
    private static readonly Lock DatabaseLocksLock = new();

    // Options for new data contexts, set inside Initialize(...).
    private volatile DbContextOptions<DataContext>? currentOptions;

    /// <summary>
    /// Set only after Initialize finishes and cleared by Close; NewDataContext polls it, so
    /// requests made during a close wait instead of failing.
    /// </summary>
    private bool isActive;

    /// <summary>
    /// Count of data contexts handed out and not yet disposed; Close waits until it drops to zero.
    /// </summary>
    private long dataContexts;

    /// <summary>
    /// Holds the profile key for every later connection, since each new connection must be keyed
    /// before any other statement runs.
    /// </summary>
    private string? currentEncryptionKey;

    public IList<KeyValuePair<string, string>>? Options { get; set; }

    public EncryptedDataContextManager(
        ILoggerFactory loggerFactory,
        DbContextOptions<DataContext> options,
        IScriptProvider scriptProvider,
        IBackupExclusionService backupExclusionService,
        IDatabaseEncryptionKeyService? keyService = null,
        IDatabaseMigrationService? migrationService = null)
    {
        logger = loggerFactory.CreateLogger("Imms.EncryptedDataContextManager");
        sharedOptions = options;
        this.scriptProvider = scriptProvider;
        this.backupExclusionService = backupExclusionService;
        this.keyService = keyService;
        this.migrationService = migrationService;
    }

    public Task Initialize(
        string databasePath,
        DbInitStrategy strategy,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(databasePath, nameof(databasePath));

        // The whole setup runs on the thread pool, so callers on a UI thread are not blocked by
        // file copies, key checks or schema upgrades.
        return Task.Run(async () =>
        {
            ct.ThrowIfCancellationRequested();

            var watch = System.Diagnostics.Stopwatch.StartNew();

            logger.LogInformation("Initializing encrypted database: {DatabasePath} ...", databasePath);

            // Extract profile ID from database path for encryption key management
            var profileId = ExtractProfileIdFromPath(databasePath);

            // Check if database file exists before encryption key setup
            var databaseExists = File.Exists(databasePath);

            // Get encryption key
            var encryptionKey = await keyService!.GetOrCreateEncryptionKeyAsync(profileId, ct);

            // Store encryption key for connection configuration
            currentEncryptionKey = encryptionKey;

            // Perform migration if plaintext database exists
            if (await migrationService!.NeedsMigrationAsync(databasePath, ct))
            {
                logger.LogInformation("Plaintext database detected, performing migration to encrypted format");

                await migrationService!.MigratePlaintextToEncryptedAsync(databasePath, encryptionKey, deleteOldOnSuccess: false, ct);
            }

            // Validate encryption key and migrate legacy passphrase databases to raw key format.
            if (databaseExists && strategy != DbInitStrategy.CreateNew && !await ValidateAndNormalizeEncryptionKeyAsync(databasePath, encryptionKey, ct))
            {
                logger.LogError("Encryption key validation failed for existing database. Key may have been lost or changed.");
                throw new DatabaseEncryptionKeyException(
                    "Unable to decrypt database. The encryption key may have been lost or the database is corrupted. " +
                    "Please sync your data from the server or contact support.");
            }

            // Pooling is off, so each context opens its own connection and must set the key again,
            // which NewDataContext does.
            var connectionString = $"Data Source={databasePath};Pooling=False";
            currentOptions = new DbContextOptionsBuilder<DataContext>(sharedOptions)
                .UseSqlite(connectionString, o => o.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery))
                .Options;

            switch(strategy)
            {
                case DbInitStrategy.OpenExisting:
                {
                    await using var connection = new SqliteConnection(connectionString);
                    await SetEncryptionKeyAsync(connection, ct);
                    await SetSqliteOptions(connection, includeJournalMode: true, ct);
                    // Existing database opened - connection pool will be recreated on first query
                    break;
                }
                case DbInitStrategy.CreateNew:
                {
                    // Clear all connection pools to release any locks on the database file.
                    Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

                    SqliteDatabaseFiles.Delete(databasePath);
                    File.Delete(databasePath);
                    File.Delete(databasePath + "-wal");
                    File.Delete(databasePath + "-shm");

                    // Create database file with encryption key and default pragmas
                    await using var dc = new DataContext(currentOptions);
                    // The key must be applied before EnsureCreated, so the new file is written
                    // encrypted from its first page.
                    await SetEncryptionKeyAsync(dc.Database.GetDbConnection(), ct);
                    // Create the database file and initialize schema
                    await dc.Database.EnsureCreatedAsync(ct);
                    // Set default pragmas for new database (includes journal_mode)
                    await SetSqliteOptions(dc.Database.GetDbConnection(), includeJournalMode: true, ct);
                    // Connection pool will be recreated on first query
                    break;
                }
                case DbInitStrategy.EnsureCreated:
                {
                    await using var dc = new DataContext(currentOptions);
                    await SetEncryptionKeyAsync(dc.Database.GetDbConnection(), ct);
                    await dc.Database.EnsureCreatedAsync(ct);
                    await SetSqliteOptions(dc.Database.GetDbConnection(), includeJournalMode: true, ct);
                    break;
                }
                case DbInitStrategy.PerformUpgrade:
                {
                    // Runs before the upgrade so a bundled starter database, when present, is
                    // copied in and upgraded instead of starting from nothing.
                    await CopyEmptyDatabaseIfNewSession(databasePath, ct);

                    await using var connection = new SqliteConnection(connectionString);
                    await SetEncryptionKeyAsync(connection, ct);

                    await SetSqliteOptions(connection, includeJournalMode: true, ct);

                    // Run DbUp migrations
                    var upgrader = DeployChanges.To
                        .SqliteDatabase(new SharedConnection(connection))
                        .WithScripts(scriptProvider)
                        .LogTo(new UpgradeLogger(logger))
                        .Build();

                    try
                    {
                        var result = upgrader.PerformUpgrade();

                        if (!result.Successful)
                        {
                            // A failed upgrade is rethrown so isActive stays false and no context
                            // is handed out against a half-upgraded schema.
                            throw result.Error;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Database upgrade failed for {DatabasePath}", databasePath);
                        throw;
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(strategy), strategy, null);
            }

            // Runs once per manager, after the schema exists, so the first real query does not pay
            // the model-building cost.
            InitializeDataModel();

            // Exclude database and WAL files from device backup
            // Sync handles data restoration after app reinstall, so backup is unnecessary
            await ExcludeDatabaseFromBackupAsync(databasePath, ct);

            // Opens the gate only after every step above succeeded; an exception anywhere leaves
            // NewDataContext waiting.
            isActive = true;

            logger.LogInformation("Encrypted database initialized. Elapsed: {Elapsed}", watch.Elapsed);
        }, ct);
    }

    public async Task<DataContext> NewDataContext(CancellationToken ct = default)
    {
        if (currentOptions is null)
        {
            throw new InvalidOperationException("Not configured/initialized");
        }

        // Waits in one-second steps while closed or still initializing; only the token ends the
        // wait if the manager never becomes active.
        while (!isActive)
        {
            await Task.Delay(TimeSpan.FromSeconds(1), ct);
        }

        var dc = new DataContext(currentOptions);
        await SetEncryptionKeyAsync(dc.Database.GetDbConnection(), ct);

        // New data contexts should only set non-critical pragmas (journal_mode already set in Initialize)
        await SetSqliteOptions(dc.Database.GetDbConnection(), includeJournalMode: false, ct);

        // Disposing the context decrements the open count, which lets Close finish.
        dc.DisposeAction = DataContextDisposeAction;

        Interlocked.Increment(ref dataContexts);

        return dc;
    }

    public async Task Close(CancellationToken ct = default)
    {
        // Cleared first so no new contexts start while the existing ones drain.
        isActive = false;

        try
        {
            while (Interlocked.Read(ref dataContexts) > 0)
            {
                await Task.Delay(TimeSpan.FromSeconds(1), ct);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // A cancelled close reopens the manager, because contexts may still be open and
            // callers keep using it.
            isActive = true;

            throw;
        }

        // Pools are cleared only once no context is open, so no connection in use is cut off.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

        if (ct.IsCancellationRequested)
        {
            isActive = true;

            ct.ThrowIfCancellationRequested();
        }

        logger.LogInformation("Encrypted database closed");
    }

    public void Resume()
    {
        isActive = true;

        logger.LogInformation("Encrypted database resumed");
    }

    // Logger wrapper for DbUp integration
    private sealed class UpgradeLogger : IUpgradeLog
    {
        private readonly ILogger _logger;

        public UpgradeLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void LogTrace(string format, params object[] args) => _logger.LogTrace(format, args);

        public void LogDebug(string format, params object[] args) => _logger.LogDebug(format, args);

        public void LogInformation(string format, params object[] args) => _logger.LogInformation(format, args);

        public void LogWarning(string format, params object[] args) => _logger.LogWarning(format, args);

        public void LogError(string format, params object[] args) => _logger.LogError(format, args);

        public void LogError(Exception ex, string format, params object[] args) => _logger.LogError(ex, format, args);
    }

    /// <summary>
    /// The flag is taken before the model is built, so a second caller may return while the first
    /// is still building it.
    /// </summary>
    private void InitializeDataModel()
    {
        // Thread-safe lazy initialization using Interlocked.CompareExchange
        // This avoids lock contention since model initialization is read-only after first access
        if (Interlocked.CompareExchange(ref dataModelInitialized, 1, 0) == 1)
        {
            return; // Already initialized by another thread
        }

        using var _dc = new DataContext(currentOptions);

        _ = _dc.Model;
    }

    private async Task SetEncryptionKeyAsync(System.Data.Common.DbConnection connection, CancellationToken ct)
    {
        // Use the encryption key set during Initialize, which was already validated
        if (string.IsNullOrWhiteSpace(currentEncryptionKey))
        {
            throw new InvalidOperationException("Encryption key not initialized");
        }
        await ApplyEncryptionKeyAsync(connection, currentEncryptionKey, useRawKey: true, ct);
    }

    private async Task SetSqliteOptions(System.Data.Common.DbConnection connection, bool includeJournalMode, CancellationToken ct)
    {
        // With journal_mode filtered out, a context with no other options skips opening the
        // connection here.
        var options = Options
            ?.Where(it => includeJournalMode || !string.Equals(it.Key, "journal_mode", StringComparison.OrdinalIgnoreCase))
            .ToList();

        if (options is not { Count: > 0 })
        {
            return;
        }

        // Ensure connection is open before executing PRAGMAs
        if (connection.State != ConnectionState.Open)
        {
            await SqliteRetryPolicy.Default.ExecuteAsync(() => connection.OpenAsync(), ct);
        }

        await using var command = connection.CreateCommand();

        command.CommandText = string.Join(Environment.NewLine,
            options.Select(it =>

                !string.IsNullOrEmpty(it.Value)
                    ? $"PRAGMA {it.Key}={it.Value};"
                    : $"PRAGMA {it.Key};"));

        await SqliteRetryPolicy.Default.ExecuteAsync<int>(() => command.ExecuteNonQueryAsync(), ct);
    }

    private void DataContextDisposeAction()
    {
        Interlocked.Decrement(ref dataContexts);
    }

    /// <summary>
    /// Copies the bundled starter database only when no file exists yet; any failure other than
    /// cancellation is reported and ignored, leaving the database to be created empty.
    /// </summary>
    private async Task CopyEmptyDatabaseIfNewSession(string databasePath, CancellationToken ct)
    {
        // Get or create a lock for this specific database path
        // This prevents duplicate copy operations when multiple threads initialize simultaneously
        SemaphoreSlim dbLock;
        {
            lock (DatabaseLocksLock)
            {
                if (!DatabaseLocks.TryGetValue(databasePath, out dbLock!))
                {
                    dbLock = new SemaphoreSlim(1, 1);
                    DatabaseLocks[databasePath] = dbLock;
                }
            }
        }

        // Wait for exclusive access to this database path
        await dbLock.WaitAsync(ct);

        try
        {
            // Double-check if database exists now (another thread may have completed copy while we waited)
            if (File.Exists(databasePath))
            {
                // Database already exists, no need to copy
                return;
            }

            // Check if the profile database exists in embedded resources
            var assembly = typeof(DataContextManager).Assembly;
            // Takes the first resource name ending in imms.sqlite; if several match, only the
            // first is used.
            var resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(name => name.EndsWith("imms.sqlite"));

            if (string.IsNullOrWhiteSpace(resourceName))
            {
                // No embedded database available - fresh install, will be initialized empty
                return;
            }

            try
            {
                // Final check before copying (in case another thread completed between our checks)
                if (File.Exists(databasePath))
                {
                    return;
                }

                // Copy embedded profile database to profile location
                await using var resourceStream = assembly.GetManifestResourceStream(resourceName);
                if (resourceStream != null)
                {
                    // Use a temporary file first, then move atomically
                    var tempDatabasePath = databasePath + ".copytmp";
                    try
                    {
                        await using (var fileStream = new FileStream(tempDatabasePath, FileMode.Create))
                        {
                            await resourceStream.CopyToAsync(fileStream, ct);
                        }

                        // Atomic move
                        File.Move(tempDatabasePath, databasePath);
                    }
                    finally
                    {
                        // Clean up temp file if move failed
                        FileExtensions.SafeDelete(tempDatabasePath);
                    }

                    // Migrate to encrypted format after copying from embedded resource
                    if (!string.IsNullOrWhiteSpace(currentEncryptionKey))
                    {
                        await migrationService!.MigratePlaintextToEncryptedAsync(databasePath, currentEncryptionKey, deleteOldOnSuccess: false, ct);
                    }
                }
                else
                {
                    // Resource stream is null - treat like no embedded database (fresh install path)
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Report but don't fail - will be initialized empty and synced from server
                ExceptionHandler.OnIgnoredException(ex);
            }
        }
        finally
        {
            // Release the lock so other threads can proceed
            dbLock.Release();
        }
    }

    /// <summary>
    /// Extracts profile ID from database path, taken from the name of the containing directory.
    /// Fails fast if the path has no usable directory name.
    /// </summary>
    private static string ExtractProfileIdFromPath(string databasePath)
    {
        // The profile ID is the folder name, e.g. "profiles/abc123/imms.sqlite" gives "abc123"; a
        // bare file name throws.
        var directory = Path.GetDirectoryName(databasePath);

        if (string.IsNullOrEmpty(directory))
        {
            throw new ArgumentException(AppResources.CannotExtractProfileIdFromDatabasePath, nameof(databasePath));
        }

        var profileIdFromDirectory = Path.GetFileName(directory);

        if (!string.IsNullOrWhiteSpace(profileIdFromDirectory))
        {
            return profileIdFromDirectory;
        }

        throw new ArgumentException(AppResources.CannotExtractProfileIdFromDatabasePath, nameof(databasePath));
    }

    /// <summary>
    /// Excludes database and WAL files from device backup.
    /// Failures are logged and do not stop initialization.
    /// </summary>
    private async Task ExcludeDatabaseFromBackupAsync(string databasePath, CancellationToken ct)
    {
        try
        {
            // Exclude main database file
            await backupExclusionService.ExcludeFromBackupAsync(databasePath, ct);

            // Exclude WAL file if it exists
            var walPath = databasePath + "-wal";
            if (File.Exists(walPath))
            {
                await backupExclusionService.ExcludeFromBackupAsync(walPath, ct);
            }

            // Exclude SHM file if it exists
            var shmPath = databasePath + "-shm";
            if (File.Exists(shmPath))
            {
                await backupExclusionService.ExcludeFromBackupAsync(shmPath, ct);
            }

            logger.LogInformation("Database files excluded from backup: {DatabasePath}", databasePath);
        }
        catch (Exception ex)
        {
            // Non-critical - log but don't fail initialization
            logger.LogWarning(ex, "Failed to exclude database from backup (non-critical): {DatabasePath}", databasePath);
        }
    }

    /// <summary>
    /// Validates that the encryption key can decrypt the database BEFORE migrations run.
    /// This prevents corrupting the database with migrations when the key has changed.
    /// </summary>
    private async Task<bool> ValidateAndNormalizeEncryptionKeyAsync(string databasePath, string encryptionKey, CancellationToken ct)
    {
        // The raw key format is tried first; the passphrase format is tried only if that fails.
        if (await TryValidateEncryptionKeyAsync(databasePath, encryptionKey, useRawKey: true, rekeyOnSuccess: false, ct))
        {
            return true;
        }

        // Backward-compatible migration path for databases that were encrypted via passphrase mode.
        if (!await TryValidateEncryptionKeyAsync(databasePath, encryptionKey, useRawKey: false, rekeyOnSuccess: true, ct))
        {
            return false;
        }

        logger.LogInformation("Rekeyed database to use raw encryption key format for faster opens.");

        return true;
    }

    private static async Task ApplyEncryptionKeyAsync(
        System.Data.Common.DbConnection connection,
        string encryptionKey,
        bool useRawKey,
        CancellationToken ct)
    {
        if (connection.State != ConnectionState.Open)
        {
            await SqliteRetryPolicy.Default.ExecuteAsync(() => connection.OpenAsync(), ct);
        }

        await using var command = connection.CreateCommand();
        command.CommandText = $"PRAGMA key = {(useRawKey ? FormatRawEncryptionKey(encryptionKey) : FormatPassphraseKey(encryptionKey))};";
        await SqliteRetryPolicy.Default.ExecuteAsync<int>(() => command.ExecuteNonQueryAsync(), ct);
    }

    private async Task<bool> TryValidateEncryptionKeyAsync(
        string databasePath,
        string encryptionKey,
        bool useRawKey,
        bool rekeyOnSuccess,
        CancellationToken ct)
    {
        var validationConnectionString = $"Data Source={databasePath};Pooling=False";

        try
        {
            await using var connection = new SqliteConnection(validationConnectionString);
            await connection.OpenAsync(ct);

            await ApplyEncryptionKeyAsync(connection, encryptionKey, useRawKey, ct);

            await using var testCommand = connection.CreateCommand();
            // Applying a key never fails by itself; only reading the schema shows whether the key
            // decrypts the file.
            testCommand.CommandText = "SELECT count(*) FROM sqlite_master;";
            await testCommand.ExecuteScalarAsync(ct);

            if (rekeyOnSuccess)
            {
                await RekeyToRawAsync(connection, encryptionKey, ct);
            }

            logger.LogDebug("Encryption key validation succeeded (raw key: {RawKey})", useRawKey);
            return true;
        }
        catch (SqliteException ex) when (
            ex.Message.Contains("file is not a database") ||
            ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_NOTADB)
        {
            logger.LogWarning(ex, "Encryption key validation failed (raw key: {RawKey})", useRawKey);
            return false;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Unexpected error during encryption key validation (raw key: {RawKey})", useRawKey);
            throw;
        }
    }

    private static async Task RekeyToRawAsync(
        System.Data.Common.DbConnection connection,
        string encryptionKey,
        CancellationToken ct)
    {
        if (connection.State != ConnectionState.Open)
        {
            await SqliteRetryPolicy.Default.ExecuteAsync(() => connection.OpenAsync(), ct);
        }

        await using var command = connection.CreateCommand();
        command.CommandText = $"PRAGMA rekey = {FormatRawEncryptionKey(encryptionKey)};";
        await SqliteRetryPolicy.Default.ExecuteAsync<int>(() => command.ExecuteNonQueryAsync(), ct);
    }

    /// <summary>
    /// The key must be exactly 64 hex characters (32 bytes) and is passed as a blob literal, e.g.
    /// "x'00ff…'" wrapped in double quotes.
    /// </summary>
    private static string FormatRawEncryptionKey(string encryptionKey)
    {
        if (string.IsNullOrWhiteSpace(encryptionKey) ||
            encryptionKey.Length != 64 ||
            !encryptionKey.All(char.IsAsciiHexDigit))
        {
            throw new ArgumentException(
                "Encryption key must be a 64-character hexadecimal string.",
                nameof(encryptionKey));
        }

        return $"\"x'{encryptionKey}'\"";
    }

    private static string FormatPassphraseKey(string encryptionKey)
    {
        if (string.IsNullOrWhiteSpace(encryptionKey))
        {
            throw new ArgumentException(
                "Encryption key cannot be null or whitespace.",
                nameof(encryptionKey));
        }

        // Single quotes are doubled so the passphrase stays one SQL string literal, e.g. it's
        // becomes 'it''s'.
        return $"'{encryptionKey.Replace("'", "''")}'";
    }
}

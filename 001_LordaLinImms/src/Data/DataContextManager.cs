using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using DbUp;
using DbUp.Engine.Output;
using DbUp.Sqlite.Helpers;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data;

/// <summary>
/// Implements both the lifecycle interface and the factory interface, so callers that only create
/// contexts and callers that open or close the database share one state: the options, the flags and
/// the live-context counter.
/// </summary>
public sealed class DataContextManager(
    DbContextOptions<DataContext> sharedOptions,
    DbUp.Engine.IScriptProvider scriptProvider
) : IDataContextManager, IDataContextFactory
{
    /// <summary>
    /// Static, so it is shared by every instance; the CompareExchange in InitializeDataModel flips
    /// it from 0 to 1 once, and later calls skip the model build.
    /// </summary>
    private static int dataModelInitialized;

    private readonly DbContextOptions<DataContext> sharedOptions =
        sharedOptions ?? throw new ArgumentNullException(nameof(sharedOptions));

    private readonly DbUp.Engine.IScriptProvider scriptProvider =
        scriptProvider ?? throw new ArgumentNullException(nameof(scriptProvider));

    /// <summary>
    /// Null until Initialize has built the options; NewDataContext throws while it is null.
    /// Initialize replaces it on every call.
    /// </summary>
    private volatile DbContextOptions<DataContext>? currentOptions;
    /// <summary>
    /// Set at the end of a successful Initialize when a check is due. Cleared by Close, or by an
    /// integrity pass whose outcome is not Deferred.
    /// </summary>
    private PendingIntegrityCheck? pendingIntegrityCheck;
    private string? currentConnectionString;
    /// <summary>
    /// Context creation proceeds only while this is true; Initialize, Close and the integrity pass
    /// clear it while they run.
    /// </summary>
    private volatile bool isActive;
    /// <summary>
    /// When true, context requests throw at once instead of waiting for isActive; only Initialize
    /// and Resume clear it.
    /// </summary>
    private volatile bool isResetBlocked;
    /// <summary>
    /// Number of contexts handed out and not yet disposed: incremented in NewDataContext,
    /// decremented by DataContextDisposeAction, polled by Close and by the integrity drain.
    /// </summary>
    private long dataContexts;

    /// <summary>
    /// Per async flow, whether the flow already holds a context: a data action nested in another
    /// is not kept waiting while the manager is inactive, since Close waits for the outer context.
    /// </summary>
    private static readonly AsyncLocal<bool> FlowHoldsContext = new();
    /// <summary>
    /// Bounds how long the integrity pass waits, first for the creation gate and then for live
    /// contexts, before it gives up with Deferred.
    /// </summary>
    private static readonly TimeSpan DefaultIntegrityCheckDrainTimeout = TimeSpan.FromSeconds(30);

    public bool HasPendingIntegrityCheck => Volatile.Read(ref pendingIntegrityCheck) != null;

    public IList<KeyValuePair<string, string>> Options { get; set; } =
    [
        KeyValuePair.Create("journal_mode", "WAL"),
        KeyValuePair.Create("temp_store", "MEMORY"),
        KeyValuePair.Create("synchronous", "OFF"),
        KeyValuePair.Create("busy_timeout", "60000"),
        KeyValuePair.Create("optimize", string.Empty),
    ];

    /// <summary>
    /// Passed to IntegrityCheckSidecar.IsCheckDue to decide whether Initialize schedules a check.
    /// </summary>
    public TimeSpan IntegrityCheckCooldown { get; set; } = TimeSpan.FromHours(24);

    /// <summary>
    /// Used for the sidecar timestamps and for the timer that bounds the integrity drain; it can be
    /// replaced through this setter.
    /// </summary>
    public TimeProvider TimeProvider { get; set; } = TimeProvider.System;

    private readonly ILogger logger = Logging.GetLogger<DataContextManager>();

    // Sqlite allows only one writer at a time and therefore access must be serialised
    // wherever engine-level SQLite state is modified.
    // Reserve this gate for data-context creation, not view/query execution.
    private readonly SemaphoreSlim sqliteOptionsGate = new(1, 1);
    /// <summary>
    /// Held from the moment WaitForActiveContextCreationSlot returns until NewDataContext finishes
    /// building the context. The integrity pass holds it for its whole run, so no context can be
    /// created during validation.
    /// </summary>
    private readonly SemaphoreSlim contextCreationGate = new(1, 1);
    /// <summary>
    /// Serialises Initialize, Close and PerformPendingIntegrityCheckAsync against one another.
    /// </summary>
    private readonly SemaphoreSlim integrityMaintenanceGate = new(1, 1);

    public Task Initialize(
        string databasePath,
        DbInitStrategy strategy,
        CancellationToken ct = default
    )
    {
        if (string.IsNullOrWhiteSpace(databasePath))
        {
            throw new ArgumentException(nameof(databasePath));
        }

        // The token is also passed to Task.Run, so a token that is already cancelled keeps the
        // body from starting at all.
        return Task.Run(
            async () =>
            {
                ct.ThrowIfCancellationRequested();
                await integrityMaintenanceGate.WaitAsync(ct);
                try
                {
                    // Context requests that arrive during initialisation wait in
                    // WaitForActiveContextCreationSlot. A reset block left by an earlier session
                    // is cleared so the new session can open.
                    isActive = false;
                    isResetBlocked = false;
                    pendingIntegrityCheck = null;

                    var sw = Stopwatch.StartNew();
                    logger.LogInformation(
                        "Initializing database: {DatabasePath} ...",
                        databasePath
                    );

                    // The connection string is kept for the recovery dialog shown when
                    // NewDataContext meets corruption.
                    var connectionString = $"Data Source={databasePath};Pooling=False";
                    currentConnectionString = connectionString;

                    // Builds on sharedOptions, so any configuration shared by the application
                    // carries over; only the SQLite provider and single-query splitting are added
                    // here.
                    currentOptions = new DbContextOptionsBuilder<DataContext>(sharedOptions)
                        .UseSqlite(
                            connectionString,
                            o =>
                                o.UseQuerySplittingBehavior(
                                    QuerySplittingBehavior.SingleQuery
                                ) // For insert performance
                        )
                        .Options;

                    // Integrity checks are now deferred to after UI initialization
                    // No longer checking here to avoid startup performance impact
                    PendingIntegrityCheck? checkToSchedule = null;
                    // Only an upgrade of a file that already exists can schedule a check; a new
                    // file, or any other strategy, leaves checkToSchedule null.
                    switch (strategy)
                    {
                        case DbInitStrategy.PerformUpgrade
                        when File.Exists(databasePath):
                            var sidecarPath = IntegrityCheckSidecar.GetSidecarPath(databasePath);
                            var (checkDue, timeSinceLastPass) = IntegrityCheckSidecar.IsCheckDue(
                                sidecarPath, databasePath, IntegrityCheckCooldown, TimeProvider, logger);
                            // The sidecar file and the cooldown decide this. When no check is due,
                            // the log reports how long ago the last pass was.
                            if (checkDue)
                            {
                                // The check is only recorded here; it is published to
                                // pendingIntegrityCheck after the strategy below has succeeded.
                                checkToSchedule = new PendingIntegrityCheck(
                                    databasePath,
                                    connectionString,
                                    sidecarPath);
                            }
                            else
                            {
                                logger.LogInformation(
                                    "Skipping integrity check — last passed {Age:hh\\:mm\\:ss} ago (cooldown: {Cooldown})",
                                    timeSinceLastPass, IntegrityCheckCooldown);
                            }

                            break;
                    }

                    switch (strategy)
                    {
                        case DbInitStrategy.EnsureCreated:
                            var tempContext = new DataContext(currentOptions);
                            try
                            {
                                await tempContext.Database.EnsureCreatedAsync(ct);
                                await SetSqliteOptions(
                                    tempContext.Database.GetDbConnection(),
                                    SqliteRetryPolicy.Default,
                                    ct
                                );
                            }
                            finally
                            {
                                await tempContext.DisposeAsync();
                            }

                            break;
                        // Deletes any existing database before creating it, so all existing data
                        // is lost.
                        case DbInitStrategy.CreateNew:
                            var newContext = new DataContext(currentOptions);
                            try
                            {
                                await newContext.Database.EnsureDeletedAsync(ct);
                                await newContext.Database.EnsureCreatedAsync(ct);
                                await SetSqliteOptions(
                                    newContext.Database.GetDbConnection(),
                                    SqliteRetryPolicy.Default,
                                    ct
                                );
                            }
                            finally
                            {
                                await newContext.DisposeAsync();
                            }

                            break;
                        case DbInitStrategy.OpenExisting:
                            var connection = new SqliteConnection(connectionString);
                            try
                            {
                                await SetSqliteOptions(connection, SqliteRetryPolicy.Default, ct);
                            }
                            finally
                            {
                                if (connection is not null)
                                {
                                    await connection.DisposeAsync();
                                }
                            }

                            break;
                        case DbInitStrategy.PerformUpgrade:
                            await CopyEmptyDatabaseIfNewSession(databasePath, ct);

                            var connection2 = new SqliteConnection(connectionString);
                            try
                            {
                                await SetSqliteOptions(
                                    connection2,
                                    SqliteRetryPolicy.StorageFullOnly,
                                    ct
                                );
                                // Reads the schema table so an unreadable file fails here, before
                                // DbUp touches it.
                                await ConfirmDatabaseReadableAsync(connection2, ct);
                                var dbUp = DeployChanges
                                    .To.SqliteDatabase(new SharedConnection(connection2))
                                    .WithScripts(scriptProvider)
                                    .LogTo(new UpgradeLogger(logger))
                                    .Build();

                                try
                                {
                                    // When the upgrade reports failure, its error is thrown and
                                    // then logged and rethrown, so the returned task faults and
                                    // isActive stays false.
                                    var upgrade = dbUp.PerformUpgrade();
                                    if (!upgrade.Successful)
                                    {
                                        throw upgrade.Error;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.LogError(ex, "Database upgrade failed for {DatabasePath}", databasePath);
                                    throw;
                                }
                            }
                            finally
                            {
                                if (connection2 is not null)
                                {
                                    await connection2.DisposeAsync();
                                }
                            }

                            break;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(strategy), strategy, null);
                    }

                    // Runs only after the file is ready, because it builds a context from
                    // currentOptions.
                    InitializeDataModel();
                    // Pending check must be in place before isActive is set: a caller that
                    // observes isActive=true must also see the pending check.
                    pendingIntegrityCheck = checkToSchedule;
                    isActive = true;
                    if (checkToSchedule is not null)
                    {
                        logger.LogInformation(
                            "Database integrity validation is due and will run after the main view appears"
                        );
                    }
                    logger.LogInformation("Database initialized. Elapsed: {Elapsed}", sw.Elapsed);
                }
                finally
                {
                    // Released in finally, so a failed or cancelled Initialize does not keep Close
                    // or the integrity pass waiting.
                    integrityMaintenanceGate.Release();
                }
            },
            ct
        );
    }

    /// <summary>
    /// Runs the check recorded by Initialize. It stops new context creation, waits for live
    /// contexts to drain, validates, and maps the result to an outcome. When the drain times out it
    /// returns Deferred and keeps the check pending. Outcomes that require a session reset or a
    /// full sync leave creation blocked until Resume.
    /// </summary>
    public async Task<IntegrityMaintenanceOutcome> PerformPendingIntegrityCheckAsync(
        CancellationToken ct = default
    )
    {
        await integrityMaintenanceGate.WaitAsync(ct);
        try
        {
            // A snapshot taken under the maintenance gate; Initialize and Close cannot replace the
            // field while the gate is held.
            var pendingCheck = pendingIntegrityCheck;
            if (pendingCheck == null)
            {
                return IntegrityMaintenanceOutcome.NoPendingCheck;
            }

            // The prior flags are saved so that every exit path below can restore them. isActive
            // is cleared at once, so new requests start waiting.
            var wasActive = isActive;
            var wasResetBlocked = isResetBlocked;
            var pauseCompleted = false;
            var requiresSessionReset = false;
            isActive = false;
            var acquiredContextCreation = false;

            // Serialize against other context creation attempts, then allow the maintenance pass
            // to open a raw validation connection before any future normal contexts are created.
            using var maintenanceDelayCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // A one-shot timer, with an infinite period, cancels the linked source after the drain
            // timeout. Because the source is linked to ct, caller cancellation cancels it as well.
            var maintenanceDelayTimer = TimeProvider.CreateTimer(
                static state => ((CancellationTokenSource)state!).Cancel(),
                maintenanceDelayCts,
                DefaultIntegrityCheckDrainTimeout,
                Timeout.InfiniteTimeSpan
            );
            // Disposing the timer on exit keeps it from firing into a disposed token source.
            await using var _ = maintenanceDelayTimer.ConfigureAwait(false);

            try
            {
                // Waiting on the timed token means that a context creation which is stuck also
                // counts against the same timeout.
                await contextCreationGate.WaitAsync(maintenanceDelayCts.Token);
                acquiredContextCreation = true;
                if (!await WaitForDataContextsToDrainAsync(maintenanceDelayCts.Token, ct))
                {
                    isActive = wasActive;
                    return IntegrityMaintenanceOutcome.Deferred;
                }

                var result = await ValidateDatabaseIntegrityAsync(pendingCheck, ct);
                // Any outcome other than Deferred consumes the check, so it will not run again in
                // this session.
                if (result != IntegrityMaintenanceOutcome.Deferred)
                {
                    pendingIntegrityCheck = null;
                }
                pauseCompleted = true;
                requiresSessionReset = result is IntegrityMaintenanceOutcome.RequiresSessionReset
                    or IntegrityMaintenanceOutcome.RequiresFullSync;
                return result;
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested &&
                                                     maintenanceDelayCts.IsCancellationRequested)
            {
                // Reached only when the timer, not the caller, cancelled the gate wait; caller
                // cancellation propagates to the caller instead.
                logger.LogWarning(
                    "Deferred database integrity validation did not start because context creation or active contexts did not drain within {Timeout}",
                    DefaultIntegrityCheckDrainTimeout);
                isActive = wasActive;
                return IntegrityMaintenanceOutcome.Deferred;
            }
            finally
            {
                // State is restored after validation has finished, or at once if the pass failed
                // or was cancelled. Session reset and full
                // sync leave the manager inactive and blocked. New contexts then fail fast until
                // Resume is called.
                if (pauseCompleted)
                {
                    // Example: if recovery fails, the result is RequiresSessionReset, so isActive
                    // ends false and isResetBlocked ends true, and later NewDataContext calls
                    // throw until Resume.
                    if (requiresSessionReset)
                    {
                        isActive = false;
                        isResetBlocked = true;
                    }
                    else
                    {
                        isActive = wasActive;
                        isResetBlocked = wasResetBlocked;
                    }
                }
                else
                {
                    // The pass failed or was cancelled before validation finished. isResetBlocked
                    // was never changed on this path, so only isActive is restored.
                    isActive = wasActive;
                }
                // The gate is released only if it was acquired; releasing a semaphore with a
                // maximum of 1 that was not held would throw SemaphoreFullException.
                if (acquiredContextCreation)
                {
                    contextCreationGate.Release();
                }
            }
        }
        finally
        {
            integrityMaintenanceGate.Release();
        }
    }

    /// <summary>
    /// The non-async wrapper sets the flag in the caller's own execution context. The returned
    /// context must be disposed, because disposal decrements the live count that Close waits on.
    /// </summary>
    public Task<DataContext> NewDataContext(CancellationToken ct = default)
    {
        // Set in the caller's flow, so the data actions its action runs see it.
        var nested = FlowHoldsContext.Value;
        FlowHoldsContext.Value = true;
        return NewDataContext(nested, ct);
    }

    private async Task<DataContext> NewDataContext(bool nested, CancellationToken ct)
    {
        if (currentOptions == null)
        {
            throw new InvalidOperationException("Not configured/initialized");
        }

        // On return the creation gate is held; the finally below releases it.
        await WaitForActiveContextCreationSlot(nested, ct);

        DataContext? dc = null;
        try
        {
            dc = new DataContext(currentOptions);

            // Attaches the hook that decrements dataContexts, the counter that Close and the
            // integrity pass wait on.
            dc.DisposeAction = DataContextDisposeAction;

            Interlocked.Increment(ref dataContexts);
            await SetSqliteOptions(dc.Database.GetDbConnection(), ct);
            return dc;
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_CORRUPT)
        {
            // For corruption the context is disposed, the recovery dialog is shown with the stored
            // connection string, and the error is rethrown wrapped in DatabaseCorruptionException.
            if (dc is not null)
            {
                await dc.DisposeAsync();
            }

            logger.LogCritical(
                ex,
                "Database corruption detected when creating DataContext"
            );

            await DatabaseRecoveryPresenter.ShowAsync(currentConnectionString, logger, ct);

            throw new DatabaseCorruptionException("Database corrupted during operation", ex);
        }
        catch
        {
            if (dc is not null)
            {
                await dc.DisposeAsync();
            }

            throw;
        }
        finally
        {
            // Releases the slot taken in WaitForActiveContextCreationSlot, on success and on
            // failure alike; the context itself outlives the gate and stays counted.
            contextCreationGate.Release();
        }
    }

    /// <summary>
    /// Stops context creation, waits for every live context to be disposed, then clears the pending
    /// check and the connection pools. If it is cancelled or fails, isActive, isResetBlocked and
    /// the pending check are restored to their values from before the call.
    /// </summary>
    public async Task Close(CancellationToken ct = default)
    {
        await integrityMaintenanceGate.WaitAsync(ct);
        var wasActive = isActive;
        var wasResetBlocked = isResetBlocked;
        var previousPendingIntegrityCheck = pendingIntegrityCheck;
        var closeSucceeded = false;

        try
        {
            isActive = false;

            // Taking and releasing the gate at once waits out any creation already in progress, so
            // that context is counted before the drain loop reads the counter.
            await contextCreationGate.WaitAsync(ct);
            contextCreationGate.Release();

            // There is no timeout here: the loop polls once a second until every context is
            // disposed or ct is cancelled.
            while (Interlocked.Read(ref dataContexts) > 0)
            {
                await Task.Delay(TimeSpan.FromSeconds(1), ct);
            }
            pendingIntegrityCheck = null;

            SqliteConnection.ClearAllPools();
            closeSucceeded = true;
            logger.LogInformation("Database closed");
        }
        finally
        {
            if (!closeSucceeded)
            {
                isActive = wasActive;
                isResetBlocked = wasResetBlocked;
                pendingIntegrityCheck = previousPendingIntegrityCheck;
            }

            integrityMaintenanceGate.Release();
        }
    }

    /// <summary>
    /// Takes no gate and clears the reset block, so waiting requests proceed at their next poll.
    /// </summary>
    public void Resume()
    {
        isActive = true;
        isResetBlocked = false;
        logger.LogInformation("Database resumed");
    }

    /// <summary>
    /// Returns only while holding contextCreationGate with the manager active and not blocked.
    /// Example: a request sees isActive true, but Close clears it before the gate is acquired; the
    /// check after WaitAsync fails, the gate is released, and the request goes back to polling.
    /// </summary>
    private async Task WaitForActiveContextCreationSlot(bool nested, CancellationToken ct)
    {
        while (true)
        {
            while (!isActive)
            {
                // A blocked session throws at once instead of polling forever.
                ThrowIfContextCreationResetBlocked();
                // A nested action is cancelled: its outer context stays open while it waits, and
                // Close waits for that context (a logout during a screen's load never ended).
                if (nested)
                {
                    throw new OperationCanceledException("The database is closing.", ct);
                }

                // Polls once a second until isActive is set or ct is cancelled.
                await Task.Delay(TimeSpan.FromSeconds(1), ct);
            }

            await contextCreationGate.WaitAsync(ct);
            // Checked again under the gate, because the integrity pass may have set the block
            // while this request was waiting.
            if (isResetBlocked)
            {
                contextCreationGate.Release();
                throw CreateContextCreationResetBlockedException();
            }

            if (isActive)
            {
                return;
            }

            contextCreationGate.Release();
        }
    }

    /// <summary>
    /// Builds the EF Core model once per process by reading Model on a throwaway context; later
    /// Initialize calls skip it.
    /// </summary>
    private void InitializeDataModel()
    {
        if (Interlocked.CompareExchange(ref dataModelInitialized, 1, 0) == 1)
        {
            return;
        }

        using var context = new DataContext(currentOptions!);
        _ = context.Model;
    }

    /// <summary>
    /// Used for contexts handed out by NewDataContext; journal_mode is left out there and applied
    /// only during Initialize.
    /// </summary>
    private Task SetSqliteOptions(DbConnection connection, CancellationToken ct) =>
        SetSqliteOptions(connection, SqliteRetryPolicy.Default, false, ct);

    /// <summary>
    /// Used by Initialize; this overload includes journal_mode.
    /// </summary>
    private async Task SetSqliteOptions(
        DbConnection connection,
        SqliteRetryPolicy retryPolicy,
        CancellationToken ct
    ) =>
        await SetSqliteOptions(connection, retryPolicy, true, ct);

    private async Task SetSqliteOptions(
        DbConnection connection,
        SqliteRetryPolicy retryPolicy,
        bool includeJournalMode,
        CancellationToken ct
    )
    {
        // A null Options list yields null here, and an empty list yields zero entries; both return
        // before any connection is opened.
        var options = Options
            ?.Where(it =>
                includeJournalMode ||
                !String.Equals(it.Key, "journal_mode", StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (options == null || options.Count == 0)
        {
            return;
        }

        await sqliteOptionsGate.WaitAsync(ct);
        try
        {
            if (connection.State != ConnectionState.Open)
            {
                // Only a closed connection is opened, and the opening goes through the retry
                // policy.
                await retryPolicy.ExecuteAsync(connection.OpenAsync, ct);
            }

            await using var command = connection.CreateCommand();
            command.CommandText = string.Join(
                Environment.NewLine,
                options.Select(it =>
                    string.IsNullOrEmpty(it.Value)
                        ? $"PRAGMA {it.Key};"
                        : $"PRAGMA {it.Key}={it.Value};"
                )
            );
            // The whole batch runs as a single command under the retry policy.
            await retryPolicy.ExecuteAsync(command.ExecuteNonQueryAsync, ct);
        }
        finally
        {
            sqliteOptionsGate.Release();
        }
    }

    /// <summary>
    /// Counting the rows of sqlite_master forces a read of the schema, under the StorageFullOnly
    /// retry policy.
    /// </summary>
    private static async Task ConfirmDatabaseReadableAsync(DbConnection connection, CancellationToken ct)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT count(*) FROM sqlite_master;";

        await SqliteRetryPolicy.StorageFullOnly.ExecuteAsync(command.ExecuteScalarAsync, ct);
    }

    void DataContextDisposeAction()
    {
        Interlocked.Decrement(ref dataContexts);
    }

    private void ThrowIfContextCreationResetBlocked()
    {
        if (isResetBlocked)
        {
            throw CreateContextCreationResetBlockedException();
        }
    }

    private static InvalidOperationException CreateContextCreationResetBlockedException() =>
        new("Database context creation is blocked because the current session requires a database reset");

    /// <summary>
    /// Polls every 100 ms. Returns true once no contexts remain and false when only drainToken
    /// fired; cancellation through callerToken propagates to the caller.
    /// </summary>
    private async Task<bool> WaitForDataContextsToDrainAsync(
        CancellationToken drainToken,
        CancellationToken callerToken
    )
    {
        try
        {
            while (Interlocked.Read(ref dataContexts) > 0)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100), drainToken);
            }

            return true;
        }
        catch (OperationCanceledException) when (!callerToken.IsCancellationRequested &&
                                                 drainToken.IsCancellationRequested)
        {
            logger.LogWarning(
                "Deferred database integrity validation did not start because active contexts did not drain within {Timeout}",
                DefaultIntegrityCheckDrainTimeout);
            return false;
        }
    }

    /// <summary>
    /// Maps the validator's result to an outcome: Completed below Severe, RequiresSessionReset when
    /// recovery fails, and otherwise RequiresFullSync or Recovered according to the recovery
    /// result.
    /// </summary>
    private async Task<IntegrityMaintenanceOutcome> ValidateDatabaseIntegrityAsync(
        PendingIntegrityCheck pendingCheck,
        CancellationToken ct
    )
    {
        logger.LogInformation("Validating database integrity...");

        var validator = new DatabaseIntegrityValidator(pendingCheck.ConnectionString, logger);
        var integrityResult = await validator.ValidateDatabaseAsync(ct);

        // Corruption below Severe is logged and still counts as a pass, which restarts the
        // cooldown. From Severe up the sidecar is invalidated so the next startup checks again.
        if (integrityResult.CorruptionLevel < DatabaseCorruptionLevel.Severe)
        {
            if (integrityResult.CorruptionLevel > DatabaseCorruptionLevel.None)
            {
                logger.LogWarning(
                    "Minor database corruption detected but proceeding: {Message}",
                    integrityResult.ErrorMessage
                );
            }

            // Records the pass in the sidecar, which restarts the cooldown measured by IsCheckDue.
            IntegrityCheckSidecar.MarkPassed(pendingCheck.SidecarPath, pendingCheck.DatabasePath, TimeProvider, logger);
            return IntegrityMaintenanceOutcome.Completed;
        }

        IntegrityCheckSidecar.Invalidate(pendingCheck.SidecarPath, logger);
        logger.LogError(
            "Database corruption detected: Level={Level}, Tables={Tables}",
            integrityResult.CorruptionLevel,
            string.Join(", ", integrityResult.CorruptedTables)
        );

        // Recovery is attempted only at Severe corruption or above, and only after the sidecar has
        // been invalidated.
        var recoveryResult = await validator.RecoverDatabaseAsync(ct);

        if (!recoveryResult.RecoverySuccessful)
        {
            logger.LogError(
                "Database recovery failed: {Message}",
                recoveryResult.Message
            );
            return IntegrityMaintenanceOutcome.RequiresSessionReset;
        }

        logger.LogWarning(
            "Database recovered using {Strategy}. RequiresFullSync: {RequiresSync}",
            recoveryResult.StrategyUsed,
            recoveryResult.RequiresFullSync
        );

        return recoveryResult.RequiresFullSync
            ? IntegrityMaintenanceOutcome.RequiresFullSync
            : IntegrityMaintenanceOutcome.Recovered;
    }

    /// <summary>
    /// Seeds a missing database file from the first embedded resource whose name ends with
    /// "imms.sqlite". With no matching resource, or a null stream, the file is left missing. An
    /// error before the file is created is reported to ExceptionHandler and swallowed.
    /// </summary>
    private static async Task CopyEmptyDatabaseIfNewSession(
        string databasePath,
        CancellationToken ct
    )
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(databasePath);

        if (File.Exists(databasePath))
        {
            return;
        }

        var assembly = typeof(DataContextManager).Assembly;
        var resourceName = assembly
            .GetManifestResourceNames()
            .FirstOrDefault(name => name.EndsWith("imms.sqlite"));

        if (String.IsNullOrWhiteSpace(resourceName))
        {
            return;
        }

        var created = false;
        try
        {
            await using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream is not null)
            {
                // FileMode.CreateNew throws if the file has appeared since the existence check;
                // created is still false then, so that file is left in place.
                var fileStream = new FileStream(databasePath, FileMode.CreateNew);
                created = true;
                await using (fileStream)
                {
                    await stream.SafeCopyToAsync(fileStream, ct);
                }
            }
        }
        catch (Exception ex)
        {
            // A copy that fails partway deletes the partial file and rethrows.
            if (created)
            {
                File.Delete(databasePath);
                throw;
            }

            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    /// <summary>
    /// Carries what the deferred check needs: the database path, the connection string and the
    /// sidecar path.
    /// </summary>
    private sealed record PendingIntegrityCheck(
        string DatabasePath,
        string ConnectionString,
        string SidecarPath);

    /// <summary>
    /// Forwards DbUp's upgrade log calls to the manager's logger, passing DbUp's format strings on
    /// as message templates.
    /// </summary>
    private sealed class UpgradeLogger(ILogger logger) : IUpgradeLog
    {
        public void LogTrace(string format, params object[] args) =>
            logger.LogTrace(format, args);

        public void LogDebug(string format, params object[] args) =>
            logger.LogDebug(format, args);

        public void LogInformation(string format, params object[] args) =>
            logger.LogInformation(format, args);

        public void LogWarning(string format, params object[] args) =>
            logger.LogWarning(format, args);

        public void LogError(string format, params object[] args) =>
            logger.LogError(format, args);

        public void LogError(Exception ex, string format, params object[] args) =>
            logger.LogError(ex, format, args);
    }
}

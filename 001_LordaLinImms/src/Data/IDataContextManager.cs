using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data;

#if INTEGRITY_OUTCOME_COPY // one-of-several copy: IntegrityMaintenanceOutcome.cs holds the values its callers use
/// <summary>
/// Describes the outcome of a pending integrity-maintenance operation that runs after a scoped backup restore,
/// once the database connection is no longer held by application services.
/// </summary>
public enum IntegrityMaintenanceOutcome
{
    /// <summary>
    /// No pending check was queued, or one ran without an explicit outcome; callers should treat this as
    /// <see cref="Healthy"/>-equivalent safe because no repair could have been triggered.
    /// </summary>
    NoPendingCheck,

    /// <summary>
    /// The restored database passed the post-restore integrity check.
    /// </summary>
    Healthy,

    /// <summary>
    /// A repair (or fallback rebuild) ran and the database is now healthy or rebuilt.
    /// Callers must reload application state to reflect the replaced database files.
    /// </summary>
    AfterRepair,

    /// <summary>
    /// A repair was attempted but the database remains unhealthy afterward.
    /// </summary>
    Unresolved,

    /// <summary>
    /// The check could not run because another repair, restore, or maintenance operation is active.
    /// </summary>
    Deferred,

    /// <summary>
    /// The check ran but recommended a full resync, and the busy-deletion gate deferred action to next startup.
    /// </summary>
    StartupDeferred,

    /// <summary>
    /// The check ran but failed before producing an outcome (for example, an unexpected engine error).
    /// </summary>
    Failed
}
#endif

/// <summary>
/// Provides thread-safe access to data contexts and manages their lifecycle within the application. Supports
/// initialization and closure of the data context.
/// </summary>
/// <remarks>The data context manager acts as the central point for obtaining and controlling data context
/// instances. It must be properly initialized before use and closed when no longer needed to ensure resources are
/// released. All methods are designed to be thread-safe, allowing concurrent access from multiple threads. If a fatal
/// exception occurs, the manager will terminate the application to prevent corrupted state.</remarks>
public interface IDataContextManager : IDataContextFactory
{
    /// <summary>
    /// Asynchronously initializes the data context using the specified database path and initialization strategy.
    /// </summary>
    /// <remarks>This method must be called before performing any database operations. Subsequent calls may have
    /// no effect if the data context is already initialized, depending on the implementation and selected
    /// strategy.</remarks>
    /// <param name="databasePath">The path to the database file to be used for data context initialization. Cannot be null or empty.</param>
    /// <param name="strategy">The strategy to use when initializing the database, such as creating or migrating the database.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the initialization operation.</param>
    /// <returns>A task that represents the asynchronous initialization operation.</returns>
    Task Initialize(string databasePath, DbInitStrategy strategy, CancellationToken ct = default);
    /// <summary>
    /// Indicates whether a deferred, post-restore integrity check is queued.
    /// </summary>
    /// <remarks>
    /// A backup restore flags this when the scoped database files are already replaced but no connection is
    /// open yet, so the integrity check cannot run against a live handle. The next initialization consumes
    /// the flag once <c>PRAGMA integrity_check</c> confirms the restored file is healthy.
    /// </remarks>
    bool HasPendingIntegrityCheck => false;

    /// <summary>
    /// Runs the deferred, post-restore integrity check if one is queued.
    /// </summary>
    /// <param name="ct">A cancellation token that can be used to cancel the check.</param>
    /// <returns>A task whose result describes the outcome of the check; by default <see cref="IntegrityMaintenanceOutcome.NoPendingCheck"/>.</returns>
    Task<IntegrityMaintenanceOutcome> PerformPendingIntegrityCheckAsync(CancellationToken ct = default)
    {
        // By default this reports that no check is pending, to match HasPendingIntegrityCheck
        // being false. Implementations that queue checks must override both.
        return Task.FromResult(IntegrityMaintenanceOutcome.NoPendingCheck);
    }

    /// <summary>
    /// Closes the data context and releases any associated resources.
    /// </summary>
    /// <remarks>After calling this method, the instance should not be used. Ensure that all data operations are
    /// completed before invoking <see cref="Close"/> to avoid unsaved changes or resource leaks.</remarks>
    /// <param name="ct">A cancellation token that can be used to cancel the close operation.</param>
    /// <returns>A task that represents the asynchronous close operation.</returns>
    Task Close(CancellationToken ct = default);

    /// <summary>
    /// Releases the database connection if it has been idle beyond the shutdown threshold, allowing the file to be
    /// closed, in preparation for the Android app to be moved to its recently used apps or for a backup to be
    /// restored. Returns immediately if no context is open or a mutation is in progress.
    /// </summary>
    void Resume();
}

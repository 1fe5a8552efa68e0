using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Queue.SnapshotProcessors;

/// <summary>
/// Base class for entity-specific snapshot processors, handling common sync validation logic.
/// </summary>
public abstract class BaseSnapshotProcessor : ISnapshotProcessor
{
    #region fields
    private const string logMessageCannotBeQueuedEntityDoesNotExist =
        "Snapshot cannot be added to queue: Entity does not exist locally. EntityType={EntityType}, EntityLocalId={EntityLocalId}, SnapshotType={SnapshotType}, Reason={Reason}";

    private const string logMessageEntityHasSyncId =
        "Snapshot can be added to queue: Entity has sync ID. EntityType={EntityType}, EntityLocalId={EntityLocalId}, EntitySyncId={EntitySyncId}";

    private const string logMessageUpdatePendingForEntity =
        "Snapshot can be added to queue: Update pending for entity. EntityType={EntityType}, EntityLocalId={EntityLocalId}";

    private const string logMessageEntityCreationFailedOnServer =
        "Snapshot cannot be added to queue: Entity creation failed on server (no sync ID and no pending update). EntityType={EntityType}, EntityLocalId={EntityLocalId}, Reason={Reason}";

    private ILogger? logger;

    private readonly IServerUpdateQueueService queueService;

    /// <summary>
    /// Provides access to the data action executor for repository operations.
    /// </summary>
    protected readonly IDataActionExecutor DataActionExecutor;

    /// <summary>
    /// Maps snapshot types to their corresponding processing functions.
    /// Each concrete processor initializes this in its constructor.
    /// </summary>
    private Dictionary<Type, Func<DataContext, IServerUpdateSnapshot, CancellationToken, Task<ServerUpdateSnapshotProcessorResult>>> snapshotHandlers;

    /// <summary>
    /// The entity type this processor handles (e.g., typeof(SR)).
    /// </summary>
    protected readonly Type EntityType;
    #endregion

    #region constructors
    protected BaseSnapshotProcessor(
        IServerUpdateQueueService queueService,
        IDataActionExecutor dataActionExecutor,
        Type entityType)
    {
        this.queueService = queueService ?? throw new ArgumentNullException(nameof(queueService));
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        EntityType = entityType ?? throw new ArgumentNullException(nameof(entityType));
        //snapshotHandlers set by concrete constructor
    }
    #endregion

    #region properties
    /// <summary>
    /// Gets the logger for this processor, initialized lazily.
    /// </summary>
    protected ILogger Logger => LazyInitializer.EnsureInitialized(ref logger, () => Logging.GetLogger(GetType()));

    protected abstract string EntityDoesNotExistLocallyErrorMessage { get; }

    protected abstract string EntityCreationFailedOnServerErrorMessage { get; }
    #endregion

    #region methods
    #region public
    /// <summary>
    /// Validates whether the processor can handle the specified snapshot type.
    /// </summary>
    /// <typeparam name="TSnapshot">The snapshot type to check.</typeparam>
    /// <param name="snapshot">The snapshot to check.</param>
    /// <returns>True if the snapshot type is handled by this processor; false otherwise.</returns>
    public bool CanProcessSnapshot<TSnapshot>(TSnapshot snapshot)
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // Lookup is by the exact runtime type, so a subclass of a registered snapshot type is not
        // matched.
        return snapshotHandlers.ContainsKey(snapshot.GetType());
    }

    /// <summary>
    /// Applies snapshot to the local entity based on its type.
    /// </summary>
    /// <typeparam name="TSnapshot">Snapshot type.</typeparam>
    /// <param name="snapshot">Snapshot to apply.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result of the snapshot processing.</returns>
    public async Task<ServerUpdateSnapshotProcessorResult> ProcessSnapshot<TSnapshot>(
        TSnapshot snapshot,
        CancellationToken ct = default)
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // Runs the check inside a context supplied by the executor, so each handler receives a
        // non-null context on this path.
        return await DataActionExecutor.Run((dc, ct) => ProcessSnapshot(dc, snapshot, ct), ct);
    }

    /// <summary>
    /// Applies snapshot to the local entity based on its type.
    /// </summary>
    /// <typeparam name="TSnapshot">Snapshot type.</typeparam>
    /// <param name="dc">Data context for database operations.</param>
    /// <param name="snapshot">Snapshot to apply.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result of the snapshot processing.</returns>
    public async Task<ServerUpdateSnapshotProcessorResult> ProcessSnapshot<TSnapshot>(
       DataContext? dc,
       TSnapshot snapshot,
       CancellationToken ct = default)
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        var snapshotType = snapshot.GetType();

        // Snapshot types with no registered handler get a default result rather than an exception;
        // CanProcessSnapshot lets callers check first.
        var result = snapshotHandlers.TryGetValue(snapshotType, out var handler)
            ? await handler(dc, snapshot, ct)
            : new ServerUpdateSnapshotProcessorResult();

        return result;
    }
    #endregion

    #region protected       
    /// <summary>
    /// Sets the snapshot handlers for this processor, mapping snapshot types to their processing functions.
    /// Called by concrete processors after construction.
    /// </summary>
    /// <param name="entitySnapshotHandlers"> Dictionary mapping snapshot types to processing functions.</param>
    /// <exception cref="ArgumentNullException">Thrown if handlers are null.</exception>
    /// <exception cref="ArgumentException">Thrown if handlers are empty.</exception>
    protected void SetSnapshotHandlers(
        Dictionary<Type, Func<DataContext, IServerUpdateSnapshot, CancellationToken, Task<ServerUpdateSnapshotProcessorResult>>> entitySnapshotHandlers)
    {
        ArgumentNullException.ThrowIfNull(entitySnapshotHandlers);

        // An empty map would make the processor accept nothing, so it is refused at construction
        // time of the concrete processor.
        if (entitySnapshotHandlers.Count == 0)
        {
            throw new ArgumentException(AppResources.SnapshotHandlersCannotBeEmpty, nameof(entitySnapshotHandlers));
        }

        // Must be called from every concrete constructor; until then the handler map is null and
        // CanProcessSnapshot and ProcessSnapshot would throw.
        snapshotHandlers = entitySnapshotHandlers;
    }

    /// <summary>
    /// Processes snapshot after ensuring entity exists locally. Only entity ID (not SyncId) required.
    /// Server snapshots reference entities by server SyncId, but client entities might not have SyncId yet.
    /// </summary>
    /// <typeparam name="TSnapshot">Snapshot type.</typeparam>
    /// <param name="snapshot">Snapshot with entity ID.</param>
    /// <param name="getEntityIdFromAction">Function to extract entity ID from action container.</param>
    /// <param name="dc">Data context.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if snapshot can be queued; false if entity doesn't exist locally.</returns>
    protected async Task<ServerUpdateSnapshotProcessorResult> ProcessSnapshot<TSnapshot>(
        TSnapshot snapshot,
        Func<TSnapshot, long> getEntityIdFromAction,
        DataContext? dc,
        CancellationToken ct)
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // The local id comes from the snapshot itself for the processor's entity type, not from
        // the action; the action id is read separately for the server-identity check.
        var entityLocalId = snapshot.GetEntityId(EntityType);

        var result = await ProcessSnapshot(
          snapshot,
          entityLocalId,
          getEntityIdFromAction,
          dc,
          ct);

        return result;
    }

    /// <summary>
    /// Processes snapshot after ensuring entity exists locally. Only entity ID (not SyncId) required.
    /// Server snapshots reference entities by server SyncId, but client entities might not have SyncId yet.
    /// </summary>
    /// <typeparam name="TSnapshot">Snapshot type.</typeparam>
    /// <param name="snapshot">Snapshot with entity ID.</param>
    /// <param name="entityLocalId">Entity ID.</param>
    /// <param name="getEntityIdFromAction">Function to extract entity ID from action container.</param>
    /// <param name="dc">Data context.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if snapshot can be queued; false if entity doesn't exist locally.</returns>
    protected async Task<ServerUpdateSnapshotProcessorResult> ProcessSnapshot<TSnapshot>(
            TSnapshot snapshot,
            long entityLocalId,
            Func<TSnapshot, long> getEntityIdFromAction,
            DataContext? dc,
            CancellationToken ct)
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        var entityExists = await EntityExistsLocally(entityLocalId, dc, ct);

        if (entityExists)
        {
            // The value passed as entitySyncId is whatever getEntityIdFromAction reads from the
            // action's entity, while entityLocalId is the id looked up locally; the two are kept
            // apart so a record can exist locally before the server has assigned it an identity.
            return await ProcessSnapshotForMissingSyncId(getEntityIdFromAction(snapshot), entityLocalId, EntityType, dc, ct);
        }

        // The entity is missing locally, so the change cannot be tied to any record; logged as a
        // warning and rejected with the type-specific message.
        Logger.LogWarning(
            logMessageCannotBeQueuedEntityDoesNotExist,
            EntityType.Name,
            entityLocalId,
            typeof(TSnapshot).Name,
            EntityDoesNotExistLocallyErrorMessage);

        return new ServerUpdateSnapshotProcessorResult(EntityType, false, EntityDoesNotExistLocallyErrorMessage);
    }

    /// <summary>
    /// Checks if entity exists locally
    /// </summary>
    /// <typeparam name="T">Entity type</typeparam>
    /// <param name="id">Entity ID</param>
    /// <param name="dc">Data context</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>True if entity exists, false otherwise</returns>
    protected Task<bool> EntityExitsLocally<T>(
        long id,
        DataContext? dc,
        CancellationToken ct)
        where T : DataEntity
    {
        // Without a context the query runs in one opened by the executor; with one, it joins the
        // caller's context and its pending state.
        if (dc is null)
        {
            return DataActionExecutor.Run((dc, ct) => dc.Set<T>().AnyAsync(it => it.Id == id, ct), ct);
        }

        return dc.Set<T>().AnyAsync(it => it.Id == id, ct);
    }

    /// <summary>
    /// Checks whether entity exists locally. Must be implemented by child classes.
    /// </summary>
    /// <param name="id">Entity ID.</param>
    /// <param name="dc">Data context.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if entity exists locally; false otherwise.</returns>
    protected abstract Task<bool> EntityExistsLocally(
        long id,
        DataContext? dc,
        CancellationToken ct);

    private async Task<ServerUpdateSnapshotProcessorResult> ProcessSnapshotForMissingSyncId(
        long entitySyncId,
        long entityLocalId,
        Type entityType,
        DataContext? dc,
        CancellationToken ct)
    {
        // A non-default value means the server already knows the record, so the change can be
        // queued without looking at pending jobs. A value of 0 falls through to the
        // pending-creation check.
        if (entitySyncId != default)
        {
            Logger.LogDebug(
                logMessageEntityHasSyncId,
                entityType.Name,
                entityLocalId,
                entitySyncId);

            return new ServerUpdateSnapshotProcessorResult(entityType);
        }

        // With no server identity yet, the change may still be queued if an earlier creation
        // update for the same record is waiting, so it will travel after that creation.
        if (await HasUpdatePendingFor(entityType, entityLocalId, dc, ct))
        {
            Logger.LogDebug(logMessageUpdatePendingForEntity,
            entityType.Name,
            entityLocalId);

            return new ServerUpdateSnapshotProcessorResult(entityType);
        }

        // No server identity and nothing pending: the creation is treated as failed on the server
        // and the change is rejected rather than queued against a record the server cannot
        // resolve.
        Logger.LogWarning(
            logMessageEntityCreationFailedOnServer,
            entityType.Name,
            entityLocalId,
            EntityCreationFailedOnServerErrorMessage);

        return new ServerUpdateSnapshotProcessorResult(entityType, false, EntityCreationFailedOnServerErrorMessage);
    }

    private Task<bool> HasUpdatePendingFor(Type entityType, long entityLocalId, DataContext? dc, CancellationToken ct)
    {
        // Without a data context the in-memory queue service answers; with one, the stored
        // dependency rows are queried inside the caller's context instead.
        if (dc is null)
        {
            return Task.FromResult(queueService.HasUpdatePendingFor(entityType, entityLocalId));
        }

        // dynamic: it.Type == ServerUpdateDependencyType.Entity|Transitive && it.Name == entityName && it.Reference == entityId && (it.Job.Status ==  ServerUpdateStatus.Queued|Error|Conflict|Rollback|Discard|DiscardRollback )
        if (entityLocalId == default)
        {
            // A local id of 0 would match no real record, so it is rejected before building the
            // query instead of silently returning false.
            throw new InvalidOperationException(nameof(entityLocalId));
        }
        // Dependency rows store the type name and the reference as strings, so both sides are
        // formatted the same way here; the invariant culture keeps the id text stable, e.g. 1234
        // stays "1234" regardless of device locale.
        var typeName = entityType.GetFullName(true);
        var entityLocalIdString = entityLocalId.ToString(System.Globalization.CultureInfo.InvariantCulture);

        // A job still counts as pending in any of these non-final states, including Error,
        // Conflict and the discard/rollback states; a dependency may be direct (Entity) or
        // Transitive.
        return dc.Set<Data.Entities.ServerUpdateDependency>()
            .AnyAsync(it =>
                (it.Type == Data.Entities.ServerUpdateDependencyType.Entity || it.Type == Data.Entities.ServerUpdateDependencyType.Transitive) &&
                it.Name == typeName &&
                it.Reference == entityLocalIdString &&
                (it.Job.Status == Data.Entities.ServerUpdateStatus.Queued ||
                 it.Job.Status == Data.Entities.ServerUpdateStatus.Error ||
                 it.Job.Status == Data.Entities.ServerUpdateStatus.Conflict ||
                 it.Job.Status == Data.Entities.ServerUpdateStatus.Rollback ||
                 it.Job.Status == Data.Entities.ServerUpdateStatus.Discard ||
                 it.Job.Status == Data.Entities.ServerUpdateStatus.DiscardRollback),
                ct);
    }
    #endregion
    #endregion
}

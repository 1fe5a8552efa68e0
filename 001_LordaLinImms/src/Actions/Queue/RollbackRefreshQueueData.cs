/*
 * Immutable record carrying the marker, entity type and sync id, protected task sync ids and
 * refresh kind for one rollback refresh.
 */
namespace LordaLin.Imms.Actions.Queue;

internal sealed record RollbackRefreshQueueData(
    long MarkerId,
    Type EntityType,
    long EntitySyncId,
    HashSet<long> ProtectedTaskSyncIds,
    ResetDeviceTaskRollbackRefreshKind Kind);

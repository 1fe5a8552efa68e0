using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Interface for server unit of work instances that can be committed.
/// </summary>
public interface IServerUpdateAction
{
    /// <summary>
    /// Gets or sets the snapshot of the action before execution.
    /// </summary>
    IServerUpdateSnapshot? Snapshot { get; set; }

    /// <summary>
    /// Performs the commit operation, making all actions to the remote server.
    /// </summary>
    Task Commit(DataContext dc, ImmsClient client, CancellationToken ct = default);

    /// <summary>
    /// Performs the rollback operation, resetting all entities to their pre-commit state.
    /// </summary>
    Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default);

    /// <summary>
    /// Performs the discard operation.
    /// </summary>
    Task Discard(DataContext dc, CancellationToken ct = default);

    /// <summary>
    /// Logs the committed action.
    /// </summary>
    Task Log(DataContext dc, ImmsClient client, RequestLog log, CancellationToken ct = default);

    /// <summary>
    /// Performs actions in reaction to an exception.
    /// </summary>
    Task Error(DataContext dc, Exception e, CancellationToken ct = default);

    /// <summary>
    /// Updates the content of a dependent action's request(s) that will be uploaded later.
    /// </summary>
    Task UpdateDependent(
        IEnumerable<IServerUpdateAction> dependentActions,
        CancellationToken ct = default
    );
}

/// <summary>
/// Interface for server unit of work instances that can be committed.
/// </summary>
public interface IServerUpdateAction<TSnapshot> : IServerUpdateAction
    where TSnapshot : IServerUpdateSnapshot
{
    /// <summary>
    /// Hides the untyped Snapshot, so implementers expose a snapshot of the concrete type.
    /// </summary>
    new TSnapshot? Snapshot { get; set; }
}

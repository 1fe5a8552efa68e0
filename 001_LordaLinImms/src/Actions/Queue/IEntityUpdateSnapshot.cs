using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// A server update job with entity update tracking.
/// </summary>
public interface IEntityUpdateSnapshot : IServerUpdateSnapshot
{
    /// <summary>
    /// The action instance.
    /// </summary>
    object Action { get; }

    /// <summary>
    /// The changes to be submitted to the server.
    /// </summary>
    ISet<EntityUpdateRecord> Updates { get; }

    /// <summary>
    /// Gets all server-side dependencies for tasks in this update snapshot.
    /// </summary>
    ISet<IServerUpdateDependency> GetDependencies();
}

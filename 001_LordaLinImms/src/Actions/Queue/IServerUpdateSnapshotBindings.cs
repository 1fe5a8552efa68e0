namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Delegate bindings of a server update snapshot.
/// </summary>
public interface IServerUpdateSnapshotBindings
{
    /// <summary>
    /// Delegate used when the queue does not get a concrete action object type.
    /// </summary>
    Func<CancellationToken, Task>? Commit { get; set; }
}

namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Callback payload for a server update job performing the work using
/// its configured action object and the request payload.
/// </summary>
public interface IServerUpdateSnapshot
{
    /// <summary>
    /// The snapshot description exposed to the UI.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Runs the snapshot's own commit work. This is the path used when the queue has no concrete
    /// action object.
    /// </summary>
    Task Commit(CancellationToken ct = default);
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Represents a snapshot of the state of an entity at a given point in time, which can be asynchronously applied to
/// the server.
/// </summary>
public abstract class ServerUpdateSnapshot : IServerUpdateSnapshot, IServerUpdateSnapshotBindings
{
    /// <summary>
    /// Description is display text only and is rebuilt from the snapshot, so it is never written
    /// into the stored JSON.
    /// </summary>
    [JsonIgnore]
    public abstract string Description { get; }
    
    [JsonIgnore]
    Func<CancellationToken, Task>? IServerUpdateSnapshotBindings.Commit { get; set; }

    public Task Commit(CancellationToken ct)
    {
        // With no commit binding attached, the returned task faults with NotSupportedException
        // rather than returning null.
        return ((IServerUpdateSnapshotBindings)this).Commit?.Invoke(ct) ?? Task.FromException(new NotSupportedException());
    }
}

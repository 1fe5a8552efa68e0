/*
 * Base for queued server update actions typed by their snapshot. Each instance gets a logger named
 * after its concrete type and a required file manager. Subclasses must implement Commit, Rollback
 * and Log, while Discard, Error and UpdateDependent do nothing unless overridden.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Queue;

public abstract class ServerUpdateAction<TSnapshot> : IServerUpdateAction<TSnapshot>
    where TSnapshot : IServerUpdateSnapshot
{
    protected ILogger Logger { get; }

    protected IFileManager FileManager { get; }

    public TSnapshot Snapshot { get; set; } = default!;

    /// <summary>
    /// Untyped access for the queue; setting a snapshot that is not a TSnapshot throws
    /// InvalidCastException.
    /// </summary>
    IServerUpdateSnapshot IServerUpdateAction.Snapshot
    {
        get => Snapshot;
        set => Snapshot = (TSnapshot)value;
    }

    protected ServerUpdateAction(IFileManager fileManager)
    {
        this.Logger = Logging.GetLogger(this.GetType());
        this.FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    }

    public abstract Task Commit(DataContext dc, ImmsClient client, CancellationToken ct = default);

    public abstract Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default);

    public virtual Task Discard(DataContext dc, CancellationToken ct = default) => Task.CompletedTask;

    public virtual Task Error(DataContext dc, Exception e, CancellationToken ct = default) => Task.CompletedTask;

    public virtual Task UpdateDependent(
        IEnumerable<IServerUpdateAction> dependentActions,
        CancellationToken ct = default) => Task.CompletedTask;

    public abstract Task Log(DataContext dc, ImmsClient client, RequestLog log, CancellationToken ct = default);
}

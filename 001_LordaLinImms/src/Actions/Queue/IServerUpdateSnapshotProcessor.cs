/*
 * Declares the entry points for queueing server updates. The ExecuteAndEnqueue overloads first run
 * a local step against a DataContext to get a snapshot, then return an EntityUpdateEnqueueResult
 * for it. The Enqueue overloads take a ready snapshot and return the ServerUpdateJob. Every method
 * pairs a TAction constrained to IServerUpdateAction<TSnapshot> with a TSnapshot that implements
 * both snapshot interfaces, and accepts an optional callback that takes the ServerUpdateJob. The
 * overloads differ in how the local step is given and whether dependencies are absent, a fixed
 * list or a factory.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue;

public interface IServerUpdateSnapshotProcessor
{
    /// <summary>
    /// TAction appears in no parameter, so C# cannot infer it. Callers must name all three type
    /// arguments, with TLocalAction a subclass of EntityUpdateLocalAction&lt;TSnapshot&gt;.
    /// </summary>
    Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TLocalAction, TAction, TSnapshot>(
        DataContext dc,
        TLocalAction localAction,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default)
        where TLocalAction : EntityUpdateLocalAction<TSnapshot>
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;

    /// <summary>
    /// Here configure has no default, so a call that passes only dc and localAction binds to the
    /// dependencies overload below instead.
    /// </summary>
    Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TAction, TSnapshot>(
        DataContext dc,
        EntityUpdateLocalAction<TSnapshot> localAction,
        Action<ServerUpdateJob>? configure,
        CancellationToken ct = default)
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;

    Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TAction, TSnapshot>(
        DataContext dc,
        EntityUpdateLocalAction<TSnapshot> localAction,
        IEnumerable<IServerUpdateDependency>? dependencies = null,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default)
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;

    /// <summary>
    /// The dependencies come from a factory typed on the snapshot, not from a fixed list.
    /// </summary>
    Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TAction, TSnapshot>(
        DataContext dc,
        EntityUpdateLocalAction<TSnapshot> localAction,
        EntityUpdateDependenciesFactory<TSnapshot> dependenciesFactory,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default)
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;

    /// <summary>
    /// The local step is a delegate that takes the DataContext and the token and yields the
    /// snapshot asynchronously.
    /// </summary>
    Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TAction, TSnapshot>(
        DataContext dc,
        Func<DataContext, CancellationToken, Task<TSnapshot>> executeLocalAction,
        EntityUpdateDependenciesFactory<TSnapshot> dependenciesFactory,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default)
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;

    Task<ServerUpdateJob> Enqueue<TAction, TSnapshot>(
        TSnapshot snapshot,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default)
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;

    Task<ServerUpdateJob> Enqueue<TAction, TSnapshot>(
        TSnapshot snapshot,
        IEnumerable<IServerUpdateDependency>? dependencies = null,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default)
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;
}

/// <summary>
/// The implicit values are StopOnError 0, ContinueOnConflict 1 and ContinueOnError 2, so an
/// unassigned policy is StopOnError.
/// </summary>
public enum ServerUpdateQueueErrorPolicy
{
    StopOnError,
    ContinueOnConflict,
    ContinueOnError
}

/*
 * Extension helpers over the update queue service. The Enqueue overloads supply what the service's
 * own Enqueue needs, taking the dependencies from the snapshot itself. The query helpers look at
 * queued and running jobs together to decide whether an entity still has an update pending and how
 * many jobs are outstanding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data.Entities;
using static LordaLin.Imms.Utilities.TypeExtensions;

namespace LordaLin.Imms.Actions.Queue;

public static class ServerUpdateQueueServiceExtensions
{
    public static Task<ServerUpdateJob> Enqueue<TAction, TSnapshot>(
        this IServerUpdateQueueService queueService, TSnapshot snapshot, CancellationToken ct = default)
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
    {
        if (queueService == null)
        {
            throw new ArgumentNullException(nameof(queueService));
        }

        // Passes a null configure callback, so the overload below performs the snapshot null check
        // and the dependency lookup.
        return queueService.Enqueue<TAction, TSnapshot>(snapshot, configure: null, ct);
    }
    
    public static Task<ServerUpdateJob> Enqueue<TAction, TSnapshot>(
        this IServerUpdateQueueService queueService, TSnapshot snapshot, Action<ServerUpdateJob>? configure, CancellationToken ct = default)
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
    {
        if (snapshot == null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        // The snapshot null check has to come first, because GetDependencies is called on the
        // snapshot before anything reaches the service.
        return queueService.Enqueue<TAction, TSnapshot>(snapshot, snapshot.GetDependencies(), configure, ct);
    }

    public static bool HasUpdatePendingFor(this IServerUpdateQueueService queueService, Type type, long id)
    {
        ArgumentNullException.ThrowIfNull(queueService);
        ArgumentNullException.ThrowIfNull(type);

        // An id of zero is rejected with InvalidOperationException before any job is inspected.
        if (id == 0)
        {
            throw new InvalidOperationException(nameof(id));
        }
        
        string typeName = type.GetFullName(true);
        // Dependency references are compared as strings, so the id is formatted with the invariant
        // culture to match them exactly; for example, 42 becomes "42".
        string reference = id.ToString(CultureInfo.InvariantCulture);

        return queueService.GetEligibleUpdateDependencies()
            .Any(it => it.Name == typeName && it.Reference == reference);
    }

    internal static IEnumerable<ServerUpdateDependency> GetEligibleUpdateDependencies(this IServerUpdateQueueService queueService)
    {
        ArgumentNullException.ThrowIfNull(queueService);

        // Jobs that cannot execute are skipped, and only entity and transitive dependencies count
        // as a pending update.
        return queueService.QueuedJobs.Concat(queueService.RunningJobs)
            .Where(it => it.CanExecute)
            .SelectMany(it => it.Dependencies)
            .Where(it => it.Type is ServerUpdateDependencyType.Entity or ServerUpdateDependencyType.Transitive);
    }

    public static int CountPendingJobs(this IServerUpdateQueueService queueService, Predicate<ServerUpdateJob> predicate)
    {
        ArgumentNullException.ThrowIfNull(queueService);
        ArgumentNullException.ThrowIfNull(predicate);

        // Distinct, which relies on the job's equality, stops a job that appears in both the
        // queued and running sequences from being counted twice.
        return queueService.QueuedJobs.Concat(queueService.RunningJobs).Where(it => predicate(it)).Distinct().Count();
    }

    public static int CountUserInitiatedPendingJobs(this IServerUpdateQueueService queueService)
    {
        if (queueService == null)
        {
            throw new ArgumentNullException(nameof(queueService));
        }

        // Every pending job counts except those whose Type equals the full name of
        // CreateRequestLogAction.
        return queueService.CountPendingJobs(it => it.Type != typeof(CreateRequestLogAction).GetFullName(true));
    }
}

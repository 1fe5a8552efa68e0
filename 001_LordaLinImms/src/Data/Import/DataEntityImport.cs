/*
 * Holds a fixed set of entities and saves them through a data context in one import run. The
 * constructor removes duplicates using the shared entity comparer. RunImport adds only the
 * entities the context does not yet track, then calls the optional before hook, then saves through
 * the cycle-breaking save, then calls the optional after hook. It returns the row count from that
 * save.
 */
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Diagnostics;

using DataContext = LordaLin.Imms.Data.DataContext;

namespace LordaLin.Imms.Data.Import;

/// <summary>
/// Batch import of <see cref="DataEntity"/>(s).
/// </summary>
public sealed class DataEntityImport : IDataImport
{
    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<DataEntityImport>();

    private readonly Func<DataContext, CancellationToken, Task>? beforeImport;
    private readonly Func<DataContext, CancellationToken, Task>? afterImport;

    /// <summary>
    /// <see cref="DataEntity"/>(s) to import.
    /// </summary>
    public ISet<DataEntity> Entities { get; }

    /// <summary>
    /// Get entity count.
    /// </summary>
    public int Count => Entities.Count;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataEntityImport"/> class.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public DataEntityImport(IEnumerable<DataEntity> entities, Func<DataContext, CancellationToken, Task>? beforeImport = null, Func<DataContext, CancellationToken, Task>? afterImport = null)
    {
        ArgumentNullException.ThrowIfNull(entities);

        // Entities that UniqueKey.EntityComparer treats as equal are kept once. The set is an
        // immutable copy, so Count stays the same for every run.
        Entities = entities.ToImmutableHashSet(UniqueKey.EntityComparer);
        this.beforeImport = beforeImport;
        this.afterImport = afterImport;
    }

    /// <inheritdoc/>
    public async Task<int> RunImport(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Stopwatch sw = Stopwatch.StartNew();

        logger.LogInformation("Executing data import ...");

        // Entries whose state is Detached are not tracked by this context yet. Entities already
        // tracked keep their current state rather than being added again.
        DataEntity[] detached = [.. Entities.Where(it => dc.Entry(it).State == Microsoft.EntityFrameworkCore.EntityState.Detached)];

        if (detached.Length > 0)
        {
            Stopwatch op = Stopwatch.StartNew();

            logger.LogDebug("Adding {Length} entities ...", detached.Length);

            await dc.AddRangeAsync(detached, ct);

            logger.LogDebug("Added {Length} entities. Elapsed: {Elapsed}", detached.Length, op.Elapsed);
        }

        // This hook runs after the new entities are attached but before saving, so it can inspect
        // or change what will be written.
        if (beforeImport != null)
        {
            await beforeImport(dc, ct);
        }

        // Count is the whole set, including entities that were already tracked, so it can be
        // larger than the number added above.
        logger.LogDebug("Saving {Count} entities ...", Count);

        var rows = await dc.SaveChangesWithCycleBreakerAsync(ct);

        if (afterImport != null)
        {
            await afterImport(dc, ct);
        }

        logger.LogInformation("Imported {Count} entities. Elapsed: {Elapsed}", Count, sw.Elapsed);

        // Only rows written by the save above are counted. Anything the after hook does is not
        // included.
        return rows;
    }
}

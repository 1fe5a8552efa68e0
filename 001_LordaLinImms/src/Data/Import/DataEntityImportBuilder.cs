/*
 * Collects entities and optional before and after hooks through fluent calls that each return this
 * builder, then hands them to a new DataEntityImport. Entities are removed as duplicates with the
 * same comparer the import uses.
 */
using DataContext = LordaLin.Imms.Data.DataContext;

namespace LordaLin.Imms.Data.Import;

/// <summary>
/// <see cref="DataEntity"/> import builder.
/// </summary>
public sealed class DataEntityImportBuilder : IDataImportBuilder<DataEntity>
{
    private readonly HashSet<DataEntity> entities = new(UniqueKey.EntityComparer);

    private Func<DataContext, CancellationToken, Task>? beforeImport;
    private Func<DataContext, CancellationToken, Task>? afterImport;

    /// <summary>
    /// <see cref="DataEntity"/>(s) to import.
    /// </summary>
    public IEnumerable<DataEntity> Entities
    {
        get
        {
            return entities;
        }
    }

    /// <inheritdoc/>
    public IDataImportBuilder<DataEntity> Add(DataEntity data)
    {
        ArgumentNullException.ThrowIfNull(data);

        // HashSet.Add ignores an entity the comparer already holds, so the first instance added is
        // the one kept.
        entities.Add(data);

        return this;
    }

    /// <inheritdoc/>
    public IDataImportBuilder<DataEntity> AddRange(IEnumerable<DataEntity> data, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(data);

        foreach (DataEntity it in data)
        {
            // Cancellation is checked before each item. Items added before the token fired stay in
            // the builder.
            ct.ThrowIfCancellationRequested();

            entities.Add(it);
        }

        return this;
    }

    /// <inheritdoc/>
    public IDataImportBuilder<DataEntity> RunBeforeImport(Func<DataContext, CancellationToken, Task> action)
    {
        // Only one action is kept, so a later call replaces the earlier one.
        beforeImport = action;

        return this;
    }

    /// <inheritdoc/>
    public IDataImportBuilder<DataEntity> RunAfterImport(Func<DataContext, CancellationToken, Task> action)
    {
        afterImport = action;

        return this;
    }

    /// <summary>
    /// Build the <see cref="IDataImport"/> instance.
    /// </summary>
    public IDataImport Build(CancellationToken ct = default)
    {
        // The import copies the set into an immutable set, so calling Add after Build does not
        // change an import that was already built.
        return new DataEntityImport(Entities, beforeImport, afterImport);
    }
}

using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Storage;

namespace LordaLin.Imms.Data.Import;

/// <summary>
/// Provides an implementation of a builder for data model imports that will be directed to a targeted SQLite database context
/// </summary>
/// <remarks>
/// Initializes a new instance of the TargetedSqliteDataModelImportBuilder class using the specified import description and id map option
/// </remarks>
/// <param name="importDescription">An optional description written to the import log messages.</param>
/// <param name="useDeviceGraphIdMaps">Whether location types use device graph id maps.</param>
internal sealed class TargetedSqliteDataModelImportBuilder(string? importDescription = null, bool useDeviceGraphIdMaps = false) : IDataImportBuilder<IClassCode>
{
    /// <summary>
    /// Kept only to be passed through to the import that Build creates.
    /// </summary>
    private readonly string? importDescription = importDescription;
    private readonly bool useDeviceGraphIdMaps = useDeviceGraphIdMaps;

    private readonly DataModelMapSet models = new();
    private int modelCount;
    /// <summary>
    /// Stays set once any budgeted add has gone over the limit, so Build refuses even if later adds
    /// were within budget.
    /// </summary>
    private bool budgetExceeded;

    /// <summary>
    /// Gets the enumerable collection model objects.
    /// </summary>
    public IEnumerable<IClassCode> Models => models.SelectMany(it => it.OfType<IClassCode>());

    /// <summary>
    /// Adds the specified model data to the import builder for further processing.
    /// </summary>
    /// <remarks>Recursively adds all nested models that are associated with the specified data, ensuring
    /// that the entire object graph is included in the import.</remarks>
    /// <param name="data">The root model object to add. Must implement IModel and cannot be null.</param>
    /// <returns>The current instance of IDataImportBuilder, enabling method chaining.</returns>
    public IDataImportBuilder<IClassCode> Add(IClassCode data)
    {
        ArgumentNullException.ThrowIfNull(data);

        AddCore(data, out _, CancellationToken.None);

        return this;
    }

    /// <summary>
    /// Adds the specified graph object and fails if expanded model count exceeds the limit.
    /// </summary>
    public bool AddAndReportCountBudgetExceeded(IClassCode data, int maxExpandedModelCount, out int expandedModelCount, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxExpandedModelCount);

        AddCore(data, out expandedModelCount, ct, maxExpandedModelCount);

        // The count is cumulative across every earlier add, not just this graph, so one small
        // graph can still exceed the budget. Example: 90 models already added plus 15 new gives
        // 105, which exceeds 100.
        var exceeded = expandedModelCount > maxExpandedModelCount;
        budgetExceeded |= exceeded;
        return exceeded;
    }

    /// <summary>
    /// Walks the object graph and hands each value to every handler registered for its runtime
    /// type. Returning false from the callback stops the walk of that graph once the budget is
    /// passed.
    /// </summary>
    private void AddCore(IClassCode data, out int expandedModelCount, CancellationToken ct, int? maxExpandedModelCount = null)
    {
        DataModelWalker.Walk(
            data,
            (value, path) =>
            {
                ct.ThrowIfCancellationRequested();

                if (!DataModelImportHandler.ByType.TryGetValue(value.GetType(), out var importers))
                {
                    // A value that carries a model id but has no handler cannot be imported, so
                    // the walk fails with the path to it rather than dropping it silently.
                    if (value is IModelId)
                    {
                        throw new NotSupportedException(path.ToString());
                    }
                    return true;
                }

                var added = false;
                foreach (var importer in importers)
                {
                    // The count is measured before and after TryAdd, so a value that was already
                    // present adds nothing to modelCount.
                    var countBefore = GetModelCount(importer.TableName);
                    if (importer.TryAdd(models, value, path))
                    {
                        modelCount += GetModelCount(importer.TableName) - countBefore;
                        added = true;
                    }
                }
                if (added)
                {
                    // Past the budget the walk stops early, so the graph may be only partly added;
                    // Build then refuses to run.
                    return !maxExpandedModelCount.HasValue || modelCount <= maxExpandedModelCount.Value;
                }

                // A model with an id that no handler accepted is also rejected, with the same
                // reasoning as for a type that has no handler.
                if (value is IModelId)
                {
                    throw new NotSupportedException(path.ToString());
                }

                return true;
            });
        expandedModelCount = modelCount;
    }

    private int GetModelCount(string tableName) => models.CountOf(tableName);

    /// <summary>
    /// Adds a range of items to the import builder for subsequent processing.
    /// </summary>
    /// <param name="data">The collection of items to add to the import. Cannot be null. Each item must implement IModel.</param>
    /// <param name="ct">A token that cancels adding the items.</param>
    /// <returns>The current instance of IDataImportBuilder, enabling method chaining.</returns>
    public IDataImportBuilder<IClassCode> AddRange(IEnumerable<IClassCode> data, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(data);

        foreach (var it in data)
        {
            ct.ThrowIfCancellationRequested();
            AddCore(it, out _, ct);
        }
        return this;
    }

    private Func<DataContext, CancellationToken, Task>? beforeImport;
    private Func<DataContext, CancellationToken, Task>? afterImport;
    
    public IDataImportBuilder<IClassCode> RunBeforeImport(Func<DataContext, CancellationToken, Task> action)
    {
        beforeImport = action;
        return this;
    }
    
    public IDataImportBuilder<IClassCode> RunAfterImport(Func<DataContext, CancellationToken, Task> action)
    {
        afterImport = action;
        return this;
    }

    /// <summary>
    /// Constructs a configured data import operation using the targeted SQLite database context.
    /// </summary>
    /// <returns>An instance of <see cref="TargetedDataModelImport"/> that represents the configured import operation.</returns>
    public IDataImport Build(CancellationToken ct = default)
    {
        if (budgetExceeded)
        {
            throw new InvalidOperationException("Cannot build a targeted data import after budgeted probing exceeded the configured model count.");
        }

        return new TargetedDataModelImport(models, beforeImport, afterImport, importDescription, useDeviceGraphIdMaps);
    }
}

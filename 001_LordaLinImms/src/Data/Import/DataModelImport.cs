using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Import;

public sealed class DataModelImport(IDataModelMapSet models, Func<DataContext, CancellationToken, Task>? beforeImport = null, Func<DataContext, CancellationToken, Task>? afterImport = null) : IDataImport
{
	private readonly Func<DataContext, CancellationToken, Task>? beforeImport = beforeImport;
	private readonly Func<DataContext, CancellationToken, Task>? afterImport = afterImport;
    private readonly ILogger logger = Logging.GetLogger<DataModelImport>();

	public IDataModelMapSet Models { get; } = models ?? throw new ArgumentNullException(nameof(models));

    /// <summary>
    /// Total entity count across all models, recomputed on every read; Models.Count is the number
    /// of models instead.
    /// </summary>
    public int Count
    {
        get
        {
            var count = 0;
            foreach (var it in Models)
            {
                count += it.Count;
            }

            return count;
        }
    }

    public Task<int> RunImport(DataContext dc, CancellationToken ct = default)
    {
        return SqliteRetryPolicy.StorageFullOnly.ExecuteAsync(
                   () => RunImportCoreAsync(dc, ct),
                   ct);
    }

    private async Task<int> RunImportCoreAsync(DataContext dc, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        if (Models.Count == 0)
        {
            return 0;
        }

        using var activity = Telemetry.ActivitySource.StartActivity(nameof(RunImportCoreAsync), ActivityKind.Internal);
        if (activity?.IsAllDataRequested ?? false)
        {
            activity.SetTag($"{nameof(DataModelImport)}.Count", Count);
        }

        var sw = Stopwatch.StartNew();

        logger.LogInformation("Importing {Count:N0} entities ...", Count);
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("{Contents}", string.Join(Environment.NewLine, Models.OrderBy(it => it.Name).Select(it => $" - {it.Name}: {it.Count}")));
        }

        if (dc.Database.CurrentTransaction != null)
        {
            throw new NotSupportedException("Cannot suppress FK constraints in the middle of an active transaction");
        }

        var imported = 0;
        await dc.ExecuteSqlRawAsync("PRAGMA foreign_keys=off;", ct);
        try
        {
            // Large multi-model imports can exceed SQLite's automatic checkpoint point
            // before their single serializable transaction commits.
            await dc.ExecuteSqlRawAsync("PRAGMA wal_autocheckpoint=4000;", ct);
            // Only beginning the transaction goes through the default retry policy; the import
            // steps inside run once per attempt of the outer policy.
            await using var tx = await SqliteRetryPolicy.Default.ExecuteAsync(
                   () => dc.Database.BeginTransactionAsync(IsolationLevel.Serializable, ct),
                   ct);
            try
            {
                imported += await RunImportInTransactionAsync(dc, tx, ct);
                await DataImportTransaction.CommitAsync(tx, ct);
            }
            catch
            {
                // Rollback uses CancellationToken.None, so a cancelled ct still lets the
                // transaction be rolled back.
                await tx.RollbackAsync(CancellationToken.None);
                throw;
            }
        }
        finally
        {
            // Runs in finally with CancellationToken.None, so foreign keys and the checkpoint
            // setting are reset even after cancellation or failure.
            await dc.RestoreForeignKeysWithVerificationAsync(CancellationToken.None);
            await dc.ExecuteSqlRawAsync("PRAGMA wal_autocheckpoint=1000;", CancellationToken.None);
        }

        logger.LogInformation("Imported {Imported:N0} entities. Elapsed: {Elapsed}", imported, sw.Elapsed);
        return imported;
    }

    /// <summary>
    /// Works inside a transaction the caller owns and never commits it;
    /// RunDataModelImportsInSingleTransactionAsync calls this for several imports sharing one
    /// transaction.
    /// </summary>
    internal async Task<int> RunImportInTransactionAsync(DataContext dc, IDbContextTransaction tx, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        ArgumentNullException.ThrowIfNull(tx, nameof(tx));

        if (Models.Count == 0)
        {
            return 0;
        }

        // Run any pre-processing
        if (beforeImport != null)
        {
            await beforeImport(dc, ct);
        }

        // Sort and resolve handlers for all the models we're importing
        var handlers = new List<IDataModelImportHandler>(Models.Count);
        foreach (var it in Models)
        {
            // Handlers are looked up by each model's Name.
            handlers.Add(DataModelImportHandler.ByTable[it.Name]);
        }

        // Ascending Order, for example 2, 0, 1 becomes 0, 1, 2; List.Sort is unstable, so handlers
        // with equal Order have no fixed relative order.
        handlers.Sort((a, b) => a.Order.CompareTo(b.Order));

        // Load the underlying ID generation sequence counters into our ID generator
        var cache = await SqliteSequenceImportHelper.LoadAsync(DbCommand, Models.Keys, ct);
        var generator = new DataTableIdGenerator(cache);

        // Load all the existing Ids from db into a TableId map
        var idSet = new Dictionary<string, IDataTableIdMap>(handlers.Count);
        foreach (var it in handlers)
        {
            // Every table's existing-ID map is loaded before any new IDs are generated, and all
            // generation finishes before any import, so each handler sees the complete idSet.
            idSet[it.TableName] = await it.LoadIdMap(generator, DbCommand, ct);
        }

        // Generate new Ids for all the entities being imported
        foreach (var it in handlers)
        {
            it.GenerateNewIds(Models, idSet, ct);
        }

        // Run the import of each data type.
        var imported = 0;
        foreach (var it in handlers)
        {
            imported += await it.Import(Models, idSet, DbCommand, ct);
        }

        // Save the updated IDs back to the db
        await SqliteSequenceImportHelper.SaveAsync(generator, DbCommand, ct);

        if (afterImport != null)
        {
            await afterImport(dc, ct);
        }

        return imported;

        // Local factory passed as a delegate; each call yields a fresh command attached to the
        // import transaction.
        DbCommand DbCommand()
        {
            var it = dc.Database.GetDbConnection().CreateCommand();
            it.Transaction = tx.GetDbTransaction();
            return it;
        }
    }
}

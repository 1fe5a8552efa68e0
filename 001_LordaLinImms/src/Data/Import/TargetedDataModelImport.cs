/*
 * Imports a prepared set of model maps into a SQLite DataContext inside one serializable
 * transaction. RunImport wraps the core run in a retry policy; the core run switches off foreign
 * key enforcement and raises the WAL auto-checkpoint threshold first, then restores both whatever
 * the outcome. Inside the transaction, handlers are picked per table and ordered, and stored
 * sequences seed an id generator. Every handler builds its id map and then its new ids before any
 * handler writes rows. The updated sequences are saved and the optional after-import callback runs
 * before the commit.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data.Import.Handlers;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using System.Data.Common;
using System.Diagnostics;

namespace LordaLin.Imms.Data.Import;

/// <summary>
/// Specifies the creation and configuration of a data model import that will be applied to a targeted data context
/// </summary>
internal sealed class TargetedDataModelImport(
    IDataModelMapSet models,
    Func<DataContext, CancellationToken, Task>? beforeImport = null,
    Func<DataContext, CancellationToken, Task>? afterImport = null,
    string? importDescription = null,
    bool useDeviceGraphIdMaps = false
    ) : IDataImport
{
    private readonly ILogger logger = Logging.GetLogger<TargetedDataModelImport>();

    public IDataModelMapSet Models { get; } = models ?? throw new ArgumentNullException(nameof(models));

    internal bool UseDeviceGraphIdMaps { get; } = useDeviceGraphIdMaps;

    private string? ImportDescription { get; } = importDescription;

    /// <summary>
    /// Count sums the entries of every model map and is used for logging and tagging, while the
    /// returned figure comes from the handlers.
    /// </summary>
    public int Count => Models.Sum(it => it.Count);

    /// <summary>
    /// Runs the import process asynchronously, writing data to the specified database context
    /// </summary>
    public Task<int> RunImport(DataContext dc, CancellationToken ct = default)
        => SqliteRetryPolicy.StorageFullOnly.ExecuteAsync(() => RunImportCoreAsync(dc, ct), ct);

    private async Task<int> RunImportCoreAsync(DataContext dc, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (Models.Count == 0)
        {
            return 0;
        }

        using var activity = Telemetry.ActivitySource.StartActivity();
        if (activity?.IsAllDataRequested ?? false)
        {
            activity.SetTag($"{nameof(TargetedDataModelImport)}.{nameof(Count)}", Count);
        }

        var sw = Stopwatch.StartNew();
        if (String.IsNullOrWhiteSpace(ImportDescription))
        {
            logger.LogInformation("Importing {Count:N0} entities ...", Count);
        }
        else
        {
            logger.LogInformation("Importing {ImportDescription}: {Count:N0} entities ...", ImportDescription, Count);
        }
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("{Contents}", String.Join(Environment.NewLine, Models.OrderBy(it => it.Name).Select(it => $" - {it.Name}: {it.Count}")));
        }

        if (dc.Database.CurrentTransaction is not null)
        {
            throw new NotSupportedException($"Cannot suppress FK constraints in the middle of an active transaction");
        }

        var imported = 0;
        // Foreign keys are switched off before the transaction starts, so rows can be written in
        // handler order regardless of what they reference.
        await dc.ExecuteSqlRawAsync("PRAGMA foreign_keys=off;", ct);
        try
        {
            // A checkpoint is attempted after 4000 WAL pages instead of the 1000 restored below,
            // so a large import checkpoints less often.
            await dc.ExecuteSqlRawAsync("PRAGMA wal_autocheckpoint=4000;", ct);
            await using var tx = await SqliteRetryPolicy.Default.ExecuteAsync(() => dc.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable, ct), ct);
            try
            {
                imported += await RunImportInTransactionAsync(dc, tx, ct);
                await DataImportTransaction.CommitAsync(tx, ct);
            }
            catch
            {
                // The rollback uses CancellationToken.None, so a cancelled ct cannot stop the
                // rollback itself.
                await tx.RollbackAsync(CancellationToken.None);
                throw;
            }
        }
        finally
        {
            // This runs even when the transaction failed. It re-enables foreign keys through
            // RestoreForeignKeysWithVerificationAsync and resets the checkpoint threshold, again
            // without the caller's token.
            await dc.RestoreForeignKeysWithVerificationAsync(CancellationToken.None);
            await dc.ExecuteSqlRawAsync("PRAGMA wal_autocheckpoint=1000;", CancellationToken.None);
        }

        if (String.IsNullOrWhiteSpace(ImportDescription))
        {
            logger.LogInformation("Imported {Imported:N0} entities. Elapsed: {Elapsed}", imported, sw.Elapsed);
        }
        else
        {
            logger.LogInformation("Imported {ImportDescription}: {Imported:N0} entities. Elapsed: {Elapsed}", ImportDescription, imported, sw.Elapsed);
        }
        return imported;
    }

    internal async Task<int> RunImportInTransactionAsync(DataContext dc, IDbContextTransaction tx, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(tx);

        if (Models.Count == 0)
        {
            return 0;
        }

        // Every command the helpers create is enlisted in tx, so sequence reads, id map loads and
        // row writes all share this transaction.
        DbCommand dbCommandFactory()
        {
            var cmd = dc.Database.GetDbConnection().CreateCommand();
            cmd.Transaction = tx.GetDbTransaction();
            return cmd;
        }

        if (beforeImport is not null)
        {
            await beforeImport(dc, ct);
        }


        var handlers = new List<DataModelImportHandler>(Models.Count);
        foreach (var it in Models)
        {
            // Each model map's Name selects its handler from DataModelImportHandler.ByTable.
            handlers.Add((DataModelImportHandler)DataModelImportHandler.ByTable[it.Name]);
        }

        // Sorting by Order fixes the sequence used by all three handler passes below.
        handlers.Sort((a, b) => a.Order.CompareTo(b.Order));

        // Sequences are loaded only for the tables in Models.Keys, and the id generator starts
        // from them.
        var generatorSet = await SqliteSequenceImportHelper.LoadAsync(dbCommandFactory, Models.Keys, ct);
        var idGenerator = new DataTableIdGenerator(generatorSet);

        var idSet = new Dictionary<string, IDataTableIdMap>(handlers.Count);
        // Id maps are built one handler at a time, and each call receives idSet, so a handler can
        // use the maps of handlers earlier in the order. With UseDeviceGraphIdMaps set, the
        // location type handler builds its map through LoadDeviceGraphTargetedIdMap instead.
        foreach (var handler in handlers)
        {
            idSet[handler.TableName] = UseDeviceGraphIdMaps && handler is LocationTypeImportHandler locationHandler
                ? await locationHandler.LoadDeviceGraphTargetedIdMap(Models, idSet, idGenerator, dbCommandFactory, ct)
                : await handler.LoadTargetedIdMap(Models, idSet, idGenerator, dbCommandFactory, ct);
        }
        // New ids are generated in a separate pass, only after every handler's map exists.
        foreach (var handler in handlers)
        {
            handler.GenerateNewIds(Models, idSet, ct);
        }

        var imported = 0;
        // Rows are written only once all ids are settled, and the total is the sum of what each
        // handler's Import reports.
        foreach (var handler in handlers)
        {
            imported += await handler.Import(Models, idSet, dbCommandFactory, ct);
        }

        // The generator's entries are written back to sqlite_sequence, replacing everything it
        // held before.
        await SqliteSequenceImportHelper.SaveAsync(idGenerator, dbCommandFactory, ct);

        // afterImport runs inside the same transaction, so when called from RunImportCoreAsync a
        // failure there rolls back the whole import.
        if (afterImport is not null)
        {
            await afterImport(dc, ct);
        }

        return imported;
    }

}

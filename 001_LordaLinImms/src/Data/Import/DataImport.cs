using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Import;

/// <summary>
/// Factory entry points for imports. The DataContext parameters are not read by several builders
/// here; only the EF path uses it.
/// </summary>
public static class DataImport
{
    /// <summary>
    /// Returns a scoped data entity import, suitable for 0..1 entities.
    /// </summary>
    /// <param name="dc"></param>
    /// <returns></returns>
    public static IDataImportBuilder<DataEntity> NewDataEntityImport(DataContext dc) => new DataEntityImportBuilder();

    /// <summary>
    /// Returns a scoped data model import, suitable for many entities.
    /// </summary>
    /// <param name="dc"></param>
    /// <returns></returns>
    public static IDataImportBuilder<IClassCode> NewDataModelImport(DataContext dc) => BranchBehaviors.IsUsingSqliteDataModelImport
        ? NewSqliteDataModelImport(dc)
        : NewEFDataModelImport(dc);

    /// <summary>
    /// Builds a SQLite bulk-import runner. The caller owns the surrounding relational transaction.
    /// </summary>
    /// <param name="dc"></param>
    /// <returns></returns>
    public static IDataImportBuilder<IClassCode> NewSqliteDataModelImport(DataContext dc) => new SqliteDataModelImportBuilder();

    /// <summary>
    /// Builds a SQLite bulk-import runner that mutates only the imported primary keys.
    /// The caller owns the surrounding relational transaction.
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="importDescription"></param>
    /// <returns></returns>
    public static IDataImportBuilder<IClassCode> NewTargetedDataModelImport(DataContext dc, string? importDescription = null)
    {
        return new TargetedSqliteDataModelImportBuilder(importDescription);
    }

    /// <summary>
    /// Device refresh reuses the targeted import unchanged, so both share the same key-scoped
    /// behaviour.
    /// </summary>
    public static IDataImportBuilder<IClassCode> NewTargetedDeviceRefreshImport(DataContext dc, string? importDescription = null)
    {
        return NewTargetedDataModelImport(dc, importDescription);
    }

    /// <summary>
    /// Builds an EF Core model import runner. The caller owns the surrounding relational transaction.
    /// </summary>
    /// <param name="dc"></param>
    /// <returns></returns>
    public static IDataImportBuilder<IClassCode> NewEFDataModelImport(DataContext dc)
        => new EFDataModelImportBuilder(dc).WithEntityLoader(new DataMapperEntityLoader(dc));

    /// <summary>
    /// Runs multiple data-model imports in a single serializable transaction
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="imports"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public static Task<int> RunDataModelImportsInSingleTransactionAsync(DataContext dc, IAsyncEnumerable<IDataImport> imports, CancellationToken ct = default)
    {
        // The whole transaction body is retried on storage-full, so a retry begins a fresh
        // transaction and re-reads imports from the enumerable.
        return SqliteRetryPolicy.StorageFullOnly.ExecuteAsync(
                           () => RunDataModelImportsInSingleTransactionCoreAsync(dc, imports, ct),
                           ct);
    }

    private static async Task<int> RunDataModelImportsInSingleTransactionCoreAsync(DataContext dc, IAsyncEnumerable<IDataImport> imports, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        ArgumentNullException.ThrowIfNull(imports, nameof(imports));
        // Foreign keys can only be switched off outside a transaction, so an already open
        // transaction is rejected rather than joined.
        if (dc.Database.CurrentTransaction != null)
        {
            throw new NotSupportedException("Cannot suppress FK constraints in the middle of an active transaction");
        }

        var imported = 0;
        // Foreign-key checks stay off for the whole batch, letting imports insert rows before the
        // rows they reference.
        await dc.ExecuteSqlRawAsync("PRAGMA foreign_keys=off;", ct);
        try
        {
            // Large multi-model imports can exceed SQLite's automatic checkpoint point
            // before their single serializable transaction commits.
            await dc.ExecuteSqlRawAsync("PRAGMA wal_autocheckpoint=4000;", ct);
            // Beginning the transaction is retried on its own, separate from the outer
            // storage-full retry.
            await using var tx = await SqliteRetryPolicy.Default.ExecuteAsync(
                   () => dc.Database.BeginTransactionAsync(IsolationLevel.Serializable, ct),
                   ct);
            try
            {
                // All imports share one transaction, so a failure in any of them rolls back every
                // earlier one.
                await foreach (var it in imports.WithCancellation(ct))
                {
                    // Empty imports are skipped without running their hooks or touching sequences.
                    if (it.Count == 0)
                    {
                        continue;
                    }

                    // Only the two import kinds that accept an external transaction can join; any
                    // other type aborts and rolls back the batch.
                    imported += it switch
                    {
                        DataModelImport modelImport => await modelImport.RunImportInTransactionAsync(dc, tx, ct),
                        TargetedDataModelImport targetedImport => await targetedImport.RunImportInTransactionAsync(dc, tx, ct),
                        _ => throw new NotSupportedException($"Import type {it.GetType().FullName} cannot run in a shared data-model transaction."),
                    };
                }

                await DataImportTransaction.CommitAsync(tx, ct);
            }
            catch
            {
                // Rollback ignores the token so a cancelled run still releases the transaction.
                await tx.RollbackAsync(CancellationToken.None);
                throw;
            }
        }
        finally
        {
            // Runs even after failure or cancellation, restoring foreign keys and the checkpoint
            // value of 1000 before returning the connection to normal use.
            await dc.RestoreForeignKeysWithVerificationAsync(CancellationToken.None);
            await dc.ExecuteSqlRawAsync("PRAGMA wal_autocheckpoint=1000;", CancellationToken.None);
        }

        return imported;
    }
}

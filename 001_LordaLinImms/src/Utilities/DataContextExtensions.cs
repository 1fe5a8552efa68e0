using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

public static class DataContextExtensions
{
    /// <summary>
    /// Default key column for the raw-SQL batch deletes; the sync-id overload passes SyncIdColumn
    /// instead.
    /// </summary>
    private const string IdColumn = "Id";
    private const string SyncIdColumn = "SyncId";

    /// <summary>
    /// Maps a digest count to its placeholder text, e.g. 3 gives "{0}, {1}, {2}". Only counts up to
    /// AppConstants.SqliteInChunkSize reach it, because larger sets throw first, so the cache stays
    /// bounded by that size.
    /// </summary>
    private static readonly ConcurrentDictionary<int, string> DigestInClausePlaceholders = new();
    /// <summary>
    /// Keyed by the runtime context type as well as the entity type, because the Set method is
    /// looked up on the concrete context class; each value is the closed generic
    /// Set&lt;TEntity&gt;() for that pair.
    /// </summary>
    private static readonly ConcurrentDictionary<(Type ContextType, Type EntityType), MethodInfo> SetMethods = new();

    /// <summary>
    /// Wraps an EF transaction. With ambient false the handler owns it and forwards Commit and
    /// Dispose. With ambient true the transaction belongs to an outer scope: Commit only marks this
    /// handler completed, Rollback still forwards to the shared transaction, and disposing without
    /// an earlier Commit or Rollback rolls it back while its connection is open. After the first
    /// Commit or Rollback, a second one, or a RollbackToSavepoint, throws
    /// InvalidOperationException.
    /// </summary>
    private sealed class TransactionHandler(IDbContextTransaction transaction, bool ambient) : IDbContextTransaction, IInfrastructure<DbTransaction>
    {
        /// <summary>
        /// Null is rejected at construction, so no member needs its own null check.
        /// </summary>
        private readonly IDbContextTransaction transaction = transaction ?? throw new ArgumentNullException(nameof(transaction));

        /// <summary>
        /// Set before the forwarded call. A Commit or Rollback that throws therefore still leaves
        /// the handler completed, and a later ambient Dispose does not try another rollback.
        /// </summary>
        private bool completed;

        public Guid TransactionId => transaction.TransactionId;

        public bool SupportsSavepoints => transaction.SupportsSavepoints;

        public void Dispose()
        {
            // An owned transaction goes straight to EF on disposal, whether or not it was
            // completed.
            if (!ambient)
            {
                transaction.Dispose();

                return;
            }

            // An ambient handler left unfinished means its unit of work was abandoned, so its
            // writes are rolled back rather than left for the outer owner to commit.
            if (!this.completed)
            {
                // Container/test DbContext layers can mark the ambient scope disposed before this handler.
                if (!this.IsUnderlyingTransactionActive())
                {
                    this.completed = true;

                    return;
                }

                // Rollback sets completed before calling into EF. Only SQLite I/O and disk-full
                // errors are caught and logged here, so disposal does not throw for them; any
                // other exception still propagates.
                try
                {
                    this.Rollback();
                }
                catch (SqliteException ex) when (ex.SqliteErrorCode is SQLitePCL.raw.SQLITE_IOERR or SQLitePCL.raw.SQLITE_FULL)
                {
                    Logging.GetLogger(typeof(TransactionHandler)).LogError(ex, "Transaction rollback failed during disposal (disk full or I/O error)");

                    this.completed = true;
                }
            }
        }

        public async ValueTask DisposeAsync()
        {
            if (!ambient)
            {
                await transaction.DisposeAsync();

                return;
            }

            // Same flow as Dispose, using the async rollback.
            if (!this.completed)
            {
                // See sync Dispose: test layers may have torn down the transaction already.
                if (!this.IsUnderlyingTransactionActive())
                {
                    this.completed = true;

                    return;
                }

                try
                {
                    await this.RollbackAsync();
                }
                catch (SqliteException ex) when (ex.SqliteErrorCode is SQLitePCL.raw.SQLITE_IOERR or SQLitePCL.raw.SQLITE_FULL)
                {
                    Logging.GetLogger(typeof(TransactionHandler))
                        .LogError(ex, "Transaction rollback failed during disposal (disk full or I/O error)");

                    this.completed = true;
                }
            }
        }

        /// <summary>
        /// For an ambient handler nothing reaches the database; the outer owner commits. Calling
        /// Commit after Rollback, or twice, throws.
        /// </summary>
        public void Commit()
        {
            if (this.completed)
            {
                throw new InvalidOperationException();
            }

            this.completed = true;

            if (!ambient)
            {
                transaction.Commit();
            }
        }

        public async Task CommitAsync(CancellationToken ct = default)
        {
            if (this.completed)
            {
                throw new InvalidOperationException();
            }

            this.completed = true;

            if (!ambient)
            {
                await transaction.CommitAsync(ct);
            }
        }

        /// <summary>
        /// Forwards in both modes, so rolling back an ambient handler rolls back the transaction
        /// the outer scope shares.
        /// </summary>
        public void Rollback()
        {
            if (this.completed)
            {
                throw new InvalidOperationException();
            }

            this.completed = true;

            transaction.Rollback();
        }

        public async Task RollbackAsync(CancellationToken ct = default)
        {
            if (this.completed)
            {
                throw new InvalidOperationException();
            }

            this.completed = true;

            await transaction.RollbackAsync(ct);
        }

        /// <summary>
        /// Creating and releasing savepoints skip the completed check; only the
        /// rollback-to-savepoint methods enforce it.
        /// </summary>
        public void CreateSavepoint(string name)
        {
            transaction.CreateSavepoint(name);
        }

        public Task CreateSavepointAsync(string name, CancellationToken ct = default)
        {
            return transaction.CreateSavepointAsync(name, ct);
        }

        public void RollbackToSavepoint(string name)
        {
            if (this.completed)
            {
                throw new InvalidOperationException();
            }

            transaction.RollbackToSavepoint(name);
        }

        public async Task RollbackToSavepointAsync(string name, CancellationToken ct = default)
        {
            if (this.completed)
            {
                throw new InvalidOperationException();
            }

            await transaction.RollbackToSavepointAsync(name, ct);
        }

        public void ReleaseSavepoint(string name)
        {
            transaction.ReleaseSavepoint(name);
        }

        public Task ReleaseSavepointAsync(string name, CancellationToken ct = default)
        {
            return transaction.ReleaseSavepointAsync(name, ct);
        }

        // EF's CleanTransactionHandle may already have run Commit/Rollback (disposing the inner
        // context). In that case the underlying DbContextTransaction/connection is gone and we
        // must not touch it again.
        private bool IsUnderlyingTransactionActive()
        {
            try
            {
                // A null connection or any state other than Open counts as inactive. A torn-down
                // transaction that surfaces as ObjectDisposedException is also read as inactive,
                // and the callers then just mark the handler completed.
                return transaction.GetDbTransaction().Connection?.State == ConnectionState.Open;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Explicit implementation, so EF's GetDbTransaction() extension works on this wrapper and
        /// returns the inner ADO.NET transaction.
        /// </summary>
        DbTransaction IInfrastructure<DbTransaction>.Instance => transaction.GetDbTransaction();
    }

    public static DbContextOptionsBuilder<TContext> AddInterceptors<TContext>(this DbContextOptionsBuilder<TContext> builder, params IInterceptor[] interceptors) where TContext : DbContext
    {
        // Returns the same typed builder, so chained configuration keeps its generic context type;
        // a null builder throws before any interceptor is added.
        ArgumentNullException.ThrowIfNull(builder);

        builder.AddInterceptors(interceptors);

        return builder;
    }

    /// <summary>
    /// The ids of the devices placed on a drawing (its assemblies). Disabled devices count only
    /// with includeDisabled; includeDescendants adds the enabled devices under them by path.
    /// </summary>
    public static async Task<HashSet<long>> GetDrawingDeviceIdsAsync(this DbContext dc, long? drawingId,
        bool includeDisabled, bool includeDescendants, CancellationToken ct = default)
    {
        // A null drawing gives an empty set without running a query.
        if (drawingId is null)
            return [];

        // One query returns each device's id together with its materialized path; the path is null
        // when the device has none. Assemblies without a device are skipped.
        var devices = await dc.Set<DrawingAssembly>()
            .Where(it => it.DrawingId == drawingId && it.Device != null && (includeDisabled || !it.Device.Disabled))
            .Select(it => new { it.Device.Id, Path = it.Device.MaterializedPath != null ? it.Device.MaterializedPath.Path : null })
            .ToListAsync(ct);
        var ids = devices.Select(it => it.Id).ToHashSet();
        if (!includeDescendants)
            return ids;

        // Runs one prefix query per distinct non-empty path: a device with path P pulls in every
        // enabled device whose path starts with P. Descendants are always filtered to enabled
        // devices, even when includeDisabled is true.
        foreach (var path in devices.Select(it => it.Path).Where(it => !string.IsNullOrEmpty(it)).Distinct())
        {
            ids.UnionWith(await dc.Set<Device>()
                .Where(it => !it.Disabled && it.MaterializedPath != null && it.MaterializedPath.Path.StartsWith(path!))
                .Select(it => it.Id)
                .ToListAsync(ct));
        }

        // The HashSet merges devices that are both placed directly and reached as a descendant.
        return ids;
    }

    public static async Task<long> IdToSyncIdAsync<T>(this DbContext dc, long id, CancellationToken ct = default) where T : DataEntity
    {
        // Returns 0 when no row has this id or its SyncId is null, since FirstOrDefault on a long
        // yields the default; callers cannot tell that apart from a stored sync id of 0.
        return await dc.Set<T>().Where(it => it.Id == id && it.SyncId != null).Select(it => it.SyncId!.Value).FirstOrDefaultAsync(ct);
    }

    [RequiresUnreferencedCode("Uses reflection to access DbContext.Set method")]
    public static IQueryable<DataEntity> Query(this DbContext dc, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicMethods)] Type type)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(type);

        var dcType = dc.GetType();

        // Reflection runs once per (context type, entity type) pair. Passing Type.EmptyTypes
        // selects the parameterless Set overload, and the static lambda keeps the factory from
        // capturing locals.
        var method = SetMethods.GetOrAdd((dcType, type), static key =>
        {
            var method = key.ContextType.GetMethod(nameof(DbContext.Set), Type.EmptyTypes);

            return method is null
                ? throw new NotSupportedException($"Type: {key.ContextType}, Method: {nameof(DbContext.Set)} -- not found")
                : method.MakeGenericMethod(key.EntityType);
        });

        // Works because IQueryable<T> is covariant for reference types; a type that does not
        // derive from DataEntity makes this cast throw InvalidCastException.
        return (IQueryable<DataEntity>)method.Invoke(dc, null)!;
    }

    public static bool AddIfDetached<TEntity>(this DbContext dc, TEntity entity) where TEntity : class
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(entity);

        // Only Detached entities are added. Added, Unchanged, Modified or Deleted ones return
        // false and stay as they are.
        if (dc.Entry(entity).State != Microsoft.EntityFrameworkCore.EntityState.Detached)
        {
            return false;
        }

        dc.Add(entity);

        return true;
    }

    public static async Task<bool> AddIfDetachedAsync<TEntity>(this DbContext dc, TEntity entity, CancellationToken ct = default) where TEntity : class
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(entity);

        if (dc.Entry(entity).State != Microsoft.EntityFrameworkCore.EntityState.Detached)
        {
            return false;
        }

        await dc.AddAsync(entity, ct);

        return true;
    }

    public static void RemoveCustomFieldValues<TEntity>(this DbContext dc, IEnumerable<TEntity> entities)
        where TEntity : ICustomFieldValues
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(entities);

        // Flattens the custom field values of every entity into one RemoveRange, which marks them
        // Deleted; the owning entities are not touched.
        dc.RemoveRange(entities.SelectMany(it => it.GetCustomFieldValues()));
    }

    public static IQueryable<FileMetaData> FindFileMetaDataByDigest(this DbContext dc, byte[] digest)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(digest);

        // Builds the query only; nothing runs until it is enumerated.
        return dc.Set<FileMetaData>().Where(it => it.Digest == digest);
    }

    public static IQueryable<FileMetaData> FindFileMetaDataByDigests(this DbContext dc, IEnumerable<byte[]> digests)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(digests);

        // Drops null and empty buffers and merges arrays with equal bytes through the structural
        // comparer, so the same digest never becomes two parameters.
        var digestList = digests
            .Where(it => it is { Length: > 0 })
            .Distinct(StructuralEqualityComparer<byte[]>.Default)
            .ToArray();

        if (digestList.Length == 0)
        {
            // The always-false predicate keeps the IQueryable shape, so callers can still compose
            // on it; it returns no rows.
            return dc.Set<FileMetaData>().Where(_ => false);
        }

        // Keeps one statement's parameter count within AppConstants.SqliteInChunkSize. Larger sets
        // must go through FindFileMetaDataByDigestsAsync, which splits them.
        if (digestList.Length > AppConstants.SqliteInChunkSize)
        {
            throw new ArgumentOutOfRangeException(
                nameof(digests),
                digestList.Length,
                $"Use {nameof(FindFileMetaDataByDigestsAsync)} for lookups larger than {AppConstants.SqliteInChunkSize} digests.");
        }

        // Cache the {0}, {1}, ... placeholder list per digest count; each lookup's digests are
        // still bound as parameters.
        var placeholders = DigestInClausePlaceholders.GetOrAdd(
            digestList.Length,
            static length => string.Join(", ", Enumerable.Range(0, length).Select(it => $"{{{it}}}")));

        // The digests become the format arguments, so FromSql binds each one as a parameter
        // instead of placing it in the SQL text.
        object[] parameters = [.. digestList.Cast<object>()];

        // For two digests this yields SELECT * FROM "FileMetaData" WHERE "Digest" IN ({0}, {1}),
        // with the two arrays as the arguments. The table and column names come from nameof, so
        // they must match the mapped names.
        FormattableString sql = FormattableStringFactory.Create(
            $"SELECT * FROM \"{nameof(FileMetaData)}\" WHERE \"{nameof(FileMetaData.Digest)}\" IN ({placeholders})",
            parameters);

        // FromSql returns a composable query, which the async overload's queryShaper builds on.
        return dc.Set<FileMetaData>().FromSql(sql);
    }

    /// <summary>
    /// Runs <paramref name="queryShaper"/> once per chunk of up to <see cref="AppConstants.SqliteInChunkSize"/>
    /// distinct, non-empty digest buffers, then concatenates results. <typeparamref name="TResult"/> is typically
    /// <see cref="FileMetaData"/> or a projection of it.
    /// </summary>
    public static async Task<List<TResult>> FindFileMetaDataByDigestsAsync<TResult>(
        this DbContext dc,
        IEnumerable<byte[]> digests,
        Func<IQueryable<FileMetaData>, IQueryable<TResult>> queryShaper,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(digests);
        ArgumentNullException.ThrowIfNull(queryShaper);

        var digestList = digests
            .Where(it => it is { Length: > 0 })
            .Distinct(StructuralEqualityComparer<byte[]>.Default)
            .ToArray();

        if (digestList.Length == 0)
        {
            return [];
        }

        var results = new List<TResult>();

        // Each chunk is passed to FindFileMetaDataByDigests, which throws for chunks larger than
        // AppConstants.SqliteInChunkSize, so the chunker has to keep within that size.
        foreach (var chunk in SqliteParameterChunker.Chunk(digestList))
        {
            // Cancellation is checked between chunks, not only inside each query.
            ct.ThrowIfCancellationRequested();

            // Results are appended in chunk order. Rows are not deduplicated across chunks beyond
            // the distinct input digests.
            results.AddRange(await queryShaper(dc.FindFileMetaDataByDigests(chunk)).ToListAsync(ct));
        }

        return results;
    }

    /// <summary>
    /// The identity shaper returns the full entities.
    /// </summary>
    public static Task<List<FileMetaData>> FindFileMetaDataByDigestsAsync(this DbContext dc, IEnumerable<byte[]> digests, CancellationToken ct = default)
        => dc.FindFileMetaDataByDigestsAsync(digests, q => q, ct);

    /// <summary>
    /// While the returned scope is open, cancelling <paramref name="stopToken"/> interrupts the
    /// statement running on the context's SQLite connection, so a long read stops at once instead
    /// of at its next await. Disposing the scope ends the registration.
    /// </summary>
    public static CancellationTokenRegistration EnterStopTokenScope(this DbContext dc, CancellationToken stopToken)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The callback runs on the cancelling thread. It interrupts only when the context's
        // connection is a SqliteConnection with a live handle; sqlite3_interrupt makes the running
        // statement fail instead of waiting for it to finish.
        return stopToken.Register(() =>
        {
            if (dc.Database.GetDbConnection() is SqliteConnection { Handle: { } handle })
            {
                SQLitePCL.raw.sqlite3_interrupt(handle);
            }
        });
    }

    /// <summary>
    /// Resolves T's mapped table and deletes by the SyncId column.
    /// </summary>
    public static Task BatchDeleteObjectsBySyncIdsAsync<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] T>(this DbContext dc, ICollection<long> ids,
        bool skipConstraintViolations = false, CancellationToken ct = default) where T : DataEntity =>
        dc.BatchDeleteObjectsByIdsAsync(typeof(T), ids, SyncIdColumn, skipConstraintViolations, ct);

    public static Task BatchDeleteObjectsByIdsAsync<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] T>(this DbContext dc, ICollection<long> ids, bool skipConstraintViolations = false,
        CancellationToken ct = default) where T : DataEntity =>
        dc.BatchDeleteObjectsByIdsAsync(typeof(T), ids, IdColumn, skipConstraintViolations, ct);

    /// <summary>
    /// GetTableName throws for types that are not mapped, so an unknown type fails before any SQL
    /// runs.
    /// </summary>
    private static Task BatchDeleteObjectsByIdsAsync(this DbContext dc, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type type,
        ICollection<long> ids, string idColumnName, bool skipConstraintViolations = false, CancellationToken ct = default) =>
        dc.BatchDeleteObjectsByIdsAsync(dc.GetTableName(type), ids, idColumnName, skipConstraintViolations, ct);

    /// <summary>
    /// Public overload for a table given by name, matched on the Id column.
    /// </summary>
    public static Task BatchDeleteObjectsByIdsAsync(this DbContext dc, string tableName, ICollection<long> ids, bool skipConstraintViolations = false, CancellationToken ct = default) =>
        dc.BatchDeleteObjectsByIdsAsync(tableName, ids, IdColumn, skipConstraintViolations, ct);

    private static async Task BatchDeleteObjectsByIdsAsync(this DbContext dc, string tableName, ICollection<long> ids, string idColumnName, bool skipConstraintViolations = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // A whitespace table name is rejected the same way as null.
        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new ArgumentNullException(nameof(tableName));
        }

        ArgumentNullException.ThrowIfNull(ids);

        // An empty id list returns before any transaction is opened.
        if (ids.Count == 0)
        {
            return;
        }

        // Inside an outer transaction this joins it, so the slices share the outer outcome; if the
        // method throws before committing, disposal rolls the transaction back.
        await using var tx = await dc.BeginTransactionAsync(ct);

        var offset = 0;

        while (offset < ids.Count)
        {
            // Ids go straight into the SQL text as a comma list, e.g. ids 3, 8 and 12 give
            // "3,8,12".
            var slice = string.Join(",", ids.Slice(offset, 500));

            try
            {
                // Produces, for example, DELETE FROM T WHERE Id IN (3,8,12). The table and column
                // names are placed into the text as given.
                await dc.ExecuteSqlRawAsync($"DELETE FROM {tableName} WHERE {idColumnName} IN ({slice})", ct);
            }
            catch (SqliteException ex) when (skipConstraintViolations && ex.SqliteErrorCode is SQLitePCL.raw.SQLITE_CONSTRAINT)
            {
                // With skipping enabled, a constraint failure on a slice retries that same slice
                // one id at a time, so ids without a conflict can still be deleted; any other
                // error propagates.
                await dc.DeleteObjectsByIdsAsync(tableName, ids.Slice(offset, 500), idColumnName, true, ct);
            }

            // The offset moves forward by 500 even when the last slice is shorter. For example,
            // 1,201 ids give offsets 0, 500 and 1000: three statements.
            offset += 500;
        }

        // Commits an owned transaction; for a joined one this only marks the handler completed.
        await tx.CommitAsync(ct);
    }

    private static async Task DeleteObjectsByIdsAsync(this DbContext dc, string tableName, IEnumerable<long> ids, string idColumnName, bool skipConstraintViolations, CancellationToken ct)
    {
        // Constraint failures are gathered and logged once at the end instead of thrown; other
        // SQLite errors still stop the loop.
        var failedIds = new List<long>();

        foreach (var id in ids)
        {
            try
            {
                // Invariant formatting keeps each id a plain number in the SQL text whatever the
                // current culture.
                await dc.ExecuteSqlRawAsync($"DELETE FROM {tableName} WHERE {idColumnName} = {id.ToString(NumberFormatInfo.InvariantInfo)}", ct);
            }
            catch (SqliteException ex) when (skipConstraintViolations && ex.SqliteErrorCode is SQLitePCL.raw.SQLITE_CONSTRAINT)
            {
                failedIds.Add(id);
            }
        }

        if (failedIds.Count > 0)
        {
            Logging.GetLogger(typeof(DataContextExtensions)).LogError(
                "Unable to delete the following IDs from {Table}: {Ids}",
                tableName, string.Join(", ", failedIds));
        }
    }

    public static string GetTableName(this DbContext dc, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type type)
    {
        // An unmapped type or a missing or blank table name both end in InvalidOperationException.
        var result = dc.Model.FindEntityType(type)?.GetTableName();

        return string.IsNullOrWhiteSpace(result)
            ? throw new InvalidOperationException($"tableName for {type}")
            : result;
    }

    public static async Task<int> SaveChangesWithCycleBreakerAsync(this DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // A null result means nothing was deferred; otherwise the returned delegate has to run
        // between two saves.
        var deferred = DataEntityRefHelper.DeferCircularDependencies(dc, ct);

        if (deferred is null)
        {
            // No circular dependencies: single save with no transaction overhead.
            return await dc.SaveChangesAsync(ct);
        }

        // Circular dependencies were broken: both halves of the multi-step save
        // must share a single transaction so a mid-operation failure cannot leave
        // partial state in SQLite. BeginTransactionAsync joins an ambient
        // transaction when one is open, so this composes safely inside
        // long-lived scopes as well.
        await using var tx = await dc.BeginTransactionAsync(ct);

        // The first save writes the graph without the deferred parts.
        var result = await dc.SaveChangesAsync(ct);

        // Applies the deferred changes after the first save has stored its rows.
        deferred();

        // The second save writes what the delegate changed; the returned count adds up both saves.
        result += await dc.SaveChangesAsync(ct);

        await tx.CommitAsync(ct);

        return result;
    }

    public static Task<List<ItemPickerListViewModel.PickerItem>> GetDeviceTaskTemplateTypesForItemPickerListAsync(
        this DbContext dc,
        CancellationToken ct)
    {
        // Process-global cache — see ItemPickerListViewModel.Caches.cs for lifetime and invalidation.
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(DataContextExtensions), nameof(GetDeviceTaskTemplateTypesForItemPickerListAsync)),
            entry =>
            {
                entry.WithProlongedExpiration();

                // Keeps task template types reached from device tasks through their templates,
                // drops blank names, removes duplicates and sorts by name; the result is projected
                // to picker items.
                IOrderedQueryable<TaskTemplateType> q = dc.Set<DeviceTask>().NonRefOnly()
                    .Join(
                        dc.Set<DeviceTaskTemplate>(),
                        task => task.TaskTemplateId,
                        taskTemplate => taskTemplate.Id,
                        (_, taskTemplate) => taskTemplate
                    )
                    .Join(
                        dc.Set<TaskTemplateType>(),
                        taskTemplate => taskTemplate.TypeId,
                        taskTemplateType => taskTemplateType.Id,
                        (_, taskTemplateType) => taskTemplateType
                    )
                    .Where(it => !string.IsNullOrWhiteSpace(it.Name))
                    .Distinct()
                    .OrderBy(it => it.Name);

                return q.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name)).ToListAsync(ct);
            });
    }

    public static Task<List<ItemPickerListViewModel.PickerItem>> GetUsersForItemPickerListAsync(this DbContext dc, CancellationToken ct)
    {
        // Process-global cache — see ItemPickerListViewModel.Caches.cs for lifetime and invalidation.
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(DataContextExtensions), nameof(GetUsersForItemPickerListAsync)),
            entry =>
            {
                entry.WithProlongedExpiration();

                // Only enabled users, sorted by full name, with the id and full name as the picker
                // item.
                IOrderedQueryable<User> q = dc.Set<User>()
                    .Where(it => it.Status != null && it.Status == UserStatus.Enabled)
                    .OrderBy(it => it.FullName);

                return q.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.FullName))
                    .ToListAsync(ct);
            });
    }

    public static async Task<HashSet<long>> GetContractIdsForSyncIdsAsync(
        this DbContext dc,
        ICollection<long> contractSyncIds,
        CancellationToken ct)
    {
        // A null or empty input returns an empty set without a query.
        if (contractSyncIds is null || contractSyncIds.Count == 0)
        {
            return [];
        }

        // Deduplicates while keeping first-seen order, so no chunk sends a repeated parameter.
        var distinctSyncIds = new List<long>(contractSyncIds.Count);
        var seenSyncIds = new HashSet<long>();

        foreach (var syncId in contractSyncIds)
        {
            if (seenSyncIds.Add(syncId))
            {
                distinctSyncIds.Add(syncId);
            }
        }

        var contractIds = new HashSet<long>();

        // Each chunk's Contains becomes an IN list of at most one chunk's size; the set merges ids
        // found by different chunks.
        foreach (var contractSyncIdChunk in SqliteParameterChunker.Chunk(distinctSyncIds))
        {
            ct.ThrowIfCancellationRequested();

            var chunkIds = await dc.Set<Contract>().NonRefOnly()
                .Where(it => it.SyncId.HasValue && contractSyncIdChunk.Contains(it.SyncId.Value))
                .Select(it => it.Id)
                .ToListAsync(ct);

            contractIds.UnionWith(chunkIds);
        }

        return contractIds;
    }

    public static IOrderedQueryable<Device> GetSynchronizedTopLevelSystemsForContractSyncIds(
        this DbContext dc,
        ICollection<long> contractSyncIds)
    {
        // Builds a query only: enabled top-level devices with the Synchronized flag set, linked to
        // a contract whose sync id is in the given list, and whose type has DeviceClass.System. It
        // is ordered by name.
        return dc.Set<Device>()
            .Where(it =>
                it.SyncStatus.HasFlag(DataSyncStatus.Synchronized) &&
                !it.Disabled &&
                !it.ParentId.HasValue &&
                it.Contracts.Any(deviceContract => deviceContract.Contract.SyncId.HasValue && contractSyncIds.Contains(deviceContract.Contract.SyncId.Value)))
            .Join(
                dc.Set<DeviceType>()
                    .Where(it => it.DeviceClass == DeviceClass.System),
                device => device.TypeId,
                deviceType => deviceType.Id,
                (device, _) => device)
            .Distinct()
            .OrderBy(it => it.Name);
    }

    #region Transaction cycling and other performance/locking tools

    /// <summary>
    /// Opens a transaction that joins the ambient EF transaction scope when present and
    /// otherwise creates and owns one, retrying the open inside
    /// <see cref="SqliteRetryPolicy.Default"/>. Ambient handles are intentionally non-owning:
    /// disposing or rolling them back never finalizes the outer orchestration transaction.
    /// </summary>
    /// <remarks>
    /// The ambient branch must NOT retry. Orchestration already wraps the full
    /// preparation/staging/persistence/completion unit in its own SqliteRetryPolicy, which
    /// replays the entire logical unit (it snapshots pre-completion facts per attempt). Retrying
    /// a lone opener here would let it restart migration/generation independently of the prepared
    /// package it is presenting, breaking snapshot consistency and leaking a savepoint from the
    /// failed attempt into the retry.
    /// </remarks>
    public static async Task<IDbContextTransaction> BeginTransactionAsync(this DbContext dc, CancellationToken ct = default)
    {
        // Ambient transaction path. When any logical unit of work already has an open EF
        // InternalTransaction on this DbContext, a second BeginTransactionAsync from inside it
        // would normally throw "A transaction is already in progress." The cases that would
        // trip that include:
        // - ChangeDatabaseUpgrader running inside OrchestrateTableSynchronization / the
        //   download provider wraps (migration + crosswalk share one transaction); without
        //   this, the crosswalk BeginTransactionAsync would collide with the outer upgrader
        //   transaction.
        //   GenerateWorkingModel also manages an explicit transaction around its catch-up
        //   pass and must keep the SQLite reference graph inside that staging transaction.
        // - Orchestration intentionally wrapping package preparation, working model
        //   staging, pre-completion persistence, and post-completion persistence.
        // - RestApiBackend calling dbContext.Database.BeginTransactionAsync from an open
        //   request scope.
        var current = dc.Database.CurrentTransaction;

        // Any current transaction is reused whatever opened it; Commit on the returned wrapper
        // will not commit it.
        if (current is not null)
        {
            return new TransactionHandler(current, true);
        }

        // Only a freshly opened transaction is retried, and the wrapper owns the transaction that
        // results.
        var transaction = await SqliteRetryPolicy.Default.ExecuteAsync(() => dc.Database.BeginTransactionAsync(ct), ct);

        return new TransactionHandler(transaction, false);
    }

    /// <summary>
    /// Retries transient SQLite contention (busy/locked) with bounded jittered backoff.
    /// Intended for idempotent or fully-transactional set updates such as
    /// <see cref="EntityFrameworkQueryableExtensions.ExecuteDeleteAsync{TSource}"/>.
    /// </summary>
    public static async Task<int> ExecuteDeleteWithBackoffAsync<TSource>(
        this IQueryable<TSource> source,
        CancellationToken ct = default)
    {
        // Each retry reruns the whole ExecuteDeleteAsync, so the delete has to give the same
        // result when it runs again.
        return await SqliteRetryPolicy.Default.ExecuteAsync(
            () => source.ExecuteDeleteAsync(ct),
            ct);
    }

    public static async Task<int> ExecuteSqlRawAsync(this DbContext dc, string sql, CancellationToken ct = default)
    {
        // The raw-SQL calls in this class bind to this overload, so all of them get the retry
        // policy; a retried statement runs again from scratch.
        return await SqliteRetryPolicy.Default.ExecuteAsync(
            () => dc.Database.ExecuteSqlRawAsync(sql, ct),
            ct);
    }

    public static async Task<TempTableScope> CreateTempTableScopeAsync(this DataContext dc, string tableName,
        ICollection<long> ids, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentException.ThrowIfNullOrWhiteSpace(tableName);
        ArgumentNullException.ThrowIfNull(ids);

        var scope = new TempTableScope(dc, tableName);

        // Population finishes before the scope is returned, so join deletes against it see every
        // id.
        await scope.PopulateAsync(ids, ct);

        return scope;
    }

    public static async Task<int> DeleteViaJoinAsync<[DynamicallyAccessedMembers(
    DynamicallyAccessedMemberTypes.All)] TEntity>(
        this TempTableScope scope,
        DataContext dc,
        string joinPropertyName,
        CancellationToken ct = default) where TEntity : class
    {
        ArgumentNullException.ThrowIfNull(scope);
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentException.ThrowIfNullOrWhiteSpace(joinPropertyName);

        // Throws if TEntity is not mapped or has no table.
        var (entityType, storeObject, tableName) = GetEntityInfo<TEntity>(dc);

        // The property name has to resolve to a column in TEntity's table, or the delete is
        // refused.
        var column = entityType.FindProperty(joinPropertyName)?.GetColumnName(storeObject);

        if (string.IsNullOrWhiteSpace(column))
        {
            throw new InvalidOperationException($"Column name not found for {typeof(TEntity).Name}.{joinPropertyName}");
        }

        var discriminatorProperty = entityType.FindProperty(DataEntity.DiscriminatorColumn);

        // A root type, or one without a discriminator, owns every row in its table, so the join
        // delete runs without a filter.
        if (entityType.BaseType is null || discriminatorProperty is null)
        {
            return await scope.DeleteViaJoinAsync(tableName, column, ct);
        }

        var discriminatorColumn = discriminatorProperty.GetColumnName(storeObject);

        if (string.IsNullOrWhiteSpace(discriminatorColumn))
        {
            throw new InvalidOperationException($"Discriminator column not found for {typeof(TEntity).Name}");
        }

        // Collects the discriminator values of the type and all its derived types. For B with
        // subtype C this gives B's and C's values, so rows of sibling types sharing the table are
        // left alone.
        var discriminatorValues = entityType.GetDerivedTypes()
            .Prepend(entityType)
            .Select(type => type.GetDiscriminatorValue())
            .Where(value => value is not null)
            .Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)!)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct()
            .ToList();

        if (discriminatorValues.Count == 0)
        {
            // With no usable discriminator values the unfiltered join delete is used.
            return await scope.DeleteViaJoinAsync(tableName, column, ct);
        }

        var discriminatorFilters = string.Join(", ", discriminatorValues.Select(value => $"'{EscapeSqlLiteral(value)}'"));
        var escapedTableName = EscapeIdentifier(tableName);
        var escapedJoinColumn = EscapeIdentifier(column);
        var escapedTempTableName = EscapeIdentifier(scope.TableName);
        var escapedDiscriminatorColumn = EscapeIdentifier(discriminatorColumn);

        // For example: DELETE FROM "T" WHERE "Col" IN (SELECT Id FROM "Tmp") AND "Disc" IN ('B',
        // 'C'); the temp table is read through its Id column.
        return await dc.ExecuteSqlRawAsync(
            $"DELETE FROM \"{escapedTableName}\" " +
            $"WHERE \"{escapedJoinColumn}\" IN (SELECT Id FROM \"{escapedTempTableName}\") " +
            $"AND \"{escapedDiscriminatorColumn}\" IN ({discriminatorFilters});",
            ct);
    }

    /// <summary>
    /// Deletes from a subtype table via a join against the temp table when <i>any</i> of the supplied
    /// join property names match. Useful for entities whose FK columns are nullable and only one of
    /// several optional relationships will be populated at a time.
    /// </summary>
    public static async Task<int> DeleteViaJoinAnyAsync<[DynamicallyAccessedMembers(
        DynamicallyAccessedMemberTypes.All)] TEntity>(
        this TempTableScope scope,
        DataContext dc,
        IReadOnlyCollection<string> joinPropertyNames,
        CancellationToken ct = default) where TEntity : class
    {
        ArgumentNullException.ThrowIfNull(scope);
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(joinPropertyNames);

        // An empty name list is refused up front, since it would leave no predicate.
        if (joinPropertyNames.Count == 0)
        {
            throw new ArgumentException(AppResources.AtLeastOneJoinPropertyNameIsRequired, nameof(joinPropertyNames));
        }

        var entityType = dc.Model.FindEntityType(typeof(TEntity))
            ?? throw new InvalidOperationException($"Entity type not found for {typeof(TEntity).Name}");

        var tableName = entityType.GetTableName();

        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new InvalidOperationException($"Table name not found for {typeof(TEntity).Name}");
        }

        var storeObject = StoreObjectIdentifier.Table(tableName, entityType.GetSchema());

        var columns = joinPropertyNames
            .Select(name =>
            {
                // Each name must be non-blank and map to a column; the first one that does not
                // throws.
                ArgumentException.ThrowIfNullOrWhiteSpace(name, nameof(joinPropertyNames));

                var column = entityType.FindProperty(name)?.GetColumnName(storeObject);

                return string.IsNullOrWhiteSpace(column)
                    ? throw new InvalidOperationException($"Column name not found for {typeof(TEntity).Name}.{name}")
                    : column;
            })
            .Distinct()
            .ToList();

        if (columns.Count == 0)
        {
            throw new InvalidOperationException($"No join columns resolved for {typeof(TEntity).Name}");
        }

        var discriminatorProperty = entityType.FindProperty(DataEntity.DiscriminatorColumn);

        // Same filter rule as DeleteViaJoinAsync: no base type or no discriminator property means
        // no filter.
        var discriminatorValues = entityType.BaseType is null || discriminatorProperty is null
            ? []
            : entityType.GetDerivedTypes()
                .Prepend(entityType)
                .Select(type => type.GetDiscriminatorValue())
                .Where(value => value is not null)
                .Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)!)
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Distinct()
                .ToList();

        var escapedTableName = EscapeIdentifier(tableName);

        var escapedTempTableName = EscapeIdentifier(scope.TableName);

        // Two columns A and B give "A" IN (SELECT Id FROM "Tmp") OR "B" IN (SELECT Id FROM "Tmp").
        var matchDisjunction = string.Join(
            " OR ",
            columns.Select(column => $"\"{EscapeIdentifier(column)}\" IN (SELECT Id FROM \"{escapedTempTableName}\")"));

        // The parentheses keep the OR chain together, so the AND with the discriminator filter
        // applies to every alternative.
        var matchPredicate = $"({matchDisjunction})";

        if (discriminatorValues.Count == 0)
        {
            return await dc.ExecuteSqlRawAsync($"DELETE FROM \"{escapedTableName}\" WHERE {matchPredicate};", ct);
        }

        // Non-null here, because values can only be found when the discriminator property was
        // found.
        var discriminatorColumn = discriminatorProperty!.GetColumnName(storeObject);

        if (string.IsNullOrWhiteSpace(discriminatorColumn))
        {
            throw new InvalidOperationException($"Discriminator column not found for {typeof(TEntity).Name}");
        }

        var discriminatorFilters = string.Join(", ", discriminatorValues.Select(value => $"'{EscapeSqlLiteral(value)}'"));

        var escapedDiscriminatorColumn = EscapeIdentifier(discriminatorColumn);

        var fullPredicate = $"{matchPredicate} AND \"{escapedDiscriminatorColumn}\" IN ({discriminatorFilters})";

        return await dc.ExecuteSqlRawAsync($"DELETE FROM \"{escapedTableName}\" WHERE {fullPredicate};", ct);
    }

    internal static (IEntityType EntityType, StoreObjectIdentifier StoreObject, string TableName) GetEntityInfo<[DynamicallyAccessedMembers(
        DynamicallyAccessedMemberTypes.All)] TEntity>(
        this DataContext dc)
        where TEntity : class
    {
        // Shared lookup for DeleteViaJoinAsync; it throws for an unmapped type or a missing table
        // name.
        var entityType = dc.Model.FindEntityType(typeof(TEntity))
            ?? throw new InvalidOperationException("Entity type not found for " + typeof(TEntity).Name);

        var tableName = entityType.GetTableName();

        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new InvalidOperationException("Table name not found for " + typeof(TEntity).Name);
        }

        var storeObject = StoreObjectIdentifier.Table(tableName, entityType.GetSchema());

        return (entityType, storeObject, tableName);
    }

    internal static string GetColumnName(this IEntityType entityType, StoreObjectIdentifier storeObject, string propertyName)
    {
        // Resolves the column in the given table and throws when the property is unknown or has no
        // column there.
        var column = entityType.FindProperty(propertyName)?.GetColumnName(storeObject);

        return string.IsNullOrWhiteSpace(column)
            ? throw new InvalidOperationException($"Column name not found for {entityType.Name}.{propertyName}")
            : column;
    }

    /// <summary>
    /// Returns an empty string when no filter is needed, so callers must check for it before
    /// appending AND. Otherwise it returns, for example, t."Disc" IN ('B', 'C') with the given
    /// table reference as the prefix.
    /// </summary>
    internal static string BuildDiscriminatorPredicate(IEntityType entityType, StoreObjectIdentifier storeObject, string tableReference)
    {
        var discriminatorProperty = entityType.FindProperty(DataEntity.DiscriminatorColumn);

        if (entityType.BaseType is null || discriminatorProperty is null)
        {
            return string.Empty;
        }

        var discriminatorColumn = discriminatorProperty.GetColumnName(storeObject);

        if (string.IsNullOrWhiteSpace(discriminatorColumn))
        {
            throw new InvalidOperationException($"Discriminator column not found for {entityType.Name}");
        }

        var discriminatorValues = entityType.GetDerivedTypes()
            .Prepend(entityType)
            .Select(type => type.GetDiscriminatorValue())
            .Where(value => value is not null)
            .Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)!)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct()
            .ToList();

        if (discriminatorValues.Count == 0)
        {
            return string.Empty;
        }

        var filters = string.Join(", ", discriminatorValues.Select(value => $"'{EscapeSqlLiteral(value)}'"));

        return $"{tableReference}.\"{EscapeIdentifier(discriminatorColumn)}\" IN ({filters})";
    }

    internal static string EscapeIdentifier(this string identifier)
    {
        // Doubles embedded double quotes, e.g. a"b becomes a""b; callers add the enclosing quotes
        // themselves.
        return identifier.Replace("\"", "\"\"");
    }

    internal static string EscapeSqlLiteral(string value)
    {
        // Doubles single quotes, e.g. it's becomes it''s; callers add the enclosing quotes.
        return value.Replace("'", "''");
    }

    public static async Task<string> AreForeignKeysEnabledAsync(this DbContext dc, CancellationToken ct)
    {
        // The command uses EF's own connection and is disposed when the method returns.
        await using var command = dc.Database.GetDbConnection().CreateCommand();

        command.CommandText = "PRAGMA foreign_keys;";

        // Only open connection if it is not already open
        if (command.Connection?.State != ConnectionState.Open)
        {
            await dc.Database.OpenConnectionAsync(ct);
        }

        var result = await command.ExecuteScalarAsync(ct);
        // A null result converts to 0 and reads as "OFF"; only the value 1 reads as "ON".
        return Convert.ToInt32(result) == 1 ? "ON" : "OFF";
    }

    public static async Task RestoreForeignKeysWithVerificationAsync(this DbContext dc, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);

        await dc.ExecuteSqlRawAsync("PRAGMA foreign_keys=on;", ct);

        var foreignKeysState = await dc.AreForeignKeysEnabledAsync(ct);

        if (foreignKeysState == "ON")
        {
            return;
        }

        // On failure the context's connection is closed before the exception is raised.
        await dc.Database.CloseConnectionAsync();

        throw new InvalidOperationException($"Failed to restore PRAGMA foreign_keys. Current state: {foreignKeysState}.");
    }
    #endregion
}

using System.Data;
using System.Globalization;
using LordaLin.Imms.Data;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// An efficient task scope for operations requiring a temporary table of identifiers.
/// </summary>
/// <remarks>
/// <b>This class is intended to be created through the <see cref="O:LordaLin.Imms.Data.DataContextExtensions.CreateTemporaryIdsScopeAsync"/> method.</b>
/// This class will create a temporary table, populate it with your data, and provide
/// methods to join against real database tables. The temp table is automatically cleaned up on dispose.
/// </remarks>
public sealed class TempTableScope : IAsyncDisposable
{
    private static readonly ILogger Logger = Diagnostics.Logging.GetLogger<TempTableScope>();

    /// <summary>
    /// Chunk size for the INSERT loop; 1,200 ids become three statements of 500, 500 and 200 rows.
    /// </summary>
    private const int InsertBatchSize = 500;

    private readonly DataContext dc;
    private readonly string tableName;
    private bool disposed;

    internal TempTableScope(DataContext dc, string tableName)
    {
        this.dc = dc ?? throw new ArgumentNullException(nameof(dc));
        // The name is checked once here because it is spliced into every statement below rather
        // than bound as a parameter.
        this.tableName = SanitizeIdentifier(tableName, nameof(tableName));
    }

    /// <summary>
    /// The name of the temporary table. Can be used for direct SQL joins if the provided
    /// methods are insufficient.
    /// </summary>
    public string TableName => tableName;

    /// <summary>
    /// Safe to call more than once on the same table: the CREATE is IF NOT EXISTS and duplicate ids
    /// are dropped by INSERT OR IGNORE against the primary key.
    /// </summary>
    internal async Task PopulateAsync(ICollection<long> ids, CancellationToken ct)
    {
        // Create the temp table with an index on Id
        await dc.ExecuteSqlRawAsync(
#pragma warning disable MA0074
            $$"""CREATE TEMP TABLE IF NOT EXISTS "{{tableName}}" (Id INTEGER PRIMARY KEY);""",
#pragma warning restore MA0074
            ct);

        // An empty collection still leaves an empty table, so later joins return no rows and
        // deletes remove nothing.
        if (ids.Count is 0)
            return;

        // Batch insert to stay within SQLite variable limits and CSP parameter depth limits
        foreach (var batch in ids.Chunk(InsertBatchSize))
        {
            // Checked per batch so a cancelled load stops between statements; batches already
            // inserted stay in the table until dispose.
            ct.ThrowIfCancellationRequested();

            // Values are inlined, not parameterised; formatting a long with the invariant culture
            // yields only digits and a minus sign, so no quoting is needed.
            var values = string.Join(",",
                batch.Select(id => $"({id.ToString(CultureInfo.InvariantCulture)})"));

#pragma warning disable MA0074
            await dc.ExecuteSqlRawAsync(
                $"INSERT OR IGNORE INTO \"{tableName}\" VALUES {values};",
                ct);
#pragma warning restore MA0074
        }
    }

    /// <summary>
    /// Executes a join between the temp table and a target table, returning values
    /// from the target table's specified column. This is the equivalent of the
    /// subquery pattern <c>temp.Any(t => t.Id == Column)</c>
    /// but executed as a single efficient SQL join.
    /// </summary>
    /// <typeparam name="T">The expected column value type.</typeparam>
    /// <param name="targetTable">The table to join against.</param>
    /// <param name="selectColumn">The column to select from the target table.</param>
    /// <param name="joinColumn">The column in the target table that joins to our temp ids.</param>
    public async Task<List<T>> QueryColumnAsync<T>(
        string targetTable,
        string selectColumn,
        string joinColumn,
        CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        // Every caller-supplied name is validated before it is placed inside double quotes in the
        // SQL text.
        var safeTarget = SanitizeIdentifier(targetTable, nameof(targetTable));
        var safeSelect = SanitizeIdentifier(selectColumn, nameof(selectColumn));
        var safeJoin = SanitizeIdentifier(joinColumn, nameof(joinColumn));

        // NULL join values never match an INTEGER PRIMARY KEY; the select-column NULL filter keeps
        // GetFieldValue<T> from failing on DBNull when T is a non-nullable type.
        var sql = $"""
            SELECT t."{safeSelect}" FROM "{safeTarget}" t
            INNER JOIN "{tableName}" tmp ON t."{safeJoin}" = tmp.Id
            WHERE t."{safeJoin}" IS NOT NULL AND t."{safeSelect}" IS NOT NULL
            """;

        // The SELECT is idempotent — wrap in retry for transient SQLITE_BUSY
        return await SqliteRetryPolicy.Default.ExecuteAsync(async () =>
        {
            // The command runs on the context's own connection because a TEMP table exists only on
            // the connection that created it.
            var connection = dc.Database.GetDbConnection();
            // Only opened when closed, so a connection already open keeps its state and its temp
            // table.
            if (connection.State != ConnectionState.Open)
                await dc.Database.OpenConnectionAsync(ct);

            await using var command = connection.CreateCommand();
            command.CommandText = sql;

            // Built inside the retry delegate so a retried attempt starts from an empty list
            // rather than appending duplicates.
            var results = new List<T>();
            await using var reader = await command.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
                results.Add(reader.GetFieldValue<T>(0));
            return results;
        }, ct);
    }

    /// <summary>
    /// Deletes rows from a target table where the join column matches any ID in the temp table.
    /// </summary>
    /// <param name="targetTable">The table to delete from.</param>
    /// <param name="joinColumn">The column in the target table to match against.</param>
    /// <returns>The number of rows deleted.</returns>
    public async Task<int> DeleteViaJoinAsync(string targetTable, string joinColumn, CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        var safeTarget = SanitizeIdentifier(targetTable, nameof(targetTable));
        var safeJoin = SanitizeIdentifier(joinColumn, nameof(joinColumn));

        // Retrying the DELETE is harmless: rows removed by an earlier attempt no longer match, so
        // a repeat removes nothing further.
        return await SqliteRetryPolicy.Default.ExecuteAsync(() =>
        {
#pragma warning disable MA0074
            return dc.Database.ExecuteSqlRawAsync(
                $"""DELETE FROM "{safeTarget}" WHERE "{safeJoin}" IN (SELECT Id FROM "{tableName}");""",
                ct);
#pragma warning restore MA0074
        }, ct);
    }

    public async ValueTask DisposeAsync()
    {
        // Second and later disposals do nothing, so the DROP runs at most once.
        if (disposed)
            return;

        // Set before the DROP so the scope counts as disposed even if the DROP throws.
        disposed = true;
        try
        {
#pragma warning disable MA0074
            // CancellationToken.None so a cancelled load still tries to drop the table.
            await dc.ExecuteSqlRawAsync(
                $$"""DROP TABLE IF EXISTS "{{tableName}}";""",
#pragma warning restore MA0074
                CancellationToken.None);
        }
        catch (SqliteException e)
        {
            // Temp tables are session-scoped and will auto-cleanup,
            // but the DROP can fail if the connection was already disposed
            Logger.LogDebug(e, "Failed to drop temp table {TableName}", tableName);
        }
    }

    /// <summary>
    /// Returns the identifier unchanged; it adds no quoting of its own, so callers wrap it in
    /// double quotes themselves.
    /// </summary>
    private static string SanitizeIdentifier(string identifier, string paramName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(identifier, paramName);

        // Only permit simple alphanumeric identifiers — no SQL injection vectors
        if (!identifier.All(c => char.IsLetterOrDigit(c) || c is '_'))
            throw new ArgumentException(
                $"SQL identifier contains invalid characters: '{identifier}'", paramName);

        return identifier;
    }
}

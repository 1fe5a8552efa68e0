/*
 * Reads and writes database rows as generic rows of column/value cells, using raw ADO.NET commands
 * on a DbConnection. The DbContext overloads resolve the table name through GetTableName and
 * delegate to the connection overloads. SQL is built with positional parameters named @0, @1 and
 * so on, and uses SQLite syntax: OR conflict clauses, RETURNING and changes(). Each method opens
 * the connection if it is not open and leaves it open afterwards. Failures in InsertRowAsync and
 * UpdateRowAsync are rethrown as DbUpdateException, whose message is the command text with
 * parameter values substituted by GetSqlTextWithParameters.
 */
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using AppConstants = LordaLin.Imms.AppConstants;

namespace LordaLin.Imms.Data;

public static class DataRowExtensions
{
    private const string IdColumn = "Id";

    /// <summary>
    /// Reads a single row by ID from the specified table
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="entityType"></param>
    /// <param name="id"></param>
    /// <param name="ct"></param>
    /// <returns>A DataRow containing the requested data, or null if no matching row was found</returns>
    public static async Task<DataRow?> ReadRowAsync(this DbContext dc, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type entityType, long id, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(entityType);

        // Uses the context's own connection, so it runs inside any connection state the context
        // already holds.
        return await ReadRowAsync(dc.Database.GetDbConnection(), dc.GetTableName(entityType), id, ct);
    }

    /// <summary>
    /// Reads a single row by ID from the specified table
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="table"></param>
    /// <param name="id"></param>
    /// <param name="ct"></param>
    /// <returns>A DataRow containing the requested data, or null if no matching row was found</returns>
    public static async Task<DataRow?> ReadRowAsync(this DbConnection connection, string table, long id, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentNullException.ThrowIfNull(table);

        await using var cmd = connection.CreateCommand();

        // Only the table name is put into the text directly; the ID value travels as parameter @0.
        cmd.CommandText = $"SELECT * FROM {table} WHERE {IdColumn} = @0";
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = "@0";
            parameter.Value = id;
            cmd.Parameters.Add(parameter);
        }

        // Opens the connection only when needed, so a caller's already-open connection and its
        // transaction are reused.
        if (connection.State != ConnectionState.Open)
        {
            await connection.OpenAsync(ct);
        }

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        // With no matching row the method returns null before building a DataRow.
        if (!reader.HasRows)
        {
            return null;
        }

        var row = new DataRow
        {
            Table = table
        };

        // Each cell keeps its column name from the reader, so the cells follow the table's SELECT
        // * column order.
        while (await reader.ReadAsync(ct))
        {
            row.Cells = new DataCell[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                row.Cells[i] = new DataCell
                {
                    Column = reader.GetName(i),
                    Value = reader.GetValue(i)
                };
            }
        }

        return row;
    }

    /// <summary>
    /// Reads multiple rows by ID from the specified table
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="entityType"></param>
    /// <param name="ids"></param>
    /// <param name="ct"></param>
    /// <returns>Dictionary mapping requested IDs to DataRow objects</returns>
    public static async Task<IReadOnlyDictionary<long, DataRow>> ReadRowsAsync(this DbContext dc, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type entityType, IEnumerable<long> ids, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(entityType);

        return await ReadRowsAsync(dc.Database.GetDbConnection(), dc.GetTableName(entityType), ids, ct);
    }

    /// <summary>
    /// Reads multiple rows by ID from the specified table
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="table"></param>
    /// <param name="ids"></param>
    /// <param name="ct"></param>
    /// <returns>Dictionary mapping requested IDs to DataRow objects</returns>
    public static async Task<IReadOnlyDictionary<long, DataRow>> ReadRowsAsync(this DbConnection connection, string table, IEnumerable<long> ids, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentNullException.ThrowIfNull(table);
        ArgumentNullException.ThrowIfNull(ids);

        // Duplicates are removed first so each ID is sent once. An empty request returns an empty
        // dictionary without touching the connection.
        var distinctIds = ids.Distinct().ToArray();
        if (distinctIds.Length == 0)
        {
            return new Dictionary<long, DataRow>();
        }

        if (connection.State != ConnectionState.Open)
        {
            await connection.OpenAsync(ct);
        }

        var rows = new Dictionary<long, DataRow>(distinctIds.Length);
        // IDs are sent in chunks of AppConstants.SqliteInChunkSize to bound the number of
        // parameters in one statement. Each chunk gets its own command, so parameter names restart
        // at @0.
        foreach (var idChunk in distinctIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            // Cancellation is checked between chunks as well as inside each read.
            ct.ThrowIfCancellationRequested();

            await using var cmd = connection.CreateCommand();
            var placeholders = new string[idChunk.Length];
            for (int i = 0; i < idChunk.Length; i++)
            {
                var parameterName = "@" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                placeholders[i] = parameterName;

                var parameter = cmd.CreateParameter();
                parameter.ParameterName = parameterName;
                parameter.Value = idChunk[i];
                cmd.Parameters.Add(parameter);
            }

            // For example, IDs 7 and 9 give "SELECT * FROM T WHERE Id IN (@0, @1)".
            cmd.CommandText = $"SELECT * FROM {table} WHERE {IdColumn} IN ({string.Join(", ", placeholders)})";

            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                var row = new DataRow
                {
                    Table = table,
                    Cells = new DataCell[reader.FieldCount]
                };

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    row.Cells[i] = new DataCell
                    {
                        Column = reader.GetName(i),
                        Value = reader.GetValue(i)
                    };
                }

                // Each row is keyed by its own Id cell converted to Int64. Requested IDs with no
                // row are simply absent from the result.
                rows[Convert.ToInt64(row.GetCell(IdColumn).Value, System.Globalization.CultureInfo.InvariantCulture)] = row;
            }
        }

        return rows;
    }

    /// <summary>
    /// Inserts one row and returns the new Id from the RETURNING clause. With OnConflict.Ignore and
    /// a conflict, SQLite returns no row, so ExecuteScalar yields null and the result is null.
    /// </summary>
    public static async Task<long?> InsertRowAsync(this DbConnection connection, DataRow row, OnConflict onConflict = OnConflict.Default, CancellationToken ct = default)
    {
        if (connection is null)
        {
            throw new ArgumentNullException(nameof(connection));
        }
        if (row is null)
        {
            throw new ArgumentNullException(nameof(row));
        }
        // A table name and at least one cell are required, because the statement needs a target
        // and a column list.
        if (string.IsNullOrWhiteSpace(row.Table))
        {
            throw new ArgumentException(nameof(row.Table));
        }
        else if (row.Cells is null || row.Cells.Count == 0)
        {
            throw new ArgumentException(nameof(row.Cells));
        }

        var sql = new StringBuilder();
        // AppendOrOnConflict adds text such as "OR IGNORE " between INSERT and INTO, or nothing
        // for Default.
        sql.Append("INSERT ").AppendOrOnConflict(onConflict).Append("INTO ").Append(row.Table).Append(" (");

        for (int i = 0; i < row.Cells.Count; i++)
        {
            sql.Append('"').Append(row.Cells[i].Column).Append('"');
            if (i + 1 < row.Cells.Count)
            {
                sql.Append(", ");
            }
        }

        sql.Append(") VALUES (");

        for (int i = 0; i < row.Cells.Count; i++)
        {
            sql.Append('@').Append(i.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (i + 1 < row.Cells.Count)
            {
                sql.Append(", ");
            }
        }

        // For example, cells Name and Qty give: INSERT INTO T ("Name", "Qty") VALUES (@0, @1)
        // RETURNING "Id".
        sql.Append(") RETURNING ").Append('"').Append(IdColumn).Append('"');

        await using var cmd = connection.CreateCommand();
        cmd.CommandText = sql.ToString();
        for (int i = 0; i < row.Cells.Count; i++)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = "@" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // A null cell value is sent as DBNull, because ADO.NET providers do not accept a plain
            // null parameter value.
            parameter.Value = row.Cells[i].Value ?? DBNull.Value;
            cmd.Parameters.Add(parameter);
        }

        if (connection.State != ConnectionState.Open)
        {
            await connection.OpenAsync(ct);
        }

        try
        {
            // The cast expects the provider to return a boxed 64-bit integer or null.
            var id = await cmd.ExecuteScalarAsync(ct);
            return (long?)id;
        }
        catch (Exception ex)
        {
            // The original exception is kept as the inner exception.
            throw new DbUpdateException(GetSqlTextWithParameters(cmd), ex);
        }
    }

    /// <summary>
    /// Updates one row by Id and returns SQLite's changes() count. The result is 0 when no row has
    /// that Id, when every value already equals the stored one, or when a foreign-key value has no
    /// referenced row.
    /// </summary>
    public static async Task<long?> UpdateRowAsync(this DbConnection connection, DataRow row, List<DataForeignKey> foreignKeys, OnConflict onConflict = OnConflict.Default, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(foreignKeys);

        if (string.IsNullOrWhiteSpace(row.Table))
        {
            throw new ArgumentException(nameof(row.Table));
        }
        else if (row.Cells is null)
        {
            // A row without cells has nothing to update and reports zero changes.
            return 0;
        }

        var idCell = row.GetCell(IdColumn) ?? throw new KeyNotFoundException(IdColumn);
        // The Id cell is moved to the front so it becomes @0, and the remaining cells become @1 to
        // @n in their original order.
        var cells = Enumerable.Repeat(idCell, 1)
            .Concat(row.Cells.Where(it => !ReferenceEquals(it, idCell)))
            .ToArray();
        // Only the Id cell is present, so there is no column to set.
        if (cells.Length == 1)
        {
            return 0;
        }

        var sql = new StringBuilder();
        var fk = new StringBuilder();

        // Unlike the insert, the conflict clause follows UPDATE directly, as in "UPDATE OR IGNORE
        // T".
        sql.Append("UPDATE ").AppendOrOnConflict(onConflict).Append(row.Table).Append(" SET ");
        for (var i = 1; i < cells.Length; i++)
        {
            sql.Append('"').Append(cells[i].Column).Append('"')
                .Append(" = @").Append(i.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (i + 1 < cells.Length)
            {
                sql.Append(", ");
            }

            var key = foreignKeys.FirstOrDefault(it => it.Column == cells[i].Column);
            // A non-null value in a foreign-key column adds a guard, so the update only runs if
            // the referenced row exists. A null value adds no guard.
            if (key is not null && cells[i].Value is not null)
            {
                fk.Append(" AND EXISTS (SELECT ").Append('"').Append(key.ForeignColumn).Append('"')
                    .Append(" FROM ").Append(key.ForeignTable)
                    .Append(" WHERE ").Append('"').Append(key.ForeignColumn).Append('"')
                    .Append(" = @").Append(i.ToString(System.Globalization.CultureInfo.InvariantCulture))
                    .Append(")");
            }
        }
        // For example, Id 5, Name and Qty give: UPDATE T SET "Name" = @1, "Qty" = @2 WHERE "Id" =
        // @0.
        sql.Append(" WHERE \"Id\" = @0");

        // The guard EXISTS (SELECT "Name", "Qty" EXCEPT SELECT @1, @2) is true only when some
        // stored value differs from the new one. SQLite's EXCEPT treats two NULLs as equal, so
        // unchanged rows are not written.
        sql.Append(" AND EXISTS (SELECT ");
        for (var i = 1; i < cells.Length; i++)
        {
            sql.Append('"').Append(cells[i].Column).Append('"');
            if (i + 1 < cells.Length)
            {
                sql.Append(", ");
            }
        }
        sql.Append(" EXCEPT SELECT ");
        for (var i = 1; i < cells.Length; i++)
        {
            sql.Append('@').Append(i.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (i + 1 < cells.Length)
            {
                sql.Append(", ");
            }
        }
        sql.Append(")");

        // Foreign-key guards come after the change guard and are joined to it with AND.
        sql.Append(fk);

        // count rows changed
        sql.Append(";\nSELECT changes();");

        // The command text ends with SELECT changes(), so ExecuteScalar reads the number of rows
        // changed by the UPDATE.
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = sql.ToString();
        for (int i = 0; i < cells.Length; i++)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = "@" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            parameter.Value = cells[i].Value ?? DBNull.Value;
            cmd.Parameters.Add(parameter);
        }

        if (connection.State != ConnectionState.Open)
        {
            await connection.OpenAsync(ct);
        }

        try
        {
            var changed = await cmd.ExecuteScalarAsync(ct);
            return (long?)changed;
        }
        catch (Exception ex)
        {
            throw new DbUpdateException(GetSqlTextWithParameters(cmd), ex);
        }
    }

    /// <summary>
    /// Maps OnConflict to SQLite's conflict keywords, each with a trailing space. Default and any
    /// unlisted value append nothing.
    /// </summary>
    private static StringBuilder AppendOrOnConflict(this StringBuilder sb, OnConflict onConflict)
    {
        switch (onConflict)
        {
            case OnConflict.Rollback:
                sb.Append("OR ROLLBACK ");
                break;
            case OnConflict.Abort:
                sb.Append("OR ABORT ");
                break;
            case OnConflict.Fail:
                sb.Append("OR FAIL ");
                break;
            case OnConflict.Ignore:
                sb.Append("OR IGNORE ");
                break;
            case OnConflict.Replace:
                sb.Append("OR REPLACE ");
                break;
        }

        return sb;
    }

    private static string GetSqlTextWithParameters(DbCommand cmd) => cmd.Parameters
        .Cast<DbParameter>()
        .OrderByDescending(p => p.ParameterName)
        .ThenByDescending(p => p.ParameterName.Length)
        .Aggregate(cmd.CommandText, (it, p) =>
        {
            var name = p.ParameterName;
            var value = p.Value;
            // Null values print as NULL, and only DbType.String values are wrapped in single
            // quotes.
            var valueText = value is null or DBNull
                ? "NULL"
                : p.DbType == DbType.String ? $"'{value}'" : $"{p.Value}";
            return it.Replace(name, valueText);
        });
}

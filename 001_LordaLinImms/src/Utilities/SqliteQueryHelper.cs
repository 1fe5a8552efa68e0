using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Raw SQL helpers for queries that EF cannot express: a one-column result with integer
/// parameters, list parameters for <c>in @name</c>, and a write retried under the SQLite retry
/// policy.
/// </summary>
public static class SqliteQueryHelper
{
    /// <summary>
    /// Runs the query on the connection (opened for the call if it is closed) and returns the first
    /// column of each row.
    /// </summary>
    public static async Task<List<T>> ToResultsWithIntegerParameters<T>(
        DbConnection connection,
        string sql,
        IEnumerable<(string Name, long Value)> parameters,
        Action<DbCommand>? configure = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(connection);

        var shouldClose = connection.State != ConnectionState.Open;
        if (shouldClose)
        {
            await connection.OpenAsync(ct);
        }

        try
        {
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = sql;

            foreach (var (name, value) in parameters)
            {
                var parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.DbType = DbType.Int64;
                parameter.Value = value;
                cmd.Parameters.Add(parameter);
            }

            configure?.Invoke(cmd);

            var results = new List<T>();
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                results.Add(reader.GetFieldValue<T>(0));
            }

            return results;
        }
        finally
        {
            if (shouldClose)
            {
                await connection.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Makes <c>in @name</c> in the command read the values from one JSON array parameter
    /// (<c>in (select value from json_each(@name))</c>), so a list of any length is one parameter.
    /// </summary>
    public static DbParameter CreateInParameter(DbCommand cmd, string name, IEnumerable<long> values)
    {
        ArgumentNullException.ThrowIfNull(cmd);

        cmd.CommandText = Regex.Replace(
            cmd.CommandText,
            @"\bin\s+" + Regex.Escape(name) + @"\b",
            "in (select value from json_each(" + name + "))",
            RegexOptions.IgnoreCase);

        var parameter = cmd.CreateParameter();
        parameter.ParameterName = name;
        parameter.DbType = DbType.String;
        parameter.Value = System.Text.Json.JsonSerializer.Serialize(values);
        return parameter;
    }

    /// <summary>
    /// Runs the write with the context under the default SQLite retry policy (busy or locked
    /// database) and returns the number of rows it changed.
    /// </summary>
    public static Task<int> ExecuteNonQueryWithRetryAsync(DataContext dc, Func<DataContext, Task<int>> action, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(action);

        return SqliteRetryPolicy.Default.ExecuteAsync(() => action(dc), ct);
    }
}

/*
 * Reads and rewrites SQLite's sqlite_sequence table, which holds the last AUTOINCREMENT value per
 * table, around an import. LoadAsync takes the stored sequences and raises each requested table's
 * value to its current MAX(Id), querying the maxima in UNION ALL batches of up to 400 tables.
 * SaveAsync then empties sqlite_sequence and writes back the given name/value pairs in multi-row
 * inserts whose parameter count stays within AppConstants.SqliteInChunkSize. Every command comes
 * from the caller's factory, so it runs on whatever connection and transaction that factory
 * supplies.
 */
using Microsoft.EntityFrameworkCore.Storage;
using System.Data.Common;
using System.Text;

namespace LordaLin.Imms.Data.Import;

internal static class SqliteSequenceImportHelper
{
    private const int TablesPerMaximaQuery = 400; // Avoids excessive UNION ALL query sizes
    private const int ParametersPerSequenceRow = 2;

    /// <summary>
    /// Each inserted row uses two parameters, so a chunk of this many rows needs at most
    /// SqliteInChunkSize parameters. Integer division drops the remainder when that size is odd.
    /// </summary>
    private static readonly int SequenceRowsPerInsert = AppConstants.SqliteInChunkSize / ParametersPerSequenceRow;

    public static async Task<IDictionary<string, long>> LoadAsync(Func<DbCommand> dbCommandFactory, ICollection<string> tables, CancellationToken ct)
    {
        var sequenceByTable = new Dictionary<string, long>();
        // When no tables are requested, sqlite_sequence is not read at all and an empty map is
        // returned.
        if (tables.Count == 0)
        {
            return sequenceByTable;
        }

        // Values from sqlite_sequence are read first and then merged with the live maxima, so
        // for every requested table the greater of the two wins.
        await using (var cmd = dbCommandFactory())
        {
            cmd.CommandText = "SELECT name, seq FROM sqlite_sequence";

            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                // Every row of sqlite_sequence is kept, including tables outside the requested
                // set. Only the requested tables get the MAX(Id) merge.
                sequenceByTable[reader.GetString(0)] = reader.GetInt64(1);
            }
        }

        // Example: 950 tables run as three maxima queries of 400, 400 and 150 tables.
        var chunk = new List<string>(TablesPerMaximaQuery);
        foreach (var table in tables)
        {
            chunk.Add(table);
            if (chunk.Count == TablesPerMaximaQuery)
            {
                await LoadMaximaAsync(dbCommandFactory, chunk, sequenceByTable, ct);
                chunk.Clear();
            }
        }

        if (chunk.Count > 0)
        {
            await LoadMaximaAsync(dbCommandFactory, chunk, sequenceByTable, ct);
        }

        return sequenceByTable;
    }

    public static async Task SaveAsync(IEnumerable<KeyValuePair<string, long>> items, Func<DbCommand> dbCommandFactory, CancellationToken ct)
    {
        await using var cmd = dbCommandFactory();
        // All existing sequence rows are deleted first, so afterwards the table holds only the
        // given items. If there are no items, the table is left empty.
        cmd.CommandText = "DELETE FROM sqlite_sequence";
        await cmd.ExecuteNonQueryAsync(ct);

        var chunk = new List<KeyValuePair<string, long>>(SequenceRowsPerInsert);
        foreach (var it in items)
        {
            chunk.Add(it);
            if (chunk.Count == SequenceRowsPerInsert)
            {
                await InsertChunkAsync(cmd, chunk, ct);
                chunk.Clear();
            }
        }

        if (chunk.Count > 0)
        {
            await InsertChunkAsync(cmd, chunk, ct);
        }
    }

    private static async Task InsertChunkAsync(DbCommand cmd, IReadOnlyList<KeyValuePair<string, long>> items, CancellationToken ct)
    {
        // The same command is reused for every chunk, so the previous chunk's parameters are
        // cleared and the names restart at @name0 and @seq0.
        cmd.Parameters.Clear();
        var commandText = new StringBuilder("INSERT INTO sqlite_sequence(name, seq) VALUES ");
        for (var i = 0; i < items.Count; i++)
        {
            if (i != 0)
            {
                commandText.Append(", ");
            }

            var nameParameterName = $"@name{i}";
            var seqParameterName = $"@seq{i}";
            commandText.Append('(').Append(nameParameterName).Append(", ").Append(seqParameterName).Append(')');

            var nameParameter = cmd.CreateParameter();
            nameParameter.ParameterName = nameParameterName;
            nameParameter.DbType = System.Data.DbType.String;
            nameParameter.Value = items[i].Key;
            cmd.Parameters.Add(nameParameter);

            var seqParameter = cmd.CreateParameter();
            seqParameter.ParameterName = seqParameterName;
            seqParameter.DbType = System.Data.DbType.Int64;
            seqParameter.Value = items[i].Value;
            cmd.Parameters.Add(seqParameter);
        }

        cmd.CommandText = commandText.ToString();
        await cmd.ExecuteNonQueryAsync(ct);
    }

    private static async Task LoadMaximaAsync(Func<DbCommand> dbCommandFactory, IReadOnlyList<string> tables, IDictionary<string, long> sequenceByTable, CancellationToken ct)
    {
        await using var cmd = dbCommandFactory();
        var commandText = new StringBuilder();
        foreach (var table in tables)
        {
            if (commandText.Length != 0)
            {
                commandText.Append(" UNION ALL ");
            }

            // The table name appears twice. As a string literal with single quotes doubled, it
            // lets each result row be matched back to its table. As a quoted identifier, it serves
            // the FROM clause. COALESCE turns an empty table's NULL maximum into 0.
            commandText.Append("SELECT '").Append(table.Replace("'", "''", StringComparison.Ordinal)).Append("' AS name, COALESCE(MAX(Id), 0) AS seq FROM ").Append(QuoteIdentifier(table));
        }

        cmd.CommandText = commandText.ToString();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            var name = reader.GetString(0);
            var seq = reader.GetInt64(1);
            // The larger of the stored sequence and the live maximum wins. A stored 120 with
            // MAX(Id) 150 gives 150, while a stored 200 with MAX(Id) 150 keeps 200.
            sequenceByTable[name] = sequenceByTable.TryGetValue(name, out var stored) ? Math.Max(stored, seq) : seq;
        }
    }

    /// <summary>
    /// Doubles any embedded double quotes and wraps the name in double quotes, so a"b becomes
    /// "a""b".
    /// </summary>
    private static string QuoteIdentifier(string identifier)
        => $"\"{identifier.Replace("\"", "\"\"", StringComparison.Ordinal)}\"";
}

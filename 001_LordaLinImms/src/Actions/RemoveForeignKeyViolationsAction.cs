using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using SQLitePCL;
using System.Data.Common;
using static SQLitePCL.raw;

namespace LordaLin.Imms.Actions;

public sealed class RemoveForeignKeyViolationsAction : IDataAction
{
	private const string TypeName = nameof(RemoveForeignKeyViolationsAction);

	private const bool UseTempTableDeletes = false;
	private const int RowIdBatchSize = 500; // For parameter chunking: stays efficient and safely below SQLite’s parameter limits.

	/// <summary>
	/// When true, no entry is skipped for its table name, because Execute skips only when both
	/// IsTableNameValid fails and this flag is false; the character check is bypassed along with
	/// the model check.
	/// </summary>
	internal static bool AllowNonModelTablesForTesting { get; set; }
	internal static bool ForceTempTableDeletesForTesting { get; set; }
	/// <summary>
	/// Only ForceTempTableDeletesForTesting selects the temp-table path; in every other case
	/// deletes go through chunked parameters.
	/// </summary>
	private static bool UseTempTableDeletesEnabled => ForceTempTableDeletesForTesting;

	private readonly ILogger logger = Logging.GetLogger<RemoveForeignKeyViolationsAction>();

	public async Task Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		var startTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

		var connection = dc.Database.GetDbConnection();
		var command = connection.CreateCommand();

		try
		{
			command.CommandText = "PRAGMA foreign_key_check;";

			if (command.Connection?.State != System.Data.ConnectionState.Open)
			{
				await dc.Database.OpenConnectionAsync(ct);
			}

			// Table names from the model form the allow-list, compared case-insensitively; entity
			// types without a table name are left out.
			var validTableNames = dc.Model.GetEntityTypes()
				.Select(entityType => entityType.GetTableName())
				.Where(name => !string.IsNullOrWhiteSpace(name))
				.ToHashSet(StringComparer.OrdinalIgnoreCase);

			// Per-table sets collapse duplicates: a row that breaks two foreign keys is reported
			// twice but deleted once.
			var violationsByTable = new Dictionary<string, HashSet<long>>(StringComparer.OrdinalIgnoreCase);

			await using (var reader = await command.ExecuteReaderAsync(ct))
			{
				while (await reader.ReadAsync(ct))
				{
					// Columns are read by position as table, rowid, parent table and foreign-key
					// id; the last two are only used in log messages.
					var tableName = reader.IsDBNull(0) ? null : reader.GetString(0);
					var rowId = reader.IsDBNull(1) ? (long?)null : reader.GetInt64(1);
					var parent = reader.FieldCount > 2 && !reader.IsDBNull(2) ? reader.GetString(2) : null;
					var fkId = reader.FieldCount > 3 && !reader.IsDBNull(3) ? reader.GetInt64(3) : (long?)null;

					if (string.IsNullOrWhiteSpace(tableName) || !rowId.HasValue)
					{
						logger.LogWarning(
							"{TypeName}: Skipping foreign_key_check entry with missing data (Table: {Table}, RowId: {RowId}, Parent: {Parent}, FkId: {FkId})",
							TypeName, tableName, rowId, parent, fkId);
						continue;
					}

					if (!IsTableNameValid(tableName, validTableNames) && !AllowNonModelTablesForTesting)
					{
						logger.LogError(
							"{TypeName}: Skipping foreign_key_check entry with unexpected table name (Table: {Table}, Parent: {Parent}, FkId: {FkId})",
							TypeName, tableName, parent, fkId);
						continue;
					}

					if (!violationsByTable.TryGetValue(tableName, out var rowIds))
					{
						rowIds = [];
						violationsByTable[tableName] = rowIds;
					}

					rowIds.Add(rowId.Value);
				}
			}
			// On this early return the elapsed-time message is not logged.
			if (violationsByTable.Count == 0)
			{
				logger.LogInformation("{TypeName}: foreign_key_check completed with no violations", TypeName);
				return;
			}

			// Deletes run only after the reader block has been disposed, so every reported entry
			// is read before any row is removed.
			if (connection.State != System.Data.ConnectionState.Open)
			{
				await dc.Database.OpenConnectionAsync(ct);
			}

			foreach (var (tableName, rowIds) in violationsByTable)
			{
				var rowsDeleted = await DeleteViolationsAsync(dc, connection, tableName, rowIds, ct);

				logger.LogWarning(
					"{TypeName}: Deleted {Count} rows from {Table} after foreign_key_check reported violations",
					TypeName, rowsDeleted, tableName);
			}

			logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTimestamp));
		}
		finally
		{
			if (command != null)
			{
				await command.DisposeAsync();
			}
		}
	}

	private static bool IsTableNameValid(string? tableName, ISet<string> validTableNames)
	{
		// The table name is spliced into SQL text rather than passed as a parameter, so it must
		// pass both the character check and the model allow-list.
		return !string.IsNullOrWhiteSpace(tableName)
			&& tableName.All(character => char.IsLetterOrDigit(character) || character == '_')
			&& validTableNames.Contains(tableName);
	}

	private async Task<int> DeleteViolationsAsync(
		DataContext dc,
		DbConnection connection,
		string tableName,
		HashSet<long> rowIds,
		CancellationToken ct)
	{
		if (UseTempTableDeletesEnabled)
		{
			return await DeleteViaTempTableAsync(dc, tableName, rowIds, ct);
		}

		return await DeleteViaChunkedParametersAsync(connection, tableName, rowIds, ct);
	}

	private async Task<int> DeleteViaTempTableAsync(
		DataContext dc,
		string tableName,
		ICollection<long> rowIds,
		CancellationToken ct)
	{
		logger.LogInformation("{TypeName}: Using temp-table delete for {Table} with {Count} rowids", TypeName, tableName, rowIds.Count);
		// The GUID suffix makes the temp table name unique for each call; the scope is disposed
		// when this method returns.
		var tempTableName = $"TempDelete_FkViolations_{tableName}_{Guid.NewGuid():N}";
		await using var scope = await dc.CreateTempTableScopeAsync(tempTableName, rowIds, ct);
		return await scope.DeleteViaJoinAsync(tableName, "rowid", ct);
	}

	private static async Task<int> DeleteViaChunkedParametersAsync(
		DbConnection connection,
		string tableName,
		IEnumerable<long> rowIds,
		CancellationToken ct)
	{
		// Embedded double quotes are doubled so the name stays inside the quoted identifier.
		var sanitizedTableName = tableName.Replace("\"", "\"\"");
		var rowsDeleted = 0;

		// For example, 1,200 rowids give batches of 500, 500 and 200, and the names @p0 upward
		// restart in each batch.
		foreach (var batch in rowIds.Chunk(RowIdBatchSize))
		{
			var parameterNames = batch
					.Select((_, index) => $"@p{index}")
					.ToArray();

			// The command is built inside the retried delegate, so each attempt starts with a
			// fresh command and its own parameters.
			await SqliteRetryPolicy.Default.ExecuteAsync(async () =>
			{
				var deleteCommand = connection.CreateCommand();
				try
				{
					deleteCommand.CommandText =
						$"DELETE FROM \"{sanitizedTableName}\" WHERE rowid IN ({string.Join(", ", parameterNames)});";

					foreach (var (value, parameterName) in batch.Select((value, index) => (value, parameterNames[index])))
					{
						var parameter = deleteCommand.CreateParameter();
						parameter.ParameterName = parameterName;
						parameter.Value = value;
						deleteCommand.Parameters.Add(parameter);
					}

					// The counts from all batches add up to the total that Execute logs for the
					// table.
					rowsDeleted += await deleteCommand.ExecuteNonQueryAsync(ct);
				}
				finally
				{
					if (deleteCommand != null)
					{
						await deleteCommand.DisposeAsync();
					}
				}
			}, ct);
		}

		return rowsDeleted;
	}
}

/*
 * Imports location-type DTOs into the LocationType table and matches them to existing rows by sync
 * id or by a normalized name. NormalizeNameKey builds the name key for incoming DTOs through
 * GetKey. The load methods apply the same normalization to the Name column they read back, so both
 * sides compare alike. The id maps pair each DataModelKey with the local Id. The insert and update
 * commands share one parameter layout, and BindParameters fills it by position, so the SQL
 * placeholders, CreateCommandParameters and the binding indexes must stay in step.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class LocationTypeImportHandler() : CustomKeyImportHandler(
  tableName: "LocationType",
  [typeof(LocationType_DTO)])
{
  /// <summary>
  /// Returns null for null, empty or whitespace-only input, so such names never become keys.
  /// Otherwise it collapses runs of spaces to one and upper-cases the result with the invariant
  /// culture: "  main   hall " gives "MAIN HALL". Only the space character splits the text, so a
  /// tab inside a name is kept, while Trim still strips one at either end.
  /// </summary>
  internal static string? NormalizeNameKey(string? value)
  {
    if (string.IsNullOrWhiteSpace(value))
    {
      return null;
    }

    var parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    return string.Join(" ", parts).Trim().ToUpperInvariant();
  }

  protected override object? GetKey(IModelId value)
  {
    // Uses the same normalization that LoadIdMap and LoadTargetedCustomKeysAsync apply to the Name
    // column, so a DTO name and a stored name that differ only in case or spacing give the same
    // key.
    return NormalizeNameKey(((LocationType_DTO)value).Name);
  }

  public override async Task<IDataTableIdMap> LoadIdMap(
    IDataTableIdGenerator idGenerator,
    Func<DbCommand> dbCommandFactory,
    CancellationToken ct = default)
  {
    await using var cmd = dbCommandFactory();
    // The WHERE clause drops rows that have neither a sync id nor a name before they reach the
    // loop.
    cmd.CommandText =
        $"SELECT {IdColumn}, {SyncIdColumn}, Name" +
        $"  FROM {TableName} WHERE {SyncIdColumn} IS NOT NULL" +
        $"    OR Name IS NOT NULL";

    var map = new Dictionary<DataModelKey, long>();
    await using var reader = await cmd.ExecuteReaderAsync(ct);
    while (await reader.ReadAsync(ct))
    {
      var id = reader.GetInt64(IdColumn);
      // A null SyncId becomes 0, and the check below treats 0 as "no sync id".
      var syncId = !reader.IsDBNull(SyncIdColumn) ? reader.GetInt64(SyncIdColumn) : default(long);
      var key = !reader.IsDBNull("Name")
          ? NormalizeNameKey(reader.GetString("Name"))
          : default;
      // Also skips a row whose name is whitespace-only and whose sync id is null or 0. If two rows
      // give an equal key, the indexer keeps the one read later.
      if (syncId != default || key is not null)
      {
        map[new DataModelKey(syncId, key)] = id;
      }
    }

    return new DataTableKeyMap(TableName, idGenerator, map);
  }

  protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();
    // A plain INSERT, unlike the OR REPLACE form used by the other handlers.
    cmd.CommandText = "INSERT INTO LocationType (\"Id\", \"SyncId\", \"SyncStatus\", \"CanBeRoot\", \"Description\", \"Name\", \"GeolocationType\", \"LastModified\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
    CreateCommandParameters(cmd);
    return cmd;
  }

  protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();
    // The EXISTS ... EXCEPT clause lets the update touch the row only when at least one column
    // differs from the bound values. EXCEPT compares NULLs as equal, so a null column against a
    // null parameter counts as unchanged.
    cmd.CommandText = "UPDATE LocationType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"CanBeRoot\" = @3, \"Description\" = @4, \"Name\" = @5, \"GeolocationType\" = @6, \"LastModified\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"CanBeRoot\", \"Description\", \"Name\", \"GeolocationType\", \"LastModified\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
    CreateCommandParameters(cmd);
    return cmd;
  }

  private static void CreateCommandParameters(DbCommand cmd)
  {
    var param = cmd.CreateParameter();
    param.ParameterName = "@0";
    param.Direction = ParameterDirection.Input;
    param.DbType = DbType.Int64;
    param.IsNullable = false;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@1";
    param.Direction = ParameterDirection.Input;
    param.DbType = DbType.Int64;
    param.IsNullable = true;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@2";
    param.Direction = ParameterDirection.Input;
    param.DbType = DbType.Int32;
    param.IsNullable = false;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@3";
    param.Direction = ParameterDirection.Input;
    param.DbType = DbType.Boolean;
    param.IsNullable = false;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@4";
    param.Direction = ParameterDirection.Input;
    param.IsNullable = true;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@5";
    param.Direction = ParameterDirection.Input;
    param.IsNullable = true;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@6";
    param.Direction = ParameterDirection.Input;
    param.IsNullable = true;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@7";
    param.Direction = ParameterDirection.Input;
    param.DbType = DbType.DateTime;
    param.IsNullable = true;
    cmd.Parameters.Add(param);
  }

  protected override void BindParameters(
    DbCommand cmd,
    long id,
    IClassCode model,
    IDataModelMapSet modelSet,
    IReadOnlyDictionary<string, IDataTableIdMap> idSet)
  {
    // A model of any other type leaves the parameters as they were.
    if (model is LocationType_DTO value)
    {
      BindId(cmd.Parameters[0], id);
      // The DTO's Id is bound as the sync id, while id is the local row id.
      BindSyncId(cmd.Parameters[1], value.Id);
      BindSyncStatus(cmd.Parameters[2], value);
      BindValue(cmd.Parameters[3], "CanBeRoot", typeof(bool), value.CanBeRoot);
      BindValue(cmd.Parameters[4], "Description", typeof(string), value.Description);
      BindValue(cmd.Parameters[5], "Name", typeof(string), value.Name);
      BindValue(cmd.Parameters[6], "GeolocationType", typeof(GeolocationType?), value.GeolocationType);
      BindValue(cmd.Parameters[7], "LastModified", typeof(DateTime?), value.LastModified);
    }
  }

  public override bool SupportsTargetedIdMap(IDataModelMapSet modelSet)
  {
    return true;
  }

  /// <summary>
  /// Ignores modelSet and idSet and loads the same full map as LoadIdMap.
  /// </summary>
  internal override Task<IDataTableIdMap> LoadTargetedIdMap(
    IDataModelMapSet modelSet,
    IReadOnlyDictionary<string, IDataTableIdMap> idSet,
    IDataTableIdGenerator idGenerator,
    Func<DbCommand> dbCommandFactory,
    CancellationToken ct = default)
  {
    return LoadIdMap(idGenerator, dbCommandFactory, ct);
  }

  internal Task<IDataTableIdMap> LoadDeviceGraphTargetedIdMap(
    IDataModelMapSet modelSet,
    IReadOnlyDictionary<string, IDataTableIdMap> idSet,
    IDataTableIdGenerator idGenerator,
    Func<DbCommand> dbCommandFactory,
    CancellationToken ct = default)
  {
    return LoadTargetedCustomKeysAsync(modelSet, idGenerator, dbCommandFactory, ct);
  }

  /// <summary>
  /// Reads every row but keeps only those whose sync id or normalized name appears among the custom
  /// keys the model set holds for this table. For example, a key with Id 42 and Key "MAIN HALL"
  /// matches a row with SyncId 42 or a row named " main hall".
  /// </summary>
  private async Task<IDataTableIdMap> LoadTargetedCustomKeysAsync(
    IDataModelMapSet modelSet,
    IDataTableIdGenerator idGenerator,
    Func<DbCommand> dbCommandFactory,
    CancellationToken ct)
  {
    var map = new Dictionary<DataModelKey, long>();
    var keys = modelSet.CustomKeyMap(TableName).Keys;
    // Sync id 0 is left out of the set, so a row whose SyncId is null (read as 0) can match only
    // by name.
    var syncIds = keys
        .Where(it => it.HasId)
        .Select(it => it.Id)
        .Where(it => it != default)
        .ToHashSet();
    // Names are compared ordinally against normalized row names, so a key stored in another case
    // or spacing will not match.
    var names = keys
        .Where(it => it.HasKey && it.Key is string)
        .Select(it => (string)it.Key!)
        .ToHashSet(StringComparer.Ordinal);

    await using var cmd = dbCommandFactory();
    cmd.CommandText = $"SELECT {IdColumn}, {SyncIdColumn}, Name FROM {TableName}";
    await using var reader = await cmd.ExecuteReaderAsync(ct);
    while (await reader.ReadAsync(ct))
    {
      var id = reader.GetInt64(IdColumn);
      var syncId = !reader.IsDBNull(SyncIdColumn)
          ? reader.GetInt64(SyncIdColumn)
          : default(long);
      var name = !reader.IsDBNull("Name")
          ? NormalizeNameKey(reader.GetString("Name"))
          : null;
      if (syncIds.Contains(syncId) || (name is not null && names.Contains(name)))
      {
        map[new DataModelKey(syncId, name)] = id;
      }
    }

    return new DataTableKeyMap(TableName, idGenerator, map);
  }
}

/*
 * Imports the allowed-parent links between location types into the LocationTypeParent join table.
 * TryAdd recognizes a LocationType_DTO reached through another type's AllowedParents property and
 * records the pair under the two types' sync-id-and-name keys. ToLocalKey and BindForeignKey
 * resolve both ends through the LocationType id map. LoadIdMap reads existing links as (TypeId,
 * ParentId) pairs so they can be matched.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class LocationTypeParentImportHandler() : CompositeKeyImportHandler(
  tableName: "LocationTypeParent",
  [typeof(LocationType_DTO)])
{
  private const string LocationTypeIdColumn = "TypeId";
  private const string LocationTypeParentIdColumn = "ParentId";

  /// <summary>
  /// path.Parent.Value is the type that owns the AllowedParents list, and value is one of its
  /// entries; the owner becomes Type and the entry becomes Parent. For example, if Room lists
  /// Building as an allowed parent, the key is (Room key, Building key) and the row gets TypeId =
  /// Room and ParentId = Building. Anything else returns false and is not recorded.
  /// </summary>
  public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
  {
    if (value is LocationType_DTO entity &&
        path.Parent?.Value is LocationType_DTO parent &&
        nameof(LocationType_DTO.AllowedParents).Equals(path.Property))
    {
      var key = Tuple.Create(ToLocationTypeKey(parent), ToLocationTypeKey(entity));
      modelSet.CompositeKeyMap(TableName).Add(
          key,
          new LocationTypeParentImportModel(parent, entity));
      return true;
    }

    return false;
  }

  public override async Task<IDataTableIdMap> LoadIdMap(
    IDataTableIdGenerator idGenerator,
    Func<DbCommand> dbCommandFactory,
    CancellationToken ct = default)
  {
    // Keys existing links by the local id pair in column order, TypeId then ParentId, which is the
    // order ToLocalKey produces.
    return await LoadIdMap<ITuple>(
        query: $"SELECT {IdColumn}, {LocationTypeIdColumn}, {LocationTypeParentIdColumn} " +
             $"FROM {TableName}",
        reader => Tuple.Create(
            reader.GetInt64(LocationTypeIdColumn),
            reader.GetInt64(LocationTypeParentIdColumn)),
        idGenerator,
        dbCommandFactory,
        ct);
  }

  /// <summary>
  /// Translates a pair of DataModelKeys into local LocationType ids. It throws
  /// NotSupportedException for any other key shape. It throws KeyNotFoundException, rather than
  /// skipping the link, when either end has no entry in the LocationType map.
  /// </summary>
  protected override ITuple? ToLocalKey(
    ITuple key,
    IReadOnlyDictionary<string, IDataTableIdMap> idSet)
  {
    if (key is not Tuple<DataModelKey, DataModelKey> tuple)
    {
      throw new NotSupportedException($"Key: {key}");
    }

    var locationTypeMap = (IDataTableIdMap<DataModelKey>)idSet["LocationType"];
    if (!locationTypeMap.TryGetId(tuple.Item1, out var locationTypeId))
    {
      throw new KeyNotFoundException($"LocationType:{tuple.Item1}");
    }

    if (!locationTypeMap.TryGetId(tuple.Item2, out var locationTypeParentId))
    {
      throw new KeyNotFoundException($"LocationType:{tuple.Item2}");
    }

    return Tuple.Create(locationTypeId, locationTypeParentId);
  }

  protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();
    // In SQLite, OR REPLACE deletes a row that conflicts on a unique constraint and inserts this
    // one instead of raising an error.
    cmd.CommandText = "INSERT OR REPLACE INTO LocationTypeParent (\"Id\", \"SyncId\", \"SyncStatus\", \"TypeId\", \"ParentId\") VALUES(@0, @1, @2, @3, @4)";
    CreateCommandParameters(cmd);
    return cmd;
  }

  protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();
    // The EXISTS ... EXCEPT clause limits the update to rows where at least one column actually
    // changes.
    cmd.CommandText = "UPDATE OR REPLACE LocationTypeParent SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"TypeId\" = @3, \"ParentId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"TypeId\", \"ParentId\" EXCEPT SELECT @1, @2, @3, @4)";
    CreateCommandParameters(cmd);
    return cmd;
  }

  /// <summary>
  /// The order must match the indexes in BindParameters. Both foreign-key parameters are
  /// non-nullable because every link needs both ends.
  /// </summary>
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
    param.DbType = DbType.Int64;
    param.IsNullable = false;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@4";
    param.Direction = ParameterDirection.Input;
    param.DbType = DbType.Int64;
    param.IsNullable = false;
    cmd.Parameters.Add(param);
  }

  protected override void BindParameters(
    DbCommand cmd,
    long id,
    IClassCode model,
    IDataModelMapSet modelSet,
    IReadOnlyDictionary<string, IDataTableIdMap> idSet)
  {
    if (model is LocationTypeParentImportModel value)
    {
      BindId(cmd.Parameters[0], id);
      // A link carries no sync id of its own and is always written as synchronized.
      BindSyncId(cmd.Parameters[1], default(long?));
      BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
      BindForeignKey(cmd.Parameters[3], LocationTypeIdColumn,
        "LocationType", value.Type, modelSet, idSet);
      BindForeignKey(cmd.Parameters[4], LocationTypeParentIdColumn,
        "LocationType", value.Parent, modelSet, idSet);
    }
  }

  /// <summary>
  /// Builds the same key shape the LocationType handler uses, the DTO's sync id plus its normalized
  /// name, so that each end can be found in the LocationType id map.
  /// </summary>
  private static DataModelKey ToLocationTypeKey(LocationType_DTO value)
  {
    return new DataModelKey(value.Id,
      LocationTypeImportHandler.NormalizeNameKey(value.Name));
  }

  /// <summary>
  /// Wraps one link for the import pipeline. ClassCode, Id and LastModified read and write through
  /// to the Parent DTO, so setting Id here changes that allowed-parent DTO itself.
  /// </summary>
  private sealed class LocationTypeParentImportModel(
    LocationType_DTO type,
    LocationType_DTO parent) : IClassCode, IHasId, IHasLastModified
  {
    public LocationType_DTO Type { get; } = type ??
        throw new ArgumentNullException(nameof(type));

    public LocationType_DTO Parent { get; } = parent ??
        throw new ArgumentNullException(nameof(parent));

    public string ClassCode
    {
      get => Parent.ClassCode;
      set => Parent.ClassCode = value;
    }

    public long Id
    {
      get => Parent.Id;
      set => Parent.Id = value;
    }

    public DateTime? LastModified
    {
      get => Parent.LastModified;
      set => Parent.LastModified = value;
    }
  }
}

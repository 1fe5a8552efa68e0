/*
 * Imports six logical-state DTO types into the one LogicalState table and stores the type each row
 * came from in the DTYPE discriminator column. The insert and update commands share one positional
 * parameter layout. BindParameters fills the common columns, resolves StateId against the
 * EntityState table's ids, and then sets the discriminator from the model's runtime type.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class LogicalStateImportHandler() : SyncIdImportHandler(
  tableName: "LogicalState",
  [
    typeof(DeviceLogicalState_DTO),
    typeof(InventoryLogicalState_DTO),
    typeof(InvoiceLogicalState_DTO),
    typeof(LogicalState_DTO),
    typeof(SRLogicalState_DTO),
    typeof(WTLogicalState_DTO),
  ])
{
  protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();
    cmd.CommandText = "INSERT OR REPLACE INTO LogicalState (\"Id\", \"SyncId\", \"SyncStatus\", \"Kind\", \"StateId\", \"DTYPE\") VALUES(@0, @1, @2, @3, @4, @5)";
    CreateCommandParameters(cmd);
    return cmd;
  }

  protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();
    // The EXISTS ... EXCEPT clause updates the row only when some column differs from the bound
    // values; NULLs compare as equal there.
    cmd.CommandText = "UPDATE OR REPLACE LogicalState SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Kind\" = @3, \"StateId\" = @4, \"DTYPE\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Kind\", \"StateId\", \"DTYPE\" EXCEPT SELECT @1, @2, @3, @4, @5)";
    CreateCommandParameters(cmd);
    return cmd;
  }

  /// <summary>
  /// The parameter order must match the indexes in BindParameters. Kind and StateId may be null,
  /// but DTYPE is non-nullable, so every written row needs a discriminator bound.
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
    param.IsNullable = true;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@4";
    param.Direction = ParameterDirection.Input;
    param.DbType = DbType.Int64;
    param.IsNullable = true;
    cmd.Parameters.Add(param);
    param = cmd.CreateParameter();
    param.ParameterName = "@5";
    param.Direction = ParameterDirection.Input;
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
    // Binds the common columns only for a LogicalState_DTO. Its Id is the sync id, while id is the
    // local row id. The discriminator starts as the base name and may be overwritten below.
    if (model is LogicalState_DTO value)
    {
      BindId(cmd.Parameters[0], id);
      BindSyncId(cmd.Parameters[1], value.Id);
      BindSyncStatus(cmd.Parameters[2], value);
      BindValue(cmd.Parameters[3], "Kind", typeof(string), value.Kind);
      // Looks up the referenced State against the EntityState table's ids.
      BindForeignKey(cmd.Parameters[4], "StateId",
        "EntityState", value.State, modelSet, idSet);
      BindDiscriminator(cmd.Parameters[5], "LogicalState");
    }
    // Each following check overwrites parameter 5 when the model is that type. They are separate
    // ifs rather than else-ifs, so if more than one matched, the last would win.
    if (model is DeviceLogicalState_DTO)
    {
      BindDiscriminator(cmd.Parameters[5], "DeviceLogicalState");
    }
    if (model is InventoryLogicalState_DTO)
    {
      BindDiscriminator(cmd.Parameters[5], "InventoryLogicalState");
    }
    if (model is InvoiceLogicalState_DTO)
    {
      BindDiscriminator(cmd.Parameters[5], "InvoiceLogicalState");
    }
    if (model is SRLogicalState_DTO)
    {
      BindDiscriminator(cmd.Parameters[5], "SRLogicalState");
    }
    if (model is WTLogicalState_DTO)
    {
      BindDiscriminator(cmd.Parameters[5], "WTLogicalState");
    }
  }
}

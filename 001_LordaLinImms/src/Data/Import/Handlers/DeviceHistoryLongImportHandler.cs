/*
 * Maps a DeviceHistoryLong_DTO onto the seven columns of DeviceHistoryLong with the same pattern
 * as the other handlers: an INSERT OR REPLACE, an update guarded by an EXCEPT comparison, a
 * parameter layout @0 to @6 created in order, and binding by index. Each row links an EavAttribute
 * and a DeviceHistory row through AttributeId and HistoryId and stores an integer Value.
 */
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

using ClientModel = LordaLin.Imms.Client.DeviceHistoryLong_DTO;

/// <summary>
/// Derives from UuidImportHandler, unlike DeviceHistoryImportHandler, and names DeviceHistoryLong
/// both here and in the SQL.
/// </summary>
internal sealed class DeviceHistoryLongImportHandler : UuidImportHandler {
    internal DeviceHistoryLongImportHandler()
        : base("DeviceHistoryLong", typeof(ClientModel)) {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
        var cmd = dbCommandFactory();
        cmd.CommandText = "INSERT OR REPLACE INTO DeviceHistoryLong (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"HistoryId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
        var cmd = dbCommandFactory();
        // Updates the row only when its Id matches @0 and at least one of the six stored columns
        // differs from @1 to @6; an identical incoming row leaves zero rows affected.
        cmd.CommandText = "UPDATE OR REPLACE DeviceHistoryLong SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"HistoryId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"HistoryId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd) {
        var paramId = cmd.CreateParameter();
        paramId.ParameterName = "@0";
        paramId.Direction = System.Data.ParameterDirection.Input;
        paramId.DbType = System.Data.DbType.Int64;
        paramId.IsNullable = false;
        cmd.Parameters.Add(paramId);

        var paramSyncId = cmd.CreateParameter();
        paramSyncId.ParameterName = "@1";
        paramSyncId.Direction = System.Data.ParameterDirection.Input;
        paramSyncId.DbType = System.Data.DbType.Int64;
        paramSyncId.IsNullable = true;
        cmd.Parameters.Add(paramSyncId);

        var paramSyncStatus = cmd.CreateParameter();
        paramSyncStatus.ParameterName = "@2";
        paramSyncStatus.Direction = System.Data.ParameterDirection.Input;
        paramSyncStatus.DbType = System.Data.DbType.Int32;
        paramSyncStatus.IsNullable = false;
        cmd.Parameters.Add(paramSyncStatus);

        var paramAttributeId = cmd.CreateParameter();
        paramAttributeId.ParameterName = "@3";
        paramAttributeId.Direction = System.Data.ParameterDirection.Input;
        paramAttributeId.DbType = System.Data.DbType.Int64;
        paramAttributeId.IsNullable = true;
        cmd.Parameters.Add(paramAttributeId);

        var paramUuid = cmd.CreateParameter();
        paramUuid.ParameterName = "@4";
        paramUuid.Direction = System.Data.ParameterDirection.Input;
        paramUuid.IsNullable = true;
        cmd.Parameters.Add(paramUuid);

        // Value is typed Int64 and marked non-nullable, matching the long bound in BindParameters;
        // the string handler leaves its Value untyped and nullable.
        var paramValue = cmd.CreateParameter();
        paramValue.ParameterName = "@5";
        paramValue.Direction = System.Data.ParameterDirection.Input;
        paramValue.DbType = System.Data.DbType.Int64;
        paramValue.IsNullable = false;
        cmd.Parameters.Add(paramValue);

        var paramHistoryId = cmd.CreateParameter();
        paramHistoryId.ParameterName = "@6";
        paramHistoryId.Direction = System.Data.ParameterDirection.Input;
        paramHistoryId.DbType = System.Data.DbType.Int64;
        paramHistoryId.IsNullable = true;
        cmd.Parameters.Add(paramHistoryId);
    }

    /// <summary>
    /// Binds the seven parameters by index; for any model that is not a DeviceHistoryLong_DTO,
    /// nothing is bound.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, Client.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
        if (model is ClientModel m) {
            BindId(cmd.Parameters[0], id);
            // SyncId receives the model's Id, while @0 received the id argument.
            BindSyncId(cmd.Parameters[1], m.Id);
            BindSyncStatus(cmd.Parameters[2], m);
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", m.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Uuid", typeof(string), m.Uuid);
            BindValue(cmd.Parameters[5], "Value", typeof(long), m.Value);
            // HistoryId links this value to its DeviceHistory row through BindForeignKey.
            BindForeignKey(cmd.Parameters[6], "HistoryId", "DeviceHistory", m.History, modelSet, idSet);
        }
    }
}

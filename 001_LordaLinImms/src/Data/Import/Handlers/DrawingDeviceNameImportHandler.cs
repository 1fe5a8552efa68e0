/*
 * Imports DrawingDeviceName_DTO models into the DrawingDeviceName table. The insert and update
 * commands are created from a supplied factory and share eight parameters added in a fixed order.
 * BindParameters fills them by index from the model. It writes the local id and the model's Id as
 * SyncId, derives SyncStatus from the model, resolves the drawing reference to a foreign key, and
 * copies four string fields.
 */
using System.Data;
using LordaLin.Imms.Client;


namespace LordaLin.Imms.Data.Import.Handlers;


internal sealed class DrawingDeviceNameImportHandler : SyncIdImportHandler
{
    internal DrawingDeviceNameImportHandler()
    : base(tableName: "DrawingDeviceName", [typeof(DrawingDeviceName_DTO)])
    { }


    protected override System.Data.Common.DbCommand CreateInsertCommand(Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        System.Data.Common.DbCommand cmd = dbCommandFactory();
        // INSERT OR REPLACE overwrites a row that conflicts on a unique constraint. Placeholder @N
        // matches the Nth listed column.
        cmd.CommandText = "INSERT OR REPLACE INTO DrawingDeviceName (\"Id\", \"SyncId\", \"SyncStatus\", \"DrawingId\", \"ExternalId\", \"Name\", \"Type\", \"ElementName\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";

        CreateCommandParameters(cmd);
        return cmd;
    }


    protected override System.Data.Common.DbCommand CreateUpdateCommand(Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        System.Data.Common.DbCommand cmd = dbCommandFactory();
        // The EXISTS/EXCEPT guard limits the update to rows whose stored values differ from the
        // new ones. Identical data, including matching NULLs, produces no write.
        cmd.CommandText = "UPDATE OR REPLACE DrawingDeviceName SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"DrawingId\" = @3, \"ExternalId\" = @4, \"Name\" = @5, \"Type\" = @6, \"ElementName\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"DrawingId\", \"ExternalId\", \"Name\", \"Type\", \"ElementName\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";

        CreateCommandParameters(cmd);
        return cmd;
    }


    /// <summary>
    /// The parameters must be added in this order because BindParameters reaches them as
    /// cmd.Parameters[0] to [7].
    /// </summary>
    private static void CreateCommandParameters(System.Data.Common.DbCommand cmd)
    {
        System.Data.Common.DbParameter param0 = cmd.CreateParameter();
        param0.ParameterName = "@0";
        param0.Direction = ParameterDirection.Input;
        param0.DbType = DbType.Int64;
        param0.IsNullable = false;
        cmd.Parameters.Add(param0);

        System.Data.Common.DbParameter param1 = cmd.CreateParameter();
        param1.ParameterName = "@1";
        param1.Direction = ParameterDirection.Input;
        param1.DbType = DbType.Int64;
        param1.IsNullable = true;
        cmd.Parameters.Add(param1);

        System.Data.Common.DbParameter param2 = cmd.CreateParameter();
        param2.ParameterName = "@2";
        param2.Direction = ParameterDirection.Input;
        param2.DbType = DbType.Int32;
        param2.IsNullable = false;
        cmd.Parameters.Add(param2);

        System.Data.Common.DbParameter param3 = cmd.CreateParameter();
        param3.ParameterName = "@3";
        param3.Direction = ParameterDirection.Input;
        param3.DbType = DbType.Int64;
        param3.IsNullable = true;
        cmd.Parameters.Add(param3);

        // @4 to @7 carry strings and are left without a DbType, unlike the typed key and status
        // parameters above.
        System.Data.Common.DbParameter param4 = cmd.CreateParameter();
        param4.ParameterName = "@4";
        param4.Direction = ParameterDirection.Input;
        param4.IsNullable = true;
        cmd.Parameters.Add(param4);

        System.Data.Common.DbParameter param5 = cmd.CreateParameter();
        param5.ParameterName = "@5";
        param5.Direction = ParameterDirection.Input;
        param5.IsNullable = true;
        cmd.Parameters.Add(param5);

        System.Data.Common.DbParameter param6 = cmd.CreateParameter();
        param6.ParameterName = "@6";
        param6.Direction = ParameterDirection.Input;
        param6.IsNullable = true;
        cmd.Parameters.Add(param6);

        System.Data.Common.DbParameter param7 = cmd.CreateParameter();
        param7.ParameterName = "@7";
        param7.Direction = ParameterDirection.Input;
        param7.IsNullable = true;
        cmd.Parameters.Add(param7);
    }


    protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Binds only a DrawingDeviceName_DTO. For any other model type the method binds nothing.
        if (model is DrawingDeviceName_DTO typedModel)
        {
            BindId(cmd.Parameters[0], id);
            // The model's Id is stored as SyncId, separate from the local key in @0, and
            // SyncStatus is computed from the model.
            BindSyncId(cmd.Parameters[1], typedModel.Id);
            BindSyncStatus(cmd.Parameters[2], typedModel);
            // DrawingId is resolved as a foreign key into the Drawing table through modelSet and
            // idSet.
            BindForeignKey(cmd.Parameters[3], "DrawingId", "Drawing", typedModel.Drawing, modelSet, idSet);
            BindValue(cmd.Parameters[4], "ExternalId", typeof(string), typedModel.ExternalId);
            BindValue(cmd.Parameters[5], "Name", typeof(string), typedModel.Name);
            BindValue(cmd.Parameters[6], "Type", typeof(string), typedModel.Type);
            BindValue(cmd.Parameters[7], "ElementName", typeof(string), typedModel.ElementName);
        }
    }
}

/*
 * Writes DrawingAssembly_MDTO models into the DrawingAssembly table using an insert command and a
 * change-guarded update command. Both commands share six positional parameters. Unlike handlers
 * that take sync data from the model, BindParameters always writes a null SyncId and a fixed
 * Synchronized status, then binds two foreign keys and a name.
 */
using System.Data;
using LordaLin.Imms.Client;


namespace LordaLin.Imms.Data.Import.Handlers;


internal sealed class DrawingAssemblyImportHandler : SyncIdImportHandler
{
    internal DrawingAssemblyImportHandler()
    : base(tableName: "DrawingAssembly", [typeof(DrawingAssembly_MDTO)])
    { }


    protected override System.Data.Common.DbCommand CreateInsertCommand(Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        System.Data.Common.DbCommand cmd = dbCommandFactory();
        // SQLite INSERT OR REPLACE replaces a conflicting row. Placeholders @0 to @5 follow the
        // column list in order.
        cmd.CommandText = "INSERT OR REPLACE INTO DrawingAssembly (\"Id\", \"SyncId\", \"SyncStatus\", \"DrawingId\", \"DeviceId\", \"Name\") VALUES(@0, @1, @2, @3, @4, @5)";

        CreateCommandParameters(cmd);
        return cmd;
    }


    protected override System.Data.Common.DbCommand CreateUpdateCommand(Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        System.Data.Common.DbCommand cmd = dbCommandFactory();
        // The update runs only when at least one stored column differs from its new value. If all
        // five match, the EXCEPT yields no row, EXISTS is false and zero rows change.
        cmd.CommandText = "UPDATE OR REPLACE DrawingAssembly SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"DrawingId\" = @3, \"DeviceId\" = @4, \"Name\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"DrawingId\", \"DeviceId\", \"Name\" EXCEPT SELECT @1, @2, @3, @4, @5)";

        CreateCommandParameters(cmd);
        return cmd;
    }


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

        System.Data.Common.DbParameter param4 = cmd.CreateParameter();
        param4.ParameterName = "@4";
        param4.Direction = ParameterDirection.Input;
        param4.DbType = DbType.Int64;
        param4.IsNullable = true;
        cmd.Parameters.Add(param4);

        System.Data.Common.DbParameter param5 = cmd.CreateParameter();
        param5.ParameterName = "@5";
        param5.Direction = ParameterDirection.Input;
        param5.IsNullable = true;
        cmd.Parameters.Add(param5);
    }


    protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is DrawingAssembly_MDTO typedModel)
        {
            BindId(cmd.Parameters[0], id);
            // No sync id is taken from the model, so SyncId is always bound as null and SyncStatus
            // is always Synchronized for rows written here.
            BindSyncId(cmd.Parameters[1], null);
            BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
            // DrawingId and DeviceId are foreign keys into the Drawing and Device tables, resolved
            // through modelSet and idSet.
            BindForeignKey(cmd.Parameters[3], "DrawingId", "Drawing", typedModel.Drawing, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "DeviceId", "Device", typedModel.Device, modelSet, idSet);
            BindValue(cmd.Parameters[5], "Name", typeof(string), typedModel.Name);
        }
    }
}

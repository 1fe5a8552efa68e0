/*
 * Writes WorkFormCategory_DTO objects into the WorkFormCategory table through the
 * SyncIdImportHandler base, using the DTO's own Id as SyncId. The CreatedBy and UpdatedBy objects
 * are resolved to local Person ids. Insert and update share an eleven-parameter positional layout,
 * built by CreateCommandParameters and filled by index in BindParameters, so a column change must
 * touch the SQL texts, the parameter list and the bind calls together.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using IClassCode = LordaLin.Imms.Client.IClassCode;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormCategoryImportHandler : SyncIdImportHandler
{
    internal WorkFormCategoryImportHandler()
        : base("WorkFormCategory", [typeof(WorkFormCategory_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Placeholders @0 to @10 follow the column list in order; a row that conflicts on a unique
        // key is replaced instead of failing the insert.
        cmd.CommandText = """INSERT OR REPLACE INTO WorkFormCategory ("Id", "SyncId", "SyncStatus", "Created", "CreatedById", "Disabled", "LastModified", "Name", "Type", "Updated", "UpdatedById") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)""";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT guard skips the write when every non-key column already equals its
        // incoming value, with NULL matching NULL. Flipping only Disabled from false to true is
        // enough for the update to run.
        cmd.CommandText = """UPDATE OR REPLACE WorkFormCategory SET "SyncId" = @1, "SyncStatus" = @2, "Created" = @3, "CreatedById" = @4, "Disabled" = @5, "LastModified" = @6, "Name" = @7, "Type" = @8, "Updated" = @9, "UpdatedById" = @10 WHERE Id = @0 AND EXISTS (SELECT "SyncId", "SyncStatus", "Created", "CreatedById", "Disabled", "LastModified", "Name", "Type", "Updated", "UpdatedById" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)""";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add(p0);

        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add(p1);

        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add(p2);

        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.DbType = DbType.DateTime;
        p3.IsNullable = true;
        cmd.Parameters.Add(p3);

        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.DbType = DbType.Int64;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);

        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = ParameterDirection.Input;
        p5.DbType = DbType.Boolean;
        p5.IsNullable = false;
        cmd.Parameters.Add(p5);

        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        p6.DbType = DbType.DateTime;
        p6.IsNullable = true;
        cmd.Parameters.Add(p6);

        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = ParameterDirection.Input;
        p7.IsNullable = true;
        cmd.Parameters.Add(p7);

        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8";
        p8.Direction = ParameterDirection.Input;
        p8.IsNullable = true;
        cmd.Parameters.Add(p8);

        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9";
        p9.Direction = ParameterDirection.Input;
        p9.DbType = DbType.DateTime;
        p9.IsNullable = true;
        cmd.Parameters.Add(p9);

        var p10 = cmd.CreateParameter();
        p10.ParameterName = "@10";
        p10.Direction = ParameterDirection.Input;
        p10.DbType = DbType.Int64;
        p10.IsNullable = true;
        cmd.Parameters.Add(p10);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is WorkFormCategory_DTO obj)
        {
            // Indexes 0 to 10 must match the placeholders; a model of another type leaves the
            // parameters untouched.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], obj.Id);
            BindSyncStatus(cmd.Parameters[2], obj);
            BindValue(cmd.Parameters[3], "Created", typeof(DateTime?), obj.Created);
            // CreatedBy and UpdatedBy both resolve through the Person table, so when the same
            // person fills both roles both columns get the same local id.
            BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", obj.CreatedBy, modelSet, idSet);
            // Disabled is bound as a plain bool, matching the non-nullable Boolean parameter @5.
            BindValue(cmd.Parameters[5], "Disabled", typeof(bool), obj.Disabled);
            BindValue(cmd.Parameters[6], "LastModified", typeof(DateTime?), obj.LastModified);
            BindValue(cmd.Parameters[7], "Name", typeof(string), obj.Name);
            // Type is a nullable WorkFormCategoryType enum, passed with its declared type because
            // @8 has no DbType.
            BindValue(cmd.Parameters[8], "Type", typeof(WorkFormCategoryType?), obj.Type);
            BindValue(cmd.Parameters[9], "Updated", typeof(DateTime?), obj.Updated);
            BindForeignKey(cmd.Parameters[10], "UpdatedById", "Person", obj.UpdatedBy, modelSet, idSet);
        }
    }
}

/*
 * Writes imported SRSubscription_DTO records into the SRSubscription table, mixing foreign keys
 * with plain values: CreatedById refers to Person and SrId to SR, while CreatedByAdmin and Name
 * come straight from the DTO. The base class obtains the insert and update commands from this
 * handler and calls BindParameters for each record. Both commands use the seven positional
 * parameters @0 to @6, so one binding routine serves both.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSubscriptionImportHandler : SyncIdImportHandler
{
    internal SRSubscriptionImportHandler() : base("SRSubscription", [typeof(SRSubscription_DTO)])
    { }

    protected override System.Data.Common.DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE replaces a row already holding this Id instead of failing.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRSubscription (""Id"", ""SyncId"", ""SyncStatus"", ""CreatedById"", ""CreatedByAdmin"", ""Name"", ""SrId"") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override System.Data.Common.DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT condition compares all six stored columns with @1..@6, with NULL
        // matching NULL. The update writes only if at least one differs, for example Name changing
        // from one string to another or CreatedByAdmin going from false to true.
        cmd.CommandText = @"UPDATE OR REPLACE SRSubscription SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""CreatedById"" = @3, ""CreatedByAdmin"" = @4, ""Name"" = @5, ""SrId"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""CreatedById"", ""CreatedByAdmin"", ""Name"", ""SrId"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }
    /// <summary>
    /// The add order fixes the index that BindParameters uses. Id, SyncStatus and CreatedByAdmin
    /// are flagged non-nullable, while SyncId, CreatedById, Name and SrId accept NULL.
    /// </summary>
    private static void CreateCommandParameters(System.Data.Common.DbCommand cmd)
    {
        System.Data.Common.DbParameter p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = System.Data.ParameterDirection.Input;
        p0.DbType = System.Data.DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add(p0);
        System.Data.Common.DbParameter p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = System.Data.ParameterDirection.Input;
        p1.DbType = System.Data.DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add(p1);
        System.Data.Common.DbParameter p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = System.Data.ParameterDirection.Input;
        p2.DbType = System.Data.DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add(p2);
        System.Data.Common.DbParameter p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = System.Data.ParameterDirection.Input;
        p3.DbType = System.Data.DbType.Int64;
        p3.IsNullable = true;
        cmd.Parameters.Add(p3);
        System.Data.Common.DbParameter p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = System.Data.ParameterDirection.Input;
        p4.DbType = System.Data.DbType.Boolean;
        p4.IsNullable = false;
        cmd.Parameters.Add(p4);
        // The Name parameter gets no DbType here; it is the one string slot.
        System.Data.Common.DbParameter p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = System.Data.ParameterDirection.Input;
        p5.IsNullable = true;
        cmd.Parameters.Add(p5);
        System.Data.Common.DbParameter p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = System.Data.ParameterDirection.Input;
        p6.DbType = System.Data.DbType.Int64;
        p6.IsNullable = true;
        cmd.Parameters.Add(p6);
    }

    protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // A model of another type binds nothing.
        if (model is SRSubscription_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            BindForeignKey(cmd.Parameters[3], "CreatedById", "Person", dto.CreatedBy, modelSet, idSet);
            // Plain columns go through BindValue with the column name and a declared CLR type:
            // bool for CreatedByAdmin and string for Name.
            BindValue(cmd.Parameters[4], "CreatedByAdmin", typeof(bool), dto.CreatedByAdmin);
            BindValue(cmd.Parameters[5], "Name", typeof(string), dto.Name);
            BindForeignKey(cmd.Parameters[6], "SrId", "SR", dto.Sr, modelSet, idSet);
        }
    }
}

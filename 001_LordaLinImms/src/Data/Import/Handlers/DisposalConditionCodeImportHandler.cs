/*
 * Maps DisposalConditionCode_DTO objects onto rows of the DisposalConditionCode table through
 * parameterised SQL commands. An insert command and an update command are built from a
 * caller-supplied factory, and both get the same fifteen parameters from CreateCommandParameters.
 * BindParameters then fills those parameters by position for one model, so the column order in
 * both SQL texts, the order in which parameters are added, and the indexes used when binding must
 * all stay aligned. Inserting a column means changing all three places together.
 */
using System.Data;
using LordaLin.Imms.Client;


namespace LordaLin.Imms.Data.Import.Handlers;


internal sealed class DisposalConditionCodeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Registers the target table name and DisposalConditionCode_DTO as the only model type this
    /// handler accepts.
    /// </summary>
    internal DisposalConditionCodeImportHandler()
    : base(tableName: "DisposalConditionCode", [typeof(DisposalConditionCode_DTO)])
    { }


    protected override System.Data.Common.DbCommand CreateInsertCommand(Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        System.Data.Common.DbCommand cmd = dbCommandFactory();
        // Uses SQLite's INSERT OR REPLACE, so a row that clashes with an existing key on a unique
        // constraint replaces that row rather than failing. Placeholder @N lines up with the Nth
        // column listed.
        cmd.CommandText = "INSERT OR REPLACE INTO DisposalConditionCode (\"Id\", \"SyncId\", \"SyncStatus\", \"Color\", \"Compliance\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Precedence\", \"Title\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";

        // Both commands share one parameter layout, so a single BindParameters implementation can
        // fill either command.
        CreateCommandParameters(cmd);
        return cmd;
    }


    protected override System.Data.Common.DbCommand CreateUpdateCommand(Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        System.Data.Common.DbCommand cmd = dbCommandFactory();
        // The EXISTS (SELECT stored columns EXCEPT SELECT new values) guard makes the update skip
        // unchanged rows. If every stored value equals its parameter, EXCEPT returns no row and
        // nothing is updated. If only Name differs, one row remains and the update runs. EXCEPT
        // treats two NULLs as equal, so a column that is NULL on both sides does not count as a
        // change.
        cmd.CommandText = "UPDATE OR REPLACE DisposalConditionCode SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Color\" = @3, \"Compliance\" = @4, \"Created\" = @5, \"CreatedById\" = @6, \"Description\" = @7, \"Disabled\" = @8, \"LastModified\" = @9, \"Name\" = @10, \"Precedence\" = @11, \"Title\" = @12, \"Updated\" = @13, \"UpdatedById\" = @14 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Color\", \"Compliance\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Precedence\", \"Title\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";

        CreateCommandParameters(cmd);
        return cmd;
    }


    private static void CreateCommandParameters(System.Data.Common.DbCommand cmd)
    {
        System.Data.Common.DbParameter param0 = cmd.CreateParameter();
        param0.ParameterName = "@0";
        param0.Direction = ParameterDirection.Input;
        param0.DbType = DbType.Int64;
        // @0 holds the local row key, which is a non-nullable long. @1 holds the model's own Id
        // and may be null.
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
        param3.DbType = DbType.Int32;
        // Color is bound from a non-nullable int, so this parameter is marked non-nullable. The
        // same holds for SyncStatus (@2) and Disabled (@8).
        param3.IsNullable = false;
        cmd.Parameters.Add(param3);

        System.Data.Common.DbParameter param4 = cmd.CreateParameter();
        param4.ParameterName = "@4";
        param4.Direction = ParameterDirection.Input;
        // Compliance gets no DbType here, unlike the numeric, date and boolean parameters. The
        // same is true of the string columns @7, @10 and @12.
        param4.IsNullable = true;
        cmd.Parameters.Add(param4);

        System.Data.Common.DbParameter param5 = cmd.CreateParameter();
        param5.ParameterName = "@5";
        param5.Direction = ParameterDirection.Input;
        param5.DbType = DbType.DateTime;
        param5.IsNullable = true;
        cmd.Parameters.Add(param5);

        System.Data.Common.DbParameter param6 = cmd.CreateParameter();
        param6.ParameterName = "@6";
        param6.Direction = ParameterDirection.Input;
        param6.DbType = DbType.Int64;
        param6.IsNullable = true;
        cmd.Parameters.Add(param6);

        System.Data.Common.DbParameter param7 = cmd.CreateParameter();
        param7.ParameterName = "@7";
        param7.Direction = ParameterDirection.Input;
        param7.IsNullable = true;
        cmd.Parameters.Add(param7);

        System.Data.Common.DbParameter param8 = cmd.CreateParameter();
        param8.ParameterName = "@8";
        param8.Direction = ParameterDirection.Input;
        param8.DbType = DbType.Boolean;
        param8.IsNullable = false;
        cmd.Parameters.Add(param8);

        System.Data.Common.DbParameter param9 = cmd.CreateParameter();
        param9.ParameterName = "@9";
        param9.Direction = ParameterDirection.Input;
        param9.DbType = DbType.DateTime;
        param9.IsNullable = true;
        cmd.Parameters.Add(param9);

        System.Data.Common.DbParameter param10 = cmd.CreateParameter();
        param10.ParameterName = "@10";
        param10.Direction = ParameterDirection.Input;
        param10.IsNullable = true;
        cmd.Parameters.Add(param10);

        System.Data.Common.DbParameter param11 = cmd.CreateParameter();
        param11.ParameterName = "@11";
        param11.Direction = ParameterDirection.Input;
        param11.DbType = DbType.Int32;
        param11.IsNullable = true;
        cmd.Parameters.Add(param11);

        System.Data.Common.DbParameter param12 = cmd.CreateParameter();
        param12.ParameterName = "@12";
        param12.Direction = ParameterDirection.Input;
        param12.IsNullable = true;
        cmd.Parameters.Add(param12);

        System.Data.Common.DbParameter param13 = cmd.CreateParameter();
        param13.ParameterName = "@13";
        param13.Direction = ParameterDirection.Input;
        param13.DbType = DbType.DateTime;
        param13.IsNullable = true;
        cmd.Parameters.Add(param13);

        System.Data.Common.DbParameter param14 = cmd.CreateParameter();
        param14.ParameterName = "@14";
        param14.Direction = ParameterDirection.Input;
        param14.DbType = DbType.Int64;
        param14.IsNullable = true;
        cmd.Parameters.Add(param14);
    }


    protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Binds only a DisposalConditionCode_DTO. For any other model type the method binds
        // nothing.
        if (model is DisposalConditionCode_DTO typedModel)
        {
            // The local key comes from the id argument, while the model's Id goes into the SyncId
            // column. SyncStatus is derived from the whole model.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], typedModel.Id);
            BindSyncStatus(cmd.Parameters[2], typedModel);
            BindValue(cmd.Parameters[3], "Color", typeof(int), typedModel.Color);
            BindValue(cmd.Parameters[4], "Compliance", typeof(AssetConditionCompliance?), typedModel.Compliance);
            BindValue(cmd.Parameters[5], "Created", typeof(DateTime?), typedModel.Created);
            // CreatedById and UpdatedById (index 14) are foreign keys into the Person table. The
            // referenced models are looked up through modelSet and idSet rather than being written
            // directly.
            BindForeignKey(cmd.Parameters[6], "CreatedById", "Person", typedModel.CreatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[7], "Description", typeof(string), typedModel.Description);
            BindValue(cmd.Parameters[8], "Disabled", typeof(bool), typedModel.Disabled);
            BindValue(cmd.Parameters[9], "LastModified", typeof(DateTime?), typedModel.LastModified);
            BindValue(cmd.Parameters[10], "Name", typeof(string), typedModel.Name);
            BindValue(cmd.Parameters[11], "Precedence", typeof(int?), typedModel.Precedence);
            BindValue(cmd.Parameters[12], "Title", typeof(string), typedModel.Title);
            BindValue(cmd.Parameters[13], "Updated", typeof(DateTime?), typedModel.Updated);
            BindForeignKey(cmd.Parameters[14], "UpdatedById", "Person", typedModel.UpdatedBy, modelSet, idSet);
        }
    }
}

/*
 * Writes WorkFormSectionCondition_DTO records into a SQLite table that pairs an attribute with a
 * section. The base handler gets an insert command and an update command from this class. Both
 * commands use the same five positional parameters. The handler then calls BindParameters once for
 * each record. The local id passed in fills the Id column, and the DTO's own Id fills SyncId. Both
 * foreign keys are looked up through the model set and the id maps.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormSectionConditionImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Gives the base handler the table name and the one DTO type this handler accepts.
    /// </summary>
    internal WorkFormSectionConditionImportHandler() : base("WorkFormSectionCondition", [typeof(WorkFormSectionCondition_DTO)]) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE overwrites any row that already has the same key, so inserting a
        // record that exists does not fail.
        cmd.CommandText = "INSERT OR REPLACE INTO WorkFormSectionCondition (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"SectionId\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS … EXCEPT guard lets the row change only when at least one column differs from
        // the new values. SQLite's EXCEPT treats NULLs as equal. So a row whose four columns all
        // match the bound values is skipped, while one differing SectionId (9 versus 10) makes it
        // update.
        cmd.CommandText = "UPDATE OR REPLACE WorkFormSectionCondition SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"SectionId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"SectionId\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var paramId = cmd.CreateParameter();
        paramId.ParameterName = "@0";
        paramId.Direction = ParameterDirection.Input;
        paramId.DbType = DbType.Int64;
        paramId.IsNullable = false;
        cmd.Parameters.Add(paramId);

        var paramSyncId = cmd.CreateParameter();
        paramSyncId.ParameterName = "@1";
        paramSyncId.Direction = ParameterDirection.Input;
        paramSyncId.DbType = DbType.Int64;
        paramSyncId.IsNullable = true;
        cmd.Parameters.Add(paramSyncId);

        var paramSyncStatus = cmd.CreateParameter();
        paramSyncStatus.ParameterName = "@2";
        paramSyncStatus.Direction = ParameterDirection.Input;
        paramSyncStatus.DbType = DbType.Int32;
        paramSyncStatus.IsNullable = false;
        cmd.Parameters.Add(paramSyncStatus);

        var paramAttribute = cmd.CreateParameter();
        paramAttribute.ParameterName = "@3";
        paramAttribute.Direction = ParameterDirection.Input;
        paramAttribute.DbType = DbType.Int64;
        paramAttribute.IsNullable = true;
        cmd.Parameters.Add(paramAttribute);

        var paramSection = cmd.CreateParameter();
        paramSection.ParameterName = "@4";
        paramSection.Direction = ParameterDirection.Input;
        paramSection.DbType = DbType.Int64;
        paramSection.IsNullable = true;
        cmd.Parameters.Add(paramSection);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var value = model as WorkFormSectionCondition_DTO;
        // If the model is any other type, no parameter is bound.
        if (value != null)
        {
            BindId(cmd.Parameters[0], id);
            // The DTO's Id goes into SyncId; the row key comes from id.
            BindSyncId(cmd.Parameters[1], value.Id);
            BindSyncStatus(cmd.Parameters[2], value);
            BindForeignKey(cmd.Parameters[3], "AttributeId", "WorkFormAttribute", value.Attribute, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "SectionId", "WorkFormSection", value.Section, modelSet, idSet);
        }
    }
}

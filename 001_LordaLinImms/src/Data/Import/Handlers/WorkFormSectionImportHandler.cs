/*
 * Stores WorkFormSection_DTO records, the largest row shape here, in the WorkFormSection table of
 * a SQLite database. The row has eleven columns: the local Id, the sync fields, plain values such
 * as Name, Layout, OrderNum and PrintConfig, two foreign keys and LastModified. The insert and
 * update commands get the same eleven positional parameters. BindParameters then fills them by
 * index in one fixed order. A section can point to another section as its parent, so this handler
 * resolves keys in its own table too.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormSectionImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Gives the base handler the table name and the one DTO type this handler accepts.
    /// </summary>
    internal WorkFormSectionImportHandler() : base("WorkFormSection", [typeof(WorkFormSection_DTO)]) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The column list, the VALUES list and the order of parameters must all match: @3 is
        // Description and @10 is LastModified.
        cmd.CommandText = "INSERT OR REPLACE INTO WorkFormSection (\"Id\", \"SyncId\", \"SyncStatus\", \"Description\", \"Layout\", \"Name\", \"OrderNum\", \"ParentSectionId\", \"PrintConfig\", \"RevisionId\", \"LastModified\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The guard compares all ten non-key columns with @1 to @10 through EXCEPT, so the update
        // runs only when something changed. For example, a section whose only change is OrderNum 2
        // becoming 3 is rewritten. One with identical values, including NULL PrintConfig on both
        // sides, is skipped.
        cmd.CommandText = "UPDATE OR REPLACE WorkFormSection SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Description\" = @3, \"Layout\" = @4, \"Name\" = @5, \"OrderNum\" = @6, \"ParentSectionId\" = @7, \"PrintConfig\" = @8, \"RevisionId\" = @9, \"LastModified\" = @10 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Description\", \"Layout\", \"Name\", \"OrderNum\", \"ParentSectionId\", \"PrintConfig\", \"RevisionId\", \"LastModified\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Both commands use this builder, so the insert and the update cannot drift apart in their
    /// parameter order.
    /// </summary>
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

        // No DbType is set for Description, Layout, Name or PrintConfig. Their type is left to the
        // later binding or to the provider.
        var paramExprDescription = cmd.CreateParameter();
        paramExprDescription.ParameterName = "@3";
        paramExprDescription.Direction = ParameterDirection.Input;
        paramExprDescription.IsNullable = true;
        cmd.Parameters.Add(paramExprDescription);

        var paramExprLayout = cmd.CreateParameter();
        paramExprLayout.ParameterName = "@4";
        paramExprLayout.Direction = ParameterDirection.Input;
        paramExprLayout.IsNullable = true;
        cmd.Parameters.Add(paramExprLayout);

        var paramExprName = cmd.CreateParameter();
        paramExprName.ParameterName = "@5";
        paramExprName.Direction = ParameterDirection.Input;
        paramExprName.IsNullable = true;
        cmd.Parameters.Add(paramExprName);

        // OrderNum is an int that cannot be null, unlike the other value columns.
        var paramExprOrderNum = cmd.CreateParameter();
        paramExprOrderNum.ParameterName = "@6";
        paramExprOrderNum.Direction = ParameterDirection.Input;
        paramExprOrderNum.DbType = DbType.Int32;
        paramExprOrderNum.IsNullable = false;
        cmd.Parameters.Add(paramExprOrderNum);

        var paramParentSection = cmd.CreateParameter();
        paramParentSection.ParameterName = "@7";
        paramParentSection.Direction = ParameterDirection.Input;
        paramParentSection.DbType = DbType.Int64;
        paramParentSection.IsNullable = true;
        cmd.Parameters.Add(paramParentSection);

        var paramExprPrintConfig = cmd.CreateParameter();
        paramExprPrintConfig.ParameterName = "@8";
        paramExprPrintConfig.Direction = ParameterDirection.Input;
        paramExprPrintConfig.IsNullable = true;
        cmd.Parameters.Add(paramExprPrintConfig);

        var paramRevision = cmd.CreateParameter();
        paramRevision.ParameterName = "@9";
        paramRevision.Direction = ParameterDirection.Input;
        paramRevision.DbType = DbType.Int64;
        paramRevision.IsNullable = true;
        cmd.Parameters.Add(paramRevision);

        // LastModified is a nullable DateTime, matching the DateTime? type passed when it is
        // bound.
        var paramExprLastModified = cmd.CreateParameter();
        paramExprLastModified.ParameterName = "@10";
        paramExprLastModified.Direction = ParameterDirection.Input;
        paramExprLastModified.DbType = DbType.DateTime;
        paramExprLastModified.IsNullable = true;
        cmd.Parameters.Add(paramExprLastModified);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var value = model as WorkFormSection_DTO;
        // If the model is any other type, nothing is bound.
        if (value != null)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], value.Id);
            BindSyncStatus(cmd.Parameters[2], value);
            BindValue(cmd.Parameters[3], "Description", typeof(string), value.Description);
            // Layout is passed as a nullable enum type. Its parameter has no fixed DbType.
            BindValue(cmd.Parameters[4], "Layout", typeof(SectionPrintLayoutType?), value.Layout);
            BindValue(cmd.Parameters[5], "Name", typeof(string), value.Name);
            BindValue(cmd.Parameters[6], "OrderNum", typeof(int), value.OrderNum);
            // ParentSectionId points back into WorkFormSection itself, so the parent is looked up
            // in this same table's id map.
            BindForeignKey(cmd.Parameters[7], "ParentSectionId", "WorkFormSection", value.ParentSection, modelSet, idSet);
            BindValue(cmd.Parameters[8], "PrintConfig", typeof(string), value.PrintConfig);
            // RevisionId is resolved against the WorkFormRevision table.
            BindForeignKey(cmd.Parameters[9], "RevisionId", "WorkFormRevision", value.Revision, modelSet, idSet);
            BindValue(cmd.Parameters[10], "LastModified", typeof(DateTime?), value.LastModified);
        }
    }
}

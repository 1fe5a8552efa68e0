/*
 * Writes imported assembly templates into the AssemblyTemplate table. The insert (an upsert) and
 * the update command both reuse the eight parameters built by CreateCommandParameters, so one
 * BindParameters call fills either by index. It maps the local id, creation time, creator and
 * device-type foreign keys, revision, sync id, sync status and the single-location flag.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for <see cref="AssemblyTemplate"/> entities.
/// </summary>
internal sealed class AssemblyTemplateImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssemblyTemplateImportHandler"/> class.
    /// </summary>
    internal AssemblyTemplateImportHandler() : base(
        "AssemblyTemplate",
        typeof(AssemblyTemplate_DTO)
    ) { }

    /// <inheritdoc/>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // Column order in the VALUES list follows the parameter order @0..@7. Adding a column
        // means adding a parameter at the same position here, in the update, in
        // CreateCommandParameters and in BindParameters.
        cmd.CommandText = "INSERT OR REPLACE INTO AssemblyTemplate (\"Id\", \"Created\", \"CreatedById\", \"DeviceTypeId\", \"Revision\", \"SyncId\", \"SyncStatus\", \"SingleLocation\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <inheritdoc/>
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // The update writes only when the EXCEPT subquery returns a row, that is, when the stored
        // tuple of seven columns is not identical to the new one. For example, re-importing a
        // template whose Revision is still 3 and whose other fields are unchanged matches no row,
        // and the stored row stays as it was.
        cmd.CommandText = "UPDATE OR REPLACE AssemblyTemplate SET \"Created\" = @1, \"CreatedById\" = @2, \"DeviceTypeId\" = @3, \"Revision\" = @4, \"SyncId\" = @5, \"SyncStatus\" = @6, \"SingleLocation\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"Created\", \"CreatedById\", \"DeviceTypeId\", \"Revision\", \"SyncId\", \"SyncStatus\", \"SingleLocation\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Populates the parameters of <paramref name="cmd"/>.
    /// </summary>
    /// <param name="cmd">The SQL command whose parameters are to be populated.</param>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter param = cmd.CreateParameter();
        param.ParameterName = "@0";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@1";
        param.Direction = ParameterDirection.Input;
        // Created is bound from a nullable DateTime, so this parameter, unlike Revision and
        // SingleLocation, accepts NULL.
        param.DbType = DbType.DateTime;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@2";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@5";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@6";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@7";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Boolean;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
    }

    /// <inheritdoc/>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // A model that is not an AssemblyTemplate_DTO binds nothing, so the parameters keep
        // whatever values they already hold.
        if (model is AssemblyTemplate_DTO template)
        {
            BindId(cmd.Parameters[0], id);
            BindValue(cmd.Parameters[1], "Created", typeof(DateTime?), template.Created);
            // CreatedBy resolves against the Person table and DeviceType against DeviceType. The
            // conversion from the referenced object to a column value happens in the inherited
            // BindForeignKey, using modelSet and idSet.
            BindForeignKey(cmd.Parameters[2], "CreatedById", "Person", template.CreatedBy, modelSet, idSet);
            BindForeignKey(cmd.Parameters[3], "DeviceTypeId", "DeviceType", template.DeviceType, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Revision", typeof(int), template.Revision);
            BindSyncId(cmd.Parameters[5], template.Id);
            BindSyncStatus(cmd.Parameters[6], template);
            BindValue(cmd.Parameters[7], "SingleLocation", typeof(bool), template.SingleLocation);
        }
    }
}

/*
 * Writes imported link-target-type records into the AssemblyTemplateElementLinkTargetType table,
 * where each row links a device type to an assembly template element. The two command builders
 * produce an upsert and a change-only update. Both share the one positional parameter layout built
 * by CreateCommandParameters, so BindParameters can fill either command by index: @0 the local row
 * id, @1 and @2 the two foreign keys, @3 the DTO's own id as SyncId, and @4 the sync status.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for <see cref="AssemblyTemplateElementLinkTargetType"/> entities.
/// </summary>
internal sealed class AssemblyTemplateElementLinkTargetTypeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssemblyTemplateElementLinkTargetTypeImportHandler"/> class.
    /// </summary>
    internal AssemblyTemplateElementLinkTargetTypeImportHandler() : base(
        "AssemblyTemplateElementLinkTargetType",
        typeof(AssemblyTemplateElementLinkTargetType_DTO)
    ) { }

    /// <inheritdoc/>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // INSERT OR REPLACE is SQLite's conflict clause: if the Id or another unique key already
        // exists, the old row is removed and this one is written in its place.
        cmd.CommandText = "INSERT OR REPLACE INTO AssemblyTemplateElementLinkTargetType (\"Id\", \"TargetTypeId\", \"TemplateElementId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <inheritdoc/>
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT guard makes the update touch the row only when at least one stored
        // column differs from the new values. EXCEPT treats NULLs as equal, so a NULL SyncId that
        // stays NULL counts as no change. Id = @0 is the key and is never itself updated.
        cmd.CommandText = "UPDATE OR REPLACE AssemblyTemplateElementLinkTargetType SET \"TargetTypeId\" = @1, \"TemplateElementId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"TargetTypeId\", \"TemplateElementId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Populates the parameters of <paramref name="cmd"/>.
    /// </summary>
    /// <param name="cmd">The SQL command whose parameters are to be populated.</param>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        // Parameters must be added in @0..@4 order, because BindParameters addresses them by
        // position, not by name.
        DbParameter param = cmd.CreateParameter();
        param.ParameterName = "@0";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@1";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@2";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        // SyncId is the one nullable parameter here; the local Id, both foreign keys and the
        // status are declared non-null.
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
    }

    /// <inheritdoc/>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is AssemblyTemplateElementLinkTargetType_DTO targetType)
        {
            BindId(cmd.Parameters[0], id);
            BindForeignKey(cmd.Parameters[1], "TargetTypeId", "DeviceType", targetType.TargetType, modelSet, idSet);
            BindForeignKey(cmd.Parameters[2], "TemplateElementId", "AssemblyTemplateElement", targetType.TemplateElement, modelSet, idSet);
            BindSyncId(cmd.Parameters[3], targetType.Id);
            BindSyncStatus(cmd.Parameters[4], targetType);
        }
    }
}

/*
 * Writes WorkFormSectionDeviceType_DTO records into a SQLite table that pairs a device type with a
 * section. The two commands share one builder for their parameters, so both use the same five
 * positional slots. BindParameters fills these slots for each record, with the local id going to
 * Id and the DTO's Id going to SyncId. DeviceType and Section are turned into local keys through
 * the model set and id maps.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormSectionDeviceTypeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Gives the base handler the table name and the one DTO type this handler accepts.
    /// </summary>
    internal WorkFormSectionDeviceTypeImportHandler() : base("WorkFormSectionDeviceType", [typeof(WorkFormSectionDeviceType_DTO)]) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = "INSERT OR REPLACE INTO WorkFormSectionDeviceType (\"Id\", \"SyncId\", \"SyncStatus\", \"DeviceTypeId\", \"SectionId\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The update runs only if the stored SyncId, SyncStatus, DeviceTypeId and SectionId, taken
        // as a whole, differ from @1 to @4. EXCEPT compares NULLs as equal, so rewriting the same
        // values changes nothing.
        cmd.CommandText = "UPDATE OR REPLACE WorkFormSectionDeviceType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"DeviceTypeId\" = @3, \"SectionId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"DeviceTypeId\", \"SectionId\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// The parameters are added in the same order as the columns in both SQL statements. Changing
    /// this order would shift every value bound by index below.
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

        var paramDeviceType = cmd.CreateParameter();
        paramDeviceType.ParameterName = "@3";
        paramDeviceType.Direction = ParameterDirection.Input;
        paramDeviceType.DbType = DbType.Int64;
        paramDeviceType.IsNullable = true;
        cmd.Parameters.Add(paramDeviceType);

        var paramSection = cmd.CreateParameter();
        paramSection.ParameterName = "@4";
        paramSection.Direction = ParameterDirection.Input;
        paramSection.DbType = DbType.Int64;
        paramSection.IsNullable = true;
        cmd.Parameters.Add(paramSection);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var value = model as WorkFormSectionDeviceType_DTO;
        // A model of any other type leaves the command's parameters unbound.
        if (value != null)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], value.Id);
            BindSyncStatus(cmd.Parameters[2], value);
            // The DeviceTypeId key is resolved against the DeviceType table, and SectionId against
            // WorkFormSection.
            BindForeignKey(cmd.Parameters[3], "DeviceTypeId", "DeviceType", value.DeviceType, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "SectionId", "WorkFormSection", value.Section, modelSet, idSet);
        }
    }
}

/*
 * Writes SymptomOccurrences_DTO records into the SymptomOccurrences table with an insert command
 * and an update command that share eight positional parameters, @0 to @7. The base class receives
 * the table name and DTO type, requests both commands, and calls BindParameters per record, which
 * fills each parameter by index. Each record ties a symptom to a contract and a device type along
 * with an occurrence count, and those three links are resolved through BindForeignKey. Columns,
 * placeholders, parameter creation and binding must stay in the same order.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for <see cref="SymptomOccurrences_DTO"/> records.
/// </summary>
internal sealed class SymptomOccurrencesImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Creates a new instance of <see cref="SymptomOccurrencesImportHandler"/>.
    /// </summary>
    internal SymptomOccurrencesImportHandler()
        : base("SymptomOccurrences", [typeof(SymptomOccurrences_DTO)])
    {
    }

    /// <inheritdoc />
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // INSERT OR REPLACE writes Id explicitly, so an existing row that conflicts on a unique or
        // primary key constraint is replaced by the incoming values.
        cmd.CommandText = "INSERT OR REPLACE INTO SymptomOccurrences (\"Id\", \"SyncId\", \"SyncStatus\", \"ContractId\", \"DeviceTypeId\", \"Disabled\", \"Occurrences\", \"SymptomId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <inheritdoc />
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // The EXCEPT inside EXISTS skips the update when all seven stored values already equal @1
        // to @7, with NULLs counting as equal. If only Occurrences changed, say from 3 to 5, the
        // stored tuple remains after EXCEPT and the row is rewritten.
        cmd.CommandText = "UPDATE OR REPLACE SymptomOccurrences SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ContractId\" = @3, \"DeviceTypeId\" = @4, \"Disabled\" = @5, \"Occurrences\" = @6, \"SymptomId\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ContractId\", \"DeviceTypeId\", \"Disabled\", \"Occurrences\", \"SymptomId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Creates the parameters for the command provided and adds them to the commands parameter set.
    /// </summary>
    /// <param name="cmd">The command that owns the parameters.</param>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        // Parameters are added in placeholder order, so Parameters[n] is "@n" and BindParameters
        // can address them by index.
        DbParameter pId = cmd.CreateParameter();
        pId.ParameterName = "@0";
        pId.Direction = ParameterDirection.Input;
        pId.DbType = DbType.Int64;
        pId.IsNullable = false;
        cmd.Parameters.Add(pId);

        DbParameter pSyncId = cmd.CreateParameter();
        pSyncId.ParameterName = "@1";
        pSyncId.Direction = ParameterDirection.Input;
        pSyncId.DbType = DbType.Int64;
        pSyncId.IsNullable = true;
        cmd.Parameters.Add(pSyncId);

        DbParameter pSyncStatus = cmd.CreateParameter();
        pSyncStatus.ParameterName = "@2";
        pSyncStatus.Direction = ParameterDirection.Input;
        pSyncStatus.DbType = DbType.Int32;
        pSyncStatus.IsNullable = false;
        cmd.Parameters.Add(pSyncStatus);

        // ContractId and DeviceTypeId are nullable Int64 foreign keys, while Disabled and
        // Occurrences below are declared non-nullable.
        DbParameter pContractId = cmd.CreateParameter();
        pContractId.ParameterName = "@3";
        pContractId.Direction = ParameterDirection.Input;
        pContractId.DbType = DbType.Int64;
        pContractId.IsNullable = true;
        cmd.Parameters.Add(pContractId);

        DbParameter pDeviceTypeId = cmd.CreateParameter();
        pDeviceTypeId.ParameterName = "@4";
        pDeviceTypeId.Direction = ParameterDirection.Input;
        pDeviceTypeId.DbType = DbType.Int64;
        pDeviceTypeId.IsNullable = true;
        cmd.Parameters.Add(pDeviceTypeId);

        DbParameter pDisabled = cmd.CreateParameter();
        pDisabled.ParameterName = "@5";
        pDisabled.Direction = ParameterDirection.Input;
        pDisabled.DbType = DbType.Boolean;
        pDisabled.IsNullable = false;
        cmd.Parameters.Add(pDisabled);

        DbParameter pOccurrences = cmd.CreateParameter();
        pOccurrences.ParameterName = "@6";
        pOccurrences.Direction = ParameterDirection.Input;
        pOccurrences.DbType = DbType.Int32;
        pOccurrences.IsNullable = false;
        cmd.Parameters.Add(pOccurrences);

        DbParameter pSymptomId = cmd.CreateParameter();
        pSymptomId.ParameterName = "@7";
        pSymptomId.Direction = ParameterDirection.Input;
        pSymptomId.DbType = DbType.Int64;
        pSymptomId.IsNullable = true;
        cmd.Parameters.Add(pSymptomId);

    }

    /// <inheritdoc />
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
         // Any model that is not a SymptomOccurrences_DTO is skipped without touching the
         // parameters.
         if (model is not SymptomOccurrences_DTO record) { return; }

        // The local id fills @0, and the DTO's own Id goes to SyncId.
        BindId(cmd.Parameters[0], id);
        BindSyncId(cmd.Parameters[1], record.Id);
        BindSyncStatus(cmd.Parameters[2], record);

        // Each foreign key passes the referenced object and its target table so that
        // BindForeignKey can map it using the model set and the id maps.
        BindForeignKey(cmd.Parameters[3], "ContractId", "Contract", record.Contract, modelSet, idSet);
        BindForeignKey(cmd.Parameters[4], "DeviceTypeId", "DeviceType", record.DeviceType, modelSet, idSet);
        BindValue(cmd.Parameters[5], "Disabled", typeof(bool), record.Disabled);
        BindValue(cmd.Parameters[6], "Occurrences", typeof(int), record.Occurrences);
        // Symptom links this row to the Symptom table, whose rows are written by
        // SymptomImportHandler.
        BindForeignKey(cmd.Parameters[7], "SymptomId", "Symptom", record.Symptom, modelSet, idSet);

    }


}

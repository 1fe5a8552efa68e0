/*
 * Writes Symptom_DTO records into the Symptom table through an insert command and an update
 * command that share one positional parameter layout. The base class receives the table name and
 * the DTO type, asks for both commands, and calls BindParameters for a record to fill the
 * parameters before one of the commands runs. CreateCommandParameters adds @0 to @23 in order, so
 * Parameters[n] is always the parameter named "@n", and BindParameters relies on that index to
 * place each value. Column lists, SQL placeholders, parameter setup and binding must stay in the
 * same order when a field is added or moved.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for <see cref="Symptom_DTO"/> records.
/// </summary>
internal sealed class SymptomImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Creates a new instance of <see cref="SymptomImportHandler"/>.
    /// </summary>
    internal SymptomImportHandler()
        : base("Symptom", [typeof(Symptom_DTO)])
    {
    }

    /// <inheritdoc />
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        // Whatever connection or transaction the command carries comes from the factory supplied
        // by the caller.
        DbCommand cmd = dbCommandFactory();
        // INSERT OR REPLACE writes every column, Id included, so a row that conflicts on a unique
        // or primary key constraint is replaced by the new values instead of failing; the column
        // order here must match @0 to @23.
        cmd.CommandText = "INSERT OR REPLACE INTO Symptom (\"Id\", \"SyncId\", \"SyncStatus\", \"ChildrenCount\", \"Description\", \"Disabled\", \"FullPathName\", \"MaterializedPath_Path\", \"Name\", \"SortFullPathName\", \"SortName\", \"Uuid\", \"Approved\", \"ApprovedById\", \"Created\", \"CreatedById\", \"LastModified\", \"Minutes\", \"ParentId\", \"Severity\", \"Updated\", \"UpdatedById\", \"Order\", \"GroupLabel\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <inheritdoc />
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // Id is left out of the SET list and matched through @0. The EXISTS clause compares the
        // stored columns with the new values using EXCEPT, which treats NULLs as equal, so the row
        // is written only when at least one value differs. For example, if the stored row and the
        // record agree on all 23 columns, EXCEPT returns nothing, EXISTS is false and no row
        // changes; if only Name differs, the stored tuple survives the EXCEPT and the update runs.
        cmd.CommandText = "UPDATE OR REPLACE Symptom SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ChildrenCount\" = @3, \"Description\" = @4, \"Disabled\" = @5, \"FullPathName\" = @6, \"MaterializedPath_Path\" = @7, \"Name\" = @8, \"SortFullPathName\" = @9, \"SortName\" = @10, \"Uuid\" = @11, \"Approved\" = @12, \"ApprovedById\" = @13, \"Created\" = @14, \"CreatedById\" = @15, \"LastModified\" = @16, \"Minutes\" = @17, \"ParentId\" = @18, \"Severity\" = @19, \"Updated\" = @20, \"UpdatedById\" = @21, \"Order\" = @22, \"GroupLabel\" = @23 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ChildrenCount\", \"Description\", \"Disabled\", \"FullPathName\", \"MaterializedPath_Path\", \"Name\", \"SortFullPathName\", \"SortName\", \"Uuid\", \"Approved\", \"ApprovedById\", \"Created\", \"CreatedById\", \"LastModified\", \"Minutes\", \"ParentId\", \"Severity\", \"Updated\", \"UpdatedById\", \"Order\", \"GroupLabel\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Creates the parameters for the command provided and adds them to the commands parameter set.
    /// </summary>
    /// <param name="cmd">The command that owns the parameters.</param>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        // Id selects the row in the update's WHERE clause and is declared non-nullable.
        DbParameter pId = cmd.CreateParameter();
        pId.ParameterName = "@0";
        pId.Direction = ParameterDirection.Input;
        pId.DbType = DbType.Int64;
        pId.IsNullable = false;
        cmd.Parameters.Add(pId);

        // SyncId is nullable and receives the DTO's own Id in BindParameters, while @0 receives
        // the local id passed in.
        DbParameter pSyncId = cmd.CreateParameter();
        pSyncId.ParameterName = "@1";
        pSyncId.Direction = ParameterDirection.Input;
        pSyncId.DbType = DbType.Int64;
        pSyncId.IsNullable = true;
        cmd.Parameters.Add(pSyncId);

        // Sync status is declared as a non-nullable Int32, and BindSyncStatus derives its value
        // from the whole record.
        DbParameter pSyncStatus = cmd.CreateParameter();
        pSyncStatus.ParameterName = "@2";
        pSyncStatus.Direction = ParameterDirection.Input;
        pSyncStatus.DbType = DbType.Int32;
        pSyncStatus.IsNullable = false;
        cmd.Parameters.Add(pSyncStatus);

        DbParameter pChildrenCount = cmd.CreateParameter();
        pChildrenCount.ParameterName = "@3";
        pChildrenCount.Direction = ParameterDirection.Input;
        pChildrenCount.DbType = DbType.Int32;
        pChildrenCount.IsNullable = false;
        cmd.Parameters.Add(pChildrenCount);

        // Text columns such as Description get no DbType here, unlike the numeric, boolean and
        // date parameters.
        DbParameter pDescription = cmd.CreateParameter();
        pDescription.ParameterName = "@4";
        pDescription.Direction = ParameterDirection.Input;
        pDescription.IsNullable = true;
        cmd.Parameters.Add(pDescription);

        DbParameter pDisabled = cmd.CreateParameter();
        pDisabled.ParameterName = "@5";
        pDisabled.Direction = ParameterDirection.Input;
        pDisabled.DbType = DbType.Boolean;
        pDisabled.IsNullable = false;
        cmd.Parameters.Add(pDisabled);

        DbParameter pFullPathName = cmd.CreateParameter();
        pFullPathName.ParameterName = "@6";
        pFullPathName.Direction = ParameterDirection.Input;
        pFullPathName.IsNullable = true;
        cmd.Parameters.Add(pFullPathName);

        DbParameter pMaterializedPath_Path = cmd.CreateParameter();
        pMaterializedPath_Path.ParameterName = "@7";
        pMaterializedPath_Path.Direction = ParameterDirection.Input;
        pMaterializedPath_Path.IsNullable = true;
        cmd.Parameters.Add(pMaterializedPath_Path);

        DbParameter pName = cmd.CreateParameter();
        pName.ParameterName = "@8";
        pName.Direction = ParameterDirection.Input;
        pName.IsNullable = true;
        cmd.Parameters.Add(pName);

        DbParameter pSortFullPathName = cmd.CreateParameter();
        pSortFullPathName.ParameterName = "@9";
        pSortFullPathName.Direction = ParameterDirection.Input;
        pSortFullPathName.IsNullable = true;
        cmd.Parameters.Add(pSortFullPathName);

        DbParameter pSortName = cmd.CreateParameter();
        pSortName.ParameterName = "@10";
        pSortName.Direction = ParameterDirection.Input;
        pSortName.IsNullable = true;
        cmd.Parameters.Add(pSortName);

        DbParameter pUuid = cmd.CreateParameter();
        pUuid.ParameterName = "@11";
        pUuid.Direction = ParameterDirection.Input;
        pUuid.IsNullable = true;
        cmd.Parameters.Add(pUuid);

        // Approved, Created, LastModified and Updated are nullable DateTime parameters, matching
        // the DateTime? types passed in BindParameters.
        DbParameter pApproved = cmd.CreateParameter();
        pApproved.ParameterName = "@12";
        pApproved.Direction = ParameterDirection.Input;
        pApproved.DbType = DbType.DateTime;
        pApproved.IsNullable = true;
        cmd.Parameters.Add(pApproved);

        DbParameter pApprovedById = cmd.CreateParameter();
        pApprovedById.ParameterName = "@13";
        pApprovedById.Direction = ParameterDirection.Input;
        pApprovedById.DbType = DbType.Int64;
        pApprovedById.IsNullable = true;
        cmd.Parameters.Add(pApprovedById);

        DbParameter pCreated = cmd.CreateParameter();
        pCreated.ParameterName = "@14";
        pCreated.Direction = ParameterDirection.Input;
        pCreated.DbType = DbType.DateTime;
        pCreated.IsNullable = true;
        cmd.Parameters.Add(pCreated);

        DbParameter pCreatedById = cmd.CreateParameter();
        pCreatedById.ParameterName = "@15";
        pCreatedById.Direction = ParameterDirection.Input;
        pCreatedById.DbType = DbType.Int64;
        pCreatedById.IsNullable = true;
        cmd.Parameters.Add(pCreatedById);

        DbParameter pLastModified = cmd.CreateParameter();
        pLastModified.ParameterName = "@16";
        pLastModified.Direction = ParameterDirection.Input;
        pLastModified.DbType = DbType.DateTime;
        pLastModified.IsNullable = true;
        cmd.Parameters.Add(pLastModified);

        DbParameter pMinutes = cmd.CreateParameter();
        pMinutes.ParameterName = "@17";
        pMinutes.Direction = ParameterDirection.Input;
        pMinutes.DbType = DbType.Int32;
        pMinutes.IsNullable = true;
        cmd.Parameters.Add(pMinutes);

        // ParentId is a nullable Int64 foreign key that BindParameters points back at the Symptom
        // table itself.
        DbParameter pParentId = cmd.CreateParameter();
        pParentId.ParameterName = "@18";
        pParentId.Direction = ParameterDirection.Input;
        pParentId.DbType = DbType.Int64;
        pParentId.IsNullable = true;
        cmd.Parameters.Add(pParentId);

        // Severity gets no DbType even though it carries a nullable SymptomSeverity enum value.
        DbParameter pSeverity = cmd.CreateParameter();
        pSeverity.ParameterName = "@19";
        pSeverity.Direction = ParameterDirection.Input;
        pSeverity.IsNullable = true;
        cmd.Parameters.Add(pSeverity);

        DbParameter pUpdated = cmd.CreateParameter();
        pUpdated.ParameterName = "@20";
        pUpdated.Direction = ParameterDirection.Input;
        pUpdated.DbType = DbType.DateTime;
        pUpdated.IsNullable = true;
        cmd.Parameters.Add(pUpdated);

        DbParameter pUpdatedById = cmd.CreateParameter();
        pUpdatedById.ParameterName = "@21";
        pUpdatedById.Direction = ParameterDirection.Input;
        pUpdatedById.DbType = DbType.Int64;
        pUpdatedById.IsNullable = true;
        cmd.Parameters.Add(pUpdatedById);

        DbParameter pOrder = cmd.CreateParameter();
        pOrder.ParameterName = "@22";
        pOrder.Direction = ParameterDirection.Input;
        pOrder.DbType = DbType.Int32;
        pOrder.IsNullable = true;
        cmd.Parameters.Add(pOrder);

        // GroupLabel is the last parameter, @23, and index 23 in BindParameters. A new column has
        // to be appended at the same position here, in both SQL strings and in BindParameters.
        DbParameter pGroupLabel = cmd.CreateParameter();
        pGroupLabel.ParameterName = "@23";
        pGroupLabel.Direction = ParameterDirection.Input;
        pGroupLabel.DbType = DbType.Boolean;
        pGroupLabel.IsNullable = false;
        cmd.Parameters.Add(pGroupLabel);

    }

    /// <inheritdoc />
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
         // A model of any other type returns without binding, leaving the parameters as they were.
         if (model is not Symptom_DTO record) { return; }

        // The id argument fills @0 while record.Id goes to SyncId, so the DTO's identifier and the
        // table's Id stay separate.
        BindId(cmd.Parameters[0], id);
        BindSyncId(cmd.Parameters[1], record.Id);
        BindSyncStatus(cmd.Parameters[2], record);

        // Each BindValue call passes the column name and declared type along with the value. The
        // type mirrors the DTO property, for example int for ChildrenCount and int? for Minutes.
        BindValue(cmd.Parameters[3], "ChildrenCount", typeof(int), record.ChildrenCount);
        BindValue(cmd.Parameters[4], "Description", typeof(string), record.Description);
        BindValue(cmd.Parameters[5], "Disabled", typeof(bool), record.Disabled);
        BindValue(cmd.Parameters[6], "FullPathName", typeof(string), record.FullPathName);
        // The null-conditional access turns a missing MaterializedPath into a null value instead
        // of throwing.
        BindValue(cmd.Parameters[7], "MaterializedPath_Path", typeof(string), record.MaterializedPath?.Path);
        BindValue(cmd.Parameters[8], "Name", typeof(string), record.Name);
        BindValue(cmd.Parameters[9], "SortFullPathName", typeof(string), record.SortFullPathName);
        BindValue(cmd.Parameters[10], "SortName", typeof(string), record.SortName);
        BindValue(cmd.Parameters[11], "Uuid", typeof(string), record.Uuid);
        BindValue(cmd.Parameters[12], "Approved", typeof(DateTime?), record.Approved);
        // Each foreign key passes the referenced object, the target table name, the model map set
        // and the id maps so that BindForeignKey can resolve the reference. ApprovedBy, CreatedBy
        // and UpdatedBy all target Person.
        BindForeignKey(cmd.Parameters[13], "ApprovedById", "Person", record.ApprovedBy, modelSet, idSet);
        BindValue(cmd.Parameters[14], "Created", typeof(DateTime?), record.Created);
        BindForeignKey(cmd.Parameters[15], "CreatedById", "Person", record.CreatedBy, modelSet, idSet);
        BindValue(cmd.Parameters[16], "LastModified", typeof(DateTime?), record.LastModified);
        BindValue(cmd.Parameters[17], "Minutes", typeof(int?), record.Minutes);
        // Parent targets the Symptom table, so rows refer to other rows of the same table.
        BindForeignKey(cmd.Parameters[18], "ParentId", "Symptom", record.Parent, modelSet, idSet);
        BindValue(cmd.Parameters[19], "Severity", typeof(SymptomSeverity?), record.Severity);
        BindValue(cmd.Parameters[20], "Updated", typeof(DateTime?), record.Updated);
        BindForeignKey(cmd.Parameters[21], "UpdatedById", "Person", record.UpdatedBy, modelSet, idSet);
        BindValue(cmd.Parameters[22], "Order", typeof(int?), record.Order);
        // This binding order must match CreateCommandParameters, because a shifted index would put
        // a value under the wrong column without raising an error.
        BindValue(cmd.Parameters[23], "GroupLabel", typeof(bool), record.GroupLabel);

    }


}

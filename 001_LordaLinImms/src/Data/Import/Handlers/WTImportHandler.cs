/*
 * Writes imported WT records into the local SQLite WT table, turning each WT_DTO into one row of
 * 44 positional parameters. The insert and update factories both call one shared parameter
 * builder. BindParameters then fills those parameters by position, so the column lists, the @n
 * names and the bind order must stay aligned. Nested charge-summary money values are flattened
 * into separate amount and currency columns. References to other records go through the base
 * class's foreign-key binding. When SQLite reports a failure on either of the two last-update
 * reference columns, HandleConstraintViolation removes those references from existing WT rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WTImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Registers the table name "WT" with the base class together with WT_DTO and WT_MDTO.
    /// BindParameters below binds only WT_DTO instances.
    /// </summary>
    internal WTImportHandler()
        : base("WT", typeof(WT_DTO), typeof(WT_MDTO)) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = @"INSERT INTO WT (""Id"", ""SyncId"", ""SyncStatus"", ""CategoryId"", ""ChargeSummary_GrandTotal_Amount"", ""ChargeSummary_GrandTotal_Currency"", ""ChargeSummary_TotalBillableLaborCharge_Amount"", ""ChargeSummary_TotalBillableLaborCharge_Currency"", ""ChargeSummary_TotalMaterialUsage_Amount"", ""ChargeSummary_TotalMaterialUsage_Currency"", ""ChargeSummary_TotalMiscellaneousExpense_Amount"", ""ChargeSummary_TotalMiscellaneousExpense_Currency"", ""Closed"", ""Color"", ""ContractId"", ""Created"", ""CreatedById"", ""Description"", ""Due"", ""Estimated"", ""EstimatedEndDate"", ""LastModified"", ""LastStateUpdateId"", ""LastUpdateId"", ""LeadId"", ""LocationId"", ""Name"", ""Number"", ""OnScene"", ""PmRuleId"", ""PriorityId"", ""Requester"", ""RequesterContact"", ""Scheduled"", ""SrId"", ""StateId"", ""TotalActivityMinutes"", ""TotalBillableLaborMinutes"", ""UpdateNotes"", ""Updated"", ""UpdatedById"", ""Uuid"", ""Warn"", ""ChargeSummary_Defined"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43)";
        // The parameters are created without values here; BindParameters sets them for each
        // record.
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Builds an UPDATE that only touches the row when something changed. The correlated subquery
    /// selects the row's 43 current non-key columns, and EXCEPT removes that row when it equals the
    /// new values, so EXISTS holds only if at least one column differs. EXCEPT treats two NULLs as
    /// equal, so a NULL column receiving NULL counts as unchanged. For example, re-importing an
    /// identical record affects zero rows.
    /// </summary>
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = @"UPDATE WT SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""CategoryId"" = @3, ""ChargeSummary_GrandTotal_Amount"" = @4, ""ChargeSummary_GrandTotal_Currency"" = @5, ""ChargeSummary_TotalBillableLaborCharge_Amount"" = @6, ""ChargeSummary_TotalBillableLaborCharge_Currency"" = @7, ""ChargeSummary_TotalMaterialUsage_Amount"" = @8, ""ChargeSummary_TotalMaterialUsage_Currency"" = @9, ""ChargeSummary_TotalMiscellaneousExpense_Amount"" = @10, ""ChargeSummary_TotalMiscellaneousExpense_Currency"" = @11, ""Closed"" = @12, ""Color"" = @13, ""ContractId"" = @14, ""Created"" = @15, ""CreatedById"" = @16, ""Description"" = @17, ""Due"" = @18, ""Estimated"" = @19, ""EstimatedEndDate"" = @20, ""LastModified"" = @21, ""LastStateUpdateId"" = @22, ""LastUpdateId"" = @23, ""LeadId"" = @24, ""LocationId"" = @25, ""Name"" = @26, ""Number"" = @27, ""OnScene"" = @28, ""PmRuleId"" = @29, ""PriorityId"" = @30, ""Requester"" = @31, ""RequesterContact"" = @32, ""Scheduled"" = @33, ""SrId"" = @34, ""StateId"" = @35, ""TotalActivityMinutes"" = @36, ""TotalBillableLaborMinutes"" = @37, ""UpdateNotes"" = @38, ""Updated"" = @39, ""UpdatedById"" = @40, ""Uuid"" = @41, ""Warn"" = @42, ""ChargeSummary_Defined"" = @43 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""CategoryId"", ""ChargeSummary_GrandTotal_Amount"", ""ChargeSummary_GrandTotal_Currency"", ""ChargeSummary_TotalBillableLaborCharge_Amount"", ""ChargeSummary_TotalBillableLaborCharge_Currency"", ""ChargeSummary_TotalMaterialUsage_Amount"", ""ChargeSummary_TotalMaterialUsage_Currency"", ""ChargeSummary_TotalMiscellaneousExpense_Amount"", ""ChargeSummary_TotalMiscellaneousExpense_Currency"", ""Closed"", ""Color"", ""ContractId"", ""Created"", ""CreatedById"", ""Description"", ""Due"", ""Estimated"", ""EstimatedEndDate"", ""LastModified"", ""LastStateUpdateId"", ""LastUpdateId"", ""LeadId"", ""LocationId"", ""Name"", ""Number"", ""OnScene"", ""PmRuleId"", ""PriorityId"", ""Requester"", ""RequesterContact"", ""Scheduled"", ""SrId"", ""StateId"", ""TotalActivityMinutes"", ""TotalBillableLaborMinutes"", ""UpdateNotes"", ""Updated"", ""UpdatedById"", ""Uuid"", ""Warn"", ""ChargeSummary_Defined"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43)";
        // Reuses the insert's parameter set; here @0 appears only in the WHERE clause as the local
        // key.
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        // Local row key; it is filled from the id argument, not from the DTO.
        var pId = cmd.CreateParameter();
        pId.ParameterName = "@0";
        pId.Direction = System.Data.ParameterDirection.Input;
        pId.DbType = System.Data.DbType.Int64;
        pId.IsNullable = false;
        cmd.Parameters.Add(pId);
        // Sync id slot; it receives the record's own Id and, unlike the local key, may be null.
        var pSyncId = cmd.CreateParameter();
        pSyncId.ParameterName = "@1";
        pSyncId.Direction = System.Data.ParameterDirection.Input;
        pSyncId.DbType = System.Data.DbType.Int64;
        pSyncId.IsNullable = true;
        cmd.Parameters.Add(pSyncId);
        var pSyncStatus = cmd.CreateParameter();
        pSyncStatus.ParameterName = "@2";
        pSyncStatus.Direction = System.Data.ParameterDirection.Input;
        pSyncStatus.DbType = System.Data.DbType.Int32;
        pSyncStatus.IsNullable = false;
        cmd.Parameters.Add(pSyncStatus);
        var pCategoryId = cmd.CreateParameter();
        pCategoryId.ParameterName = "@3";
        pCategoryId.Direction = System.Data.ParameterDirection.Input;
        pCategoryId.DbType = System.Data.DbType.Int64;
        pCategoryId.IsNullable = true;
        cmd.Parameters.Add(pCategoryId);
        // Each of the four charge-summary totals is a Decimal amount followed by a currency
        // parameter with no DbType.
        var p_ChargeSummary_GrandTotal_Amount = cmd.CreateParameter();
        p_ChargeSummary_GrandTotal_Amount.ParameterName = "@4";
        p_ChargeSummary_GrandTotal_Amount.Direction = System.Data.ParameterDirection.Input;
        p_ChargeSummary_GrandTotal_Amount.DbType = System.Data.DbType.Decimal;
        p_ChargeSummary_GrandTotal_Amount.IsNullable = true;
        cmd.Parameters.Add(p_ChargeSummary_GrandTotal_Amount);
        var p_ChargeSummary_GrandTotal_Currency = cmd.CreateParameter();
        p_ChargeSummary_GrandTotal_Currency.ParameterName = "@5";
        p_ChargeSummary_GrandTotal_Currency.Direction = System.Data.ParameterDirection.Input;
        p_ChargeSummary_GrandTotal_Currency.IsNullable = true;
        cmd.Parameters.Add(p_ChargeSummary_GrandTotal_Currency);
        var p_ChargeSummary_TotalBillableLaborCharge_Amount = cmd.CreateParameter();
        p_ChargeSummary_TotalBillableLaborCharge_Amount.ParameterName = "@6";
        p_ChargeSummary_TotalBillableLaborCharge_Amount.Direction = System.Data.ParameterDirection.Input;
        p_ChargeSummary_TotalBillableLaborCharge_Amount.DbType = System.Data.DbType.Decimal;
        p_ChargeSummary_TotalBillableLaborCharge_Amount.IsNullable = true;
        cmd.Parameters.Add(p_ChargeSummary_TotalBillableLaborCharge_Amount);
        var p_ChargeSummary_TotalBillableLaborCharge_Currency = cmd.CreateParameter();
        p_ChargeSummary_TotalBillableLaborCharge_Currency.ParameterName = "@7";
        p_ChargeSummary_TotalBillableLaborCharge_Currency.Direction = System.Data.ParameterDirection.Input;
        p_ChargeSummary_TotalBillableLaborCharge_Currency.IsNullable = true;
        cmd.Parameters.Add(p_ChargeSummary_TotalBillableLaborCharge_Currency);
        var p_ChargeSummary_TotalMaterialUsage_Amount = cmd.CreateParameter();
        p_ChargeSummary_TotalMaterialUsage_Amount.ParameterName = "@8";
        p_ChargeSummary_TotalMaterialUsage_Amount.Direction = System.Data.ParameterDirection.Input;
        p_ChargeSummary_TotalMaterialUsage_Amount.DbType = System.Data.DbType.Decimal;
        p_ChargeSummary_TotalMaterialUsage_Amount.IsNullable = true;
        cmd.Parameters.Add(p_ChargeSummary_TotalMaterialUsage_Amount);
        var p_ChargeSummary_TotalMaterialUsage_Currency = cmd.CreateParameter();
        p_ChargeSummary_TotalMaterialUsage_Currency.ParameterName = "@9";
        p_ChargeSummary_TotalMaterialUsage_Currency.Direction = System.Data.ParameterDirection.Input;
        p_ChargeSummary_TotalMaterialUsage_Currency.IsNullable = true;
        cmd.Parameters.Add(p_ChargeSummary_TotalMaterialUsage_Currency);
        var p_ChargeSummary_TotalMiscellaneousExpense_Amount = cmd.CreateParameter();
        p_ChargeSummary_TotalMiscellaneousExpense_Amount.ParameterName = "@10";
        p_ChargeSummary_TotalMiscellaneousExpense_Amount.Direction = System.Data.ParameterDirection.Input;
        p_ChargeSummary_TotalMiscellaneousExpense_Amount.DbType = System.Data.DbType.Decimal;
        p_ChargeSummary_TotalMiscellaneousExpense_Amount.IsNullable = true;
        cmd.Parameters.Add(p_ChargeSummary_TotalMiscellaneousExpense_Amount);
        var p_ChargeSummary_TotalMiscellaneousExpense_Currency = cmd.CreateParameter();
        p_ChargeSummary_TotalMiscellaneousExpense_Currency.ParameterName = "@11";
        p_ChargeSummary_TotalMiscellaneousExpense_Currency.Direction = System.Data.ParameterDirection.Input;
        p_ChargeSummary_TotalMiscellaneousExpense_Currency.IsNullable = true;
        cmd.Parameters.Add(p_ChargeSummary_TotalMiscellaneousExpense_Currency);
        var pClosed = cmd.CreateParameter();
        pClosed.ParameterName = "@12";
        pClosed.Direction = System.Data.ParameterDirection.Input;
        pClosed.DbType = System.Data.DbType.DateTime;
        pClosed.IsNullable = true;
        cmd.Parameters.Add(pClosed);
        var pColor = cmd.CreateParameter();
        pColor.ParameterName = "@13";
        pColor.Direction = System.Data.ParameterDirection.Input;
        pColor.DbType = System.Data.DbType.Int32;
        pColor.IsNullable = true;
        cmd.Parameters.Add(pColor);
        var pContractId = cmd.CreateParameter();
        pContractId.ParameterName = "@14";
        pContractId.Direction = System.Data.ParameterDirection.Input;
        pContractId.DbType = System.Data.DbType.Int64;
        pContractId.IsNullable = true;
        cmd.Parameters.Add(pContractId);
        var pCreated = cmd.CreateParameter();
        pCreated.ParameterName = "@15";
        pCreated.Direction = System.Data.ParameterDirection.Input;
        pCreated.DbType = System.Data.DbType.DateTime;
        pCreated.IsNullable = true;
        cmd.Parameters.Add(pCreated);
        var pCreatedById = cmd.CreateParameter();
        pCreatedById.ParameterName = "@16";
        pCreatedById.Direction = System.Data.ParameterDirection.Input;
        pCreatedById.DbType = System.Data.DbType.Int64;
        pCreatedById.IsNullable = true;
        cmd.Parameters.Add(pCreatedById);
        // Description, Name, Number, Requester, RequesterContact, UpdateNotes and Uuid are text
        // columns and carry no DbType either.
        var pDescription = cmd.CreateParameter();
        pDescription.ParameterName = "@17";
        pDescription.Direction = System.Data.ParameterDirection.Input;
        pDescription.IsNullable = true;
        cmd.Parameters.Add(pDescription);
        var pDue = cmd.CreateParameter();
        pDue.ParameterName = "@18";
        pDue.Direction = System.Data.ParameterDirection.Input;
        pDue.DbType = System.Data.DbType.DateTime;
        pDue.IsNullable = true;
        cmd.Parameters.Add(pDue);
        var pEstimated = cmd.CreateParameter();
        pEstimated.ParameterName = "@19";
        pEstimated.Direction = System.Data.ParameterDirection.Input;
        pEstimated.DbType = System.Data.DbType.Int32;
        pEstimated.IsNullable = true;
        cmd.Parameters.Add(pEstimated);
        var pEstimatedEndDate = cmd.CreateParameter();
        pEstimatedEndDate.ParameterName = "@20";
        pEstimatedEndDate.Direction = System.Data.ParameterDirection.Input;
        pEstimatedEndDate.DbType = System.Data.DbType.DateTime;
        pEstimatedEndDate.IsNullable = true;
        cmd.Parameters.Add(pEstimatedEndDate);
        var pLastModified = cmd.CreateParameter();
        pLastModified.ParameterName = "@21";
        pLastModified.Direction = System.Data.ParameterDirection.Input;
        pLastModified.DbType = System.Data.DbType.DateTime;
        pLastModified.IsNullable = true;
        cmd.Parameters.Add(pLastModified);
        var pLastStateUpdateId = cmd.CreateParameter();
        pLastStateUpdateId.ParameterName = "@22";
        pLastStateUpdateId.Direction = System.Data.ParameterDirection.Input;
        pLastStateUpdateId.DbType = System.Data.DbType.Int64;
        pLastStateUpdateId.IsNullable = true;
        cmd.Parameters.Add(pLastStateUpdateId);
        var pLastUpdateId = cmd.CreateParameter();
        pLastUpdateId.ParameterName = "@23";
        pLastUpdateId.Direction = System.Data.ParameterDirection.Input;
        pLastUpdateId.DbType = System.Data.DbType.Int64;
        pLastUpdateId.IsNullable = true;
        cmd.Parameters.Add(pLastUpdateId);
        var pLeadId = cmd.CreateParameter();
        pLeadId.ParameterName = "@24";
        pLeadId.Direction = System.Data.ParameterDirection.Input;
        pLeadId.DbType = System.Data.DbType.Int64;
        pLeadId.IsNullable = true;
        cmd.Parameters.Add(pLeadId);
        var pLocationId = cmd.CreateParameter();
        pLocationId.ParameterName = "@25";
        pLocationId.Direction = System.Data.ParameterDirection.Input;
        pLocationId.DbType = System.Data.DbType.Int64;
        pLocationId.IsNullable = true;
        cmd.Parameters.Add(pLocationId);
        var pName = cmd.CreateParameter();
        pName.ParameterName = "@26";
        pName.Direction = System.Data.ParameterDirection.Input;
        pName.IsNullable = true;
        cmd.Parameters.Add(pName);
        var pNumber = cmd.CreateParameter();
        pNumber.ParameterName = "@27";
        pNumber.Direction = System.Data.ParameterDirection.Input;
        pNumber.IsNullable = true;
        cmd.Parameters.Add(pNumber);
        var pOnScene = cmd.CreateParameter();
        pOnScene.ParameterName = "@28";
        pOnScene.Direction = System.Data.ParameterDirection.Input;
        pOnScene.DbType = System.Data.DbType.DateTime;
        pOnScene.IsNullable = true;
        cmd.Parameters.Add(pOnScene);
        var pPmRuleId = cmd.CreateParameter();
        pPmRuleId.ParameterName = "@29";
        pPmRuleId.Direction = System.Data.ParameterDirection.Input;
        pPmRuleId.DbType = System.Data.DbType.Int64;
        pPmRuleId.IsNullable = true;
        cmd.Parameters.Add(pPmRuleId);
        var pPriorityId = cmd.CreateParameter();
        pPriorityId.ParameterName = "@30";
        pPriorityId.Direction = System.Data.ParameterDirection.Input;
        pPriorityId.DbType = System.Data.DbType.Int64;
        pPriorityId.IsNullable = true;
        cmd.Parameters.Add(pPriorityId);
        var pRequester = cmd.CreateParameter();
        pRequester.ParameterName = "@31";
        pRequester.Direction = System.Data.ParameterDirection.Input;
        pRequester.IsNullable = true;
        cmd.Parameters.Add(pRequester);
        var pRequesterContact = cmd.CreateParameter();
        pRequesterContact.ParameterName = "@32";
        pRequesterContact.Direction = System.Data.ParameterDirection.Input;
        pRequesterContact.IsNullable = true;
        cmd.Parameters.Add(pRequesterContact);
        var pScheduled = cmd.CreateParameter();
        pScheduled.ParameterName = "@33";
        pScheduled.Direction = System.Data.ParameterDirection.Input;
        pScheduled.DbType = System.Data.DbType.DateTime;
        pScheduled.IsNullable = true;
        cmd.Parameters.Add(pScheduled);
        var pSrId = cmd.CreateParameter();
        pSrId.ParameterName = "@34";
        pSrId.Direction = System.Data.ParameterDirection.Input;
        pSrId.DbType = System.Data.DbType.Int64;
        pSrId.IsNullable = true;
        cmd.Parameters.Add(pSrId);
        var pStateId = cmd.CreateParameter();
        pStateId.ParameterName = "@35";
        pStateId.Direction = System.Data.ParameterDirection.Input;
        pStateId.DbType = System.Data.DbType.Int64;
        pStateId.IsNullable = true;
        cmd.Parameters.Add(pStateId);
        // One of the two minute counters declared not nullable, matching the non-nullable int
        // binding further down.
        var pTotalActivityMinutes = cmd.CreateParameter();
        pTotalActivityMinutes.ParameterName = "@36";
        pTotalActivityMinutes.Direction = System.Data.ParameterDirection.Input;
        pTotalActivityMinutes.DbType = System.Data.DbType.Int32;
        pTotalActivityMinutes.IsNullable = false;
        cmd.Parameters.Add(pTotalActivityMinutes);
        var pTotalBillableLaborMinutes = cmd.CreateParameter();
        pTotalBillableLaborMinutes.ParameterName = "@37";
        pTotalBillableLaborMinutes.Direction = System.Data.ParameterDirection.Input;
        pTotalBillableLaborMinutes.DbType = System.Data.DbType.Int32;
        pTotalBillableLaborMinutes.IsNullable = false;
        cmd.Parameters.Add(pTotalBillableLaborMinutes);
        var pUpdateNotes = cmd.CreateParameter();
        pUpdateNotes.ParameterName = "@38";
        pUpdateNotes.Direction = System.Data.ParameterDirection.Input;
        pUpdateNotes.IsNullable = true;
        cmd.Parameters.Add(pUpdateNotes);
        var pUpdated = cmd.CreateParameter();
        pUpdated.ParameterName = "@39";
        pUpdated.Direction = System.Data.ParameterDirection.Input;
        pUpdated.DbType = System.Data.DbType.DateTime;
        pUpdated.IsNullable = true;
        cmd.Parameters.Add(pUpdated);
        var pUpdatedById = cmd.CreateParameter();
        pUpdatedById.ParameterName = "@40";
        pUpdatedById.Direction = System.Data.ParameterDirection.Input;
        pUpdatedById.DbType = System.Data.DbType.Int64;
        pUpdatedById.IsNullable = true;
        cmd.Parameters.Add(pUpdatedById);
        var pUuid = cmd.CreateParameter();
        pUuid.ParameterName = "@41";
        pUuid.Direction = System.Data.ParameterDirection.Input;
        pUuid.IsNullable = true;
        cmd.Parameters.Add(pUuid);
        var pWarn = cmd.CreateParameter();
        pWarn.ParameterName = "@42";
        pWarn.Direction = System.Data.ParameterDirection.Input;
        pWarn.DbType = System.Data.DbType.DateTime;
        pWarn.IsNullable = true;
        cmd.Parameters.Add(pWarn);
        // Boolean flag recording whether the DTO carried a charge summary at all; see its binding
        // at the end of BindParameters.
        var p_ChargeSummary_Defined = cmd.CreateParameter();
        p_ChargeSummary_Defined.ParameterName = "@43";
        p_ChargeSummary_Defined.Direction = System.Data.ParameterDirection.Input;
        p_ChargeSummary_Defined.DbType = System.Data.DbType.Boolean;
        p_ChargeSummary_Defined.IsNullable = true;
        cmd.Parameters.Add(p_ChargeSummary_Defined);
    }

    /// <summary>
    /// Copies one WT_DTO into the parameters built above, by position. Plain values go through
    /// BindValue with their column name and CLR type. References to other records go through
    /// BindForeignKey with the column name and the name of the table they point to, passing
    /// modelSet and idSet along.
    /// </summary>
    protected override void BindParameters(
        System.Data.Common.DbCommand cmd,
        long id,
        LordaLin.Imms.Client.IClassCode model,
        IDataModelMapSet modelSet,
        System.Collections.Generic.IReadOnlyDictionary<
            string,
            IDataTableIdMap
        > idSet
    )
    {
        // Any other model type returns at once, leaving whatever values the parameters already
        // held.
        if (model is not WT_DTO m)
            return;

        // The local id comes from the caller while the DTO's own Id becomes the sync id.
        // BindSyncStatus receives the whole model.
        BindId(cmd.Parameters[0], id);
        BindSyncId(cmd.Parameters[1], m.Id);
        this.BindSyncStatus(cmd.Parameters[2], m);
        var p3 = cmd.Parameters[3];
        // Category points to the EntityCategory table.
        this.BindForeignKey(p3, "CategoryId", "EntityCategory", m.Category, modelSet, idSet);
        // The summary is flattened with null-conditional access, so a missing ChargeSummary or a
        // missing total binds null instead of throwing. For example, a summary with GrandTotal set
        // but TotalMaterialUsage missing fills @4 and @5 and leaves @8 and @9 null.
        BindValue(
            cmd.Parameters[4],
            "ChargeSummary_GrandTotal_Amount",
            typeof(decimal?),
            m.ChargeSummary?.GrandTotal?.Amount
        );
        // Currency is passed with the nullable InternationalCurrency type; how it is stored is
        // left to BindValue.
        BindValue(
            cmd.Parameters[5],
            "ChargeSummary_GrandTotal_Currency",
            typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
            m.ChargeSummary?.GrandTotal?.Currency
        );
        BindValue(
            cmd.Parameters[6],
            "ChargeSummary_TotalBillableLaborCharge_Amount",
            typeof(decimal?),
            m.ChargeSummary?.TotalBillableLaborCharge?.Amount
        );
        BindValue(
            cmd.Parameters[7],
            "ChargeSummary_TotalBillableLaborCharge_Currency",
            typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
            m.ChargeSummary?.TotalBillableLaborCharge?.Currency
        );
        BindValue(
            cmd.Parameters[8],
            "ChargeSummary_TotalMaterialUsage_Amount",
            typeof(decimal?),
            m.ChargeSummary?.TotalMaterialUsage?.Amount
        );
        BindValue(
            cmd.Parameters[9],
            "ChargeSummary_TotalMaterialUsage_Currency",
            typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
            m.ChargeSummary?.TotalMaterialUsage?.Currency
        );
        BindValue(
            cmd.Parameters[10],
            "ChargeSummary_TotalMiscellaneousExpense_Amount",
            typeof(decimal?),
            m.ChargeSummary?.TotalMiscellaneousExpense?.Amount
        );
        BindValue(
            cmd.Parameters[11],
            "ChargeSummary_TotalMiscellaneousExpense_Currency",
            typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
            m.ChargeSummary?.TotalMiscellaneousExpense?.Currency
        );
        BindValue(cmd.Parameters[12], "Closed", typeof(System.DateTime?), m.Closed);
        BindValue(cmd.Parameters[13], "Color", typeof(int?), m.Color);
        var p14 = cmd.Parameters[14];
        this.BindForeignKey(p14, "ContractId", "Contract", m.Contract, modelSet, idSet);
        BindValue(cmd.Parameters[15], "Created", typeof(System.DateTime?), m.Created);
        var p16 = cmd.Parameters[16];
        // CreatedBy, Lead and UpdatedBy all resolve against the Person table.
        this.BindForeignKey(p16, "CreatedById", "Person", m.CreatedBy, modelSet, idSet);
        BindValue(cmd.Parameters[17], "Description", typeof(string), m.Description);
        BindValue(cmd.Parameters[18], "Due", typeof(System.DateTime?), m.Due);
        BindValue(cmd.Parameters[19], "Estimated", typeof(int?), m.Estimated);
        BindValue(cmd.Parameters[20], "EstimatedEndDate", typeof(System.DateTime?), m.EstimatedEndDate);
        BindValue(cmd.Parameters[21], "LastModified", typeof(System.DateTime?), m.LastModified);
        var p22 = cmd.Parameters[22];
        // LastStateUpdateId and LastUpdateId are the two columns whose constraint failures
        // HandleConstraintViolation can act on.
        this.BindForeignKey(
            p22,
            "LastStateUpdateId",
            "StateUpdateRecord",
            m.LastStateUpdate,
            modelSet,
            idSet
        );
        var p23 = cmd.Parameters[23];
        this.BindForeignKey(p23, "LastUpdateId", "EntityUpdate", m.LastUpdate, modelSet, idSet);
        var p24 = cmd.Parameters[24];
        this.BindForeignKey(p24, "LeadId", "Person", m.Lead, modelSet, idSet);
        var p25 = cmd.Parameters[25];
        this.BindForeignKey(p25, "LocationId", "Location", m.Location, modelSet, idSet);
        BindValue(cmd.Parameters[26], "Name", typeof(string), m.Name);
        BindValue(cmd.Parameters[27], "Number", typeof(string), m.Number);
        BindValue(cmd.Parameters[28], "OnScene", typeof(System.DateTime?), m.OnScene);
        var p29 = cmd.Parameters[29];
        // PmRule resolves against the table named PMRule, spelled differently from the property.
        this.BindForeignKey(p29, "PmRuleId", "PMRule", m.PmRule, modelSet, idSet);
        var p30 = cmd.Parameters[30];
        this.BindForeignKey(p30, "PriorityId", "Priority", m.Priority, modelSet, idSet);
        BindValue(cmd.Parameters[31], "Requester", typeof(string), m.Requester);
        BindValue(cmd.Parameters[32], "RequesterContact", typeof(string), m.RequesterContact);
        BindValue(cmd.Parameters[33], "Scheduled", typeof(System.DateTime?), m.Scheduled);
        var p34 = cmd.Parameters[34];
        // Sr resolves against table SR, and State against EntityState.
        this.BindForeignKey(p34, "SrId", "SR", m.Sr, modelSet, idSet);
        var p35 = cmd.Parameters[35];
        this.BindForeignKey(p35, "StateId", "EntityState", m.State, modelSet, idSet);
        // Both totals are bound with typeof(int), matching their not-nullable parameters.
        BindValue(cmd.Parameters[36], "TotalActivityMinutes", typeof(int), m.TotalActivityMinutes);
        BindValue(cmd.Parameters[37], "TotalBillableLaborMinutes", typeof(int), m.TotalBillableLaborMinutes);
        BindValue(cmd.Parameters[38], "UpdateNotes", typeof(string), m.UpdateNotes);
        BindValue(cmd.Parameters[39], "Updated", typeof(System.DateTime?), m.Updated);
        var p40 = cmd.Parameters[40];
        this.BindForeignKey(p40, "UpdatedById", "Person", m.UpdatedBy, modelSet, idSet);
        BindValue(cmd.Parameters[41], "Uuid", typeof(string), m.Uuid);
        BindValue(cmd.Parameters[42], "Warn", typeof(System.DateTime?), m.Warn);
        // True when a summary object exists and null otherwise, never false. This lets a present
        // summary whose parts are all null be told apart from an absent one.
        BindValue(
            cmd.Parameters[43],
            "ChargeSummary_Defined",
            typeof(bool?),
            m.ChargeSummary is not null ? true : null
        );
    }

    /// <summary>
    /// Handles a SqliteException on the WT constraints named WT.LastStateUpdateId or
    /// WT.LastUpdateId. It resolves the local ids of the parents the incoming record references and
    /// clears those same references from any WT rows already holding them. It returns true once the
    /// clearing update has run. It returns false when the constraint name differs, the record is
    /// not a WT_DTO, or neither reference resolves to a local id.
    /// </summary>
    protected override async Task<bool> HandleConstraintViolation(
        Microsoft.Data.Sqlite.SqliteException e,
        LordaLin.Imms.Client.IClassCode record,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet,
        Func<System.Data.Common.DbCommand> dbCommandFactory,
        CancellationToken ct
    )
    {
        var constraintName = GetConstraintName(e);
        // Names are compared in table.column form; any other constraint is left to the caller.
        if (constraintName != "WT.LastStateUpdateId" && constraintName != "WT.LastUpdateId")
            return false;

        if (record is not WT_DTO model)
            return false;

        // A missing reference yields null without calling ToLocalId; the lookup table is chosen by
        // the referenced table name.
        var fkParentLocalId_LastStateUpdateId = model.LastStateUpdate != null
            ? ByTable["StateUpdateRecord"].ToLocalId(model.LastStateUpdate, modelSet, idSet)
            : (long?)null;
        var fkParentLocalId_LastUpdateId = model.LastUpdate != null
            ? ByTable["EntityUpdate"].ToLocalId(model.LastUpdate, modelSet, idSet)
            : (long?)null;

        // With neither id known the clearing update could match nothing, so the exception is
        // reported as unhandled.
        if (fkParentLocalId_LastStateUpdateId is null && fkParentLocalId_LastUpdateId is null)
            return false;

        await using var clearCmd = dbCommandFactory();
        // Each CASE nulls a column only where it equals its own parameter and otherwise keeps it.
        // A NULL parameter makes its comparison unknown, so that side neither matches nor clears.
        // For example, with @0 = 17 and @1 = NULL, every row whose LastStateUpdateId is 17 gets
        // NULL there and keeps its LastUpdateId.
        clearCmd.CommandText =
            "UPDATE WT SET \"LastStateUpdateId\" = CASE WHEN \"LastStateUpdateId\" = @0 THEN NULL ELSE \"LastStateUpdateId\" END, \"LastUpdateId\" = CASE WHEN \"LastUpdateId\" = @1 THEN NULL ELSE \"LastUpdateId\" END WHERE \"LastStateUpdateId\" = @0 OR \"LastUpdateId\" = @1";
        var p0 = clearCmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = System.Data.ParameterDirection.Input;
        p0.DbType = System.Data.DbType.Int64;
        p0.IsNullable = true;
        // ADO.NET represents SQL NULL with DBNull.Value, so an unresolved reference is sent that
        // way.
        p0.Value = fkParentLocalId_LastStateUpdateId ?? (object)System.DBNull.Value;
        clearCmd.Parameters.Add(p0);
        var p1 = clearCmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = System.Data.ParameterDirection.Input;
        p1.DbType = System.Data.DbType.Int64;
        p1.IsNullable = true;
        p1.Value = fkParentLocalId_LastUpdateId ?? (object)System.DBNull.Value;
        clearCmd.Parameters.Add(p1);
        // The affected row count is not checked; true is returned even if no row matched.
        await clearCmd.ExecuteNonQueryAsync(ct);
        return true;
    }
}

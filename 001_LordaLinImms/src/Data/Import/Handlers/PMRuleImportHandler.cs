/*
 * Turns PMRule DTOs into rows of the local PMRule table, the widest of these handlers with 31
 * columns. The insert and update commands share one list of positional parameters, @0 to @30,
 * which BindParameters fills per record by index. Scalar fields go through BindValue with their
 * column name and expected CLR type, and references go through BindForeignKey. The Schedule
 * sub-object is flattened into seven Schedule_ columns. Unlike the two link-table handlers,
 * neither command here carries an OR REPLACE clause.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class PMRuleImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Binds the handler to the PMRule table name and the PMRule_DTO type.
    /// </summary>
    internal PMRuleImportHandler() : base("PMRule", typeof(PMRule_DTO))
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Without OR REPLACE, a constraint conflict aborts the insert instead of deleting the
        // existing row.
        cmd.CommandText = "INSERT INTO PMRule (\"Id\", \"SyncId\", \"SyncStatus\", \"AssociationType\", \"CategoryId\", \"CertificationStartDate\", \"ContractId\", \"CreatePMWorkTickets\", \"Created\", \"CreatedById\", \"DefaultPriority\", \"Description\", \"InAdvance\", \"JobNumberId\", \"LastModified\", \"LastUpdateId\", \"MaxHoursPerOccurrence\", \"MaxHoursPerWT\", \"Name\", \"NextScheduledDate\", \"RequiresCertification\", \"Schedule_DaysPattern\", \"Schedule_EndDate\", \"Schedule_MaxOccurrences\", \"Schedule_MinuteOfDay\", \"Schedule_Pattern\", \"Schedule_RecurrenceType\", \"Schedule_StartDate\", \"Status\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Built the same way as the insert, so one BindParameters call fills either command.
    /// </summary>
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Id appears only in the WHERE clause and is never rewritten. The EXISTS ... EXCEPT clause
        // compares all 30 stored columns with the bound values and lets the update through only
        // when at least one differs, with NULLs counting as equal. A record whose only change is a
        // new Name still rewrites every column, and a constraint conflict aborts the update rather
        // than replacing rows.
        cmd.CommandText = "UPDATE PMRule SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssociationType\" = @3, \"CategoryId\" = @4, \"CertificationStartDate\" = @5, \"ContractId\" = @6, \"CreatePMWorkTickets\" = @7, \"Created\" = @8, \"CreatedById\" = @9, \"DefaultPriority\" = @10, \"Description\" = @11, \"InAdvance\" = @12, \"JobNumberId\" = @13, \"LastModified\" = @14, \"LastUpdateId\" = @15, \"MaxHoursPerOccurrence\" = @16, \"MaxHoursPerWT\" = @17, \"Name\" = @18, \"NextScheduledDate\" = @19, \"RequiresCertification\" = @20, \"Schedule_DaysPattern\" = @21, \"Schedule_EndDate\" = @22, \"Schedule_MaxOccurrences\" = @23, \"Schedule_MinuteOfDay\" = @24, \"Schedule_Pattern\" = @25, \"Schedule_RecurrenceType\" = @26, \"Schedule_StartDate\" = @27, \"Status\" = @28, \"Updated\" = @29, \"UpdatedById\" = @30 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssociationType\", \"CategoryId\", \"CertificationStartDate\", \"ContractId\", \"CreatePMWorkTickets\", \"Created\", \"CreatedById\", \"DefaultPriority\", \"Description\", \"InAdvance\", \"JobNumberId\", \"LastModified\", \"LastUpdateId\", \"MaxHoursPerOccurrence\", \"MaxHoursPerWT\", \"Name\", \"NextScheduledDate\", \"RequiresCertification\", \"Schedule_DaysPattern\", \"Schedule_EndDate\", \"Schedule_MaxOccurrences\", \"Schedule_MinuteOfDay\", \"Schedule_Pattern\", \"Schedule_RecurrenceType\", \"Schedule_StartDate\", \"Status\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        // @0 carries the local Id, is the only parameter the update uses in its WHERE clause, and
        // may not be null.
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = System.Data.ParameterDirection.Input;
        p0.DbType = System.Data.DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add(p0);
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = System.Data.ParameterDirection.Input;
        p1.DbType = System.Data.DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add(p1);
        // @1 SyncId may be null but @2 SyncStatus may not, the same layout the other import
        // handlers use for their first three parameters.
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = System.Data.ParameterDirection.Input;
        p2.DbType = System.Data.DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add(p2);
        // @3, @10, @11, @18, @21, @26 and @28 get no DbType here. They are the enum and string
        // columns, whose type is left to the value bound into them.
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = System.Data.ParameterDirection.Input;
        p3.IsNullable = true;
        cmd.Parameters.Add(p3);
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = System.Data.ParameterDirection.Input;
        p4.DbType = System.Data.DbType.Int64;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);
        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = System.Data.ParameterDirection.Input;
        // The date columns @5, @8, @14, @19, @22, @27 and @29 are all typed DateTime and may be
        // null.
        p5.DbType = System.Data.DbType.DateTime;
        p5.IsNullable = true;
        cmd.Parameters.Add(p5);
        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = System.Data.ParameterDirection.Input;
        p6.DbType = System.Data.DbType.Int64;
        p6.IsNullable = true;
        cmd.Parameters.Add(p6);
        // @7 and @20 are non-nullable Boolean, matching the plain bool fields bound to them.
        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = System.Data.ParameterDirection.Input;
        p7.DbType = System.Data.DbType.Boolean;
        p7.IsNullable = false;
        cmd.Parameters.Add(p7);
        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8";
        p8.Direction = System.Data.ParameterDirection.Input;
        p8.DbType = System.Data.DbType.DateTime;
        p8.IsNullable = true;
        cmd.Parameters.Add(p8);
        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9";
        p9.Direction = System.Data.ParameterDirection.Input;
        p9.DbType = System.Data.DbType.Int64;
        p9.IsNullable = true;
        cmd.Parameters.Add(p9);
        var p10 = cmd.CreateParameter();
        p10.ParameterName = "@10";
        p10.Direction = System.Data.ParameterDirection.Input;
        p10.IsNullable = true;
        cmd.Parameters.Add(p10);
        var p11 = cmd.CreateParameter();
        p11.ParameterName = "@11";
        p11.Direction = System.Data.ParameterDirection.Input;
        p11.IsNullable = true;
        cmd.Parameters.Add(p11);
        // @12, @16 and @17 are non-nullable Int32 because InAdvance, MaxHoursPerOccurrence and
        // MaxHoursPerWT are bound as plain int.
        var p12 = cmd.CreateParameter();
        p12.ParameterName = "@12";
        p12.Direction = System.Data.ParameterDirection.Input;
        p12.DbType = System.Data.DbType.Int32;
        p12.IsNullable = false;
        cmd.Parameters.Add(p12);
        var p13 = cmd.CreateParameter();
        p13.ParameterName = "@13";
        p13.Direction = System.Data.ParameterDirection.Input;
        p13.DbType = System.Data.DbType.Int64;
        p13.IsNullable = true;
        cmd.Parameters.Add(p13);
        var p14 = cmd.CreateParameter();
        p14.ParameterName = "@14";
        p14.Direction = System.Data.ParameterDirection.Input;
        p14.DbType = System.Data.DbType.DateTime;
        p14.IsNullable = true;
        cmd.Parameters.Add(p14);
        var p15 = cmd.CreateParameter();
        p15.ParameterName = "@15";
        p15.Direction = System.Data.ParameterDirection.Input;
        p15.DbType = System.Data.DbType.Int64;
        p15.IsNullable = true;
        cmd.Parameters.Add(p15);
        var p16 = cmd.CreateParameter();
        p16.ParameterName = "@16";
        p16.Direction = System.Data.ParameterDirection.Input;
        p16.DbType = System.Data.DbType.Int32;
        p16.IsNullable = false;
        cmd.Parameters.Add(p16);
        var p17 = cmd.CreateParameter();
        p17.ParameterName = "@17";
        p17.Direction = System.Data.ParameterDirection.Input;
        p17.DbType = System.Data.DbType.Int32;
        p17.IsNullable = false;
        cmd.Parameters.Add(p17);
        var p18 = cmd.CreateParameter();
        p18.ParameterName = "@18";
        p18.Direction = System.Data.ParameterDirection.Input;
        p18.IsNullable = true;
        cmd.Parameters.Add(p18);
        var p19 = cmd.CreateParameter();
        p19.ParameterName = "@19";
        p19.Direction = System.Data.ParameterDirection.Input;
        p19.DbType = System.Data.DbType.DateTime;
        p19.IsNullable = true;
        cmd.Parameters.Add(p19);
        var p20 = cmd.CreateParameter();
        p20.ParameterName = "@20";
        p20.Direction = System.Data.ParameterDirection.Input;
        p20.DbType = System.Data.DbType.Boolean;
        p20.IsNullable = false;
        cmd.Parameters.Add(p20);
        var p21 = cmd.CreateParameter();
        p21.ParameterName = "@21";
        p21.Direction = System.Data.ParameterDirection.Input;
        p21.IsNullable = true;
        cmd.Parameters.Add(p21);
        var p22 = cmd.CreateParameter();
        p22.ParameterName = "@22";
        p22.Direction = System.Data.ParameterDirection.Input;
        p22.DbType = System.Data.DbType.DateTime;
        p22.IsNullable = true;
        cmd.Parameters.Add(p22);
        // Both Schedule integers are nullable, unlike the other Int32 columns, because a missing
        // Schedule yields null for every Schedule_ value.
        var p23 = cmd.CreateParameter();
        p23.ParameterName = "@23";
        p23.Direction = System.Data.ParameterDirection.Input;
        p23.DbType = System.Data.DbType.Int32;
        p23.IsNullable = true;
        cmd.Parameters.Add(p23);
        var p24 = cmd.CreateParameter();
        p24.ParameterName = "@24";
        p24.Direction = System.Data.ParameterDirection.Input;
        p24.DbType = System.Data.DbType.Int32;
        p24.IsNullable = true;
        cmd.Parameters.Add(p24);
        // Schedule_Pattern is typed Binary and receives a byte array.
        var p25 = cmd.CreateParameter();
        p25.ParameterName = "@25";
        p25.Direction = System.Data.ParameterDirection.Input;
        p25.DbType = System.Data.DbType.Binary;
        p25.IsNullable = true;
        cmd.Parameters.Add(p25);
        var p26 = cmd.CreateParameter();
        p26.ParameterName = "@26";
        p26.Direction = System.Data.ParameterDirection.Input;
        p26.IsNullable = true;
        cmd.Parameters.Add(p26);
        var p27 = cmd.CreateParameter();
        p27.ParameterName = "@27";
        p27.Direction = System.Data.ParameterDirection.Input;
        p27.DbType = System.Data.DbType.DateTime;
        p27.IsNullable = true;
        cmd.Parameters.Add(p27);
        var p28 = cmd.CreateParameter();
        p28.ParameterName = "@28";
        p28.Direction = System.Data.ParameterDirection.Input;
        p28.IsNullable = true;
        cmd.Parameters.Add(p28);
        var p29 = cmd.CreateParameter();
        p29.ParameterName = "@29";
        p29.Direction = System.Data.ParameterDirection.Input;
        p29.DbType = System.Data.DbType.DateTime;
        p29.IsNullable = true;
        cmd.Parameters.Add(p29);
        var p30 = cmd.CreateParameter();
        p30.ParameterName = "@30";
        p30.Direction = System.Data.ParameterDirection.Input;
        p30.DbType = System.Data.DbType.Int64;
        p30.IsNullable = true;
        cmd.Parameters.Add(p30);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var rec = model as PMRule_DTO;
        // A model that is not a PMRule_DTO leaves the method with no parameter bound.
        if (rec == null)
            return;

        // The local row id goes to @0 and the DTO's Id to SyncId, so the two ids stay separate.
        BindId(cmd.Parameters[0], id);
        BindSyncId(cmd.Parameters[1], rec.Id);
        // SyncStatus is derived from the whole record rather than from a single field.
        BindSyncStatus(cmd.Parameters[2], rec);
        BindValue(cmd.Parameters[3], "AssociationType", typeof(PMRuleAssociationType?), rec.AssociationType);
        // Each foreign key passes its column name, the referenced table's name and the related
        // object for the base class to resolve against the model set and the id maps. Category
        // points at EntityCategory, LastUpdate at EntityUpdate, and both CreatedBy and UpdatedBy
        // at Person.
        BindForeignKey(cmd.Parameters[4], "CategoryId", "EntityCategory", rec.Category, modelSet, idSet);
        BindValue(cmd.Parameters[5], "CertificationStartDate", typeof(DateTime?), rec.CertificationStartDate);
        BindForeignKey(cmd.Parameters[6], "ContractId", "Contract", rec.Contract, modelSet, idSet);
        // The typeof argument gives the CLR type BindValue should expect for the column, nullable
        // where the DTO field may be null: bool here, but DateTime? for Created.
        BindValue(cmd.Parameters[7], "CreatePMWorkTickets", typeof(bool), rec.CreatePMWorkTickets);
        BindValue(cmd.Parameters[8], "Created", typeof(DateTime?), rec.Created);
        BindForeignKey(cmd.Parameters[9], "CreatedById", "Person", rec.CreatedBy, modelSet, idSet);
        BindValue(cmd.Parameters[10], "DefaultPriority", typeof(PriorityEnum?), rec.DefaultPriority);
        BindValue(cmd.Parameters[11], "Description", typeof(string), rec.Description);
        BindValue(cmd.Parameters[12], "InAdvance", typeof(int), rec.InAdvance);
        BindForeignKey(cmd.Parameters[13], "JobNumberId", "JobNumber", rec.JobNumber, modelSet, idSet);
        BindValue(cmd.Parameters[14], "LastModified", typeof(DateTime?), rec.LastModified);
        BindForeignKey(cmd.Parameters[15], "LastUpdateId", "EntityUpdate", rec.LastUpdate, modelSet, idSet);
        BindValue(cmd.Parameters[16], "MaxHoursPerOccurrence", typeof(int), rec.MaxHoursPerOccurrence);
        BindValue(cmd.Parameters[17], "MaxHoursPerWT", typeof(int), rec.MaxHoursPerWT);
        BindValue(cmd.Parameters[18], "Name", typeof(string), rec.Name);
        BindValue(cmd.Parameters[19], "NextScheduledDate", typeof(DateTime?), rec.NextScheduledDate);
        BindValue(cmd.Parameters[20], "RequiresCertification", typeof(bool), rec.RequiresCertification);
        // Each Schedule_ column reads one member of rec.Schedule through ?., so a record with no
        // Schedule binds null to all seven, which is why those parameters are nullable.
        BindValue(cmd.Parameters[21], "Schedule_DaysPattern", typeof(string), rec.Schedule?.DaysPattern);
        BindValue(cmd.Parameters[22], "Schedule_EndDate", typeof(DateTime?), rec.Schedule?.EndDate);
        BindValue(cmd.Parameters[23], "Schedule_MaxOccurrences", typeof(int?), rec.Schedule?.MaxOccurrences);
        BindValue(cmd.Parameters[24], "Schedule_MinuteOfDay", typeof(int?), rec.Schedule?.MinuteOfDay);
        // Pattern is passed as byte[] to match the Binary parameter @25.
        BindValue(cmd.Parameters[25], "Schedule_Pattern", typeof(byte[]), rec.Schedule?.Pattern);
        BindValue(cmd.Parameters[26], "Schedule_RecurrenceType", typeof(RecurrenceType?), rec.Schedule?.RecurrenceType);
        BindValue(cmd.Parameters[27], "Schedule_StartDate", typeof(DateTime?), rec.Schedule?.StartDate);
        // Status is bound as a nullable PMRuleStatus enum into @28, which has no DbType set.
        BindValue(cmd.Parameters[28], "Status", typeof(PMRuleStatus?), rec.Status);
        BindValue(cmd.Parameters[29], "Updated", typeof(DateTime?), rec.Updated);
        // UpdatedById resolves through the same Person table as CreatedById at @9, so both columns
        // can point at one person row.
        BindForeignKey(cmd.Parameters[30], "UpdatedById", "Person", rec.UpdatedBy, modelSet, idSet);
    }
}

/*
 * Writes Priority rows into a SQLite table during import. The constructor registers the table name
 * and Priority_DTO with the base SyncIdImportHandler. Both the insert and the update command use
 * one shared list of 44 parameters, @0 through @43, and each parameter's index equals the number
 * in its name. BindParameters copies one DTO into that list by index: the caller's id goes to Id,
 * the DTO's Id goes to SyncId, and the Contract reference goes through BindForeignKey. Any other
 * field passes through BindValue with its declared CLR type. The column order in both SQL texts,
 * the Add order and the bind indexes must all stay in step.
 */
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.Json;

using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
internal sealed class PriorityImportHandler : SyncIdImportHandler
{
    #region Constructor

    /// <summary>
    /// The DTO type given to the base is the type BindParameters casts each model to before
    /// binding.
    /// </summary>
    internal PriorityImportHandler() :
    base("Priority", typeof(Priority_DTO))
    {
    }

    #endregion

    #region Methods

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // The 44 columns listed here match VALUES @0 to @43 one for one, so the Nth column takes
        // @N-1. Adding a column means extending this list, the update text,
        // CreateCommandParameters and BindParameters at the same position. OR REPLACE makes SQLite
        // delete an existing row with the same key and insert this one, rather than raise a
        // conflict.
        cmd.CommandText = "INSERT OR REPLACE INTO Priority "     + 
                          "(\"Id\", "                            + 
                          "\"SyncId\", "                         + 
                          "\"SyncStatus\", "                     + 
                          "\"AcknowledgeRealThreshold\", "       + 
                          "\"AcknowledgeRealWarning\", "         + 
                          "\"AcknowledgeWorkThreshold\", "       + 
                          "\"AcknowledgeWorkWarning\", "         + 
                          "\"Color\", "                          + 
                          "\"ContractId\", "                     + 
                          "\"Description\", "                    + 
                          "\"Disabled\", "                       + 
                          "\"InitialResponseRealThreshold\", "   + 
                          "\"InitialResponseRealWarning\", "     + 
                          "\"InitialResponseWorkThreshold\", "   + 
                          "\"InitialResponseWorkWarning\", "     + 
                          "\"Metric5RealThreshold\", "           + 
                          "\"Metric5RealWarning\", "             + 
                          "\"Metric5WorkThreshold\", "           + 
                          "\"Metric5WorkWarning\", "             + 
                          "\"Metric6RealThreshold\", "           + 
                          "\"Metric6RealWarning\", "             + 
                          "\"Metric6WorkThreshold\", "           + 
                          "\"Metric6WorkWarning\", "             + 
                          "\"Metric7RealThreshold\", "           + 
                          "\"Metric7RealWarning\", "             + 
                          "\"Metric7WorkThreshold\", "           + 
                          "\"Metric7WorkWarning\", "             + 
                          "\"Metric8RealThreshold\", "           + 
                          "\"Metric8RealWarning\", "             + 
                          "\"Metric8WorkThreshold\", "           + 
                          "\"Metric8WorkWarning\", "             + 
                          "\"Multiplier\", "                     + 
                          "\"Name\", "                           + 
                          "\"OnSiteRealThreshold\", "            + 
                          "\"OnSiteRealWarning\", "              + 
                          "\"OnSiteWorkThreshold\", "            + 
                          "\"OnSiteWorkWarning\", "              + 
                          "\"PriorityEnum\", "                   + 
                          "\"PriorityNum\", "                    + 
                          "\"ResolutionRealThreshold\", "        + 
                          "\"ResolutionRealWarning\", "          + 
                          "\"ResolutionWorkThreshold\", "        + 
                          "\"ResolutionWorkWarning\", "          + 
                          "\"LastModified\") "                   + 
                          "VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43)";
        
        // The parameters are created only after the text is set. Both commands share the same
        // builder, which keeps their names and indexes identical.
        CreateCommandParameters(cmd);
        
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // SET covers every column except Id, in the same order as the insert. The correlated
        // EXISTS compares the row's 43 stored values with @1 to @43 through EXCEPT, so the row is
        // written only when at least one value differs. EXCEPT treats NULLs as equal. For example,
        // a stored NULL Description and a NULL @9 count as unchanged, so a fully identical DTO
        // affects no row. LastModified is part of the comparison, so a changed timestamp alone is
        // enough to trigger the write. @0 only selects the row.
        cmd.CommandText = "UPDATE OR REPLACE Priority SET "                     + 
                          "\"SyncId\" = @1, "                                   + 
                          "\"SyncStatus\" = @2, "                               + 
                          "\"AcknowledgeRealThreshold\" = @3, "                 + 
                          "\"AcknowledgeRealWarning\" = @4, "                   + 
                          "\"AcknowledgeWorkThreshold\" = @5, "                 + 
                          "\"AcknowledgeWorkWarning\" = @6, "                   + 
                          "\"Color\" = @7, "                                    + 
                          "\"ContractId\" = @8, "                               + 
                          "\"Description\" = @9, "                             + 
                          "\"Disabled\" = @10, "                                 + 
                          "\"InitialResponseRealThreshold\" = @11, "            + 
                          "\"InitialResponseRealWarning\" = @12, "              + 
                          "\"InitialResponseWorkThreshold\" = @13, "            + 
                          "\"InitialResponseWorkWarning\" = @14, "              + 
                          "\"Metric5RealThreshold\" = @15, "                    + 
                          "\"Metric5RealWarning\" = @16, "                      + 
                          "\"Metric5WorkThreshold\" = @17, "                    + 
                          "\"Metric5WorkWarning\" = @18, "                      + 
                          "\"Metric6RealThreshold\" = @19, "                    + 
                          "\"Metric6RealWarning\" = @20, "                      + 
                          "\"Metric6WorkThreshold\" = @21, "                    + 
                          "\"Metric6WorkWarning\" = @22, "                      + 
                          "\"Metric7RealThreshold\" = @23, "                    + 
                          "\"Metric7RealWarning\" = @24, "                      + 
                          "\"Metric7WorkThreshold\" = @25, "                    + 
                          "\"Metric7WorkWarning\" = @26, "                      + 
                          "\"Metric8RealThreshold\" = @27, "                    + 
                          "\"Metric8RealWarning\" = @28, "                      + 
                          "\"Metric8WorkThreshold\" = @29, "                    + 
                          "\"Metric8WorkWarning\" = @30, "                      + 
                          "\"Multiplier\" = @31, "                              + 
                          "\"Name\" = @32, "                                    + 
                          "\"OnSiteRealThreshold\" = @33, "                     + 
                          "\"OnSiteRealWarning\" = @34, "                       + 
                          "\"OnSiteWorkThreshold\" = @35, "                     + 
                          "\"OnSiteWorkWarning\" = @36, "                       + 
                          "\"PriorityEnum\" = @37, "                            + 
                          "\"PriorityNum\" = @38, "                             + 
                          "\"ResolutionRealThreshold\" = @39, "                 + 
                          "\"ResolutionRealWarning\" = @40, "                   + 
                          "\"ResolutionWorkThreshold\" = @41, "                 + 
                          "\"ResolutionWorkWarning\" = @42, "                   + 
                          "\"LastModified\" = @43 "                             +                           
                          "WHERE Id = @0 AND EXISTS (SELECT " + 
                          "\"SyncId\", " +
                          "\"SyncStatus\", " +
                          "\"AcknowledgeRealThreshold\", " +
                          "\"AcknowledgeRealWarning\", " +
                          "\"AcknowledgeWorkThreshold\", " +
                          "\"AcknowledgeWorkWarning\", " +
                          "\"Color\", " +
                          "\"ContractId\", " +
                          "\"Description\", " +
                          "\"Disabled\", " +
                          "\"InitialResponseRealThreshold\", " +
                          "\"InitialResponseRealWarning\", " +
                          "\"InitialResponseWorkThreshold\", " +
                          "\"InitialResponseWorkWarning\", " +
                          "\"Metric5RealThreshold\", " +
                          "\"Metric5RealWarning\", " +
                          "\"Metric5WorkThreshold\", " +
                          "\"Metric5WorkWarning\", " +
                          "\"Metric6RealThreshold\", " +
                          "\"Metric6RealWarning\", " +
                          "\"Metric6WorkThreshold\", " +
                          "\"Metric6WorkWarning\", " +
                          "\"Metric7RealThreshold\", " +
                          "\"Metric7RealWarning\", " +
                          "\"Metric7WorkThreshold\", " +
                          "\"Metric7WorkWarning\", " +
                          "\"Metric8RealThreshold\", " +
                          "\"Metric8RealWarning\", " +
                          "\"Metric8WorkThreshold\", " +
                          "\"Metric8WorkWarning\", " +
                          "\"Multiplier\", " +
                          "\"Name\", " +
                          "\"OnSiteRealThreshold\", " +
                          "\"OnSiteRealWarning\", " +
                          "\"OnSiteWorkThreshold\", " +
                          "\"OnSiteWorkWarning\", " +
                          "\"PriorityEnum\", " +
                          "\"PriorityNum\", " +
                          "\"ResolutionRealThreshold\", " +
                          "\"ResolutionRealWarning\", " +
                          "\"ResolutionWorkThreshold\", " +
                          "\"ResolutionWorkWarning\", " +
                          "\"LastModified\" " +
                          "EXCEPT " +
                          "SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43)";

        // Both command texts are set before the shared parameter builder runs, and every
        // placeholder from @0 to @43 appears in them.
        CreateCommandParameters(cmd);
        
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        // @0 is the row key. It is marked non-nullable because BindId always supplies the caller's
        // long id.
        DbParameter idParam = cmd.CreateParameter();

        idParam.ParameterName = "@0";
        idParam.Direction     = ParameterDirection.Input;
        idParam.DbType        = DbType.Int64;
        idParam.IsNullable    = false;

        cmd.Parameters.Add(idParam);
        
        // @1 holds the DTO's own Id and is stored in the SyncId column, separate from the local
        // key in @0.
        DbParameter syncIdParam = cmd.CreateParameter();

        syncIdParam.ParameterName = "@1";
        syncIdParam.Direction     = ParameterDirection.Input;
        syncIdParam.DbType        = DbType.Int64;
        syncIdParam.IsNullable    = true;

        cmd.Parameters.Add(syncIdParam);
        
        // @2 is SyncStatus, a non-nullable Int32 filled by BindSyncStatus from the whole DTO.
        DbParameter syncStatusParam = cmd.CreateParameter();

        syncStatusParam.ParameterName = "@2";
        syncStatusParam.Direction     = ParameterDirection.Input;
        syncStatusParam.DbType        = DbType.Int32;
        syncStatusParam.IsNullable    = false;

        cmd.Parameters.Add(syncStatusParam);
        
        // @3 to @6 are the four Acknowledge columns in list order: real threshold, real warning,
        // work threshold, work warning. Each is a nullable Int32, matching the int? type passed to
        // BindValue.
        DbParameter art1Param = cmd.CreateParameter();

        art1Param.ParameterName = "@3";
        art1Param.Direction     = ParameterDirection.Input;
        art1Param.DbType        = DbType.Int32;
        art1Param.IsNullable    = true;

        cmd.Parameters.Add(art1Param);
        
        DbParameter art2Param = cmd.CreateParameter();

        art2Param.ParameterName = "@4";
        art2Param.Direction     = ParameterDirection.Input;
        art2Param.DbType        = DbType.Int32;
        art2Param.IsNullable    = true;

        cmd.Parameters.Add(art2Param);
        
        DbParameter awt1Param = cmd.CreateParameter();

        awt1Param.ParameterName = "@5";
        awt1Param.Direction     = ParameterDirection.Input;
        awt1Param.DbType        = DbType.Int32;
        awt1Param.IsNullable    = true;

        cmd.Parameters.Add(awt1Param);
        
        DbParameter awt2Param = cmd.CreateParameter();

        awt2Param.ParameterName = "@6";
        awt2Param.Direction     = ParameterDirection.Input;
        awt2Param.DbType        = DbType.Int32;
        awt2Param.IsNullable    = true;

        cmd.Parameters.Add(awt2Param);
        
        // @7 Color is a non-nullable Int32, in line with the plain int type used when binding it.
        DbParameter colorParam = cmd.CreateParameter();

        colorParam.ParameterName = "@7";
        colorParam.Direction     = ParameterDirection.Input;
        colorParam.DbType        = DbType.Int32;
        colorParam.IsNullable    = false;

        cmd.Parameters.Add(colorParam);
        
        // @8 ContractId is a nullable Int64 that BindForeignKey fills, not a value copied straight
        // from the DTO.
        DbParameter contractIdParam = cmd.CreateParameter();

        contractIdParam.ParameterName = "@8";
        contractIdParam.Direction     = ParameterDirection.Input;
        contractIdParam.DbType        = DbType.Int64;
        contractIdParam.IsNullable    = true;

        cmd.Parameters.Add(contractIdParam);
        
        // Description gets no DbType, so the provider decides its type. The same holds for Name at
        // @32 and PriorityEnum at @37.
        DbParameter descriptionParam = cmd.CreateParameter();

        descriptionParam.ParameterName = "@9";
        descriptionParam.Direction     = ParameterDirection.Input;
        descriptionParam.IsNullable    = true;

        cmd.Parameters.Add(descriptionParam);
        
        // @10 Disabled is the only Boolean parameter and is marked non-nullable, matching the bool
        // passed to BindValue.
        DbParameter disabledParam = cmd.CreateParameter();

        disabledParam.ParameterName = "@10";
        disabledParam.Direction     = ParameterDirection.Input;
        disabledParam.DbType        = DbType.Boolean;
        disabledParam.IsNullable    = false;

        cmd.Parameters.Add(disabledParam);
        
        // @11 to @14 follow the same four-way pattern for the InitialResponse columns, all
        // nullable Int32.
        DbParameter irt1Param = cmd.CreateParameter();

        irt1Param.ParameterName = "@11";
        irt1Param.Direction     = ParameterDirection.Input;
        irt1Param.DbType        = DbType.Int32;
        irt1Param.IsNullable    = true;

        cmd.Parameters.Add(irt1Param);
        
        DbParameter irt2Param = cmd.CreateParameter();

        irt2Param.ParameterName = "@12";
        irt2Param.Direction     = ParameterDirection.Input;
        irt2Param.DbType        = DbType.Int32;
        irt2Param.IsNullable    = true;

        cmd.Parameters.Add(irt2Param);
        
        DbParameter iwt1Param = cmd.CreateParameter();

        iwt1Param.ParameterName = "@13";
        iwt1Param.Direction     = ParameterDirection.Input;
        iwt1Param.DbType        = DbType.Int32;
        iwt1Param.IsNullable    = true;

        cmd.Parameters.Add(iwt1Param);
        
        DbParameter iwt2Param = cmd.CreateParameter();

        iwt2Param.ParameterName = "@14";
        iwt2Param.Direction     = ParameterDirection.Input;
        iwt2Param.DbType        = DbType.Int32;
        iwt2Param.IsNullable    = true;

        cmd.Parameters.Add(iwt2Param);
        
        // @15 to @30 cover Metric5 through Metric8, four parameters each, in the same real
        // threshold, real warning, work threshold, work warning order. The local names here do not
        // follow that grouping, so check ParameterName against the column list when editing.
        DbParameter metric5Param = cmd.CreateParameter();

        metric5Param.ParameterName = "@15";
        metric5Param.Direction     = ParameterDirection.Input;
        metric5Param.DbType        = DbType.Int32;
        metric5Param.IsNullable    = true;

        cmd.Parameters.Add(metric5Param);
        
        DbParameter metric6Param = cmd.CreateParameter();

        metric6Param.ParameterName = "@16";
        metric6Param.Direction     = ParameterDirection.Input;
        metric6Param.DbType        = DbType.Int32;
        metric6Param.IsNullable    = true;

        cmd.Parameters.Add(metric6Param);
        
        DbParameter metric7Param = cmd.CreateParameter();

        metric7Param.ParameterName = "@17";
        metric7Param.Direction     = ParameterDirection.Input;
        metric7Param.DbType        = DbType.Int32;
        metric7Param.IsNullable    = true;

        cmd.Parameters.Add(metric7Param);
        
        DbParameter metric8Param = cmd.CreateParameter();

        metric8Param.ParameterName = "@18";
        metric8Param.Direction     = ParameterDirection.Input;
        metric8Param.DbType        = DbType.Int32;
        metric8Param.IsNullable    = true;

        cmd.Parameters.Add(metric8Param);
        
        // @19 is Metric6RealThreshold despite its local name; the numbering continues unbroken
        // through @22.
        DbParameter metric12Param = cmd.CreateParameter();

        metric12Param.ParameterName = "@19";
        metric12Param.Direction     = ParameterDirection.Input;
        metric12Param.DbType        = DbType.Int32;
        metric12Param.IsNullable    = true;

        cmd.Parameters.Add(metric12Param);
        
        DbParameter metric22Param = cmd.CreateParameter();

        metric22Param.ParameterName = "@20";
        metric22Param.Direction     = ParameterDirection.Input;
        metric22Param.DbType        = DbType.Int32;
        metric22Param.IsNullable    = true;

        cmd.Parameters.Add(metric22Param);
        
        DbParameter metric32Param = cmd.CreateParameter();

        metric32Param.ParameterName = "@21";
        metric32Param.Direction     = ParameterDirection.Input;
        metric32Param.DbType        = DbType.Int32;
        metric32Param.IsNullable    = true;

        cmd.Parameters.Add(metric32Param);
        
        DbParameter metric42Param = cmd.CreateParameter();

        metric42Param.ParameterName = "@22";
        metric42Param.Direction     = ParameterDirection.Input;
        metric42Param.DbType        = DbType.Int32;
        metric42Param.IsNullable    = true;

        cmd.Parameters.Add(metric42Param);
        
        // @23 to @26 are the four Metric7 columns.
        DbParameter metric52Param = cmd.CreateParameter();

        metric52Param.ParameterName = "@23";
        metric52Param.Direction     = ParameterDirection.Input;
        metric52Param.DbType        = DbType.Int32;
        metric52Param.IsNullable    = true;

        cmd.Parameters.Add(metric52Param);
        
        DbParameter metric62Param = cmd.CreateParameter();

        metric62Param.ParameterName = "@24";
        metric62Param.Direction     = ParameterDirection.Input;
        metric62Param.DbType        = DbType.Int32;
        metric62Param.IsNullable    = true;

        cmd.Parameters.Add(metric62Param);
        
        DbParameter metric72Param = cmd.CreateParameter();

        metric72Param.ParameterName = "@25";
        metric72Param.Direction     = ParameterDirection.Input;
        metric72Param.DbType        = DbType.Int32;
        metric72Param.IsNullable    = true;

        cmd.Parameters.Add(metric72Param);
        
        DbParameter metric82Param = cmd.CreateParameter();

        metric82Param.ParameterName = "@26";
        metric82Param.Direction     = ParameterDirection.Input;
        metric82Param.DbType        = DbType.Int32;
        metric82Param.IsNullable    = true;

        cmd.Parameters.Add(metric82Param);
        
        // @27 to @30 are the four Metric8 columns, ending the metric block just before Multiplier.
        DbParameter metric13Param = cmd.CreateParameter();

        metric13Param.ParameterName = "@27";
        metric13Param.Direction     = ParameterDirection.Input;
        metric13Param.DbType        = DbType.Int32;
        metric13Param.IsNullable    = true;

        cmd.Parameters.Add(metric13Param);
        
        DbParameter metric23Param = cmd.CreateParameter();

        metric23Param.ParameterName = "@28";
        metric23Param.Direction     = ParameterDirection.Input;
        metric23Param.DbType        = DbType.Int32;
        metric23Param.IsNullable    = true;

        cmd.Parameters.Add(metric23Param);
        
        DbParameter metric33Param = cmd.CreateParameter();

        metric33Param.ParameterName = "@29";
        metric33Param.Direction     = ParameterDirection.Input;
        metric33Param.DbType        = DbType.Int32;
        metric33Param.IsNullable    = true;

        cmd.Parameters.Add(metric33Param);
        
        DbParameter metric43Param = cmd.CreateParameter();

        metric43Param.ParameterName = "@30";
        metric43Param.Direction     = ParameterDirection.Input;
        metric43Param.DbType        = DbType.Int32;
        metric43Param.IsNullable    = true;

        cmd.Parameters.Add(metric43Param);
        
        // @31 Multiplier is a nullable Int32 and is bound from an int? value.
        DbParameter multiplierParam = cmd.CreateParameter();

        multiplierParam.ParameterName = "@31";
        multiplierParam.Direction     = ParameterDirection.Input;
        multiplierParam.DbType        = DbType.Int32;
        multiplierParam.IsNullable    = true;

        cmd.Parameters.Add(multiplierParam);
        
        // @32 Name has no DbType, so the bound string value decides how the provider sends it.
        DbParameter nameParam = cmd.CreateParameter();

        nameParam.ParameterName = "@32";
        nameParam.Direction     = ParameterDirection.Input;
        nameParam.IsNullable    = true;

        cmd.Parameters.Add(nameParam);
        
        // @33 to @36 are the OnSite real and work thresholds and warnings, in the same four-way
        // order as the other timing groups.
        DbParameter onsite1Param = cmd.CreateParameter();

        onsite1Param.ParameterName = "@33";
        onsite1Param.Direction     = ParameterDirection.Input;
        onsite1Param.DbType        = DbType.Int32;
        onsite1Param.IsNullable    = true;

        cmd.Parameters.Add(onsite1Param);
        
        DbParameter onsite2Param = cmd.CreateParameter();

        onsite2Param.ParameterName = "@34";
        onsite2Param.Direction     = ParameterDirection.Input;
        onsite2Param.DbType        = DbType.Int32;
        onsite2Param.IsNullable    = true;

        cmd.Parameters.Add(onsite2Param);
        
        DbParameter onsiteWT1Param = cmd.CreateParameter();

        onsiteWT1Param.ParameterName = "@35";
        onsiteWT1Param.Direction     = ParameterDirection.Input;
        onsiteWT1Param.DbType        = DbType.Int32;
        onsiteWT1Param.IsNullable    = true;

        cmd.Parameters.Add(onsiteWT1Param);
        
        DbParameter onsiteWT2Param = cmd.CreateParameter();

        onsiteWT2Param.ParameterName = "@36";
        onsiteWT2Param.Direction     = ParameterDirection.Input;
        onsiteWT2Param.DbType        = DbType.Int32;
        onsiteWT2Param.IsNullable    = true;

        cmd.Parameters.Add(onsiteWT2Param);
        
        // @37 carries the PriorityEnum column. With no DbType set, the nullable enum value passed
        // by BindValue determines the type the provider uses.
        DbParameter priorityCodeParam = cmd.CreateParameter();

        priorityCodeParam.ParameterName = "@37";
        priorityCodeParam.Direction     = ParameterDirection.Input;
        priorityCodeParam.IsNullable    = true;

        cmd.Parameters.Add(priorityCodeParam);
        
        // @38 PriorityNum is non-nullable, in line with the plain int used when binding it.
        DbParameter priorityNumParam = cmd.CreateParameter();

        priorityNumParam.ParameterName = "@38";
        priorityNumParam.Direction     = ParameterDirection.Input;
        priorityNumParam.DbType        = DbType.Int32;
        priorityNumParam.IsNullable    = false;

        cmd.Parameters.Add(priorityNumParam);
        
        // @39 to @42 are the four Resolution columns, the last of the timing groups.
        DbParameter resolutionRT1Param = cmd.CreateParameter();

        resolutionRT1Param.ParameterName = "@39";
        resolutionRT1Param.Direction     = ParameterDirection.Input;
        resolutionRT1Param.DbType        = DbType.Int32;
        resolutionRT1Param.IsNullable    = true;

        cmd.Parameters.Add(resolutionRT1Param);
        
        DbParameter resolutionRT2Param = cmd.CreateParameter();

        resolutionRT2Param.ParameterName = "@40";
        resolutionRT2Param.Direction     = ParameterDirection.Input;
        resolutionRT2Param.DbType        = DbType.Int32;
        resolutionRT2Param.IsNullable    = true;

        cmd.Parameters.Add(resolutionRT2Param);
        
        DbParameter resolutionWT1Param = cmd.CreateParameter();

        resolutionWT1Param.ParameterName = "@41";
        resolutionWT1Param.Direction     = ParameterDirection.Input;
        resolutionWT1Param.DbType        = DbType.Int32;
        resolutionWT1Param.IsNullable    = true;

        cmd.Parameters.Add(resolutionWT1Param);
        
        DbParameter resolutionWT2Param = cmd.CreateParameter();

        resolutionWT2Param.ParameterName = "@42";
        resolutionWT2Param.Direction     = ParameterDirection.Input;
        resolutionWT2Param.DbType        = DbType.Int32;
        resolutionWT2Param.IsNullable    = true;

        cmd.Parameters.Add(resolutionWT2Param);
        
        // @43 is the LastModified column, a nullable DateTime. It is the final placeholder in both
        // SQL texts.
        DbParameter timestampParam = cmd.CreateParameter();

        timestampParam.ParameterName = "@43";
        timestampParam.Direction     = ParameterDirection.Input;
        timestampParam.DbType        = DbType.DateTime;
        timestampParam.IsNullable    = true;

        cmd.Parameters.Add(timestampParam);
                   
    }

    /// <summary>
    /// Fills the shared parameter list from one DTO. Since both commands use the same names and
    /// order, the same binding serves insert and update alike.
    /// </summary>
    protected override void BindParameters(DbCommand cmd,
                                           long      id,
                                           IClassCode  model,
                                           IDataModelMapSet modelSet,
                                           IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var dto = model as Priority_DTO;

        // Any model that is not a Priority_DTO returns before binding, so the parameters keep
        // their previous values.
        if (dto == null) return;

        // The caller's id, not the DTO's Id, becomes the local key in @0.
        BindId(cmd.Parameters[0], id);

        // The DTO's Id is written to the SyncId column through @1.
        BindSyncId(cmd.Parameters[1], dto.Id);

        BindSyncStatus(cmd.Parameters[2], dto);
                
        // Each BindValue call passes the column name and the declared CLR type with the value.
        // Here it is int? for a nullable Int32 parameter.
        BindValue(cmd.Parameters[3],
                  "AcknowledgeRealThreshold",
                  typeof(int?),
                  dto.AcknowledgeRealThreshold
                 );
        
        BindValue(cmd.Parameters[4],
                  "AcknowledgeRealWarning",
                  typeof(int?),
                  dto.AcknowledgeRealWarning
                 );
        
        BindValue(cmd.Parameters[5],
                  "AcknowledgeWorkThreshold",
                  typeof(int?),
                  dto.AcknowledgeWorkThreshold
                 );
        
        BindValue(cmd.Parameters[6],
                  "AcknowledgeWorkWarning",
                  typeof(int?),
                  dto.AcknowledgeWorkWarning
                 );
        
        // Color is declared as plain int, matching its non-nullable parameter.
        BindValue(cmd.Parameters[7],
                  "Color",
                  typeof(int),
                  dto.Color
                 );
        
        // The Contract reference is handed with the referenced table name and both map sets to
        // BindForeignKey, which fills the Int64 at index 8.
        BindForeignKey(cmd.Parameters[8], 
                       "ContractId",
                       "Contract",
                       dto.Contract,
                       modelSet,
                       idSet
                      );
        
        // Description is bound as a string into the parameter that has no DbType.
        BindValue(cmd.Parameters[9],
                  "Description",
                  typeof(string),
                  dto.Description
                 );
        
        // Disabled is declared as bool for the Boolean parameter at index 10.
        BindValue(cmd.Parameters[10],
                  "Disabled",
                  typeof(bool),
                  dto.Disabled
                 );
        
        BindValue(cmd.Parameters[11],
                  "InitialResponseRealThreshold",
                  typeof(int?),
                  dto.InitialResponseRealThreshold
                 );
        
        BindValue(cmd.Parameters[12],
                  "InitialResponseRealWarning",
                  typeof(int?),
                  dto.InitialResponseRealWarning
                 );
        
        BindValue(cmd.Parameters[13],
                  "InitialResponseWorkThreshold",
                  typeof(int?),
                  dto.InitialResponseWorkThreshold
                 );
        
        BindValue(cmd.Parameters[14],
                  "InitialResponseWorkWarning",
                  typeof(int?),
                  dto.InitialResponseWorkWarning
                 );
        
        // Indexes 15 to 30 bind the Metric5 to Metric8 values in the same order the columns appear
        // in both SQL texts.
        BindValue(cmd.Parameters[15],
                  "Metric5RealThreshold",
                  typeof(int?),
                  dto.Metric5RealThreshold
                 );
        
        BindValue(cmd.Parameters[16],
                  "Metric5RealWarning",
                  typeof(int?),
                  dto.Metric5RealWarning
                 );
        
        BindValue(cmd.Parameters[17],
                  "Metric5WorkThreshold",
                  typeof(int?),
                  dto.Metric5WorkThreshold
                 );
        
        BindValue(cmd.Parameters[18],
                  "Metric5WorkWarning",
                  typeof(int?),
                  dto.Metric5WorkWarning
                 );
        
        BindValue(cmd.Parameters[19],
                  "Metric6RealThreshold",
                  typeof(int?),
                  dto.Metric6RealThreshold
                 );
        
        BindValue(cmd.Parameters[20],
                  "Metric6RealWarning",
                  typeof(int?),
                  dto.Metric6RealWarning
                 );
        
        BindValue(cmd.Parameters[21],
                  "Metric6WorkThreshold",
                  typeof(int?),
                  dto.Metric6WorkThreshold
                 );
        
        BindValue(cmd.Parameters[22],
                  "Metric6WorkWarning",
                  typeof(int?),
                  dto.Metric6WorkWarning
                 );
        
        BindValue(cmd.Parameters[23],
                  "Metric7RealThreshold",
                  typeof(int?),
                  dto.Metric7RealThreshold
                 );
        
        BindValue(cmd.Parameters[24],
                  "Metric7RealWarning",
                  typeof(int?),
                  dto.Metric7RealWarning
                 );
        
        BindValue(cmd.Parameters[25],
                  "Metric7WorkThreshold",
                  typeof(int?),
                  dto.Metric7WorkThreshold
                 );
        
        BindValue(cmd.Parameters[26],
                  "Metric7WorkWarning",
                  typeof(int?),
                  dto.Metric7WorkWarning
                 );
        
        BindValue(cmd.Parameters[27],
                  "Metric8RealThreshold",
                  typeof(int?),
                  dto.Metric8RealThreshold
                 );
        
        BindValue(cmd.Parameters[28],
                  "Metric8RealWarning",
                  typeof(int?),
                  dto.Metric8RealWarning
                 );
        
        BindValue(cmd.Parameters[29],
                  "Metric8WorkThreshold",
                  typeof(int?),
                  dto.Metric8WorkThreshold
                 );
        
        BindValue(cmd.Parameters[30],
                  "Metric8WorkWarning",
                  typeof(int?),
                  dto.Metric8WorkWarning
                 );
        
        // Multiplier at index 31 is bound as int?.
        BindValue(cmd.Parameters[31],
                  "Multiplier",
                  typeof(int?),
                  dto.Multiplier
                 );
        
        // Name at index 32 is bound as a string.
        BindValue(cmd.Parameters[32],
                  "Name",
                  typeof(string),
                  dto.Name
                 );
        
        BindValue(cmd.Parameters[33],
                  "OnSiteRealThreshold",
                  typeof(int?),
                  dto.OnSiteRealThreshold
                 );
        
        BindValue(cmd.Parameters[34],
                  "OnSiteRealWarning",
                  typeof(int?),
                  dto.OnSiteRealWarning
                 );
        
        BindValue(cmd.Parameters[35],
                  "OnSiteWorkThreshold",
                  typeof(int?),
                  dto.OnSiteWorkThreshold
                 );
        
        BindValue(cmd.Parameters[36],
                  "OnSiteWorkWarning",
                  typeof(int?),
                  dto.OnSiteWorkWarning
                 );
        
        // PriorityEnum is declared as a nullable enum and goes into the parameter left without a
        // DbType.
        BindValue(cmd.Parameters[37],
                  "PriorityEnum",
                  typeof(PriorityEnum?),
                  dto.PriorityEnum
                 );
        
        // PriorityNum is declared as plain int for its non-nullable parameter.
        BindValue(cmd.Parameters[38],
                  "PriorityNum",
                  typeof(int),
                  dto.PriorityNum
                 );
        
        BindValue(cmd.Parameters[39],
                  "ResolutionRealThreshold",
                  typeof(int?),
                  dto.ResolutionRealThreshold
                 );
        
        BindValue(cmd.Parameters[40],
                  "ResolutionRealWarning",
                  typeof(int?),
                  dto.ResolutionRealWarning
                 );
        
        BindValue(cmd.Parameters[41],
                  "ResolutionWorkThreshold",
                  typeof(int?),
                  dto.ResolutionWorkThreshold
                 );
        
        BindValue(cmd.Parameters[42],
                  "ResolutionWorkWarning",
                  typeof(int?),
                  dto.ResolutionWorkWarning
                 );
        
        // LastModified is the last binding at index 43. Because the update compares it too, a new
        // timestamp alone causes the row to be rewritten.
        BindValue(cmd.Parameters[43],
                  "LastModified",
                  typeof(DateTime?),
                  dto.LastModified
                 );
                 
    }

    #endregion

}    

} // Namespace LordaLin.Imms.Data.Import.Handlers.

/*
 * Writes imported task-related models into SQLite-style table rows, with one handler per table.
 * Each handler builds an insert command and an update command over positional parameters @0..@N.
 * Both commands share one parameter layout from CreateCommandParameters, and BindParameters fills
 * that layout for each model. Parameters are added in numeric order, so Parameters[i] is @i; the
 * SQL column lists, the parameter setup and the binding calls must change together. Updates write
 * a row only when at least one stored column differs from the incoming values.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;


/// <summary>
/// Handles the TaskSetTemplate table, which stores five template kinds in one table and tells them
/// apart by the DTYPE column.
/// </summary>
sealed class TaskSetTemplateImportHandler
    : SyncIdImportHandler
{


    /// <summary>
    /// Passes the base the table name and the five model types; BindParameters has one branch for
    /// each of these types.
    /// </summary>
    internal TaskSetTemplateImportHandler()
        : base( "TaskSetTemplate",
                typeof( DeviceTaskSetTemplate_DTO ),
                typeof( ImmsTaskSetTemplate_DTO ),
                typeof( SRFormTaskSetTemplate_DTO ),
                typeof( TaskSetTemplate_DTO ),
                typeof( WTFormTaskSetTemplate_DTO ) )
    {
    }


    protected override DbCommand CreateInsertCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // With SQLite's OR REPLACE, an insert whose key conflicts with an existing row deletes
        // that row and writes the new one, so importing an Id again overwrites the row instead of
        // failing.
        c.CommandText = "INSERT OR REPLACE INTO TaskSetTemplate (\"Id\", \"Created\", \"CreatedById\", \"Description\", \"Name\", \"StateMachineId\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"ContractId\", \"SourceId\", \"Disabled\", \"SyncId\", \"SyncStatus\", \"TemplateId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";
        CreateCommandParameters( c );
        return c;
    }


    protected override DbCommand CreateUpdateCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // The EXISTS (SELECT columns EXCEPT SELECT parameters) guard returns a row only when some
        // stored value differs. For example, if only Name changes from "A" to "B", EXCEPT yields
        // one row and the update runs; if every value matches, it yields none and the row is left
        // alone. EXCEPT treats two NULLs as equal, so nullable columns compare correctly.
        c.CommandText = "UPDATE OR REPLACE TaskSetTemplate SET \"Created\" = @1, \"CreatedById\" = @2, \"Description\" = @3, \"Name\" = @4, \"StateMachineId\" = @5, \"Updated\" = @6, \"UpdatedById\" = @7, \"DTYPE\" = @8, \"ContractId\" = @9, \"SourceId\" = @10, \"Disabled\" = @11, \"SyncId\" = @12, \"SyncStatus\" = @13, \"TemplateId\" = @14 WHERE Id = @0 AND EXISTS (SELECT \"Created\", \"CreatedById\", \"Description\", \"Name\", \"StateMachineId\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"ContractId\", \"SourceId\", \"Disabled\", \"SyncId\", \"SyncStatus\", \"TemplateId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";
        CreateCommandParameters( c );
        return c;
    }


    /// <summary>
    /// Builds all fifteen parameters in the order of the column lists, so both commands can share
    /// this one layout.
    /// </summary>
    static void CreateCommandParameters( DbCommand cmd )
    {
        // @0 is the Id in the WHERE clause and the insert key, so it is Int64 and marked
        // non-nullable.
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add( p0 );
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.DateTime;
        p1.IsNullable = true;
        cmd.Parameters.Add( p1 );
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int64;
        p2.IsNullable = true;
        cmd.Parameters.Add( p2 );
        // Description (@3) and Name (@4) get no DbType here, which leaves the type to the
        // provider.
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.IsNullable = true;
        cmd.Parameters.Add( p3 );
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.IsNullable = true;
        cmd.Parameters.Add( p4 );
        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = ParameterDirection.Input;
        p5.DbType = DbType.Int64;
        p5.IsNullable = true;
        cmd.Parameters.Add( p5 );
        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        p6.DbType = DbType.DateTime;
        p6.IsNullable = true;
        cmd.Parameters.Add( p6 );
        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = ParameterDirection.Input;
        p7.DbType = DbType.Int64;
        p7.IsNullable = true;
        cmd.Parameters.Add( p7 );
        // @8 is the DTYPE discriminator and is marked non-nullable; BindParameters always sets it,
        // once in the base branch and again in any subtype branch that matches.
        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8";
        p8.Direction = ParameterDirection.Input;
        p8.IsNullable = false;
        cmd.Parameters.Add( p8 );
        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9";
        p9.Direction = ParameterDirection.Input;
        p9.DbType = DbType.Int64;
        p9.IsNullable = true;
        cmd.Parameters.Add( p9 );
        var p10 = cmd.CreateParameter();
        p10.ParameterName = "@10";
        p10.Direction = ParameterDirection.Input;
        p10.DbType = DbType.Int64;
        p10.IsNullable = true;
        cmd.Parameters.Add( p10 );
        // Disabled is a Boolean and nullable here, because only the form template kinds give it a
        // real value.
        var p11 = cmd.CreateParameter();
        p11.ParameterName = "@11";
        p11.Direction = ParameterDirection.Input;
        p11.DbType = DbType.Boolean;
        p11.IsNullable = true;
        cmd.Parameters.Add( p11 );
        var p12 = cmd.CreateParameter();
        p12.ParameterName = "@12";
        p12.Direction = ParameterDirection.Input;
        p12.DbType = DbType.Int64;
        p12.IsNullable = true;
        cmd.Parameters.Add( p12 );
        // @13, SyncStatus, is an Int32 marked non-nullable, unlike the other sync column, SyncId
        // (@12).
        var p13 = cmd.CreateParameter();
        p13.ParameterName = "@13";
        p13.Direction = ParameterDirection.Input;
        p13.DbType = DbType.Int32;
        p13.IsNullable = false;
        cmd.Parameters.Add( p13 );
        var p14 = cmd.CreateParameter();
        p14.ParameterName = "@14";
        p14.Direction = ParameterDirection.Input;
        p14.DbType = DbType.Int64;
        p14.IsNullable = true;
        cmd.Parameters.Add( p14 );
    }


    /// <summary>
    /// Fills the parameters from the model. The first branch binds every column; the later branches
    /// only change the discriminator and the one column specific to their kind.
    /// </summary>
    protected override void BindParameters( DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet )
    {
        if ( model is TaskSetTemplate_DTO m0 )
        {
            // The caller's id becomes the row key, and the model's own Id is stored separately as
            // SyncId (@12).
            BindId( cmd.Parameters[0], id );
            BindValue( cmd.Parameters[1], "Created", typeof( DateTime? ), m0.Created );
            // Foreign keys pass the column name and the target table ("Person") together with
            // modelSet and idSet, so the referenced model can be turned into a stored key.
            BindForeignKey( cmd.Parameters[2], "CreatedById", "Person", m0.CreatedBy, modelSet, idSet );
            BindValue( cmd.Parameters[3], "Description", typeof( string ), m0.Description );
            BindValue( cmd.Parameters[4], "Name", typeof( string ), m0.Name );
            BindForeignKey( cmd.Parameters[5], "StateMachineId", "EntityStateMachine", m0.StateMachine, modelSet, idSet );
            BindValue( cmd.Parameters[6], "Updated", typeof( DateTime? ), m0.Updated );
            BindForeignKey( cmd.Parameters[7], "UpdatedById", "Person", m0.UpdatedBy, modelSet, idSet );
            // Sets the base discriminator first, so a plain TaskSetTemplate_DTO keeps it when no
            // subtype branch below matches.
            BindDiscriminator( cmd.Parameters[8], "TaskSetTemplate" );
            // The subtype-only columns start as null; a matching branch below replaces the one
            // column it owns.
            BindValue( cmd.Parameters[9], "ContractId", typeof( long? ), null );
            BindValue( cmd.Parameters[10], "SourceId", typeof( long? ), null );
            BindValue( cmd.Parameters[11], "Disabled", typeof( bool ), null );
            BindSyncId( cmd.Parameters[12], m0.Id );
            BindSyncStatus( cmd.Parameters[13], m0 );
            BindValue( cmd.Parameters[14], "TemplateId", typeof( long? ), m0.TemplateId );
        }
        // These checks are not else-if, so they run after the base branch and overwrite @8. If a
        // model matched more than one of them, the last match would set the discriminator.
        if ( model is ImmsTaskSetTemplate_DTO m1 )
        {
            BindDiscriminator( cmd.Parameters[8], "ImmsTaskSetTemplate" );
            // Only ImmsTaskSetTemplate fills ContractId, here from the Contract table.
            BindForeignKey( cmd.Parameters[9], "ContractId", "Contract", m1.Contract, modelSet, idSet );
        }
        if ( model is DeviceTaskSetTemplate_DTO m2 )
        {
            BindDiscriminator( cmd.Parameters[8], "DeviceTaskSetTemplate" );
            // SourceId refers back to the TaskSetTemplate table itself, so a device template
            // points at another template row.
            BindForeignKey( cmd.Parameters[10], "SourceId", "TaskSetTemplate", m2.Source, modelSet, idSet );
        }
        if ( model is SRFormTaskSetTemplate_DTO m3 )
        {
            BindDiscriminator( cmd.Parameters[8], "SRFormTaskSetTemplate" );
            // Both form kinds (SRForm, WTForm) fill the shared Disabled column at @11.
            BindValue( cmd.Parameters[11], "Disabled", typeof( bool ), m3.Disabled );
        }
        if ( model is WTFormTaskSetTemplate_DTO m4 )
        {
            BindDiscriminator( cmd.Parameters[8], "WTFormTaskSetTemplate" );
            BindValue( cmd.Parameters[11], "Disabled", typeof( bool ), m4.Disabled );
        }
    }
}


/// <summary>
/// Handles the link table between a task set template and an EAV attribute, keyed by Id with sync
/// columns.
/// </summary>
sealed class TaskSetTemplateNoValueAttributeImportHandler
    : SyncIdImportHandler
{


    internal TaskSetTemplateNoValueAttributeImportHandler()
        : base( "TaskSetTemplateNoValueAttribute",
                typeof( TaskSetTemplateNoValueAttribute_DTO ) )
    {
    }


    protected override DbCommand CreateInsertCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // Uses the same replace-on-conflict insert as the template handler; the columns must stay
        // in step with @0..@4.
        c.CommandText = "INSERT OR REPLACE INTO TaskSetTemplateNoValueAttribute (\"Id\", \"AttributeId\", \"TaskSetTemplateId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters( c );
        return c;
    }


    protected override DbCommand CreateUpdateCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // Same change guard as above: the update runs only if AttributeId, TaskSetTemplateId,
        // SyncId or SyncStatus differs from what is stored.
        c.CommandText = "UPDATE OR REPLACE TaskSetTemplateNoValueAttribute SET \"AttributeId\" = @1, \"TaskSetTemplateId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"AttributeId\", \"TaskSetTemplateId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters( c );
        return c;
    }


    static void CreateCommandParameters( DbCommand cmd )
    {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add( p0 );
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add( p1 );
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int64;
        p2.IsNullable = true;
        cmd.Parameters.Add( p2 );
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.DbType = DbType.Int64;
        p3.IsNullable = true;
        cmd.Parameters.Add( p3 );
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.DbType = DbType.Int32;
        p4.IsNullable = false;
        cmd.Parameters.Add( p4 );
    }


    /// <summary>
    /// A single branch, because this handler is given only one model type.
    /// </summary>
    protected override void BindParameters( DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet )
    {
        if ( model is TaskSetTemplateNoValueAttribute_DTO m0 )
        {
            BindId( cmd.Parameters[0], id );
            // Resolves the attribute against the EavAttribute table and the owning template
            // against TaskSetTemplate, the table the first handler writes.
            BindForeignKey( cmd.Parameters[1], "AttributeId", "EavAttribute", m0.Attribute, modelSet, idSet );
            BindForeignKey( cmd.Parameters[2], "TaskSetTemplateId", "TaskSetTemplate", m0.TaskSetTemplate, modelSet, idSet );
            BindSyncId( cmd.Parameters[3], m0.Id );
            BindSyncStatus( cmd.Parameters[4], m0 );
        }
    }
}


sealed class TaskStatusReasonImportHandler
    : SyncIdImportHandler
{


    /// <summary>
    /// Registers both the DTO and the MDTO types for this table.
    /// </summary>
    internal TaskStatusReasonImportHandler()
        : base( "TaskStatusReason",
                typeof( TaskStatusReason_DTO ),
                typeof( TaskStatusReason_MDTO ) )
    {
    }


    protected override DbCommand CreateInsertCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // The column order here decides every index used in BindParameters below; for example,
        // Name is @7 and Status is @8.
        c.CommandText = "INSERT OR REPLACE INTO TaskStatusReason (\"Id\", \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Disabled\", \"LastModified\", \"Name\", \"Status\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
        CreateCommandParameters( c );
        return c;
    }


    protected override DbCommand CreateUpdateCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // The change guard compares ten columns, so a change in LastModified alone is enough to
        // trigger a write.
        c.CommandText = "UPDATE OR REPLACE TaskStatusReason SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"Disabled\" = @5, \"LastModified\" = @6, \"Name\" = @7, \"Status\" = @8, \"Updated\" = @9, \"UpdatedById\" = @10 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Disabled\", \"LastModified\", \"Name\", \"Status\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
        CreateCommandParameters( c );
        return c;
    }


    static void CreateCommandParameters( DbCommand cmd )
    {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add( p0 );
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add( p1 );
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add( p2 );
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.DbType = DbType.DateTime;
        p3.IsNullable = true;
        cmd.Parameters.Add( p3 );
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.DbType = DbType.Int64;
        p4.IsNullable = true;
        cmd.Parameters.Add( p4 );
        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = ParameterDirection.Input;
        p5.DbType = DbType.Boolean;
        p5.IsNullable = false;
        cmd.Parameters.Add( p5 );
        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        p6.DbType = DbType.DateTime;
        p6.IsNullable = true;
        cmd.Parameters.Add( p6 );
        // Name (@7) and Status (@8) have no DbType; Status is bound from an enum type, and the
        // provider decides how it is stored.
        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = ParameterDirection.Input;
        p7.IsNullable = true;
        cmd.Parameters.Add( p7 );
        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8";
        p8.Direction = ParameterDirection.Input;
        p8.IsNullable = true;
        cmd.Parameters.Add( p8 );
        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9";
        p9.Direction = ParameterDirection.Input;
        p9.DbType = DbType.DateTime;
        p9.IsNullable = true;
        cmd.Parameters.Add( p9 );
        var p10 = cmd.CreateParameter();
        p10.ParameterName = "@10";
        p10.Direction = ParameterDirection.Input;
        p10.DbType = DbType.Int64;
        p10.IsNullable = true;
        cmd.Parameters.Add( p10 );
    }


    /// <summary>
    /// Binds only when the model is a TaskStatusReason_DTO; any other model leaves the parameters
    /// untouched by this method.
    /// </summary>
    protected override void BindParameters( DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet )
    {
        if ( model is TaskStatusReason_DTO m0 )
        {
            BindId( cmd.Parameters[0], id );
            BindSyncId( cmd.Parameters[1], m0.Id );
            BindSyncStatus( cmd.Parameters[2], m0 );
            BindValue( cmd.Parameters[3], "Created", typeof( DateTime? ), m0.Created );
            BindForeignKey( cmd.Parameters[4], "CreatedById", "Person", m0.CreatedBy, modelSet, idSet );
            BindValue( cmd.Parameters[5], "Disabled", typeof( bool ), m0.Disabled );
            BindValue( cmd.Parameters[6], "LastModified", typeof( DateTime? ), m0.LastModified );
            BindValue( cmd.Parameters[7], "Name", typeof( string ), m0.Name );
            // The Status type is written out in full with its namespace so that it refers to the
            // client's TaskStatus enum.
            BindValue( cmd.Parameters[8], "Status", typeof( LordaLin.Imms.Client.TaskStatus? ), m0.Status );
            BindValue( cmd.Parameters[9], "Updated", typeof( DateTime? ), m0.Updated );
            // Both audit references, CreatedBy and UpdatedBy, resolve against the Person table, as
            // they do in the template handler.
            BindForeignKey( cmd.Parameters[10], "UpdatedById", "Person", m0.UpdatedBy, modelSet, idSet );
        }
    }
}


/// <summary>
/// Handles the link table between a task template and an attribute choice.
/// </summary>
sealed class TaskTemplateAttributeChoiceImportHandler
    : SyncIdImportHandler
{


    internal TaskTemplateAttributeChoiceImportHandler()
        : base( "TaskTemplateAttributeChoice",
                typeof( TaskTemplateAttributeChoice_DTO ) )
    {
    }


    protected override DbCommand CreateInsertCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // The insert replaces any row with a conflicting key, and the column order defines @0..@4.
        c.CommandText = "INSERT OR REPLACE INTO TaskTemplateAttributeChoice (\"Id\", \"AttributeChoiceId\", \"TaskTemplateId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters( c );
        return c;
    }


    protected override DbCommand CreateUpdateCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // Writes only when one of the four non-key columns differs from the stored row.
        c.CommandText = "UPDATE OR REPLACE TaskTemplateAttributeChoice SET \"AttributeChoiceId\" = @1, \"TaskTemplateId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"AttributeChoiceId\", \"TaskTemplateId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters( c );
        return c;
    }


    static void CreateCommandParameters( DbCommand cmd )
    {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add( p0 );
        // Both link keys (@1, @2) are marked non-nullable in this handler, unlike the nullable
        // keys in the other link table.
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.Int64;
        p1.IsNullable = false;
        cmd.Parameters.Add( p1 );
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int64;
        p2.IsNullable = false;
        cmd.Parameters.Add( p2 );
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.DbType = DbType.Int64;
        p3.IsNullable = true;
        cmd.Parameters.Add( p3 );
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.DbType = DbType.Int32;
        p4.IsNullable = false;
        cmd.Parameters.Add( p4 );
    }


    /// <summary>
    /// Single branch for the one model type registered in the constructor.
    /// </summary>
    protected override void BindParameters( DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet )
    {
        if ( model is TaskTemplateAttributeChoice_DTO m0 )
        {
            BindId( cmd.Parameters[0], id );
            // AttributeChoice and TaskTemplate are both resolved through modelSet and idSet by
            // table name, before SyncId and SyncStatus are bound.
            BindForeignKey( cmd.Parameters[1], "AttributeChoiceId", "AttributeChoice", m0.AttributeChoice, modelSet, idSet );
            BindForeignKey( cmd.Parameters[2], "TaskTemplateId", "TaskTemplate", m0.TaskTemplate, modelSet, idSet );
            BindSyncId( cmd.Parameters[3], m0.Id );
            BindSyncStatus( cmd.Parameters[4], m0 );
        }
    }
}


/// <summary>
/// Handles the rows that attach an EAV attribute to a task template along with a behavior value.
/// </summary>
sealed class TaskTemplateEavIncludeImportHandler
    : SyncIdImportHandler
{


    internal TaskTemplateEavIncludeImportHandler()
        : base( "TaskTemplateEavInclude",
                typeof( TaskTemplateEavInclude_DTO ) )
    {
    }


    protected override DbCommand CreateInsertCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // The sync columns come second and third here, so AttributeId is @3 and TaskTemplateId is
        // @5.
        c.CommandText = "INSERT OR REPLACE INTO TaskTemplateEavInclude (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Behavior\", \"TaskTemplateId\") VALUES(@0, @1, @2, @3, @4, @5)";
        CreateCommandParameters( c );
        return c;
    }


    protected override DbCommand CreateUpdateCommand( Func<DbCommand> dbCommandFactory )
    {
        var c = dbCommandFactory();
        // Six-column update guarded by the same EXCEPT check, so unchanged includes produce no
        // write.
        c.CommandText = "UPDATE OR REPLACE TaskTemplateEavInclude SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Behavior\" = @4, \"TaskTemplateId\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Behavior\", \"TaskTemplateId\" EXCEPT SELECT @1, @2, @3, @4, @5)";
        CreateCommandParameters( c );
        return c;
    }


    static void CreateCommandParameters( DbCommand cmd )
    {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add( p0 );
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add( p1 );
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add( p2 );
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.DbType = DbType.Int64;
        p3.IsNullable = true;
        cmd.Parameters.Add( p3 );
        // Behavior (@4) has no DbType because it is bound from a nullable FieldBehavior enum.
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.IsNullable = true;
        cmd.Parameters.Add( p4 );
        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = ParameterDirection.Input;
        p5.DbType = DbType.Int64;
        p5.IsNullable = true;
        cmd.Parameters.Add( p5 );
    }


    /// <summary>
    /// Binds in column order; the indices must match the layout built in CreateCommandParameters.
    /// </summary>
    protected override void BindParameters( DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet )
    {
        if ( model is TaskTemplateEavInclude_DTO m0 )
        {
            BindId( cmd.Parameters[0], id );
            BindSyncId( cmd.Parameters[1], m0.Id );
            BindSyncStatus( cmd.Parameters[2], m0 );
            // The attribute is resolved against the EavAttribute table, the same target the
            // template attribute link uses.
            BindForeignKey( cmd.Parameters[3], "AttributeId", "EavAttribute", m0.Attribute, modelSet, idSet );
            BindValue( cmd.Parameters[4], "Behavior", typeof( LordaLin.Imms.Client.FieldBehavior? ), m0.Behavior );
            // The owning template is resolved against TaskTemplate, not TaskSetTemplate.
            BindForeignKey( cmd.Parameters[5], "TaskTemplateId", "TaskTemplate", m0.TaskTemplate, modelSet, idSet );
        }
    }
}

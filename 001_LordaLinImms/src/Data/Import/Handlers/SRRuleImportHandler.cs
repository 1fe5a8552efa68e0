/*
 * Writes SRTaskRule_DTO records into the SRRule table, which carries a DTYPE column that marks
 * each row's subtype. Insert and update share twenty-one positional parameters from
 * CreateCommandParameters. BindParameters fills them by index with sync data, audit fields,
 * references to Contract, Person, Priority, EntityCategory and LocationType, and four nullable
 * enums. The DTYPE slot is given the fixed value SRTaskRule rather than anything read from the
 * model.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

internal sealed class SRRuleImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// The table name SRRule differs from the model type SRTaskRule_DTO; the class name follows the
	/// table.
	/// </summary>
	internal SRRuleImportHandler()
		: base( "SRRule", [ typeof( SRTaskRule_DTO ) ] )
	{
	}

	protected override DbCommand CreateInsertCommand( Func<DbCommand> dbCommandFactory )
	{
		var cmd = dbCommandFactory();
		// The twenty-one columns map one to one onto @0 through @20 in the order written, which
		// must match both CreateCommandParameters and the indexes used in BindParameters.
		cmd.CommandText = "INSERT OR REPLACE INTO SRRule (\"Id\", \"SyncId\", \"SyncStatus\", \"ContractId\", \"Created\", \"CreatedById\", \"DeactivationRequested\", \"Description\", \"LastExecuted\", \"LastModified\", \"Name\", \"PriorityId\", \"SrCategoryId\", \"Status\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"AssociationType\", \"GroupingLocationTypeId\", \"GroupingStrategy\", \"TaskGeneration\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20)";
		CreateCommandParameters( cmd );
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand( Func<DbCommand> dbCommandFactory )
	{
		var cmd = dbCommandFactory();
		// The EXCEPT guard compares all twenty non-key columns, DTYPE included. For example, a
		// rule whose only change is LastExecuted moving to a later time leaves one row in the
		// EXCEPT, so EXISTS is true and the update runs. An identical re-import writes nothing.
		cmd.CommandText = "UPDATE OR REPLACE SRRule SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ContractId\" = @3, \"Created\" = @4, \"CreatedById\" = @5, \"DeactivationRequested\" = @6, \"Description\" = @7, \"LastExecuted\" = @8, \"LastModified\" = @9, \"Name\" = @10, \"PriorityId\" = @11, \"SrCategoryId\" = @12, \"Status\" = @13, \"Updated\" = @14, \"UpdatedById\" = @15, \"DTYPE\" = @16, \"AssociationType\" = @17, \"GroupingLocationTypeId\" = @18, \"GroupingStrategy\" = @19, \"TaskGeneration\" = @20 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ContractId\", \"Created\", \"CreatedById\", \"DeactivationRequested\", \"Description\", \"LastExecuted\", \"LastModified\", \"Name\", \"PriorityId\", \"SrCategoryId\", \"Status\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"AssociationType\", \"GroupingLocationTypeId\", \"GroupingStrategy\", \"TaskGeneration\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20)";
		CreateCommandParameters( cmd );
		return cmd;
	}

	private static void CreateCommandParameters( DbCommand cmd )
	{
		DbParameter p;

		// Id
		p = cmd.CreateParameter();
		p.ParameterName = "@0";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = false;
		cmd.Parameters.Add( p );

		// SyncId
		p = cmd.CreateParameter();
		p.ParameterName = "@1";
		p.Direction = ParameterDirection.Input;
		// SyncId is nullable, unlike the local Id in @0.
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// _syncStatus
		p = cmd.CreateParameter();
		p.ParameterName = "@2";
		p.Direction = ParameterDirection.Input;
		// SyncStatus is an Int32 filled by BindSyncStatus from the whole model rather than from a
		// single property.
		p.DbType = DbType.Int32;
		p.IsNullable = false;
		cmd.Parameters.Add( p );

		// ContractId
		p = cmd.CreateParameter();
		p.ParameterName = "@3";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Created
		p = cmd.CreateParameter();
		p.ParameterName = "@4";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.DateTime;
		p.IsNullable = true;
		// Created, LastExecuted, LastModified and Updated are all nullable DateTime parameters,
		// bound from DateTime? properties.
		cmd.Parameters.Add( p );

		// CreatedById
		p = cmd.CreateParameter();
		p.ParameterName = "@5";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// DeactivationRequested
		p = cmd.CreateParameter();
		p.ParameterName = "@6";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Boolean;
		// DeactivationRequested is declared non-nullable, matching the plain bool type used when
		// binding it.
		p.IsNullable = false;
		cmd.Parameters.Add( p );

		// Description
		p = cmd.CreateParameter();
		p.ParameterName = "@7";
		p.Direction = ParameterDirection.Input;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// LastExecuted
		p = cmd.CreateParameter();
		p.ParameterName = "@8";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.DateTime;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// LastModified
		p = cmd.CreateParameter();
		p.ParameterName = "@9";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.DateTime;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Name
		p = cmd.CreateParameter();
		p.ParameterName = "@10";
		p.Direction = ParameterDirection.Input;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// PriorityId
		p = cmd.CreateParameter();
		p.ParameterName = "@11";
		p.Direction = ParameterDirection.Input;
		// PriorityId and SrCategoryId are nullable Int64 keys, resolved against the Priority and
		// EntityCategory tables when bound.
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// SrCategoryId
		p = cmd.CreateParameter();
		p.ParameterName = "@12";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Status
		p = cmd.CreateParameter();
		p.ParameterName = "@13";
		p.Direction = ParameterDirection.Input;
		// Status has no DbType and is bound from a nullable SRRuleStatus, so its stored form is
		// whatever BindValue and the provider produce for that enum.
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Updated
		p = cmd.CreateParameter();
		p.ParameterName = "@14";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.DateTime;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// UpdatedById
		p = cmd.CreateParameter();
		p.ParameterName = "@15";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// DTYPE
		p = cmd.CreateParameter();
		p.ParameterName = "@16";
		p.Direction = ParameterDirection.Input;
		// DTYPE is non-nullable and has no DbType; it receives the discriminator string from
		// BindDiscriminator rather than from a model property.
		p.IsNullable = false;
		cmd.Parameters.Add( p );

		// AssociationType
		p = cmd.CreateParameter();
		p.ParameterName = "@17";
		p.Direction = ParameterDirection.Input;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// GroupingLocationTypeId
		p = cmd.CreateParameter();
		p.ParameterName = "@18";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// GroupingStrategy
		p = cmd.CreateParameter();
		p.ParameterName = "@19";
		p.Direction = ParameterDirection.Input;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// TaskGeneration
		p = cmd.CreateParameter();
		p.ParameterName = "@20";
		p.Direction = ParameterDirection.Input;
		// AssociationType, GroupingStrategy and TaskGeneration, like Status, are bound from
		// nullable enums and set no DbType.
		p.IsNullable = true;
		cmd.Parameters.Add( p );
	}

	protected override void BindParameters( DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet )
	{
		if( model is not SRTaskRule_DTO m )
			return;

		// Id
		BindId( cmd.Parameters[ 0 ], id );

		// SyncId
		BindSyncId( cmd.Parameters[ 1 ], m.Id );

		// _syncStatus
		BindSyncStatus( cmd.Parameters[ 2 ], m );

		// ContractId
		BindForeignKey( cmd.Parameters[ 3 ], "ContractId", "Contract", m.Contract, modelSet, idSet );

		// Created
		BindValue( cmd.Parameters[ 4 ], "Created", typeof( DateTime? ), m.Created );

		// CreatedById
		BindForeignKey( cmd.Parameters[ 5 ], "CreatedById", "Person", m.CreatedBy, modelSet, idSet );

		// DeactivationRequested
		BindValue( cmd.Parameters[ 6 ], "DeactivationRequested", typeof( bool ), m.DeactivationRequested );

		// Description
		BindValue( cmd.Parameters[ 7 ], "Description", typeof( string ), m.Description );

		// LastExecuted
		BindValue( cmd.Parameters[ 8 ], "LastExecuted", typeof( DateTime? ), m.LastExecuted );

		// LastModified
		BindValue( cmd.Parameters[ 9 ], "LastModified", typeof( DateTime? ), m.LastModified );

		// Name
		BindValue( cmd.Parameters[ 10 ], "Name", typeof( string ), m.Name );

		// PriorityId
		BindForeignKey( cmd.Parameters[ 11 ], "PriorityId", "Priority", m.Priority, modelSet, idSet );

		// SrCategoryId
		BindForeignKey( cmd.Parameters[ 12 ], "SrCategoryId", "EntityCategory", m.SrCategory, modelSet, idSet );

		// Status
		BindValue( cmd.Parameters[ 13 ], "Status", typeof( SRRuleStatus? ), m.Status );

		// Updated
		BindValue( cmd.Parameters[ 14 ], "Updated", typeof( DateTime? ), m.Updated );

		// UpdatedById
		BindForeignKey( cmd.Parameters[ 15 ], "UpdatedById", "Person", m.UpdatedBy, modelSet, idSet );

		// DTYPE
		BindDiscriminator( cmd.Parameters[ 16 ], "SRTaskRule" );

		// AssociationType
		BindValue( cmd.Parameters[ 17 ], "AssociationType", typeof( SRRuleAssociationType? ), m.AssociationType );

		// GroupingLocationTypeId
		BindForeignKey( cmd.Parameters[ 18 ], "GroupingLocationTypeId", "LocationType", m.GroupingLocationType, modelSet, idSet );

		// GroupingStrategy
		BindValue( cmd.Parameters[ 19 ], "GroupingStrategy", typeof( SRTaskRuleGroupingStrategy? ), m.GroupingStrategy );

		// TaskGeneration
		BindValue( cmd.Parameters[ 20 ], "TaskGeneration", typeof( SRTaskRuleTaskGeneration? ), m.TaskGeneration );
	}
}

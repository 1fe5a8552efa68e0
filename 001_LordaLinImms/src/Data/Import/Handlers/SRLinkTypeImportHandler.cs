/*
 * Writes SRLinkType_DTO records into the local SRLinkType table, using sixteen positional
 * parameters shared by the insert and update commands. Besides the sync columns, it stores audit
 * timestamps, Person references for creator and updater, text labels, two flags and an optional
 * Order. BindParameters fills slots @0 to @15 by index, so the SQL column lists,
 * CreateCommandParameters and the binding sequence must stay aligned.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

internal sealed class SRLinkTypeImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Registers SRLinkType as the target table and SRLinkType_DTO as the one model type this
	/// handler binds.
	/// </summary>
	internal SRLinkTypeImportHandler()
		: base( "SRLinkType", [ typeof( SRLinkType_DTO ) ] )
	{
	}

	protected override DbCommand CreateInsertCommand( Func<DbCommand> dbCommandFactory )
	{
		var cmd = dbCommandFactory();
		// Every column name is double-quoted, which matters for "Order" because ORDER is an SQL
		// keyword. OR REPLACE lets a row that clashes on a unique key be replaced instead of
		// failing the import.
		cmd.CommandText = "INSERT OR REPLACE INTO SRLinkType (\"Id\", \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"Directed\", \"Disabled\", \"FromLabel\", \"LastModified\", \"Name\", \"ToLabel\", \"Updated\", \"UpdatedById\", \"Uuid\", \"Order\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
		CreateCommandParameters( cmd );
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand( Func<DbCommand> dbCommandFactory )
	{
		var cmd = dbCommandFactory();
		// Only the fifteen non-key columns are compared. When every stored value equals its bound
		// one, NULL against NULL included, the EXCEPT yields no row and the update is skipped. A
		// change such as Disabled going from false to true leaves one row, so the update runs.
		cmd.CommandText = "UPDATE OR REPLACE SRLinkType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"Description\" = @5, \"Directed\" = @6, \"Disabled\" = @7, \"FromLabel\" = @8, \"LastModified\" = @9, \"Name\" = @10, \"ToLabel\" = @11, \"Updated\" = @12, \"UpdatedById\" = @13, \"Uuid\" = @14, \"Order\" = @15 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"Directed\", \"Disabled\", \"FromLabel\", \"LastModified\", \"Name\", \"ToLabel\", \"Updated\", \"UpdatedById\", \"Uuid\", \"Order\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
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
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// _syncStatus
		p = cmd.CreateParameter();
		p.ParameterName = "@2";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int32;
		p.IsNullable = false;
		cmd.Parameters.Add( p );

		// Created
		p = cmd.CreateParameter();
		p.ParameterName = "@3";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.DateTime;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// CreatedById
		p = cmd.CreateParameter();
		p.ParameterName = "@4";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Description
		p = cmd.CreateParameter();
		p.ParameterName = "@5";
		p.Direction = ParameterDirection.Input;
		// Text columns such as Description, FromLabel, Name, ToLabel and Uuid set no DbType, so
		// the provider infers it from the bound string.
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Directed
		p = cmd.CreateParameter();
		p.ParameterName = "@6";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Boolean;
		// Directed and Disabled are the only non-nullable value columns here besides Id and
		// SyncStatus, matching the plain bool type used when binding them.
		p.IsNullable = false;
		cmd.Parameters.Add( p );

		// Disabled
		p = cmd.CreateParameter();
		p.ParameterName = "@7";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Boolean;
		p.IsNullable = false;
		cmd.Parameters.Add( p );

		// FromLabel
		p = cmd.CreateParameter();
		p.ParameterName = "@8";
		p.Direction = ParameterDirection.Input;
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

		// ToLabel
		p = cmd.CreateParameter();
		p.ParameterName = "@11";
		p.Direction = ParameterDirection.Input;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Updated
		p = cmd.CreateParameter();
		p.ParameterName = "@12";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.DateTime;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// UpdatedById
		p = cmd.CreateParameter();
		p.ParameterName = "@13";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Uuid
		p = cmd.CreateParameter();
		p.ParameterName = "@14";
		p.Direction = ParameterDirection.Input;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Order
		p = cmd.CreateParameter();
		p.ParameterName = "@15";
		p.Direction = ParameterDirection.Input;
		// Order is a nullable Int32, bound with the declared type int?.
		p.DbType = DbType.Int32;
		p.IsNullable = true;
		cmd.Parameters.Add( p );
	}

	/// <summary>
	/// CreatedBy and UpdatedBy both resolve against the Person table through modelSet and idSet.
	/// Other values go through BindValue along with their declared CLR type. A model of another
	/// type returns before any slot is bound.
	/// </summary>
	protected override void BindParameters( DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet )
	{
		if( model is not SRLinkType_DTO m )
			return;

		// Id
		BindId( cmd.Parameters[ 0 ], id );

		// SyncId
		BindSyncId( cmd.Parameters[ 1 ], m.Id );

		// _syncStatus
		BindSyncStatus( cmd.Parameters[ 2 ], m );

		// Created
		BindValue( cmd.Parameters[ 3 ], "Created", typeof( DateTime? ), m.Created );

		// CreatedById
		BindForeignKey( cmd.Parameters[ 4 ], "CreatedById", "Person", m.CreatedBy, modelSet, idSet );

		// Description
		BindValue( cmd.Parameters[ 5 ], "Description", typeof( string ), m.Description );

		// Directed
		BindValue( cmd.Parameters[ 6 ], "Directed", typeof( bool ), m.Directed );

		// Disabled
		BindValue( cmd.Parameters[ 7 ], "Disabled", typeof( bool ), m.Disabled );

		// FromLabel
		BindValue( cmd.Parameters[ 8 ], "FromLabel", typeof( string ), m.FromLabel );

		// LastModified
		BindValue( cmd.Parameters[ 9 ], "LastModified", typeof( DateTime? ), m.LastModified );

		// Name
		BindValue( cmd.Parameters[ 10 ], "Name", typeof( string ), m.Name );

		// ToLabel
		BindValue( cmd.Parameters[ 11 ], "ToLabel", typeof( string ), m.ToLabel );

		// Updated
		BindValue( cmd.Parameters[ 12 ], "Updated", typeof( DateTime? ), m.Updated );

		// UpdatedById
		BindForeignKey( cmd.Parameters[ 13 ], "UpdatedById", "Person", m.UpdatedBy, modelSet, idSet );

		// Uuid
		BindValue( cmd.Parameters[ 14 ], "Uuid", typeof( string ), m.Uuid );

		// Order
		BindValue( cmd.Parameters[ 15 ], "Order", typeof( int? ), m.Order );
	}
}

/*
 * Writes SRLink_DTO records into the local SRLink table; each record holds a From and a To
 * reference, both resolved against SR, plus a Type reference resolved against SRLinkType. It
 * follows the same shared-parameter pattern as the other handlers here, but places Uuid at @3,
 * ahead of the keys. Any column that is moved must therefore move in the SQL, in
 * CreateCommandParameters and in the binding order together.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

internal sealed class SRLinkImportHandler : SyncIdImportHandler
{
	internal SRLinkImportHandler()
		: base( "SRLink", [ typeof( SRLink_DTO ) ] )
	{
	}

	protected override DbCommand CreateInsertCommand( Func<DbCommand> dbCommandFactory )
	{
		var cmd = dbCommandFactory();
		// The column order written here fixes which parameter feeds which column, so it has to
		// track CreateCommandParameters exactly.
		cmd.CommandText = "INSERT OR REPLACE INTO SRLink (\"Id\", \"SyncId\", \"SyncStatus\", \"Uuid\", \"FromId\", \"ToId\", \"TypeId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters( cmd );
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand( Func<DbCommand> dbCommandFactory )
	{
		var cmd = dbCommandFactory();
		// The row is rewritten only if at least one of the six non-key columns differs from the
		// bound values, with NULL matching NULL; an unchanged link leaves the table untouched.
		cmd.CommandText = "UPDATE OR REPLACE SRLink SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Uuid\" = @3, \"FromId\" = @4, \"ToId\" = @5, \"TypeId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Uuid\", \"FromId\", \"ToId\", \"TypeId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

		// Uuid
		p = cmd.CreateParameter();
		p.ParameterName = "@3";
		p.Direction = ParameterDirection.Input;
		// Uuid sets no DbType, unlike the integer keys around it, leaving its type to the bound
		// value.
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// FromId
		p = cmd.CreateParameter();
		p.ParameterName = "@4";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// ToId
		p = cmd.CreateParameter();
		p.ParameterName = "@5";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// TypeId
		p = cmd.CreateParameter();
		p.ParameterName = "@6";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );
	}

	/// <summary>
	/// FromId and ToId both resolve their references against the SR table, and TypeId resolves
	/// against SRLinkType. The local Id comes from the id argument and SyncId from the DTO's Id. A
	/// model that is not an SRLink_DTO binds nothing.
	/// </summary>
	protected override void BindParameters( DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet )
	{
		if( model is not SRLink_DTO m )
			return;

		// Id
		BindId( cmd.Parameters[ 0 ], id );

		// SyncId
		BindSyncId( cmd.Parameters[ 1 ], m.Id );

		// _syncStatus
		BindSyncStatus( cmd.Parameters[ 2 ], m );

		// Uuid
		BindValue( cmd.Parameters[ 3 ], "Uuid", typeof( string ), m.Uuid );

		// FromId
		BindForeignKey( cmd.Parameters[ 4 ], "FromId", "SR", m.From, modelSet, idSet );

		// ToId
		BindForeignKey( cmd.Parameters[ 5 ], "ToId", "SR", m.To, modelSet, idSet );

		// TypeId
		BindForeignKey( cmd.Parameters[ 6 ], "TypeId", "SRLinkType", m.Type, modelSet, idSet );
	}
}

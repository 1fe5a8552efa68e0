/*
 * Writes SRInitialSymptom_DTO records into the local SRInitialSymptom table. Both command
 * factories build SQL over the same seven positional parameters from CreateCommandParameters.
 * BindParameters later fills those parameters by index for each model, so the SQL column lists,
 * the parameter list and the binding order must all keep the same column order.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

internal sealed class SRInitialSymptomImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Ties this handler to the SRInitialSymptom table and to SRInitialSymptom_DTO as the one model
	/// type it binds.
	/// </summary>
	internal SRInitialSymptomImportHandler()
		: base( "SRInitialSymptom", [ typeof( SRInitialSymptom_DTO ) ] )
	{
	}

	protected override DbCommand CreateInsertCommand( Func<DbCommand> dbCommandFactory )
	{
		var cmd = dbCommandFactory();
		// In SQLite, INSERT OR REPLACE deletes any row that clashes on Id or another unique key
		// before writing, so importing the same record twice does not fail on a constraint.
		cmd.CommandText = "INSERT OR REPLACE INTO SRInitialSymptom (\"Id\", \"SyncId\", \"SyncStatus\", \"InitialDeviceIssueId\", \"SrId\", \"SymptomId\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters( cmd );
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand( Func<DbCommand> dbCommandFactory )
	{
		var cmd = dbCommandFactory();
		// The EXISTS/EXCEPT guard updates only when some column differs. Take a stored row with
		// SymptomId 7 and all other values equal to the bound ones: binding @5 = 7 leaves EXCEPT
		// empty and skips the write, while @5 = 8 leaves one row and applies it. EXCEPT also
		// counts two NULLs as equal, which an = comparison would not.
		cmd.CommandText = "UPDATE OR REPLACE SRInitialSymptom SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"InitialDeviceIssueId\" = @3, \"SrId\" = @4, \"SymptomId\" = @5, \"Uuid\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"InitialDeviceIssueId\", \"SrId\", \"SymptomId\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

		// InitialDeviceIssueId
		p = cmd.CreateParameter();
		p.ParameterName = "@3";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// SrId
		p = cmd.CreateParameter();
		p.ParameterName = "@4";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// SymptomId
		p = cmd.CreateParameter();
		p.ParameterName = "@5";
		p.Direction = ParameterDirection.Input;
		p.DbType = DbType.Int64;
		p.IsNullable = true;
		cmd.Parameters.Add( p );

		// Uuid
		p = cmd.CreateParameter();
		p.ParameterName = "@6";
		p.Direction = ParameterDirection.Input;
		// Uuid gets no DbType, so its type is left to the provider to infer from the bound string.
		p.IsNullable = true;
		cmd.Parameters.Add( p );
	}

	protected override void BindParameters( DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet )
	{
		if( model is not SRInitialSymptom_DTO m )
			return;

		// Id
		BindId( cmd.Parameters[ 0 ], id );

		// SyncId
		BindSyncId( cmd.Parameters[ 1 ], m.Id );

		// _syncStatus
		BindSyncStatus( cmd.Parameters[ 2 ], m );

		// InitialDeviceIssueId
		BindForeignKey( cmd.Parameters[ 3 ], "InitialDeviceIssueId", "InitialDeviceIssue", m.InitialDeviceIssue, modelSet, idSet );

		// SrId
		BindForeignKey( cmd.Parameters[ 4 ], "SrId", "SR", m.Sr, modelSet, idSet );

		// SymptomId
		BindForeignKey( cmd.Parameters[ 5 ], "SymptomId", "Symptom", m.Symptom, modelSet, idSet );

		// Uuid
		BindValue( cmd.Parameters[ 6 ], "Uuid", typeof( string ), m.Uuid );
	}
}

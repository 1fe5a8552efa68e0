/*
 * Builds the SQLite insert and update commands for the AssemblyTemplateElementAttributeLong table
 * and fills them from an AssemblyTemplateElementAttributeLong_DTO. CreateInsertCommand and
 * CreateUpdateCommand each take a new command from the supplied factory, set its SQL and then call
 * CreateCommandParameters. As a result, both commands carry the same seven positional parameters,
 * @0 to @6. BindParameters later fills those parameters by index, so three orders must stay in
 * step: the column order in the SQL, the order the parameters are added and the indexes used when
 * binding.
 */
using LordaLin.Imms.Client;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Handler for importing AssemblyTemplateElementAttributeLong model from sqlite database.
/// </summary>
internal sealed class AssemblyTemplateElementAttributeLongImportHandler : UuidImportHandler
{
    /// <summary>
    /// Hands the base class the table name and the only DTO type this handler accepts.
    /// </summary>
    internal AssemblyTemplateElementAttributeLongImportHandler()
        : base("AssemblyTemplateElementAttributeLong", new[] { typeof(AssemblyTemplateElementAttributeLong_DTO) })
    {
    }

    protected override DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        DbCommand dbCommand = dbCommandFactory();
        // INSERT OR REPLACE lets SQLite delete any existing row that conflicts on Id or another
        // unique key and write this one in its place, so importing the same Id again overwrites
        // the row instead of failing.
        dbCommand.CommandText = "INSERT OR REPLACE INTO AssemblyTemplateElementAttributeLong (\"Id\", \"ElementId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(dbCommand);
        return dbCommand;
    }

    protected override DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        DbCommand dbCommand = dbCommandFactory();
        // The EXISTS ... EXCEPT clause lets the update touch the row only when at least one column
        // differs from the bound values. EXCEPT treats two NULLs as equal, so a stored row with
        // ElementId 5 and Value 7 that receives 5 and 7 again is not written.
        dbCommand.CommandText = "UPDATE OR REPLACE AssemblyTemplateElementAttributeLong SET \"ElementId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"AttributeId\" = @4, \"Uuid\" = @5, \"Value\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"ElementId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(dbCommand);
        return dbCommand;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add(p0);
        DbParameter p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add(p1);
        DbParameter p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int64;
        p2.IsNullable = true;
        cmd.Parameters.Add(p2);
        DbParameter p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.DbType = DbType.Int32;
        p3.IsNullable = false;
        cmd.Parameters.Add(p3);
        DbParameter p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.DbType = DbType.Int64;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);
        DbParameter p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        // Uuid gets no DbType here, so its type is left to the provider and the bound value.
        p5.Direction = ParameterDirection.Input;
        p5.IsNullable = true;
        cmd.Parameters.Add(p5);
        DbParameter p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        // The long Value is a non-nullable Int64, unlike the nullable foreign-key and sync
        // columns.
        p6.DbType = DbType.Int64;
        p6.IsNullable = false;
        cmd.Parameters.Add(p6);
    }

    /// <summary>
    /// Bind command parameters.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
		// A model of any other type returns at once and binds nothing.
		if (model is not AssemblyTemplateElementAttributeLong_DTO dto)
			return;

        BindId(cmd.Parameters[0], id);
        BindForeignKey(cmd.Parameters[1], "ElementId", "AssemblyTemplateElement", dto.Element, modelSet, idSet);
        // The DTO's own Id goes into the SyncId column, while the id argument fills the local Id
        // column at @0.
        BindSyncId(cmd.Parameters[2], dto.Id);
        BindSyncStatus(cmd.Parameters[3], dto);
        BindForeignKey(cmd.Parameters[4], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
        BindValue(cmd.Parameters[5], "Uuid", typeof(string), dto.Uuid);
        BindValue(cmd.Parameters[6], "Value", typeof(long), dto.Value);
	}
}

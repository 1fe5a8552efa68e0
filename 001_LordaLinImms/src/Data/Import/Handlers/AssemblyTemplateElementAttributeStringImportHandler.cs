/*
 * Writes AssemblyTemplateElementAttributeString rows into SQLite from an
 * AssemblyTemplateElementAttributeString_DTO. Two commands, an insert-or-replace and a conditional
 * update, are made from the caller's factory and share one parameter layout built by
 * CreateCommandParameters. BindParameters then copies the DTO into those parameters by position.
 * The layout matches the Long variant except for the Value column. Any column added here must be
 * added in the same place in both SQL strings, in the parameter list and in the binding indexes.
 */
using LordaLin.Imms.Client;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Handler for importing AssemblyTemplateElementAttributeString model from sqlite database.
/// </summary>
internal sealed class AssemblyTemplateElementAttributeStringImportHandler : UuidImportHandler
{
    /// <summary>
    /// Registers the table name and the single accepted DTO type with the base class.
    /// </summary>
    internal AssemblyTemplateElementAttributeStringImportHandler()
        : base("AssemblyTemplateElementAttributeString", new[] { typeof(AssemblyTemplateElementAttributeString_DTO) })
    {
    }

    protected override DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        DbCommand dbCommand = dbCommandFactory();
        // OR REPLACE makes a conflict on Id or another unique key replace the stored row rather
        // than abort the insert.
        dbCommand.CommandText = "INSERT OR REPLACE INTO AssemblyTemplateElementAttributeString (\"Id\", \"ElementId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(dbCommand);
        return dbCommand;
    }

    protected override DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        DbCommand dbCommand = dbCommandFactory();
        // EXISTS over SELECT stored columns EXCEPT SELECT new values is true only when something
        // changed. For example, if only Value goes from "a" to "b", the row is updated, but an
        // identical row is skipped, and NULL matching NULL counts as unchanged.
        dbCommand.CommandText = "UPDATE OR REPLACE AssemblyTemplateElementAttributeString SET \"ElementId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"AttributeId\" = @4, \"Uuid\" = @5, \"Value\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"ElementId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
        p5.Direction = ParameterDirection.Input;
        p5.IsNullable = true;
        cmd.Parameters.Add(p5);
        DbParameter p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        // The string Value has no DbType and, unlike the Long handler's Value, may be null.
        p6.IsNullable = true;
        cmd.Parameters.Add(p6);
    }

    /// <summary>
    /// Bind command parameters.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
		// Returns without binding anything when the model is not this handler's DTO.
		if (model is not AssemblyTemplateElementAttributeString_DTO dto)
			return;

        BindId(cmd.Parameters[0], id);
        BindForeignKey(cmd.Parameters[1], "ElementId", "AssemblyTemplateElement", dto.Element, modelSet, idSet);
        // SyncId is taken from the DTO's Id, while the id argument, not the DTO, supplies the
        // local key.
        BindSyncId(cmd.Parameters[2], dto.Id);
        BindSyncStatus(cmd.Parameters[3], dto);
        BindForeignKey(cmd.Parameters[4], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
        BindValue(cmd.Parameters[5], "Uuid", typeof(string), dto.Uuid);
        BindValue(cmd.Parameters[6], "Value", typeof(string), dto.Value);
	}
}

/*
 * Imports AssemblyTemplateElementLinkEavValueMatch rows into SQLite from the matching DTO. The row
 * has three foreign keys, to EavAttribute, AssemblyTemplateElement and DeviceType, plus sync data.
 * Insert and update commands come from the caller's factory and share six positional parameters
 * created by CreateCommandParameters. BindParameters fills these by index, so the SQL column
 * lists, the parameter order and the binding indexes must change together.
 */
using LordaLin.Imms.Client;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Handler for importing AssemblyTemplateElementLinkEavValueMatch model from sqlite database.
/// </summary>
internal sealed class AssemblyTemplateElementLinkEavValueMatchImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Tells the base class which table this handler writes and which DTO type it accepts.
    /// </summary>
    internal AssemblyTemplateElementLinkEavValueMatchImportHandler()
        : base("AssemblyTemplateElementLinkEavValueMatch", new[] { typeof(AssemblyTemplateElementLinkEavValueMatch_DTO) })
    {
    }

    protected override DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        DbCommand dbCommand = dbCommandFactory();
        // OR REPLACE lets a row with the same Id or another unique key be replaced instead of
        // raising a conflict.
        dbCommand.CommandText = "INSERT OR REPLACE INTO AssemblyTemplateElementLinkEavValueMatch (\"Id\", \"AttributeId\", \"TemplateElementId\", \"TypeId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5)";
        CreateCommandParameters(dbCommand);
        return dbCommand;
    }

    protected override DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        DbCommand dbCommand = dbCommandFactory();
        // The update changes the row with Id @0 only if the stored columns differ from @1 to @5.
        // EXCEPT counts NULLs as equal, so re-importing an identical match row writes nothing.
        dbCommand.CommandText = "UPDATE OR REPLACE AssemblyTemplateElementLinkEavValueMatch SET \"AttributeId\" = @1, \"TemplateElementId\" = @2, \"TypeId\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"AttributeId\", \"TemplateElementId\", \"TypeId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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
        p3.DbType = DbType.Int64;
        p3.IsNullable = true;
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
        // SyncStatus is the only Int32 and the only non-nullable column besides Id.
        p5.DbType = DbType.Int32;
        p5.IsNullable = false;
        cmd.Parameters.Add(p5);
    }

    /// <summary>
    /// Bind command parameters.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
		// Returns without binding when the model is not this handler's DTO.
		if (model is not AssemblyTemplateElementLinkEavValueMatch_DTO dto)
			return;

        BindId(cmd.Parameters[0], id);
        BindForeignKey(cmd.Parameters[1], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
        BindForeignKey(cmd.Parameters[2], "TemplateElementId", "AssemblyTemplateElement", dto.TemplateElement, modelSet, idSet);
        BindForeignKey(cmd.Parameters[3], "TypeId", "DeviceType", dto.Type, modelSet, idSet);
        // The DTO's Id fills SyncId, while the local Id comes from the id argument at index 0.
        BindSyncId(cmd.Parameters[4], dto.Id);
        BindSyncStatus(cmd.Parameters[5], dto);
	}
}

namespace LordaLin.Imms.Data.Import.Handlers;

using Client;
using System;
using System.Collections.Generic;
using System.Data.Common;

/// <summary>
/// SRAttributeChoice ImportHandler implementation.
/// </summary>
/// <remarks>
/// Contains support for enumerating, inserting, updating and deleting SRAttributeChoice model objects.
/// </remarks>

internal sealed class SRAttributeChoiceImportHandler : UuidImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SRAttributeChoiceImportHandler" /> class.
    /// </summary>
    internal SRAttributeChoiceImportHandler
    (
    ) : base
        (
            "SRAttributeChoice",
            new[] { typeof(SRAttributeChoice_DTO) }
        )
    {
    }

    /// <summary>
    /// Creates a SQLite Command to insert one instance of a SRAttributeChoice model into the database.
    /// </summary>
    /// <param name="dbCommandFactory">DB Command Factory Delegate</param>
    /// <returns>Prepared SQLite Command</returns>
    protected override DbCommand CreateInsertCommand
    (
        Func<DbCommand> dbCommandFactory
    )
    {
        // The @0 to @6 placeholders resolve to the parameters that CreateCommandParameters adds to
        // this same command.
        var command = dbCommandFactory();

        // OR REPLACE removes any row that conflicts on Id or Uuid uniqueness, if the table defines
        // it, so a repeated import overwrites the row.
        command.CommandText = "INSERT OR REPLACE INTO SRAttributeChoice (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"SrId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";

        CreateCommandParameters(command);

        return command;
    }

    /// <summary>
    /// Creates a SQLite Command to update one instance of a SRAttributeChoice model in the database.
    /// </summary>
    /// <param name="dbCommandFactory">DB Command Factory Delegate</param>
    /// <returns>Prepared SQLite Command</returns>
    protected override DbCommand CreateUpdateCommand
    (
        Func<DbCommand> dbCommandFactory
    )
    {
        var command = dbCommandFactory();

        // The row is written only when some column differs from the bound values. EXCEPT compares
        // NULL as equal to NULL, so nothing changes and zero rows are reported when all values
        // match.
        command.CommandText = "UPDATE OR REPLACE SRAttributeChoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"ValueId\" = @5, \"SrId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"SrId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";

        CreateCommandParameters(command);

        return command;
    }

    /// <summary>
    /// Creates parameters for a SQLite Command referencing the properties in a SRAttributeChoice model.
    /// </summary>
    /// <param name="cmd">Command for which to create parameters</param>
    private static void CreateCommandParameters
    (
        DbCommand cmd
    )
    {
        // BindParameters addresses these by position, so the order they are added must match their
        // names, @0 through @6.
        var idProperty = cmd.CreateParameter();

        idProperty.ParameterName = "@0";
        idProperty.Direction = System.Data.ParameterDirection.Input;
        idProperty.DbType = System.Data.DbType.Int64;
        idProperty.IsNullable = false;

        cmd.Parameters.Add(idProperty);

        var syncIdProperty = cmd.CreateParameter();

        syncIdProperty.ParameterName = "@1";
        syncIdProperty.Direction = System.Data.ParameterDirection.Input;
        syncIdProperty.DbType = System.Data.DbType.Int64;
        syncIdProperty.IsNullable = true;

        cmd.Parameters.Add(syncIdProperty);

        var syncStatusProperty = cmd.CreateParameter();

        syncStatusProperty.ParameterName = "@2";
        syncStatusProperty.Direction = System.Data.ParameterDirection.Input;
        syncStatusProperty.DbType = System.Data.DbType.Int32;
        syncStatusProperty.IsNullable = false;

        cmd.Parameters.Add(syncStatusProperty);

        var attributeIdProperty = cmd.CreateParameter();

        attributeIdProperty.ParameterName = "@3";
        attributeIdProperty.Direction = System.Data.ParameterDirection.Input;
        attributeIdProperty.DbType = System.Data.DbType.Int64;
        attributeIdProperty.IsNullable = true;

        cmd.Parameters.Add(attributeIdProperty);

        var uuidProperty = cmd.CreateParameter();

        uuidProperty.ParameterName = "@4";
        uuidProperty.Direction = System.Data.ParameterDirection.Input;
        // No DbType is set, so the provider infers the storage type from the bound string value.
        uuidProperty.IsNullable = true;

        cmd.Parameters.Add(uuidProperty);

        var valueIdProperty = cmd.CreateParameter();

        valueIdProperty.ParameterName = "@5";
        valueIdProperty.Direction = System.Data.ParameterDirection.Input;
        valueIdProperty.DbType = System.Data.DbType.Int64;
        valueIdProperty.IsNullable = true;

        cmd.Parameters.Add(valueIdProperty);

        var srIdProperty = cmd.CreateParameter();

        srIdProperty.ParameterName = "@6";
        srIdProperty.Direction = System.Data.ParameterDirection.Input;
        srIdProperty.DbType = System.Data.DbType.Int64;
        srIdProperty.IsNullable = true;

        cmd.Parameters.Add(srIdProperty);
    }

    /// <summary>
    /// Binds a IClassCode to a command.
    /// </summary>
    /// <param name="cmd">DB Command</param>
    /// <param name="id">Model Locate DB ID</param>
    /// <param name="model">Model object to import</param>
    /// <param name="modelSet">IDataModelMapSet instance</param>
    /// <param name="idSet">ID Table set</param>
    protected override void BindParameters
    (
        DbCommand cmd,
        long id,
        IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet
    )
    {
        // Other model types bind nothing, and the parameters keep their values from the previous
        // call.
        if (model is SRAttributeChoice_DTO m)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], m.Id);
            BindSyncStatus(cmd.Parameters[2], m);
            // The attribute and choice value are stored as local keys resolved through the
            // EavAttribute and AttributeChoice ID maps.
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", m.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Uuid", typeof(string), m.Uuid);
            BindForeignKey(cmd.Parameters[5], "ValueId", "AttributeChoice", m.Value, modelSet, idSet);
            BindForeignKey(cmd.Parameters[6], "SrId", "SR", m.Sr, modelSet, idSet);
        }
    }
}

namespace LordaLin.Imms.Data.Import.Handlers;

using Client;
using System;
using System.Collections.Generic;
using System.Data.Common;

/// <summary>
/// SRAttributeDouble ImportHandler implementation.
/// </summary>
/// <remarks>
/// Contains support for enumerating, inserting, updating and deleting SRAttributeDouble model objects.
/// </remarks>

internal sealed class SRAttributeDoubleImportHandler : UuidImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SRAttributeDoubleImportHandler" /> class.
    /// </summary>
    internal SRAttributeDoubleImportHandler
    (
    ) : base
        (
            "SRAttributeDouble",
            new[] { typeof(SRAttributeDouble_DTO) }
        )
    {
    }

    /// <summary>
    /// Creates a SQLite Command to insert one instance of a SRAttributeDouble model into the database.
    /// </summary>
    /// <param name="dbCommandFactory">DB Command Factory Delegate</param>
    /// <returns>Prepared SQLite Command</returns>
    protected override DbCommand CreateInsertCommand
    (
        Func<DbCommand> dbCommandFactory
    )
    {
        // The @0 to @6 placeholders resolve to the parameters that CreateCommandParameters adds
        // here.
        var command = dbCommandFactory();

        // OR REPLACE overwrites a row that conflicts on a unique key instead of raising a
        // constraint error.
        command.CommandText = "INSERT OR REPLACE INTO SRAttributeDouble (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"SrId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";

        CreateCommandParameters(command);

        return command;
    }

    /// <summary>
    /// Creates a SQLite Command to update one instance of a SRAttributeDouble model in the database.
    /// </summary>
    /// <param name="dbCommandFactory">DB Command Factory Delegate</param>
    /// <returns>Prepared SQLite Command</returns>
    protected override DbCommand CreateUpdateCommand
    (
        Func<DbCommand> dbCommandFactory
    )
    {
        var command = dbCommandFactory();

        // The row is updated only if a column differs. Because EXCEPT treats NULL as equal to
        // NULL, matching values produce zero affected rows.
        command.CommandText = "UPDATE OR REPLACE SRAttributeDouble SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"SrId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"SrId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";

        CreateCommandParameters(command);

        return command;
    }

    /// <summary>
    /// Creates parameters for a SQLite Command referencing the properties in a SRAttributeDouble model.
    /// </summary>
    /// <param name="cmd">Command for which to create parameters</param>
    private static void CreateCommandParameters
    (
        DbCommand cmd
    )
    {
        // BindParameters uses positional indexes, so this order must match @0 through @6.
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
        // No DbType is set for Uuid, so the type is inferred from the bound string.
        uuidProperty.IsNullable = true;

        cmd.Parameters.Add(uuidProperty);

        var valueProperty = cmd.CreateParameter();

        valueProperty.ParameterName = "@5";
        valueProperty.Direction = System.Data.ParameterDirection.Input;
        // Value is a non-nullable double. Comparing it through EXCEPT means any bitwise-different
        // double counts as a change.
        valueProperty.DbType = System.Data.DbType.Double;
        valueProperty.IsNullable = false;

        cmd.Parameters.Add(valueProperty);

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
        // Non-matching model types bind nothing, and the parameters keep their prior values.
        if (model is SRAttributeDouble_DTO m)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], m.Id);
            BindSyncStatus(cmd.Parameters[2], m);
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", m.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Uuid", typeof(string), m.Uuid);
            BindValue(cmd.Parameters[5], "Value", typeof(double), m.Value);
            BindForeignKey(cmd.Parameters[6], "SrId", "SR", m.Sr, modelSet, idSet);
        }
    }
}

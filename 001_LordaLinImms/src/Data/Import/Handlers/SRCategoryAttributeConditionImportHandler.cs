namespace LordaLin.Imms.Data.Import.Handlers;

using Client;
using System;
using System.Collections.Generic;
using System.Data.Common;

/// <summary>
/// SRCategoryAttributeCondition ImportHandler implementation.
/// </summary>
/// <remarks>
/// Contains support for enumerating, inserting, updating and deleting SRCategoryAttributeCondition model objects.
/// </remarks>

internal sealed class SRCategoryAttributeConditionImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SRCategoryAttributeConditionImportHandler" /> class.
    /// </summary>
    internal SRCategoryAttributeConditionImportHandler
    (
    ) : base
        (
            "SRCategoryAttributeCondition",
            new[] { typeof(SRCategoryAttributeCondition_DTO) }
        )
    {
    }

    /// <summary>
    /// Creates a SQLite Command to insert one instance of a SRCategoryAttributeCondition model into the database.
    /// </summary>
    /// <param name="dbCommandFactory">DB Command Factory Delegate</param>
    /// <returns>Prepared SQLite Command</returns>
    protected override DbCommand CreateInsertCommand
    (
        Func<DbCommand> dbCommandFactory
    )
    {
        // The @0 to @5 placeholders resolve to the parameters that CreateCommandParameters adds to
        // this command.
        var command = dbCommandFactory();

        // OR REPLACE deletes a row that conflicts on Id or another unique key before inserting
        // this one.
        command.CommandText = "INSERT OR REPLACE INTO SRCategoryAttributeCondition (\"Id\", \"SyncId\", \"SyncStatus\", \"AssociationId\", \"ChoiceId\", \"WidgetOrder\") VALUES(@0, @1, @2, @3, @4, @5)";

        CreateCommandParameters(command);

        return command;
    }

    /// <summary>
    /// Creates a SQLite Command to update one instance of a SRCategoryAttributeCondition model in the database.
    /// </summary>
    /// <param name="dbCommandFactory">DB Command Factory Delegate</param>
    /// <returns>Prepared SQLite Command</returns>
    protected override DbCommand CreateUpdateCommand
    (
        Func<DbCommand> dbCommandFactory
    )
    {
        var command = dbCommandFactory();

        // The update runs only if a stored column differs from @1 to @5. EXCEPT treats NULLs as
        // equal, so matching rows report zero changes.
        command.CommandText = "UPDATE OR REPLACE SRCategoryAttributeCondition SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssociationId\" = @3, \"ChoiceId\" = @4, \"WidgetOrder\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssociationId\", \"ChoiceId\", \"WidgetOrder\" EXCEPT SELECT @1, @2, @3, @4, @5)";

        CreateCommandParameters(command);

        return command;
    }

    /// <summary>
    /// Creates parameters for a SQLite Command referencing the properties in a SRCategoryAttributeCondition model.
    /// </summary>
    /// <param name="cmd">Command for which to create parameters</param>
    private static void CreateCommandParameters
    (
        DbCommand cmd
    )
    {
        // Parameters are bound by index, so the order they are added must stay @0 through @5.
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

        var associationIdProperty = cmd.CreateParameter();

        associationIdProperty.ParameterName = "@3";
        associationIdProperty.Direction = System.Data.ParameterDirection.Input;
        associationIdProperty.DbType = System.Data.DbType.Int64;
        // AssociationId and ChoiceId are declared non-nullable, unlike the foreign keys in the
        // other handlers.
        associationIdProperty.IsNullable = false;

        cmd.Parameters.Add(associationIdProperty);

        var choiceIdProperty = cmd.CreateParameter();

        choiceIdProperty.ParameterName = "@4";
        choiceIdProperty.Direction = System.Data.ParameterDirection.Input;
        choiceIdProperty.DbType = System.Data.DbType.Int64;
        choiceIdProperty.IsNullable = false;

        cmd.Parameters.Add(choiceIdProperty);

        var widgetOrderProperty = cmd.CreateParameter();

        widgetOrderProperty.ParameterName = "@5";
        widgetOrderProperty.Direction = System.Data.ParameterDirection.Input;
        widgetOrderProperty.DbType = System.Data.DbType.Int32;
        widgetOrderProperty.IsNullable = false;

        cmd.Parameters.Add(widgetOrderProperty);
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
        // Other model types bind nothing, and the parameters keep their previous values.
        if (model is SRCategoryAttributeCondition_DTO m)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], m.Id);
            BindSyncStatus(cmd.Parameters[2], m);
            // Both references resolve to local keys through the SRCategoryAttribute and
            // AttributeChoice ID maps.
            BindForeignKey(cmd.Parameters[3], "AssociationId", "SRCategoryAttribute", m.Association, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "ChoiceId", "AttributeChoice", m.Choice, modelSet, idSet);
            BindValue(cmd.Parameters[5], "WidgetOrder", typeof(int), m.WidgetOrder);
        }
    }
}

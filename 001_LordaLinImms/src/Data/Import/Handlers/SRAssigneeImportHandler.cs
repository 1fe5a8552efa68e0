namespace LordaLin.Imms.Data.Import.Handlers;

using Client;
using System;
using System.Collections.Generic;
using System.Data.Common;

/// <summary>
/// SRAssignee ImportHandler implementation.
/// </summary>
/// <remarks>
/// Contains support for enumerating, inserting, updating and deleting SRAssignee model objects.
/// </remarks>

internal sealed class SRAssigneeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SRAssigneeImportHandler" /> class.
    /// </summary>
    internal SRAssigneeImportHandler
    (
    ) : base
        (
            "SRAssignee",
            new[] { typeof(SRAssignee_DTO) }
        )
    {
    }

    /// <summary>
    /// Creates a SQLite Command to insert one instance of a SRAssignee model into the database.
    /// </summary>
    /// <param name="dbCommandFactory">DB Command Factory Delegate</param>
    /// <returns>Prepared SQLite Command</returns>
    protected override DbCommand CreateInsertCommand
    (
        Func<DbCommand> dbCommandFactory
    )
    {
        // The command text and the parameters below are built on the same command object, so the
        // @0 to @4 placeholders resolve to the parameters that CreateCommandParameters adds.
        var command = dbCommandFactory();

        // INSERT OR REPLACE deletes any row that clashes on Id or another unique key before
        // inserting, so re-importing a record overwrites it instead of failing.
        command.CommandText = "INSERT OR REPLACE INTO SRAssignee (\"Id\", \"SyncId\", \"SyncStatus\", \"UserId\", \"SrId\") VALUES(@0, @1, @2, @3, @4)";

        CreateCommandParameters(command);

        return command;
    }

    /// <summary>
    /// Creates a SQLite Command to update one instance of a SRAssignee model in the database.
    /// </summary>
    /// <param name="dbCommandFactory">DB Command Factory Delegate</param>
    /// <returns>Prepared SQLite Command</returns>
    protected override DbCommand CreateUpdateCommand
    (
        Func<DbCommand> dbCommandFactory
    )
    {
        var command = dbCommandFactory();

        // The EXISTS ... EXCEPT guard lets the update through only when at least one stored column
        // differs from the bound values. EXCEPT treats two NULLs as equal, so an unchanged row
        // reports zero affected rows.
        command.CommandText = "UPDATE OR REPLACE SRAssignee SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"UserId\" = @3, \"SrId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"UserId\", \"SrId\" EXCEPT SELECT @1, @2, @3, @4)";

        CreateCommandParameters(command);

        return command;
    }

    /// <summary>
    /// Creates parameters for a SQLite Command referencing the properties in a SRAssignee model.
    /// </summary>
    /// <param name="cmd">Command for which to create parameters</param>
    private static void CreateCommandParameters
    (
        DbCommand cmd
    )
    {
        // Parameters are read back by index in BindParameters, so the order they are added here
        // must stay @0, @1, @2 and so on.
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

        var userIdProperty = cmd.CreateParameter();

        userIdProperty.ParameterName = "@3";
        userIdProperty.Direction = System.Data.ParameterDirection.Input;
        userIdProperty.DbType = System.Data.DbType.Int64;
        userIdProperty.IsNullable = true;

        cmd.Parameters.Add(userIdProperty);

        var srIdProperty = cmd.CreateParameter();

        srIdProperty.ParameterName = "@4";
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
        // Any model that is not this DTO leaves the parameters unbound, and they keep their values
        // from the previous record.
        if (model is SRAssignee_DTO m)
        {
            // Id is the local database key passed in by the caller. The model's own Id goes into
            // SyncId instead.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], m.Id);
            BindSyncStatus(cmd.Parameters[2], m);
            // References are stored as local keys looked up through the Person and SR ID maps, not
            // as the incoming identifiers.
            BindForeignKey(cmd.Parameters[3], "UserId", "Person", m.User, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "SrId", "SR", m.Sr, modelSet, idSet);
        }
    }
}

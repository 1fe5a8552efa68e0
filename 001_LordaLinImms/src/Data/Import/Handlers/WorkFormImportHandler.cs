/*
 * Writes WorkForm rows during import. The constructor registers the WorkForm table and the
 * WorkForm_DTO type with the base handler. The insert and update builders each set SQLite text
 * over placeholders @0..@11 and share one parameter layout from CreateCommandParameters.
 * BindParameters fills those parameters by position from a DTO, sending references to people and
 * to the current revision through BindForeignKey with the model set and ID maps.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Provides import support for <see cref="WorkForm_DTO"/> instances.
/// </summary>
internal sealed class WorkFormImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WorkFormImportHandler"/> class.
    /// </summary>
    internal WorkFormImportHandler()
        : base(
            nameof(WorkForm),
            typeof(WorkForm_DTO))
    { }

    /// <summary>
    /// Creates and returns the insert command for this <see cref="DbCommand"/>.
    /// </summary>
    /// <param name="dbCommandFactory">The command factory.</param>
    /// <returns>A command.</returns>
    protected override DbCommand CreateInsertCommand(
        Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd
            = dbCommandFactory();

        // This is a plain INSERT, not the OR REPLACE form. If a row with Id @0 or another unique
        // key already exists, SQLite raises a constraint error instead of replacing the row.
        cmd.CommandText
            = "INSERT INTO WorkForm (\"Id\", \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"CurrentId\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";

        // Adds the parameters in the order @0..@11, which is the order BindParameters indexes
        // them.
        CreateCommandParameters(cmd);

        return cmd;
    }

    /// <summary>
    /// Creates and returns the update command for this <see cref="DbCommand"/>.
    /// </summary>
    /// <param name="dbCommandFactory">The command factory.</param>
    /// <returns>A command.</returns>
    protected override DbCommand CreateUpdateCommand(
        Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd
            = dbCommandFactory();

        // Rewrites the row with local Id @0 only when some column differs: EXCEPT drops the stored
        // tuple when it equals the new values, leaving EXISTS false. NULLs compare as equal there.
        // Example: stored Disabled 0 and bound Disabled 1 leave the tuple in place, so the row is
        // updated. Binding identical values affects zero rows. Without OR REPLACE, a unique-key
        // conflict aborts the statement.
        cmd.CommandText
            = "UPDATE WorkForm SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"CurrentId\" = @5, \"Description\" = @6, \"Disabled\" = @7, \"LastModified\" = @8, \"Name\" = @9, \"Updated\" = @10, \"UpdatedById\" = @11 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"CurrentId\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter idParameter1
            = cmd.CreateParameter();

        idParameter1.ParameterName = "@0";
        idParameter1.Direction = ParameterDirection.Input;
        idParameter1.DbType = DbType.Int64;
        idParameter1.IsNullable = false;

        cmd.Parameters.Add(idParameter1);

        DbParameter syncIdParameter
            = cmd.CreateParameter();

        syncIdParameter.ParameterName = "@1";
        syncIdParameter.Direction = ParameterDirection.Input;
        syncIdParameter.DbType = DbType.Int64;
        syncIdParameter.IsNullable = true;

        cmd.Parameters.Add(syncIdParameter);

        DbParameter syncStatusParameter
            = cmd.CreateParameter();

        syncStatusParameter.ParameterName = "@2";
        syncStatusParameter.Direction = ParameterDirection.Input;
        syncStatusParameter.DbType = DbType.Int32;
        syncStatusParameter.IsNullable = false;

        cmd.Parameters.Add(syncStatusParameter);

        DbParameter createdParameter
            = cmd.CreateParameter();

        createdParameter.ParameterName = "@3";
        createdParameter.Direction = ParameterDirection.Input;
        createdParameter.DbType = DbType.DateTime;
        createdParameter.IsNullable = true;

        cmd.Parameters.Add(createdParameter);

        DbParameter createdByIdParameter
            = cmd.CreateParameter();

        createdByIdParameter.ParameterName = "@4";
        createdByIdParameter.Direction = ParameterDirection.Input;
        createdByIdParameter.DbType = DbType.Int64;
        createdByIdParameter.IsNullable = true;

        cmd.Parameters.Add(createdByIdParameter);

        DbParameter currentIdParameter
            = cmd.CreateParameter();

        currentIdParameter.ParameterName = "@5";
        currentIdParameter.Direction = ParameterDirection.Input;
        currentIdParameter.DbType = DbType.Int64;
        currentIdParameter.IsNullable = true;

        cmd.Parameters.Add(currentIdParameter);

        DbParameter descriptionParameter
            = cmd.CreateParameter();

        // Description gets no DbType, which leaves its type to the provider and the bound value.
        // Name at @9 is handled the same way.
        descriptionParameter.ParameterName = "@6";
        descriptionParameter.Direction = ParameterDirection.Input;
        descriptionParameter.IsNullable = true;

        cmd.Parameters.Add(descriptionParameter);

        DbParameter disabledParameter
            = cmd.CreateParameter();

        disabledParameter.ParameterName = "@7";
        disabledParameter.Direction = ParameterDirection.Input;
        disabledParameter.DbType = DbType.Boolean;
        disabledParameter.IsNullable = false;

        cmd.Parameters.Add(disabledParameter);

        DbParameter lastModifiedParameter
            = cmd.CreateParameter();

        lastModifiedParameter.ParameterName = "@8";
        lastModifiedParameter.Direction = ParameterDirection.Input;
        lastModifiedParameter.DbType = DbType.DateTime;
        lastModifiedParameter.IsNullable = true;

        cmd.Parameters.Add(lastModifiedParameter);

        DbParameter nameParameter
            = cmd.CreateParameter();

        nameParameter.ParameterName = "@9";
        nameParameter.Direction = ParameterDirection.Input;
        nameParameter.IsNullable = true;

        cmd.Parameters.Add(nameParameter);

        DbParameter updatedParameter
            = cmd.CreateParameter();

        updatedParameter.ParameterName = "@10";
        updatedParameter.Direction = ParameterDirection.Input;
        updatedParameter.DbType = DbType.DateTime;
        updatedParameter.IsNullable = true;

        cmd.Parameters.Add(updatedParameter);

        DbParameter updatedByIdParameter
            = cmd.CreateParameter();

        updatedByIdParameter.ParameterName = "@11";
        updatedByIdParameter.Direction = ParameterDirection.Input;
        updatedByIdParameter.DbType = DbType.Int64;
        updatedByIdParameter.IsNullable = true;

        cmd.Parameters.Add(updatedByIdParameter);
    }

    /// <summary>
    /// Binds given <paramref name="model"/> values to given
    /// <paramref name="cmd"/>.
    /// </summary>
    /// <param name="cmd">The command.</param>
    /// <param name="id">The local ID to bind.</param>
    /// <param name="model">The model to use.</param>
    /// <param name="modelSet">The model set.</param>
    /// <param name="idSet">The set of ID maps, by table name.</param>
    protected override void BindParameters(
        DbCommand cmd,
        long id,
        IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Nothing is bound when model is not a WorkForm_DTO. Otherwise Parameters[i] corresponds
        // to @i, so the indexes here, the add order and both column lists must change together.
        if (model is WorkForm_DTO dto)
        {
            BindId(cmd.Parameters[0], id);

            // The DTO's Id goes into SyncId. The local id from the caller goes into @0, which is
            // the key both SQL texts match on.
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);

            BindValue(cmd.Parameters[3], nameof(WorkForm.Created), typeof(DateTime?), dto.Created);
            BindForeignKey(cmd.Parameters[4], nameof(WorkForm.CreatedById), nameof(Person), dto.CreatedBy, modelSet, idSet);
            // CurrentId points at WorkFormRevision, while WorkFormRevision's FormId points back at
            // WorkForm. The two tables therefore reference each other through nullable keys.
            BindForeignKey(cmd.Parameters[5], nameof(WorkForm.CurrentId), nameof(WorkFormRevision), dto.Current, modelSet, idSet);
            BindValue(cmd.Parameters[6], nameof(WorkForm.Description), typeof(string), dto.Description);
            // Disabled is bound as a non-nullable bool, which matches the Boolean parameter marked
            // IsNullable false.
            BindValue(cmd.Parameters[7], nameof(WorkForm.Disabled), typeof(bool), dto.Disabled);
            BindValue(cmd.Parameters[8], nameof(WorkForm.LastModified), typeof(DateTime?), dto.LastModified);
            BindValue(cmd.Parameters[9], nameof(WorkForm.Name), typeof(string), dto.Name);
            BindValue(cmd.Parameters[10], nameof(WorkForm.Updated), typeof(DateTime?), dto.Updated);
            BindForeignKey(cmd.Parameters[11], nameof(WorkForm.UpdatedById), nameof(Person), dto.UpdatedBy, modelSet, idSet);
        }
    }
}

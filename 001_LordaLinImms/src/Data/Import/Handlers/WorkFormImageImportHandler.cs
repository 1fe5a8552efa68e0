/*
 * Writes WorkFormImage rows during import. The constructor registers the table name and the
 * WorkFormImage_DTO type with the base handler. Both command builders set SQLite text over twelve
 * positional placeholders and then call CreateCommandParameters, so the insert and the update
 * carry an identical parameter list. BindParameters fills that list by index from one DTO: the
 * local id, the sync id and status, plain values, and foreign keys resolved with the model set and
 * ID maps it is handed.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Provides import support for <see cref="WorkFormImage_DTO"/> instances.
/// </summary>
internal sealed class WorkFormImageImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WorkFormImageImportHandler"/> class.
    /// </summary>
    internal WorkFormImageImportHandler()
        : base(
            nameof(WorkFormImage),
            typeof(WorkFormImage_DTO))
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

        // INSERT OR REPLACE means that when a row with the same Id, or another unique key, already
        // exists, SQLite deletes that row and inserts this one instead of failing. The column list
        // runs in the same order as @0..@11.
        cmd.CommandText
            = "INSERT OR REPLACE INTO WorkFormImage (\"Id\", \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"FileId\", \"FileName\", \"LastModified\", \"RevisionId\", \"Type\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";

        // Adds @0..@11 in the exact order that BindParameters later indexes them.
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

        // Rewrites only the row with local Id @0, and only when at least one column differs. The
        // EXISTS subquery is empty when the stored tuple equals the new values, because EXCEPT
        // removes the matching row. EXCEPT treats two NULLs as equal, so a stored NULL FileName
        // against a bound NULL is not a change. Example: if only Updated moved forward, the stored
        // tuple survives EXCEPT, EXISTS is true and the row is written. If nothing changed, zero
        // rows are affected. OR REPLACE settles a unique conflict by deleting the other row.
        cmd.CommandText
            = "UPDATE OR REPLACE WorkFormImage SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"FileId\" = @5, \"FileName\" = @6, \"LastModified\" = @7, \"RevisionId\" = @8, \"Type\" = @9, \"Updated\" = @10, \"UpdatedById\" = @11 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"FileId\", \"FileName\", \"LastModified\", \"RevisionId\", \"Type\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter idParameter1
            = cmd.CreateParameter();

        idParameter1.ParameterName = "@0";
        // Every parameter is input-only; neither statement returns values through parameters.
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

        DbParameter fileIdParameter
            = cmd.CreateParameter();

        fileIdParameter.ParameterName = "@5";
        fileIdParameter.Direction = ParameterDirection.Input;
        fileIdParameter.DbType = DbType.Int64;
        fileIdParameter.IsNullable = true;

        cmd.Parameters.Add(fileIdParameter);

        DbParameter fileNameParameter
            = cmd.CreateParameter();

        // FileName gets no DbType, so its type is left to the provider and the value bound later.
        // Type at @9 is handled the same way.
        fileNameParameter.ParameterName = "@6";
        fileNameParameter.Direction = ParameterDirection.Input;
        fileNameParameter.IsNullable = true;

        cmd.Parameters.Add(fileNameParameter);

        DbParameter lastModifiedParameter
            = cmd.CreateParameter();

        lastModifiedParameter.ParameterName = "@7";
        lastModifiedParameter.Direction = ParameterDirection.Input;
        lastModifiedParameter.DbType = DbType.DateTime;
        lastModifiedParameter.IsNullable = true;

        cmd.Parameters.Add(lastModifiedParameter);

        DbParameter revisionIdParameter
            = cmd.CreateParameter();

        revisionIdParameter.ParameterName = "@8";
        revisionIdParameter.Direction = ParameterDirection.Input;
        revisionIdParameter.DbType = DbType.Int64;
        revisionIdParameter.IsNullable = true;

        cmd.Parameters.Add(revisionIdParameter);

        DbParameter typeParameter
            = cmd.CreateParameter();

        typeParameter.ParameterName = "@9";
        typeParameter.Direction = ParameterDirection.Input;
        typeParameter.IsNullable = true;

        cmd.Parameters.Add(typeParameter);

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
        // When model is not a WorkFormImage_DTO, this binds nothing. Otherwise Parameters[i] is
        // @i, so each index below must stay in step with the add order above and with the column
        // lists in both SQL texts.
        if (model is WorkFormImage_DTO dto)
        {
            // @0 takes the local id passed in, while @1 takes the DTO's own Id as the sync id, so
            // the two identifiers stay separate.
            BindId(cmd.Parameters[0], id);

            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);

            BindValue(cmd.Parameters[3], nameof(WorkFormImage.Created), typeof(DateTime?), dto.Created);
            // Foreign-key columns are bound from the referenced object, not from a raw id. The
            // target table name (Person here) is passed along with the model set and ID maps.
            // FileId, RevisionId and UpdatedById follow the same pattern.
            BindForeignKey(cmd.Parameters[4], nameof(WorkFormImage.CreatedById), nameof(Person), dto.CreatedBy, modelSet, idSet);
            BindForeignKey(cmd.Parameters[5], nameof(WorkFormImage.FileId), nameof(FileMetaData), dto.File, modelSet, idSet);
            BindValue(cmd.Parameters[6], nameof(WorkFormImage.FileName), typeof(string), dto.FileName);
            BindValue(cmd.Parameters[7], nameof(WorkFormImage.LastModified), typeof(DateTime?), dto.LastModified);
            BindForeignKey(cmd.Parameters[8], nameof(WorkFormImage.RevisionId), nameof(WorkFormRevision), dto.Revision, modelSet, idSet);
            // Type is declared as a nullable WorkFormImageType, which matches the parameter that
            // was left without a DbType.
            BindValue(cmd.Parameters[9], nameof(WorkFormImage.Type), typeof(WorkFormImageType?), dto.Type);
            BindValue(cmd.Parameters[10], nameof(WorkFormImage.Updated), typeof(DateTime?), dto.Updated);
            BindForeignKey(cmd.Parameters[11], nameof(WorkFormImage.UpdatedById), nameof(Person), dto.UpdatedBy, modelSet, idSet);
        }
    }
}

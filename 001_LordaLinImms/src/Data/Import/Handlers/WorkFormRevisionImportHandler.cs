/*
 * Writes WorkFormRevision rows for four DTO kinds that share one table. A DTYPE column tells the
 * kinds apart, and three subtype-only columns sit alongside the common ones. The constructor
 * registers the table with the native, PDF, PowerDB and plain revision DTO types. Insert and
 * update text both use placeholders @0..@15, built once by CreateCommandParameters. BindParameters
 * first writes the common columns with default subtype values, then lets later type checks
 * overwrite the discriminator and the columns that belong to the specific kind.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Provides import support for <see cref="WorkFormRevision_DTO"/> instances.
/// </summary>
internal sealed class WorkFormRevisionImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WorkFormRevisionImportHandler"/> class.
    /// </summary>
    internal WorkFormRevisionImportHandler()
        : base(
            nameof(WorkFormRevision),
            typeof(WorkFormNativeRevision_DTO),
            typeof(WorkFormPDFRevision_DTO),
            typeof(WorkFormPowerDBRevision_DTO),
            typeof(WorkFormRevision_DTO))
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

        // INSERT OR REPLACE removes any existing row that clashes on Id or another unique key
        // before inserting. The sixteen columns include FileMetaDataId, FileName and PowerDbGuid,
        // which only some revision kinds fill.
        cmd.CommandText
            = "INSERT OR REPLACE INTO WorkFormRevision (\"Id\", \"SyncId\", \"SyncStatus\", \"AllowsBulkComplete\", \"AllowsFieldSrCreation\", \"Comment\", \"Estimate\", \"FormId\", \"RequiresFormResult\", \"Revision\", \"Sealed\", \"Updated\", \"DTYPE\", \"FileMetaDataId\", \"FileName\", \"PowerDbGuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";

        // Adds the parameters in the order @0..@15, matching the positional indexes used in
        // BindParameters.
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

        // Rewrites the row with local Id @0 only when at least one of the fifteen columns differs.
        // The stored tuple survives EXCEPT only if it does not equal the bound values, with NULLs
        // compared as equal. Example: stored Sealed 0 against bound Sealed 1 keeps EXISTS true and
        // updates the row, while an unchanged revision affects zero rows. OR REPLACE removes
        // another row that conflicts on a unique key.
        cmd.CommandText
            = "UPDATE OR REPLACE WorkFormRevision SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AllowsBulkComplete\" = @3, \"AllowsFieldSrCreation\" = @4, \"Comment\" = @5, \"Estimate\" = @6, \"FormId\" = @7, \"RequiresFormResult\" = @8, \"Revision\" = @9, \"Sealed\" = @10, \"Updated\" = @11, \"DTYPE\" = @12, \"FileMetaDataId\" = @13, \"FileName\" = @14, \"PowerDbGuid\" = @15 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AllowsBulkComplete\", \"AllowsFieldSrCreation\", \"Comment\", \"Estimate\", \"FormId\", \"RequiresFormResult\", \"Revision\", \"Sealed\", \"Updated\", \"DTYPE\", \"FileMetaDataId\", \"FileName\", \"PowerDbGuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    /// <summary>
    /// Creates the sixteen parameters. Id, SyncStatus, the four booleans, Estimate, Revision and
    /// DTYPE are non-nullable; the rest accept null.
    /// </summary>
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

        DbParameter allowsBulkCompleteParameter
            = cmd.CreateParameter();

        allowsBulkCompleteParameter.ParameterName = "@3";
        allowsBulkCompleteParameter.Direction = ParameterDirection.Input;
        allowsBulkCompleteParameter.DbType = DbType.Boolean;
        allowsBulkCompleteParameter.IsNullable = false;

        cmd.Parameters.Add(allowsBulkCompleteParameter);

        DbParameter allowsFieldSrCreationParameter
            = cmd.CreateParameter();

        allowsFieldSrCreationParameter.ParameterName = "@4";
        allowsFieldSrCreationParameter.Direction = ParameterDirection.Input;
        allowsFieldSrCreationParameter.DbType = DbType.Boolean;
        allowsFieldSrCreationParameter.IsNullable = false;

        cmd.Parameters.Add(allowsFieldSrCreationParameter);

        DbParameter commentParameter
            = cmd.CreateParameter();

        commentParameter.ParameterName = "@5";
        commentParameter.Direction = ParameterDirection.Input;
        commentParameter.IsNullable = true;

        cmd.Parameters.Add(commentParameter);

        DbParameter estimateParameter
            = cmd.CreateParameter();

        estimateParameter.ParameterName = "@6";
        estimateParameter.Direction = ParameterDirection.Input;
        // Estimate and Revision are Int32 values that may not be null, matching their typeof(int)
        // binding.
        estimateParameter.DbType = DbType.Int32;
        estimateParameter.IsNullable = false;

        cmd.Parameters.Add(estimateParameter);

        DbParameter formIdParameter
            = cmd.CreateParameter();

        formIdParameter.ParameterName = "@7";
        formIdParameter.Direction = ParameterDirection.Input;
        formIdParameter.DbType = DbType.Int64;
        formIdParameter.IsNullable = true;

        cmd.Parameters.Add(formIdParameter);

        DbParameter requiresFormResultParameter
            = cmd.CreateParameter();

        requiresFormResultParameter.ParameterName = "@8";
        requiresFormResultParameter.Direction = ParameterDirection.Input;
        requiresFormResultParameter.DbType = DbType.Boolean;
        requiresFormResultParameter.IsNullable = false;

        cmd.Parameters.Add(requiresFormResultParameter);

        DbParameter revisionParameter
            = cmd.CreateParameter();

        revisionParameter.ParameterName = "@9";
        revisionParameter.Direction = ParameterDirection.Input;
        revisionParameter.DbType = DbType.Int32;
        revisionParameter.IsNullable = false;

        cmd.Parameters.Add(revisionParameter);

        DbParameter sealedParameter
            = cmd.CreateParameter();

        sealedParameter.ParameterName = "@10";
        sealedParameter.Direction = ParameterDirection.Input;
        sealedParameter.DbType = DbType.Boolean;
        sealedParameter.IsNullable = false;

        cmd.Parameters.Add(sealedParameter);

        DbParameter updatedParameter
            = cmd.CreateParameter();

        updatedParameter.ParameterName = "@11";
        updatedParameter.Direction = ParameterDirection.Input;
        updatedParameter.DbType = DbType.DateTime;
        updatedParameter.IsNullable = true;

        cmd.Parameters.Add(updatedParameter);

        DbParameter dTYPEParameter
            = cmd.CreateParameter();

        // DTYPE gets no DbType and is marked non-nullable, so a discriminator must be bound for
        // every row.
        dTYPEParameter.ParameterName = "@12";
        dTYPEParameter.Direction = ParameterDirection.Input;
        dTYPEParameter.IsNullable = false;

        cmd.Parameters.Add(dTYPEParameter);

        DbParameter fileMetaDataIdParameter
            = cmd.CreateParameter();

        fileMetaDataIdParameter.ParameterName = "@13";
        fileMetaDataIdParameter.Direction = ParameterDirection.Input;
        fileMetaDataIdParameter.DbType = DbType.Int64;
        fileMetaDataIdParameter.IsNullable = true;

        cmd.Parameters.Add(fileMetaDataIdParameter);

        DbParameter fileNameParameter
            = cmd.CreateParameter();

        fileNameParameter.ParameterName = "@14";
        fileNameParameter.Direction = ParameterDirection.Input;
        fileNameParameter.IsNullable = true;

        cmd.Parameters.Add(fileNameParameter);

        DbParameter powerDbGuidParameter
            = cmd.CreateParameter();

        powerDbGuidParameter.ParameterName = "@15";
        powerDbGuidParameter.Direction = ParameterDirection.Input;
        // PowerDbGuid and FileName have no DbType and take their type from the provider and the
        // bound string.
        powerDbGuidParameter.IsNullable = true;

        cmd.Parameters.Add(powerDbGuidParameter);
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
        // This block binds the columns every revision kind shares. It also writes defaults for the
        // kind-specific ones: DTYPE set to the WorkFormRevision name and @13..@15 set to null. It
        // has to run before the subtype checks below, because they overwrite @12 and some of
        // @13..@15.
        if (model is WorkFormRevision_DTO dto)
        {
            BindId(cmd.Parameters[0], id);

            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);

            BindValue(cmd.Parameters[3], nameof(WorkFormRevision.AllowsBulkComplete), typeof(bool), dto.AllowsBulkComplete);
            BindValue(cmd.Parameters[4], nameof(WorkFormRevision.AllowsFieldSrCreation), typeof(bool), dto.AllowsFieldSRCreation);
            BindValue(cmd.Parameters[5], nameof(WorkFormRevision.Comment), typeof(string), dto.Comment);
            BindValue(cmd.Parameters[6], nameof(WorkFormRevision.Estimate), typeof(int), dto.Estimate);
            // FormId is resolved through BindForeignKey against the WorkForm table rather than
            // copied from the DTO.
            BindForeignKey(cmd.Parameters[7], nameof(WorkFormRevision.FormId), nameof(WorkForm), dto.Form, modelSet, idSet);
            BindValue(cmd.Parameters[8], nameof(WorkFormRevision.RequiresFormResult), typeof(bool), dto.RequiresFormResult);
            BindValue(cmd.Parameters[9], nameof(WorkFormRevision.Revision), typeof(int), dto.Revision);
            BindValue(cmd.Parameters[10], nameof(WorkFormRevision.Sealed), typeof(bool), dto.Sealed);
            BindValue(cmd.Parameters[11], nameof(WorkFormRevision.Updated), typeof(DateTime?), dto.Updated);

            // The default discriminator is the WorkFormRevision name. It stays in place unless one
            // of the later type checks replaces it.
            BindDiscriminator(cmd.Parameters[12], nameof(WorkFormRevision));
            // Nulling these three columns means a revision kind that does not use a column writes
            // null there instead of a value left over on the parameter.
            BindValue(cmd.Parameters[13], nameof(WorkFormPDFRevision.FileMetaDataId), typeof(long?), null);
            BindValue(cmd.Parameters[14], nameof(WorkFormPDFRevision.FileName), typeof(string), null);
            BindValue(cmd.Parameters[15], nameof(WorkFormPowerDBRevision.PowerDbGuid), typeof(string), null);
        }

        // A native revision only changes the discriminator. It has no columns of its own, so
        // @13..@15 keep the nulls written above.
        if (model is WorkFormNativeRevision_DTO)
        {
            BindDiscriminator(cmd.Parameters[12], nameof(WorkFormNativeRevision));
        }

        // Trace for a PDF revision that also matched the first block: DTYPE becomes the
        // WorkFormPDFRevision name, @13 receives a FileMetaData foreign key, @14 receives the file
        // name, and @15 stays null.
        if (model is WorkFormPDFRevision_DTO subDto0)
        {
            BindDiscriminator(cmd.Parameters[12], nameof(WorkFormPDFRevision));
            BindForeignKey(cmd.Parameters[13], nameof(WorkFormPDFRevision.FileMetaDataId), nameof(FileMetaData), subDto0.FileMetaData, modelSet, idSet);
            BindValue(cmd.Parameters[14], nameof(WorkFormPDFRevision.FileName), typeof(string), subDto0.FileName);
        }

        // A PowerDB revision replaces DTYPE with the WorkFormPowerDBRevision name and fills only
        // PowerDbGuid, leaving FileMetaDataId and FileName null.
        if (model is WorkFormPowerDBRevision_DTO subDto1)
        {
            BindDiscriminator(cmd.Parameters[12], nameof(WorkFormPowerDBRevision));
            BindValue(cmd.Parameters[15], nameof(WorkFormPowerDBRevision.PowerDbGuid), typeof(string), subDto1.PowerDbGuid);
        }
    }
}

/*
 * Writes imported numeric attribute values into the AssetAttributeDouble table. Each record stores
 * the local id, sync id and status, attribute and asset foreign keys, its Uuid and a double Value.
 * CreateInsertCommand and CreateUpdateCommand only set the SQL text and call
 * CreateCommandParameters, so the parameters of either command line up with the indices
 * BindParameters writes to.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for <see cref="AssetAttributeDouble"/> entities.
/// </summary>
internal sealed class AssetAttributeDoubleImportHandler : UuidImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetAttributeDoubleImportHandler"/> class.
    /// </summary>
    internal AssetAttributeDoubleImportHandler() : base(
        "AssetAttributeDouble",
        typeof(AssetAttributeDouble_DTO)
    ) { }

    /// <inheritdoc/>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // INSERT OR REPLACE turns a duplicate Id into a replacement of the whole row rather than
        // an error.
        cmd.CommandText = "INSERT OR REPLACE INTO AssetAttributeDouble (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <inheritdoc/>
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // The update never changes Id and compares six columns via EXCEPT. A Value of 2.5
        // re-imported as 2.5 is skipped, while 2.5 becoming 3.0 rewrites the row.
        cmd.CommandText = "UPDATE OR REPLACE AssetAttributeDouble SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"AssetId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Populates the parameters of <paramref name="cmd"/>.
    /// </summary>
    /// <param name="cmd">The SQL command whose parameters are to be populated.</param>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter param = cmd.CreateParameter();
        param.ParameterName = "@0";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        // SyncId is nullable and comes from the DTO's Id, whereas @0 holds the local key passed to
        // BindParameters as id.
        param = cmd.CreateParameter();
        param.ParameterName = "@1";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@2";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@5";
        param.Direction = ParameterDirection.Input;
        // Value is declared as a non-nullable double, matching typeof(double) in BindParameters.
        param.DbType = DbType.Double;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@6";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
    }

    /// <inheritdoc/>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Each Bind call targets a fixed index, so moving a column in the SQL without moving its
        // Bind call would write the value into the wrong column.
        if (model is AssetAttributeDouble_DTO attributeDouble)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], attributeDouble.Id);
            BindSyncStatus(cmd.Parameters[2], attributeDouble);
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", attributeDouble.Attribute, modelSet, idSet);
            // Uuid is bound as typeof(string) into the one parameter that had no DbType assigned.
            BindValue(cmd.Parameters[4], "Uuid", typeof(string), attributeDouble.Uuid);
            BindValue(cmd.Parameters[5], "Value", typeof(double), attributeDouble.Value);
            BindForeignKey(cmd.Parameters[6], "AssetId", "Asset", attributeDouble.Asset, modelSet, idSet);
        }
    }
}

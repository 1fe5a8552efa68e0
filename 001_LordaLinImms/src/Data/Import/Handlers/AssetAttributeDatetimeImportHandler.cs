/*
 * Writes imported date-time attribute values into the AssetAttributeDatetime table, one row per
 * asset, attribute and value, each with its own Uuid. The insert command upserts, and the update
 * command rewrites only changed rows. Both take the same seven parameters, which BindParameters
 * fills by position, so the two statements and the parameter builder must keep one column order.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Import.Handlers;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for <see cref="AssetAttributeDatetime"/> entities.
/// </summary>
internal sealed class AssetAttributeDatetimeImportHandler : UuidImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetAttributeDatetimeImportHandler"/> class.
    /// </summary>
    internal AssetAttributeDatetimeImportHandler() : base(
        "AssetAttributeDatetime",
        typeof(AssetAttributeDatetime_DTO)
    ) { }

    /// <inheritdoc/>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // Value sits at @5, between Uuid and AssetId. The same slot holds a DateTime here and a
        // double in the AssetAttributeDouble handler; the rest of the layout is identical.
        cmd.CommandText = "INSERT OR REPLACE INTO AssetAttributeDatetime (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <inheritdoc/>
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // If the stored row already equals the bound values, the EXCEPT returns nothing, EXISTS is
        // false, and the statement affects zero rows. A row with a new Value or a different
        // AssetId is updated.
        cmd.CommandText = "UPDATE OR REPLACE AssetAttributeDatetime SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"AssetId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
        // Uuid is left without a DbType, so its type is not fixed here.
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@5";
        param.Direction = ParameterDirection.Input;
        // Value is declared as a non-nullable DateTime, matching the typeof(DateTime) given when
        // it is bound, whereas Created in AssemblyTemplate is nullable.
        param.DbType = DbType.DateTime;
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
        // The pattern match both checks and casts the model; models of other types bind nothing.
        if (model is AssetAttributeDatetime_DTO attributeDatetime)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], attributeDatetime.Id);
            BindSyncStatus(cmd.Parameters[2], attributeDatetime);
            // Attribute resolves against EavAttribute and Asset against Asset, each through the
            // inherited BindForeignKey with the shared modelSet and idSet.
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", attributeDatetime.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Uuid", typeof(string), attributeDatetime.Uuid);
            BindValue(cmd.Parameters[5], "Value", typeof(DateTime), attributeDatetime.Value);
            BindForeignKey(cmd.Parameters[6], "AssetId", "Asset", attributeDatetime.Asset, modelSet, idSet);
        }
    }
}

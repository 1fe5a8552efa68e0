using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Database operations for the SRCategorySymptom table.
/// </summary>
internal sealed class SRCategorySymptomImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Constructor.
    /// </summary>
    internal SRCategorySymptomImportHandler(
        )
        : base("SRCategorySymptom", new[] { typeof(Client.SRCategorySymptom_DTO) })
    {
    }

    /// <summary>
    /// Create an SQL insert record command.
    /// </summary>
    /// <remarks>
    /// Use INSERT OR REPLACE SQL command so that the Create function does both create and update operations based on primary key value.
    /// </remarks>
    protected override DbCommand CreateInsertCommand(
        Func<DbCommand> dbCommandFactory
        )
    {
        DbCommand result = dbCommandFactory();
        // Columns list @0 to @4 in the same order CreateCommandParameters adds them and
        // BindParameters fills them.
        result.CommandText = "INSERT OR REPLACE INTO SRCategorySymptom (\"Id\", \"CategoryId\", \"SymptomId\", \"SyncId\", \"SyncStatus\") " +
            "VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(result);
        return result;
    }

    /// <summary>
    /// Create an SQL update record command.
    /// </summary>
    /// <remarks>
    /// Use UPDATE OR REPLACE SQL command so that a record is only updated when one of its values differs.
    /// </remarks>
    protected override DbCommand CreateUpdateCommand(
        Func<DbCommand> dbCommandFactory
        )
    {
        DbCommand result = dbCommandFactory();
        // The update writes only when EXCEPT finds a differing column, so running it for an
        // unchanged row changes nothing.
        result.CommandText = "UPDATE OR REPLACE SRCategorySymptom SET \"CategoryId\" = @1, \"SymptomId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 " +
            "WHERE Id = @0 " +
            "AND EXISTS (SELECT \"CategoryId\", \"SymptomId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(result);
        return result;
    }

    /// <summary>
    /// Creates parameter objects for parameters in create/update commands.
    /// </summary>
    private static void CreateCommandParameters(
        DbCommand cmd
        )
    {
        DbParameter parameter0 = cmd.CreateParameter();
        parameter0.ParameterName = "@0";
        parameter0.Direction = System.Data.ParameterDirection.Input;
        parameter0.DbType = System.Data.DbType.Int64;
        parameter0.IsNullable = false;
        cmd.Parameters.Add(parameter0);

        // CategoryId and SymptomId are marked non-nullable, unlike SyncId at @3.
        DbParameter parameter1 = cmd.CreateParameter();
        parameter1.ParameterName = "@1";
        parameter1.Direction = System.Data.ParameterDirection.Input;
        parameter1.DbType = System.Data.DbType.Int64;
        parameter1.IsNullable = false;
        cmd.Parameters.Add(parameter1);

        DbParameter parameter2 = cmd.CreateParameter();
        parameter2.ParameterName = "@2";
        parameter2.Direction = System.Data.ParameterDirection.Input;
        parameter2.DbType = System.Data.DbType.Int64;
        parameter2.IsNullable = false;
        cmd.Parameters.Add(parameter2);

        DbParameter parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = System.Data.ParameterDirection.Input;
        parameter3.DbType = System.Data.DbType.Int64;
        parameter3.IsNullable = true;
        cmd.Parameters.Add(parameter3);

        // Sync status is bound as a 32-bit integer, the other keys as 64-bit.
        DbParameter parameter4 = cmd.CreateParameter();
        parameter4.ParameterName = "@4";
        parameter4.Direction = System.Data.ParameterDirection.Input;
        parameter4.DbType = System.Data.DbType.Int32;
        parameter4.IsNullable = false;
        cmd.Parameters.Add(parameter4);
    }

    /// <summary>
    /// Binds values to create/update command text parameters.
    /// </summary>
    protected override void BindParameters(
        DbCommand cmd,
        long id,
        Client.IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet
        )
    {
        // Any model that is not this DTO type leaves the command unbound.
        if (model is not Client.SRCategorySymptom_DTO obj)
        {
            return;
        }

        // Parameter positions must match the column order used in both command texts.
        BindId(cmd.Parameters[0]!, id);
        // Category maps to the EntityCategory table and Symptom to the Symptom table when
        // resolving local ids.
        BindForeignKey(cmd.Parameters[1]!, "CategoryId", "EntityCategory", obj.Category, modelSet, idSet);
        BindForeignKey(cmd.Parameters[2]!, "SymptomId", "Symptom", obj.Symptom, modelSet, idSet);
        BindSyncId(cmd.Parameters[3]!, obj.Id);
        BindSyncStatus(cmd.Parameters[4]!, obj);
    }
}

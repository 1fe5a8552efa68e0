using LordaLin.Imms.Client;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Maps Organization_DTO rows (the initial static data's organizations) into the Organization
/// table; the server Id is stored as SyncId and Id is the local id. The address and structure
/// columns are left as they are.
/// </summary>
internal sealed class OrganizationImportHandler() : SyncIdImportHandler("Organization", typeof(Organization_DTO))
{
    private const string Columns = "\"SyncId\", \"SyncStatus\", \"Abbreviation\", \"Description\", \"Disabled\", \"ExternalStatus\", \"LastModified\", \"Name\", \"Type\", \"Uuid\"";
    private const string Values = "@1, @2, @3, @4, @5, @6, @7, @8, @9, @10";

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = $"INSERT OR REPLACE INTO Organization (\"Id\", {Columns}) VALUES(@0, {Values})";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // As the other handlers do: unchanged rows are not rewritten.
        cmd.CommandText = "UPDATE OR REPLACE Organization SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Abbreviation\" = @3, \"Description\" = @4, \"Disabled\" = @5, \"ExternalStatus\" = @6, \"LastModified\" = @7, \"Name\" = @8, \"Type\" = @9, \"Uuid\" = @10"
            + $" WHERE Id = @0 AND EXISTS (SELECT {Columns} EXCEPT SELECT {Values})";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        // Id, SyncId, SyncStatus, Disabled and LastModified are typed; the text and enum columns
        // take their type from the bound value.
        System.Data.DbType?[] types =
        [
            System.Data.DbType.Int64, System.Data.DbType.Int64, System.Data.DbType.Int32, null, null,
            System.Data.DbType.Boolean, null, System.Data.DbType.DateTime, null, null, null,
        ];
        for (var i = 0; i < types.Length; i++)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = "@" + i;
            parameter.Direction = System.Data.ParameterDirection.Input;
            if (types[i] is { } type)
            {
                parameter.DbType = type;
            }

            parameter.IsNullable = i is not (0 or 2 or 5);
            cmd.Parameters.Add(parameter);
        }
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is Organization_DTO m)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], m.Id);
            BindSyncStatus(cmd.Parameters[2], m);
            BindValue(cmd.Parameters[3], "Abbreviation", typeof(string), m.Abbreviation);
            BindValue(cmd.Parameters[4], "Description", typeof(string), m.Description);
            BindValue(cmd.Parameters[5], "Disabled", typeof(bool), m.Disabled);
            BindValue(cmd.Parameters[6], "ExternalStatus", typeof(OrganizationExternalStatus?), m.ExternalStatus);
            BindValue(cmd.Parameters[7], "LastModified", typeof(DateTime?), m.LastModified);
            BindValue(cmd.Parameters[8], "Name", typeof(string), m.Name);
            BindValue(cmd.Parameters[9], "Type", typeof(OrganizationType?), m.Type);
            BindValue(cmd.Parameters[10], "Uuid", typeof(string), m.Uuid);
        }
    }
}

using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for organisations (static data, and the manufacturer, customer and contractor
/// references of contracts, job numbers and asset models).
/// </summary>
internal sealed class OrganizationImportHandler : SyncIdImportHandler
{
    private static readonly (string Name, DbType Type, bool Nullable)[] Columns =
    [
        ("Id", DbType.Int64, false), ("Abbreviation", DbType.String, true), ("Description", DbType.String, true),
        ("Disabled", DbType.Boolean, false), ("ExternalStatus", DbType.String, true), ("LastModified", DbType.DateTime, true),
        ("Name", DbType.String, true), ("Type", DbType.String, true), ("Uuid", DbType.String, true),
        ("SyncId", DbType.Int64, true), ("SyncStatus", DbType.Int32, false),
    ];

    internal OrganizationImportHandler() : base("Organization", [typeof(Organization_DTO)])
    { }

    protected override DbCommand CreateInsertCommand(System.Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = $"INSERT INTO Organization ({string.Join(", ", Columns.Select(c => $"\"{c.Name}\""))}) VALUES({string.Join(", ", Columns.Select((_, i) => $"@{i}"))})";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(System.Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Skips rows whose stored values already match.
        var set = Columns.Skip(1).Select((c, i) => $"\"{c.Name}\" = @{i + 1}");
        var stored = string.Join(", ", Columns.Skip(1).Select(c => $"\"{c.Name}\""));
        var given = string.Join(", ", Columns.Skip(1).Select((_, i) => $"@{i + 1}"));
        cmd.CommandText = $"UPDATE Organization SET {string.Join(", ", set)} WHERE Id = @0 AND EXISTS (SELECT {stored} EXCEPT SELECT {given})";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        for (var i = 0; i < Columns.Length; i++)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = $"@{i}";
            param.Direction = ParameterDirection.Input;
            param.DbType = Columns[i].Type;
            param.IsNullable = Columns[i].Nullable;
            cmd.Parameters.Add(param);
        }
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is Organization_DTO record)
        {
            BindId(cmd.Parameters[0], id);
            BindValue(cmd.Parameters[1], "Abbreviation", typeof(string), record.Abbreviation);
            BindValue(cmd.Parameters[2], "Description", typeof(string), record.Description);
            BindValue(cmd.Parameters[3], "Disabled", typeof(bool), record.Disabled);
            BindValue(cmd.Parameters[4], "ExternalStatus", typeof(OrganizationExternalStatus?), record.ExternalStatus);
            BindValue(cmd.Parameters[5], "LastModified", typeof(System.DateTime?), record.LastModified);
            BindValue(cmd.Parameters[6], "Name", typeof(string), record.Name);
            BindValue(cmd.Parameters[7], "Type", typeof(OrganizationType?), record.Type);
            BindValue(cmd.Parameters[8], "Uuid", typeof(string), record.Uuid);
            BindSyncId(cmd.Parameters[9], record.Id);
            BindSyncStatus(cmd.Parameters[10], record);
        }
    }
}

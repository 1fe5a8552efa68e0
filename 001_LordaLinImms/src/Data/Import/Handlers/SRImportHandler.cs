using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for cases (SR table) from the case downloads and the upload replies. The
/// references become local ids of their tables; the nested collections go to their own handlers.
/// </summary>
internal sealed class SRImportHandler : SyncIdImportHandler
{
    private static readonly (string Name, DbType Type)[] Columns =
    [
        ("Id", DbType.Int64), ("SyncId", DbType.Int64), ("SyncStatus", DbType.Int32),
        ("CategoryId", DbType.Int64), ("ContractId", DbType.Int64), ("CreatedById", DbType.Int64), ("DeviceId", DbType.Int64),
        ("JobNumberId", DbType.Int64), ("LocationId", DbType.Int64), ("PriorityId", DbType.Int64), ("StateId", DbType.Int64),
        ("UpdatedById", DbType.Int64), ("ActualStart", DbType.DateTime), ("AllTasks", DbType.Int64), ("Closed", DbType.DateTime),
        ("CompletedTasks", DbType.Int64), ("CompletedTasksPercent", DbType.Int64), ("CompletedTimePercent", DbType.Int64),
        ("Cpi", DbType.Double), ("Created", DbType.DateTime), ("Description", DbType.String), ("DueDate", DbType.DateTime),
        ("DueDateAutoAssigned", DbType.Boolean), ("EarnedMinutes", DbType.Int32), ("EstimatedMinutes", DbType.Int32),
        ("ExternalNumber", DbType.String), ("GroupingEntityBuildId", DbType.Int32), ("LastModified", DbType.DateTime),
        ("LastStateChange", DbType.DateTime), ("LastTaskCompleted", DbType.DateTime), ("LastUpdateComment", DbType.String),
        ("Name", DbType.String), ("Number", DbType.String), ("OccurrenceDate", DbType.DateTime), ("Origin", DbType.String),
        ("OverBudget", DbType.Boolean), ("PlannedStart", DbType.DateTime), ("RemainingMinutes", DbType.Int32),
        ("ReportedOn", DbType.DateTime), ("SourceRuleGroupingEntityId", DbType.Int64), ("TotalActivityMinutes", DbType.Int32),
        ("TotalBillableLaborMinutes", DbType.Int32), ("Updated", DbType.DateTime), ("Uuid", DbType.String),
        ("DrawingPinId", DbType.Int64),
    ];

    internal SRImportHandler() : base("SR", [typeof(SR_DTO), typeof(SR_MDTO)])
    { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = $"INSERT INTO SR ({string.Join(", ", Columns.Select(c => $"\"{c.Name}\""))}) VALUES({string.Join(", ", Columns.Select((_, i) => $"@{i}"))})";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Skips rows whose stored values already match.
        var set = Columns.Skip(1).Select((c, i) => $"\"{c.Name}\" = @{i + 1}");
        var stored = string.Join(", ", Columns.Skip(1).Select(c => $"\"{c.Name}\""));
        var given = string.Join(", ", Columns.Skip(1).Select((_, i) => $"@{i + 1}"));
        cmd.CommandText = $"UPDATE SR SET {string.Join(", ", set)} WHERE Id = @0 AND EXISTS (SELECT {stored} EXCEPT SELECT {given})";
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
            param.IsNullable = i != 0;
            cmd.Parameters.Add(param);
        }
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is not SR_DTO m)
        {
            return;
        }

        var p = cmd.Parameters;
        BindId(p[0], id);
        BindSyncId(p[1], m.Id);
        BindSyncStatus(p[2], m);
        BindForeignKey(p[3], "CategoryId", "EntityCategory", m.Category, modelSet, idSet);
        BindForeignKey(p[4], "ContractId", "Contract", m.Contract, modelSet, idSet);
        BindForeignKey(p[5], "CreatedById", "Person", m.CreatedBy, modelSet, idSet);
        BindForeignKey(p[6], "DeviceId", "Device", m.Device, modelSet, idSet);
        BindForeignKey(p[7], "JobNumberId", "JobNumber", m.JobNumber, modelSet, idSet);
        BindForeignKey(p[8], "LocationId", "Location", m.Location, modelSet, idSet);
        BindForeignKey(p[9], "PriorityId", "Priority", m.Priority, modelSet, idSet);
        BindForeignKey(p[10], "StateId", "EntityState", m.State, modelSet, idSet);
        BindForeignKey(p[11], "UpdatedById", "Person", m.UpdatedBy, modelSet, idSet);
        BindValue(p[12], "ActualStart", typeof(DateTime?), m.ActualStart);
        BindValue(p[13], "AllTasks", typeof(long?), m.AllTasks);
        BindValue(p[14], "Closed", typeof(DateTime?), m.Closed);
        BindValue(p[15], "CompletedTasks", typeof(long?), m.CompletedTasks);
        BindValue(p[16], "CompletedTasksPercent", typeof(long?), m.CompletedTasksPercent);
        BindValue(p[17], "CompletedTimePercent", typeof(long?), m.CompletedTimePercent);
        BindValue(p[18], "Cpi", typeof(double?), m.Cpi);
        BindValue(p[19], "Created", typeof(DateTime?), m.Created);
        BindValue(p[20], "Description", typeof(string), m.Description);
        BindValue(p[21], "DueDate", typeof(DateTime?), m.DueDate);
        BindValue(p[22], "DueDateAutoAssigned", typeof(bool), m.DueDateAutoAssigned);
        BindValue(p[23], "EarnedMinutes", typeof(int?), m.EarnedMinutes);
        BindValue(p[24], "EstimatedMinutes", typeof(int?), m.EstimatedMinutes);
        BindValue(p[25], "ExternalNumber", typeof(string), m.ExternalNumber);
        BindValue(p[26], "GroupingEntityBuildId", typeof(int), m.GroupingEntityBuildId);
        BindValue(p[27], "LastModified", typeof(DateTime?), m.LastModified);
        BindValue(p[28], "LastStateChange", typeof(DateTime?), m.LastStateChange);
        BindValue(p[29], "LastTaskCompleted", typeof(DateTime?), m.LastTaskCompleted);
        BindValue(p[30], "LastUpdateComment", typeof(string), m.LastUpdateComment);
        BindValue(p[31], "Name", typeof(string), m.Name);
        BindValue(p[32], "Number", typeof(string), m.Number);
        BindValue(p[33], "OccurrenceDate", typeof(DateTime?), m.OccurrenceDate);
        BindValue(p[34], "Origin", typeof(Origin?), m.Origin);
        BindValue(p[35], "OverBudget", typeof(bool), m.OverBudget);
        BindValue(p[36], "PlannedStart", typeof(DateTime?), m.PlannedStart);
        BindValue(p[37], "RemainingMinutes", typeof(int?), m.RemainingMinutes);
        BindValue(p[38], "ReportedOn", typeof(DateTime?), m.ReportedOn);
        BindValue(p[39], "SourceRuleGroupingEntityId", typeof(long?), m.SourceRuleGroupingEntityId);
        BindValue(p[40], "TotalActivityMinutes", typeof(int), m.TotalActivityMinutes);
        BindValue(p[41], "TotalBillableLaborMinutes", typeof(int), m.TotalBillableLaborMinutes);
        BindValue(p[42], "Updated", typeof(DateTime?), m.Updated);
        BindValue(p[43], "Uuid", typeof(string), m.Uuid);
        BindForeignKey(p[44], "DrawingPinId", "DrawingPin", m.DrawingPin, modelSet, idSet);
    }
}

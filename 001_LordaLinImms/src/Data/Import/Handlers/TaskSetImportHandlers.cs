/*
 * Writes synced task-set DTOs into local tables through four import handlers, one per table. Each
 * handler builds an insert command and an update command that share one positional parameter
 * layout from its CreateCommandParameters, and BindParameters then fills those parameters by index
 * from a DTO. Foreign keys are bound through modelSet and idSet. The link handler also builds an
 * id map whose keys pair the sync id with a tuple of its two foreign keys, so rows can be matched
 * by that pair as well as by sync id.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

internal sealed class TaskSetEntityStateLinkImportHandler : SyncIdCompositeKeyImportHandler
{
  /// <summary>
  /// Column names shared by the id-map query, the targeted id-map load and the foreign-key binding,
  /// so each column is named in one place.
  /// </summary>
  private const string TaskSetTemplateIdColumn = "TaskSetTemplateId";
  private const string ScopeStateIdColumn = "ScopeStateId";

  internal TaskSetEntityStateLinkImportHandler() : base(
    "TaskSetEntityStateLink", 
    typeof(TaskSetEntityStateLink_DTO))
  {
  }

  /// <summary>
  /// Reads every row that has a sync id or either foreign key and registers it under a DataModelKey
  /// of (syncId, (TaskSetTemplateId, ScopeStateId)). A NULL SyncId becomes 0. For example, row Id 7
  /// with SyncId NULL, TaskSetTemplateId 3 and ScopeStateId 9 is registered under (0, (3, 9)).
  /// </summary>
  public override async Task<IDataTableIdMap> LoadIdMap(
    IDataTableIdGenerator idGenerator, 
    Func<DbCommand> dbCommandFactory, 
    CancellationToken ct= default)
  {
    var cmd = dbCommandFactory();

    try
    {
      cmd.CommandText =
        $"SELECT {IdColumn}, {SyncIdColumn}" +
        $", {TaskSetTemplateIdColumn}, {ScopeStateIdColumn} " +
        $" FROM {TableName} WHERE {SyncIdColumn} IS NOT NULL" +
        $"    OR {TaskSetTemplateIdColumn} IS NOT NULL" +
        $"    OR {ScopeStateIdColumn} IS NOT NULL";

      var map = new DataTableKeyMap(TableName, idGenerator, null);
      var reader = await cmd.ExecuteReaderAsync(ct);

      try
      {
        while (await reader.ReadAsync(ct))
        {
          var id = reader.GetInt64(IdColumn);
          // A NULL sync id is read as 0, so 0 stands for "no sync id" in the keys built below.
          var syncId = !reader.IsDBNull(SyncIdColumn) ? reader.GetInt64(SyncIdColumn) : 0;

          long? teId = reader.IsDBNull(TaskSetTemplateIdColumn) ? null : reader.GetInt64(TaskSetTemplateIdColumn);
          long? faId = reader.IsDBNull(ScopeStateIdColumn) ? null : reader.GetInt64(ScopeStateIdColumn);

          // The SQL filter lets through a row whose SyncId is stored as 0 with both foreign keys
          // NULL. That row would get the key (0, (null, null)), which carries nothing to match on,
          // so it is skipped here.
          if (syncId == 0 && teId == null && faId == null)
          {
            continue;
          }

          // The tuple order is TaskSetTemplate first and ScopeState second. GetKey and ToLocalKey
          // use the same order, so changing one of them requires changing all three.
          var key = new DataModelKey(syncId, Tuple.Create(teId, faId));
          map.RegisterExisting(id, key);
        }

        return map;
      }
      finally
      {
        // The nested finally blocks dispose the reader before the command. The command is still
        // disposed if ExecuteReaderAsync or a read throws.
        await reader.DisposeAsync();
      }
    }
    finally
    {
      await cmd.DisposeAsync();
    }
  }

  /// <summary>
  /// This handler always accepts a targeted load, whatever the model set holds.
  /// </summary>
  public override bool SupportsTargetedIdMap(IDataModelMapSet modelSet) { return true; }

  internal override Task<IDataTableIdMap> LoadTargetedIdMap (
    IDataModelMapSet modelSet, 
    IReadOnlyDictionary<string, IDataTableIdMap> idSet,
    IDataTableIdGenerator idGenerator, 
    Func<DbCommand> dbCommandFactory, 
    CancellationToken ct= default)
  {
    // Hands the base loader the two foreign-key columns, typed Int64, that make up the tuple part
    // of this handler's key.
    return LoadTargetedIdMap(modelSet, idSet, idGenerator, dbCommandFactory,
      [(TaskSetTemplateIdColumn, DbType.Int64),
      (ScopeStateIdColumn, DbType.Int64)],
      ct);
  }

  /// <summary>
  /// The table names are given in tuple order. ScopeState ids resolve against the EntityState
  /// table, not a ScopeState table.
  /// </summary>
  protected override DataModelKey ToLocalKey(DataModelKey key, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
  {
    return ToLocalKey("TaskSetTemplate", "EntityState", key, idSet);
  }
    
  /// <summary>
  /// Returns null when the model is not a link or has neither reference. This matches LoadIdMap,
  /// which skips rows with no foreign keys. Otherwise it returns (TaskSetTemplate.Id,
  /// ScopeState.Id), and either element may be null.
  /// </summary>
  protected override object? GetKey(IModelId? value)
  {
    var link = value as TaskSetEntityStateLink_DTO;

    if (link == null || (link.TaskSetTemplate == null && link.ScopeState == null))
    {
      return null;
    }

    return Tuple.Create(link.TaskSetTemplate?.Id, link.ScopeState?.Id);
  }

  protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();

    // The parameter positions follow this column list, so ScopeStateId is @4 and TaskSetTemplateId
    // is @5. That is the reverse of the key tuple order.
    cmd.CommandText = @"INSERT OR REPLACE INTO TaskSetEntityStateLink (""Id"", ""SyncId"", ""SyncStatus"", ""AutoTransition"", ""ScopeStateId"", ""TaskSetTemplateId"") VALUES(@0, @1, @2, @3, @4, @5)";
    CreateCommandParameters(cmd);

    return cmd;
  }

  protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();

    // The EXISTS clause yields a row only when the stored column values differ from @1–@5. EXCEPT
    // compares NULLs as equal, so an unchanged row is not rewritten. For example, stored (5, 1, 0,
    // NULL, 3) against new (5, 1, 0, NULL, 3) leaves EXCEPT empty and nothing is updated.
    cmd.CommandText = @"UPDATE OR REPLACE TaskSetEntityStateLink SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""AutoTransition"" = @3, ""ScopeStateId"" = @4, ""TaskSetTemplateId"" = @5 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""AutoTransition"", ""ScopeStateId"", ""TaskSetTemplateId"" EXCEPT SELECT @1, @2, @3, @4, @5)";
    CreateCommandParameters(cmd);

    return cmd;
  }

  private static void CreateCommandParameters (DbCommand cmd)
  {
    var p0 = cmd.CreateParameter();
    p0.ParameterName = "@0";
    p0.Direction = ParameterDirection.Input;
    p0.DbType = DbType.Int64;
    p0.IsNullable = false;
    cmd.Parameters.Add(p0);

    var p1 = cmd.CreateParameter();
    p1.ParameterName = "@1";
    p1.Direction = ParameterDirection.Input;
    p1.DbType = DbType.Int64;
    p1.IsNullable = true;
    cmd.Parameters.Add(p1);

    var p2 = cmd.CreateParameter();
    p2.ParameterName = "@2";
    p2.Direction = ParameterDirection.Input;
    p2.DbType = DbType.Int32;
    p2.IsNullable = false;
    cmd.Parameters.Add(p2);

    var p3 = cmd.CreateParameter();
    p3.ParameterName = "@3";
    p3.Direction = ParameterDirection.Input;
    p3.DbType = DbType.Boolean;
    p3.IsNullable = false;
    cmd.Parameters.Add(p3);

    var p4 = cmd.CreateParameter();
    p4.ParameterName = "@4";
    p4.Direction = ParameterDirection.Input;
    p4.DbType = DbType.Int64;
    p4.IsNullable = true;
    cmd.Parameters.Add(p4);

    var p5 = cmd.CreateParameter();
    p5.ParameterName = "@5";
    p5.Direction = ParameterDirection.Input;
    p5.DbType = DbType.Int64;
    p5.IsNullable = true;
    cmd.Parameters.Add(p5);
  }

  /// <summary>
  /// Binds by position, so each index must match CreateCommandParameters and the SQL column order.
  /// A model of any other type leaves all parameters as they were.
  /// </summary>
  protected override void BindParameters(
    DbCommand cmd, 
    long id, 
    IClassCode model, 
    IDataModelMapSet modelSet, 
    IReadOnlyDictionary<string, IDataTableIdMap> idSet) 
  {
    var link = model as TaskSetEntityStateLink_DTO;

    if (link != null)
    {
      BindId(cmd.Parameters[0], id);
      BindSyncId(cmd.Parameters[1], link.Id);
      BindSyncStatus(cmd.Parameters[2], link);
      BindValue(cmd.Parameters[3], "AutoTransition", typeof(bool), link.AutoTransition);
      // The ScopeState reference is resolved against the EntityState table, the same table
      // ToLocalKey uses.
      BindForeignKey(cmd.Parameters[4], ScopeStateIdColumn, "EntityState", link.ScopeState, modelSet, idSet);
      BindForeignKey(cmd.Parameters[5], TaskSetTemplateIdColumn, "TaskSetTemplate", link.TaskSetTemplate, modelSet, idSet);
    }
  }
}

/// <summary>
/// Maps task-template entries to a TaskSetEntityStateLink row. Unlike the handler above, it uses
/// only the SyncId-based base handler and adds no composite key.
/// </summary>
internal sealed class TaskSetEntityStateTaskTemplateLinkImportHandler : SyncIdImportHandler
{
  internal TaskSetEntityStateTaskTemplateLinkImportHandler() : base(
    "TaskSetEntityStateTaskTemplateLink", 
    typeof(TaskSetEntityStateTaskTemplateLink_DTO))
  {
  }

  protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();

    cmd.CommandText = @"INSERT OR REPLACE INTO TaskSetEntityStateTaskTemplateLink (""Id"", ""SyncId"", ""SyncStatus"", ""Optional"", ""Repeating"", ""TaskSetEntityStateId"", ""TaskTemplateId"") VALUES(@0, @1, @2, @3, @4, @5, @6)";
    CreateCommandParameters(cmd);

    return cmd;
  }

  protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();

    // Uses the same EXCEPT test as the other update commands, so only rows whose values changed
    // are written.
    cmd.CommandText = @"UPDATE OR REPLACE TaskSetEntityStateTaskTemplateLink SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""Optional"" = @3, ""Repeating"" = @4, ""TaskSetEntityStateId"" = @5, ""TaskTemplateId"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""Optional"", ""Repeating"", ""TaskSetEntityStateId"", ""TaskTemplateId"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
    CreateCommandParameters(cmd);

    return cmd;
  }

  private static void CreateCommandParameters (DbCommand cmd)
  {
    var p0 = cmd.CreateParameter();
    p0.ParameterName = "@0";
    p0.Direction = ParameterDirection.Input;
    p0.DbType = DbType.Int64;
    p0.IsNullable = false;
    cmd.Parameters.Add(p0);

    var p1 = cmd.CreateParameter();
    p1.ParameterName = "@1";
    p1.Direction = ParameterDirection.Input;
    p1.DbType = DbType.Int64;
    p1.IsNullable = true;
    cmd.Parameters.Add(p1);

    var p2 = cmd.CreateParameter();
    p2.ParameterName = "@2";
    p2.Direction = ParameterDirection.Input;
    p2.DbType = DbType.Int32;
    p2.IsNullable = false;
    cmd.Parameters.Add(p2);

    var p3 = cmd.CreateParameter();
    p3.ParameterName = "@3";
    p3.Direction = ParameterDirection.Input;
    p3.DbType = DbType.Boolean;
    p3.IsNullable = false;
    cmd.Parameters.Add(p3);

    var p4 = cmd.CreateParameter();
    p4.ParameterName = "@4";
    p4.Direction = ParameterDirection.Input;
    p4.DbType = DbType.Boolean;
    p4.IsNullable = false;
    cmd.Parameters.Add(p4);

    var p5 = cmd.CreateParameter();
    p5.ParameterName = "@5";
    p5.Direction = ParameterDirection.Input;
    p5.DbType = DbType.Int64;
    p5.IsNullable = true;
    cmd.Parameters.Add(p5);

    var p6 = cmd.CreateParameter();
    p6.ParameterName = "@6";
    p6.Direction = ParameterDirection.Input;
    p6.DbType = DbType.Int64;
    p6.IsNullable = true;
    cmd.Parameters.Add(p6);
  }

  protected override void BindParameters(
    DbCommand cmd, 
    long id, 
    IClassCode model, 
    IDataModelMapSet modelSet, 
    IReadOnlyDictionary<string, IDataTableIdMap> idSet) 
  {
    var link = model as TaskSetEntityStateTaskTemplateLink_DTO;

    if (link != null)
    {
      BindId(cmd.Parameters[0], id);
      BindSyncId(cmd.Parameters[1], link.Id);
      BindSyncStatus(cmd.Parameters[2], link);
      BindValue(cmd.Parameters[3], "Optional", typeof(bool), link.Optional);
      BindValue(cmd.Parameters[4], "Repeating", typeof(bool), link.Repeating);
      // The TaskSetEntityState reference resolves against the TaskSetEntityStateLink table, whose
      // ids come from the handler above.
      BindForeignKey(cmd.Parameters[5], "TaskSetEntityStateId", "TaskSetEntityStateLink", link.TaskSetEntityState, modelSet, idSet);
      BindForeignKey(cmd.Parameters[6], "TaskTemplateId", "TaskTemplate", link.TaskTemplate, modelSet, idSet);
    }
  }
}

/// <summary>
/// Stores four DTO types in the single TaskSet table. They are told apart by the DTYPE
/// discriminator column.
/// </summary>
internal sealed class TaskSetImportHandler : SyncIdImportHandler
{
  internal TaskSetImportHandler() : base(
    "TaskSet", 
    typeof(DeviceTaskSet_DTO),
    typeof(SRFormTaskSet_DTO),
    typeof(TaskSet_DTO),
    typeof(WTFormTaskSet_DTO))
  {
  }

  protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();
    cmd.CommandText = @"INSERT OR REPLACE INTO TaskSet (""Id"", ""SyncId"", ""SyncStatus"", ""TaskSetTemplateId"", ""DTYPE"") VALUES(@0, @1, @2, @3, @4)";
    CreateCommandParameters(cmd);
    return cmd;
  }

  protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();
    cmd.CommandText = @"UPDATE OR REPLACE TaskSet SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""TaskSetTemplateId"" = @3, ""DTYPE"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""TaskSetTemplateId"", ""DTYPE"" EXCEPT SELECT @1, @2, @3, @4)";
    CreateCommandParameters(cmd);
    return cmd;
  }

  private static void CreateCommandParameters(DbCommand cmd)
  {
    var p0 = cmd.CreateParameter();
    p0.ParameterName = "@0";
    p0.Direction = ParameterDirection.Input;
    p0.DbType = DbType.Int64;
    p0.IsNullable = false;
    cmd.Parameters.Add(p0);

    var p1 = cmd.CreateParameter();
    p1.ParameterName = "@1";
    p1.Direction = ParameterDirection.Input;
    p1.DbType = DbType.Int64;
    p1.IsNullable = true;
    cmd.Parameters.Add(p1);

    var p2 = cmd.CreateParameter();
    p2.ParameterName = "@2";
    p2.Direction = ParameterDirection.Input;
    p2.DbType = DbType.Int32;
    p2.IsNullable = false;
    cmd.Parameters.Add(p2);

    var p3 = cmd.CreateParameter();
    p3.ParameterName = "@3";
    p3.Direction = ParameterDirection.Input;
    p3.DbType = DbType.Int64;
    p3.IsNullable = true; // TaskSetTemplateId
    cmd.Parameters.Add(p3);

    var p4 = cmd.CreateParameter();
    p4.ParameterName = "@4";
    // Carries the DTYPE string written by BindDiscriminator. No DbType is assigned to it here.
    p4.Direction = ParameterDirection.Input;
    p4.IsNullable = false;
    cmd.Parameters.Add(p4);
  }

  protected override void BindParameters(
    DbCommand cmd, 
    long id, 
    IClassCode model, 
    IDataModelMapSet modelSet, 
    IReadOnlyDictionary<string, IDataTableIdMap> idSet)
  {
    // Columns @0–@3 are bound only for a TaskSet_DTO. The later checks run independently and
    // overwrite only @4. For example, a model that is both TaskSet_DTO and DeviceTaskSet_DTO first
    // gets "TaskSet" and ends with "DeviceTaskSet".
    if (model is TaskSet_DTO ts)
    {
      BindId(cmd.Parameters[0], id);
      BindSyncId(cmd.Parameters[1], ts.Id);
      BindSyncStatus(cmd.Parameters[2], ts);
      BindForeignKey(cmd.Parameters[3], "TaskSetTemplateId", "TaskSetTemplate", ts.TaskSetTemplate, modelSet, idSet);
      BindDiscriminator(cmd.Parameters[4], "TaskSet");
    }
      
    if (model is DeviceTaskSet_DTO)
    {
      BindDiscriminator(cmd.Parameters[4], "DeviceTaskSet");
    }
      
    if (model is SRFormTaskSet_DTO)
    {
      BindDiscriminator(cmd.Parameters[4], "SRFormTaskSet");
    }
      
    if (model is WTFormTaskSet_DTO)
    {
      BindDiscriminator(cmd.Parameters[4], "WTFormTaskSet");
    }
  }
}

/// <summary>
/// Stores links between task-set templates and attribute choices. Both references are required
/// columns.
/// </summary>
internal sealed class TaskSetTemplateAttributeChoiceImportHandler : SyncIdImportHandler
{
  internal TaskSetTemplateAttributeChoiceImportHandler() : base(
    "TaskSetTemplateAttributeChoice", 
    typeof(TaskSetTemplateAttributeChoice_DTO))
  {
  }

  protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();

    cmd.CommandText = @"INSERT OR REPLACE INTO TaskSetTemplateAttributeChoice (""Id"", ""AttributeChoiceId"", ""TaskSetTemplateId"", ""SyncId"", ""SyncStatus"") VALUES(@0, @1, @2, @3, @4)";
    CreateCommandParameters(cmd);

    return cmd;
  }

  protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
  {
    var cmd = dbCommandFactory();

    // Here the foreign keys come before the sync columns, so @1 and @2 are the foreign keys and @3
    // and @4 are SyncId and SyncStatus. BindParameters follows this order.
    cmd.CommandText = @"UPDATE OR REPLACE TaskSetTemplateAttributeChoice SET ""AttributeChoiceId"" = @1, ""TaskSetTemplateId"" = @2, ""SyncId"" = @3, ""SyncStatus"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""AttributeChoiceId"", ""TaskSetTemplateId"", ""SyncId"", ""SyncStatus"" EXCEPT SELECT @1, @2, @3, @4)";
    CreateCommandParameters(cmd);

    return cmd;
  }

  private static void CreateCommandParameters (DbCommand cmd)
  {
    var p0 = cmd.CreateParameter();
    p0.ParameterName = "@0";
    p0.Direction = ParameterDirection.Input;
    p0.DbType = DbType.Int64;
    p0.IsNullable = false;
    cmd.Parameters.Add(p0);

    // Unlike the other handlers, the foreign-key parameters here are not nullable.
    var p1 = cmd.CreateParameter();
    p1.ParameterName = "@1";
    p1.Direction = ParameterDirection.Input;
    p1.DbType = DbType.Int64;
    p1.IsNullable = false;
    cmd.Parameters.Add(p1);

    var p2 = cmd.CreateParameter();
    p2.ParameterName = "@2";
    p2.Direction = ParameterDirection.Input;
    p2.DbType = DbType.Int64;
    p2.IsNullable = false;
    cmd.Parameters.Add(p2);

    var p3 = cmd.CreateParameter();
    p3.ParameterName = "@3";
    p3.Direction = ParameterDirection.Input;
    p3.DbType = DbType.Int64;
    p3.IsNullable = true;
    cmd.Parameters.Add(p3);

    var p4 = cmd.CreateParameter();
    p4.ParameterName = "@4";
    p4.Direction = ParameterDirection.Input;
    p4.DbType = DbType.Int32;
    p4.IsNullable = false;
    cmd.Parameters.Add(p4);
  }

  protected override void BindParameters(
    DbCommand cmd, 
    long id, 
    IClassCode model, 
    IDataModelMapSet modelSet, 
    IReadOnlyDictionary<string, IDataTableIdMap> idSet) 
  {
    var link = model as TaskSetTemplateAttributeChoice_DTO;

    if (link != null)
    {
      // The indexes follow this table's column order: foreign keys first, then the sync fields.
      BindId(cmd.Parameters[0], id);
      BindForeignKey(cmd.Parameters[1], "AttributeChoiceId", "AttributeChoice", link.AttributeChoice, modelSet, idSet);
      BindForeignKey(cmd.Parameters[2], "TaskSetTemplateId", "TaskSetTemplate", link.TaskSetTemplate, modelSet, idSet);
      BindSyncId(cmd.Parameters[3], link.Id);
      BindSyncStatus(cmd.Parameters[4], link);
    }
  }
}

/*
 * Writes SMS contract notification rules into the local SmsContractNotificationRule table.
 * CreateInsertCommand and CreateUpdateCommand attach the same eighteen positional parameters, and
 * BindParameters fills them from one SmsContractNotificationRule_DTO. The SQL column lists, the
 * order in CreateCommandParameters and the indexes in BindParameters therefore change together.
 * Four foreign keys go through BindForeignKey: Contract, plus CreatedBy, Person and UpdatedBy,
 * which all point at the Person table. Every other field is bound as a plain value.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

#nullable enable

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SmsContractNotificationRuleImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// The name given to the base is the table both SQL texts write to; BindParameters acts only on
    /// the DTO type listed here.
    /// </summary>
    internal SmsContractNotificationRuleImportHandler()
        : base("SmsContractNotificationRule", [
            typeof(SmsContractNotificationRule_DTO)
        ])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE swaps in the incoming row when its Id or another unique key is already
        // stored. Order is a SQL keyword, and the double quotes around column names are what let
        // it serve as a column here.
        cmd.CommandText = "INSERT OR REPLACE INTO SmsContractNotificationRule (\"Id\", \"Assignee\", \"ContractId\", \"Created\", \"CreatedById\", \"Creator\", \"Name\", \"NotificationTime\", \"OnCall\", \"Order\", \"PersonId\", \"PriorityEnum\", \"Updated\", \"UpdatedById\", \"Uuid\", \"Watcher\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT guard compares the stored row with @1..@17 and updates only when
        // at least one value differs. If every value already matches, with NULLs treated as equal
        // by EXCEPT, no row changes. Changing only Watcher from false to true is enough to make
        // the update run. Id in @0 is matched, never set.
        cmd.CommandText = "UPDATE OR REPLACE SmsContractNotificationRule SET \"Assignee\" = @1, \"ContractId\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"Creator\" = @5, \"Name\" = @6, \"NotificationTime\" = @7, \"OnCall\" = @8, \"Order\" = @9, \"PersonId\" = @10, \"PriorityEnum\" = @11, \"Updated\" = @12, \"UpdatedById\" = @13, \"Uuid\" = @14, \"Watcher\" = @15, \"SyncId\" = @16, \"SyncStatus\" = @17 WHERE Id = @0 AND EXISTS (SELECT \"Assignee\", \"ContractId\", \"Created\", \"CreatedById\", \"Creator\", \"Name\", \"NotificationTime\", \"OnCall\", \"Order\", \"PersonId\", \"PriorityEnum\", \"Updated\", \"UpdatedById\", \"Uuid\", \"Watcher\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@0";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
        {
            // The four flag columns (Assignee, Creator, OnCall, Watcher) are declared Boolean and
            // non-nullable, matching the plain bool values BindParameters passes for them.
            var p = cmd.CreateParameter();
            p.ParameterName = "@1";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Boolean;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@2";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@3";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.DateTime;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@4";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@5";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Boolean;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
        {
            // Name, NotificationTime, PriorityEnum and Uuid get no DbType, so their stored type is
            // left to the provider and the bound value.
            var p = cmd.CreateParameter();
            p.ParameterName = "@6";
            p.Direction = ParameterDirection.Input;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@7";
            p.Direction = ParameterDirection.Input;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@8";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Boolean;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
        {
            // Order is a nullable Int32, matching the int? bound at index 9.
            var p = cmd.CreateParameter();
            p.ParameterName = "@9";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int32;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@10";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@11";
            p.Direction = ParameterDirection.Input;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@12";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.DateTime;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@13";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@14";
            p.Direction = ParameterDirection.Input;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@15";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Boolean;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@16";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@17";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int32;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
    }

    /// <summary>
    /// Binds one DTO into a command from either create method; a model of any other type leaves
    /// every parameter as it was.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is SmsContractNotificationRule_DTO obj)
        {
            // The id argument becomes the primary key, while obj.Id is stored in SyncId at index
            // 16.
            BindId(cmd.Parameters[0], id);
            BindValue(cmd.Parameters[1], "Assignee", typeof(bool), obj.Assignee);
            BindForeignKey(cmd.Parameters[2], "ContractId", "Contract", obj.Contract, modelSet, idSet);
            BindValue(cmd.Parameters[3], "Created", typeof(DateTime?), obj.Created);
            BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", obj.CreatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[5], "Creator", typeof(bool), obj.Creator);
            BindValue(cmd.Parameters[6], "Name", typeof(string), obj.Name);
            // The enum fields are passed with their nullable enum type as the declared type;
            // BindValue turns that into the column value, since no DbType was set.
            BindValue(cmd.Parameters[7], "NotificationTime", typeof(SmsNotificationTime?), obj.NotificationTime);
            BindValue(cmd.Parameters[8], "OnCall", typeof(bool), obj.OnCall);
            BindValue(cmd.Parameters[9], "Order", typeof(int?), obj.Order);
            // PersonId, CreatedById and UpdatedById all resolve against the Person table, each
            // from its own DTO reference.
            BindForeignKey(cmd.Parameters[10], "PersonId", "Person", obj.Person, modelSet, idSet);
            BindValue(cmd.Parameters[11], "PriorityEnum", typeof(PriorityEnum?), obj.PriorityEnum);
            BindValue(cmd.Parameters[12], "Updated", typeof(DateTime?), obj.Updated);
            BindForeignKey(cmd.Parameters[13], "UpdatedById", "Person", obj.UpdatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[14], "Uuid", typeof(string), obj.Uuid);
            BindValue(cmd.Parameters[15], "Watcher", typeof(bool), obj.Watcher);
            BindSyncId(cmd.Parameters[16], obj.Id);
            // SyncStatus is taken from the whole DTO and fills the last parameter, the
            // non-nullable Int32.
            BindSyncStatus(cmd.Parameters[17], obj);
        }
    }
}

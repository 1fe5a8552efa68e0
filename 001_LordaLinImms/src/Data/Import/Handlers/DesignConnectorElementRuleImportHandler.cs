/*
 * Writes design connector element rules into the local DesignConnectorElementRule table from a
 * single DTO type, flattening the optional Attribute object into three Attribute_ columns. The
 * insert and update commands share thirteen parameters created in column order, and BindParameters
 * fills them by index. The update is guarded so it runs only when at least one stored value
 * differs from the bound one.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DesignConnectorElementRuleImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Only one DTO type is passed, matching the single cast block in BindParameters.
        /// </summary>
        internal DesignConnectorElementRuleImportHandler() : base("DesignConnectorElementRule", typeof(DesignConnectorElementRule_DTO)) { }

        protected override DbCommand CreateInsertCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE overwrites a row that collides on a unique key rather than
            // failing; placeholders @0 to @12 line up with the column list.
            cmd.CommandText = "INSERT OR REPLACE INTO DesignConnectorElementRule (\"Id\", \"Attribute_Name\", \"Attribute_Operand\", \"Attribute_Value\", \"Comment\", \"DesignElementName\", \"Disabled\", \"ProfileId\", \"TypeId\", \"SyncId\", \"SyncStatus\", \"Source\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS (... EXCEPT ...) test compares the twelve stored columns with @1 to @12,
            // treating NULL as equal to NULL, so an identical row is left untouched and the update
            // reports zero rows. Example: toggling Disabled from false to true leaves one row
            // after EXCEPT, and the update runs.
            cmd.CommandText = "UPDATE OR REPLACE DesignConnectorElementRule SET \"Attribute_Name\" = @1, \"Attribute_Operand\" = @2, \"Attribute_Value\" = @3, \"Comment\" = @4, \"DesignElementName\" = @5, \"Disabled\" = @6, \"ProfileId\" = @7, \"TypeId\" = @8, \"SyncId\" = @9, \"SyncStatus\" = @10, \"Source\" = @11, \"Uuid\" = @12 WHERE Id = @0 AND EXISTS (SELECT \"Attribute_Name\", \"Attribute_Operand\", \"Attribute_Value\", \"Comment\", \"DesignElementName\", \"Disabled\", \"ProfileId\", \"TypeId\", \"SyncId\", \"SyncStatus\", \"Source\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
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
                // The Attribute parts, Comment and DesignElementName (@1 to @5) get no DbType
                // here; they are bound with string or ElementRuleOperand? values.
                var p = cmd.CreateParameter();
                p.ParameterName = "@1";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@2";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@3";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@4";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@5";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                // Disabled is a non-nullable Boolean, matching the plain bool bound to it.
                var p = cmd.CreateParameter();
                p.ParameterName = "@6";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Boolean;
                p.IsNullable = false;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@7";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@8";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@9";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                // SyncStatus at @10 is the only Int32 slot and is marked non-nullable.
                var p = cmd.CreateParameter();
                p.ParameterName = "@10";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int32;
                p.IsNullable = false;
                cmd.Parameters.Add(p);
            }
            {
                // Source and Uuid have no DbType set; they take an AuthoritativeSource? and a
                // string respectively.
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
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
        }

        /// <summary>
        /// Binds all thirteen parameters from a DesignConnectorElementRule_DTO; any other model
        /// binds nothing and leaves them as they were.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            {
                var m = model as DesignConnectorElementRule_DTO;
                if (m != null)
                {
                    BindId(cmd.Parameters[0], id);
                    // If Attribute is null, the null-conditional access binds null to all three
                    // Attribute_ columns, so Operand is passed as a nullable enum type.
                    BindValue(cmd.Parameters[1], "Attribute_Name", typeof(string), m.Attribute?.Name);
                    BindValue(cmd.Parameters[2], "Attribute_Operand", typeof(ElementRuleOperand?), m.Attribute?.Operand);
                    BindValue(cmd.Parameters[3], "Attribute_Value", typeof(string), m.Attribute?.Value);
                    BindValue(cmd.Parameters[4], "Comment", typeof(string), m.Comment);
                    BindValue(cmd.Parameters[5], "DesignElementName", typeof(string), m.DesignElementName);
                    BindValue(cmd.Parameters[6], "Disabled", typeof(bool), m.Disabled);
                    // Profile and Type references are bound against the "DesignConnectorProfile"
                    // and "DeviceType" tables through modelSet and idSet.
                    BindForeignKey(cmd.Parameters[7], "ProfileId", "DesignConnectorProfile", m.Profile, modelSet, idSet);
                    BindForeignKey(cmd.Parameters[8], "TypeId", "DeviceType", m.Type, modelSet, idSet);
                    // The DTO's own Id is stored as SyncId, while @0 holds the local id argument.
                    BindSyncId(cmd.Parameters[9], m.Id);
                    BindSyncStatus(cmd.Parameters[10], m);
                    BindValue(cmd.Parameters[11], "Source", typeof(AuthoritativeSource?), m.Source);
                    BindValue(cmd.Parameters[12], "Uuid", typeof(string), m.Uuid);
                }
            }
        }
    }
}

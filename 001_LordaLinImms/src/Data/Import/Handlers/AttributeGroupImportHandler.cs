/*
 * Imports attribute group DTOs of five types into the single AttributeGroup table, giving each row
 * a local Id and keeping the DTO's Id as SyncId. The constructor hands the base class the table
 * name and the accepted types. The base then obtains an insert and an update command and calls
 * BindParameters for each model. Both commands share one parameter list, so the positional indexes
 * in BindParameters match @0 to @7 in either SQL text.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class AttributeGroupImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// The five types share one table and are told apart only by the DTYPE value chosen in
    /// BindParameters.
    /// </summary>
    internal AttributeGroupImportHandler()
        : base("AttributeGroup", 
            typeof(AssetAttributeGroup_DTO),
            typeof(AttributeGroup_DTO),
            typeof(DeviceAttributeGroup_DTO),
            typeof(LocationAttributeGroup_DTO),
            typeof(SRAttributeGroup_DTO))
    {
    }

protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var result = dbCommandFactory();
            // INSERT OR REPLACE is SQLite syntax: on a clash with the Id or another unique key,
            // the old row is deleted and the new one written instead of the statement failing.
            result.CommandText = "INSERT OR REPLACE INTO AttributeGroup (\"Id\", \"SyncId\", \"SyncStatus\", \"Name\", \"OrderNum\", \"Uuid\", \"DTYPE\", \"LastModified\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
            CreateCommandParameters(result);
            return result;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var result = dbCommandFactory();
            // The EXISTS guard skips rows that already hold the incoming values. The stored
            // columns EXCEPT the parameters give no row when all seven match, and EXCEPT counts
            // two NULLs as equal. For example, stored Name 'A' and OrderNum 3 against identical
            // parameters give an empty set and no write; an incoming OrderNum of 4 returns a row
            // and the update runs.
            result.CommandText = "UPDATE OR REPLACE AttributeGroup SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Name\" = @3, \"OrderNum\" = @4, \"Uuid\" = @5, \"DTYPE\" = @6, \"LastModified\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Name\", \"OrderNum\", \"Uuid\", \"DTYPE\", \"LastModified\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
            CreateCommandParameters(result);
            return result;
        }
        
        private static void CreateCommandParameters(DbCommand cmd) {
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
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);
            
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.DbType = DbType.Int32;
            p4.IsNullable = false;
            cmd.Parameters.Add(p4);
            
            var p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = ParameterDirection.Input;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);
            
            var p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = ParameterDirection.Input;
            p6.IsNullable = false;
            cmd.Parameters.Add(p6);
            
            var p7 = cmd.CreateParameter();
            p7.ParameterName = "@7";
            p7.Direction = ParameterDirection.Input;
            p7.DbType = DbType.DateTime;
            p7.IsNullable = true;
            cmd.Parameters.Add(p7);
        }
        
        protected override void BindParameters(DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet
        ) {
            // Binds all eight values with the base DTYPE; the checks below only replace @6.
            if (model is AttributeGroup_DTO attributeGroupDto) {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], attributeGroupDto.Id);
                BindSyncStatus(cmd.Parameters[2], attributeGroupDto);
                BindValue(cmd.Parameters[3], "Name", typeof(string), attributeGroupDto.Name);
                BindValue(cmd.Parameters[4], "OrderNum", typeof(int), attributeGroupDto.OrderNum);
                BindValue(cmd.Parameters[5], "Uuid", typeof(string), attributeGroupDto.Uuid);
                BindDiscriminator(cmd.Parameters[6], "AttributeGroup");
                BindValue(cmd.Parameters[7], "LastModified", typeof(DateTime?), attributeGroupDto.LastModified);
            }
            
            // These are separate ifs, and each touches only @6. A subtype model therefore gets its
            // other values from the block above only when it also passes that test. A model
            // matching none of the five types is left unbound.
            if (model is AssetAttributeGroup_DTO) {
                BindDiscriminator(cmd.Parameters[6], "AssetAttributeGroup");
            }
            
            if (model is DeviceAttributeGroup_DTO) {
                BindDiscriminator(cmd.Parameters[6], "DeviceAttributeGroup");
            }
            
            if (model is LocationAttributeGroup_DTO) {
                BindDiscriminator(cmd.Parameters[6], "LocationAttributeGroup");
            }
            
            if (model is SRAttributeGroup_DTO) {
                BindDiscriminator(cmd.Parameters[6], "SRAttributeGroup");
            }
        }
}

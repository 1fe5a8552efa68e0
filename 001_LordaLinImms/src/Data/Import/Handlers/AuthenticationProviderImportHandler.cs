/*
 * Imports AuthenticationProvider DTOs into the AuthenticationProvider table, one row per DTO, with
 * a local Id in @0 and the DTO's Id stored as SyncId. The base class is given the table name and
 * the single accepted type. It builds the insert and update commands through the two factory
 * overrides and calls BindParameters for each model. Both commands are filled by the same
 * CreateCommandParameters, so index n in BindParameters is always @n in either SQL text.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class AuthenticationProviderImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Only AuthenticationProvider_DTO is registered, and BindParameters binds nothing for any
    /// other model.
    /// </summary>
    internal AuthenticationProviderImportHandler()
        : base("AuthenticationProvider", 
            typeof(AuthenticationProvider_DTO))
    {
    }

protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var result = dbCommandFactory();
            // Columns and parameters follow each other one to one. Order is double-quoted because
            // ORDER is an SQL keyword and would otherwise break the statement. INSERT OR REPLACE
            // replaces an existing row with a clashing key instead of failing.
            result.CommandText = "INSERT OR REPLACE INTO AuthenticationProvider (\"Id\", \"SyncId\", \"SyncStatus\", \"Disabled\", \"ExternalUserIdHint\", \"ExternalUserIdRegex\", \"ExternalUserSystem\", \"Invisible\", \"LogoutUrl\", \"Name\", \"Type\", \"ReactivationPolicy\", \"UserPrompt\", \"Order\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(result);
            return result;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var result = dbCommandFactory();
            // The update only writes when some column differs from its parameter. The stored
            // values EXCEPT the incoming ones is empty when all thirteen match, with NULLs
            // counting as equal, so EXISTS is false. A provider re-imported with only UserPrompt
            // changed from NULL to 'Sign in' makes the set non-empty, and the row is rewritten.
            result.CommandText = "UPDATE OR REPLACE AuthenticationProvider SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Disabled\" = @3, \"ExternalUserIdHint\" = @4, \"ExternalUserIdRegex\" = @5, \"ExternalUserSystem\" = @6, \"Invisible\" = @7, \"LogoutUrl\" = @8, \"Name\" = @9, \"Type\" = @10, \"ReactivationPolicy\" = @11, \"UserPrompt\" = @12, \"Order\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Disabled\", \"ExternalUserIdHint\", \"ExternalUserIdRegex\", \"ExternalUserSystem\", \"Invisible\", \"LogoutUrl\", \"Name\", \"Type\", \"ReactivationPolicy\", \"UserPrompt\", \"Order\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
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
            
            // Disabled here and Invisible at @7 are non-nullable booleans, matching the bool type
            // passed when they are bound.
            var p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            p3.DbType = DbType.Boolean;
            p3.IsNullable = false;
            cmd.Parameters.Add(p3);
            
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);
            
            var p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = ParameterDirection.Input;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);
            
            var p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = ParameterDirection.Input;
            p6.IsNullable = true;
            cmd.Parameters.Add(p6);
            
            var p7 = cmd.CreateParameter();
            p7.ParameterName = "@7";
            p7.Direction = ParameterDirection.Input;
            p7.DbType = DbType.Boolean;
            p7.IsNullable = false;
            cmd.Parameters.Add(p7);
            
            var p8 = cmd.CreateParameter();
            p8.ParameterName = "@8";
            p8.Direction = ParameterDirection.Input;
            p8.IsNullable = true;
            cmd.Parameters.Add(p8);
            
            var p9 = cmd.CreateParameter();
            p9.ParameterName = "@9";
            p9.Direction = ParameterDirection.Input;
            p9.IsNullable = true;
            cmd.Parameters.Add(p9);
            
            var p10 = cmd.CreateParameter();
            p10.ParameterName = "@10";
            p10.Direction = ParameterDirection.Input;
            p10.IsNullable = true;
            cmd.Parameters.Add(p10);
            
            var p11 = cmd.CreateParameter();
            p11.ParameterName = "@11";
            p11.Direction = ParameterDirection.Input;
            p11.IsNullable = true;
            cmd.Parameters.Add(p11);
            
            var p12 = cmd.CreateParameter();
            p12.ParameterName = "@12";
            p12.Direction = ParameterDirection.Input;
            p12.IsNullable = true;
            cmd.Parameters.Add(p12);
            
            // Order is a non-nullable Int32, matching typeof(int) in BindParameters.
            var p13 = cmd.CreateParameter();
            p13.ParameterName = "@13";
            p13.Direction = ParameterDirection.Input;
            p13.DbType = DbType.Int32;
            p13.IsNullable = false;
            cmd.Parameters.Add(p13);
        }
        
        protected override void BindParameters(DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet
        ) {
            // Each BindValue call passes the column name and a CLR type along with the value. The
            // nullable enum types for ExternalUserSystem, Type and ReactivationPolicy pair with
            // the nullable @6, @10 and @11 parameters.
            if (model is AuthenticationProvider_DTO authenticationProviderDto) {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], authenticationProviderDto.Id);
                // The sync status is derived from the whole DTO rather than from a single
                // property.
                BindSyncStatus(cmd.Parameters[2], authenticationProviderDto);
                BindValue(cmd.Parameters[3], "Disabled", typeof(bool), authenticationProviderDto.Disabled);
                BindValue(cmd.Parameters[4], "ExternalUserIdHint", typeof(string), authenticationProviderDto.ExternalUserIdHint);
                BindValue(cmd.Parameters[5], "ExternalUserIdRegex", typeof(string), authenticationProviderDto.ExternalUserIdRegex);
                BindValue(cmd.Parameters[6], "ExternalUserSystem", typeof(ExternalUserSystem?), authenticationProviderDto.ExternalUserSystem);
                BindValue(cmd.Parameters[7], "Invisible", typeof(bool), authenticationProviderDto.Invisible);
                BindValue(cmd.Parameters[8], "LogoutUrl", typeof(string), authenticationProviderDto.LogoutUrl);
                BindValue(cmd.Parameters[9], "Name", typeof(string), authenticationProviderDto.Name);
                BindValue(cmd.Parameters[10], "Type", typeof(AuthenticationType?), authenticationProviderDto.Type);
                BindValue(cmd.Parameters[11], "ReactivationPolicy", typeof(AccountReactivationPolicy?), authenticationProviderDto.ReactivationPolicy);
                BindValue(cmd.Parameters[12], "UserPrompt", typeof(string), authenticationProviderDto.UserPrompt);
                BindValue(cmd.Parameters[13], "Order", typeof(int), authenticationProviderDto.Order);
            }
        }
}

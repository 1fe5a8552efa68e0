/*
 * Writes LaborRate DTOs into the LaborRate table, splitting the HourlyRate value into separate
 * amount and currency columns and binding two foreign keys. CreateInsertCommand and
 * CreateUpdateCommand share eight positional parameters from CreateCommandParameters.
 * BindParameters fills them by index from one DTO, so @N, the Nth added parameter and
 * cmd.Parameters[N] must name the same column.
 */
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers {
    /// <summary>
    /// Import handler for the domain table LaborRate
    /// </summary>
    internal sealed class LaborRateImportHandler : SyncIdImportHandler {

        internal LaborRateImportHandler() : base("LaborRate", new[] {
            typeof(Client.LaborRate_DTO),
        }) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // With INSERT OR REPLACE, an existing row with the same Id or another unique key is
            // deleted and replaced by this one instead of causing an error.
            cmd.CommandText = "INSERT OR REPLACE INTO LaborRate (\"Id\", \"SyncId\", \"SyncStatus\", \"HourlyRate_Amount\", \"HourlyRate_Currency\", \"LaborCategoryId\", \"RateTerm\", \"ServiceTermsId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // *NOTE* The "... AND EXISTS..." part checks if the data is different, and only update if it is.
            cmd.CommandText = "UPDATE OR REPLACE LaborRate SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"HourlyRate_Amount\" = @3, \"HourlyRate_Currency\" = @4, \"LaborCategoryId\" = @5, \"RateTerm\" = @6, \"ServiceTermsId\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"HourlyRate_Amount\", \"HourlyRate_Currency\", \"LaborCategoryId\", \"RateTerm\", \"ServiceTermsId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        /// <summary>
        /// HourlyRate_Amount is a nullable Decimal, HourlyRate_Currency and RateTerm get no DbType
        /// here, and the two foreign key columns are nullable Int64.
        /// </summary>
        static void CreateCommandParameters(DbCommand cmd) {
            // @0 = "Id"
            var p0 = cmd.CreateParameter();
            p0.ParameterName = "@0";
            p0.Direction = System.Data.ParameterDirection.Input;
            p0.DbType = System.Data.DbType.Int64;
            p0.IsNullable = false;
            cmd.Parameters.Add(p0);

            // @1 = "SyncId"
            var p1 = cmd.CreateParameter();
            p1.ParameterName = "@1";
            p1.Direction = System.Data.ParameterDirection.Input;
            p1.DbType = System.Data.DbType.Int64;
            p1.IsNullable = true;
            cmd.Parameters.Add(p1);

            // @2 = "SyncStatus" - enum value ClassCode
            var p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = System.Data.ParameterDirection.Input;
            p2.DbType = System.Data.DbType.Int32;
            p2.IsNullable = false;
            cmd.Parameters.Add(p2);

            // @3 = "HourlyRate_Amount"
            var p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = System.Data.ParameterDirection.Input;
            p3.DbType = System.Data.DbType.Decimal;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);

            // @4 = "HourlyRate_Currency"
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = System.Data.ParameterDirection.Input;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);

            // @5 = "LaborCategoryId"
            var p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = System.Data.ParameterDirection.Input;
            p5.DbType = System.Data.DbType.Int64;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);

            // @6 = "RateTerm"
            var p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = System.Data.ParameterDirection.Input;
            p6.IsNullable = true;
            cmd.Parameters.Add(p6);

            // @7 = "ServiceTermsId"
            var p7 = cmd.CreateParameter();
            p7.ParameterName = "@7";
            p7.Direction = System.Data.ParameterDirection.Input;
            p7.DbType = System.Data.DbType.Int64;
            p7.IsNullable = true;
            cmd.Parameters.Add(p7);

        }

        /// <summary>
        /// Skips all binding for a model that is not a LaborRate_DTO.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, Client.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
            var mappedModel = model as Client.LaborRate_DTO;
            if(mappedModel != null) {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], mappedModel.Id);
                BindSyncStatus(cmd.Parameters[2], mappedModel);
                // HourlyRate?.Amount and HourlyRate?.Currency both yield null when HourlyRate is
                // null, so the two columns then receive null together. The declared types are the
                // nullable decimal? and InternationalCurrency?.
                BindValue(cmd.Parameters[3], "HourlyRate_Amount", typeof(decimal?), mappedModel.HourlyRate?.Amount);
                BindValue(cmd.Parameters[4], "HourlyRate_Currency", typeof(Client.InternationalCurrency?), mappedModel.HourlyRate?.Currency);
                // Each foreign key names its target table, LaborCategory for LaborCategoryId and
                // ServiceTerms for ServiceTermsId, and is passed together with modelSet and idSet.
                BindForeignKey(cmd.Parameters[5], "LaborCategoryId", "LaborCategory", mappedModel.LaborCategory, modelSet, idSet);
                // RateTerm is passed with the nullable enum type Client.RateTerm?.
                BindValue(cmd.Parameters[6], "RateTerm", typeof(Client.RateTerm?), mappedModel.RateTerm);
                BindForeignKey(cmd.Parameters[7], "ServiceTermsId", "ServiceTerms", mappedModel.ServiceTerms, modelSet, idSet);

            }
        }

    }
}

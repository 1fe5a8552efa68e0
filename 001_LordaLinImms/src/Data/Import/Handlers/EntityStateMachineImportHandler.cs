/*
 * Writes EntityStateMachine DTOs and their state-machine variants into one EntityStateMachine
 * table, with a DTYPE column to tell the variants apart. The base class receives the table name
 * and the accepted DTO types. The two command builders make an insert and a change-only update,
 * and both share one set of thirteen positional parameters, @0 to @12, in column order.
 * BindParameters fills those parameters for a given model, so the same binding code serves either
 * command. Only the discriminator and the EnforceStateDependency flag depend on the concrete
 * subtype.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Generated import handler for DTO EntityStateMachine_DTO → table EntityStateMachine.
    /// Handles inserts, updates, and discriminator subtype variants.
    /// </summary>
    internal sealed class EntityStateMachineImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// The type list includes EntityStateMachine_DTO itself alongside the five variants, and
        /// BindParameters has one branch for each of these six types.
        /// </summary>
        internal EntityStateMachineImportHandler() : base("EntityStateMachine", new Type[] { typeof(AssetStateMachine_DTO), typeof(DeviceStateMachine_DTO), typeof(EntityStateMachine_DTO), typeof(InvoiceStateMachine_DTO), typeof(SRStateMachine_DTO), typeof(WTStateMachine_DTO) }) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // With INSERT OR REPLACE, a row whose key already exists is replaced instead of
            // raising a constraint error. The column list must stay in step with the parameter
            // order in CreateCommandParameters and with the bindings in BindParameters.
            cmd.CommandText = "INSERT OR REPLACE INTO EntityStateMachine (\"Id\", \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"DefaultInitialStateId\", \"Description\", \"Name\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"EnforceStateDependency\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS … EXCEPT clause lets the update touch the row only when at least one
            // stored column differs from @1..@12. If every column already matches, EXCEPT leaves
            // no row and the WHERE fails. EXCEPT treats two NULLs as equal, so a stored NULL
            // Description bound again as NULL does not trigger a rewrite. Id (@0) only selects the
            // row and is not compared.
            cmd.CommandText = "UPDATE OR REPLACE EntityStateMachine SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"DefaultInitialStateId\" = @5, \"Description\" = @6, \"Name\" = @7, \"Updated\" = @8, \"UpdatedById\" = @9, \"DTYPE\" = @10, \"EnforceStateDependency\" = @11, \"Uuid\" = @12 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"DefaultInitialStateId\", \"Description\", \"Name\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"EnforceStateDependency\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            var param0 = cmd.CreateParameter();
            param0.ParameterName = "@0";
            param0.Direction = ParameterDirection.Input;
            param0.DbType = DbType.Int64;
            param0.IsNullable = false;
            cmd.Parameters.Add(param0);

            var param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.Int64;
            param1.IsNullable = true;
            cmd.Parameters.Add(param1);

            var param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int32;
            param2.IsNullable = false;
            cmd.Parameters.Add(param2);

            var param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.DateTime;
            param3.IsNullable = true;
            cmd.Parameters.Add(param3);

            var param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.DbType = DbType.Int64;
            param4.IsNullable = true;
            cmd.Parameters.Add(param4);

            var param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.DbType = DbType.Int64;
            param5.IsNullable = true;
            cmd.Parameters.Add(param5);

            // Description, Name, DTYPE and Uuid (@6, @7, @10, @12) are given no DbType here,
            // unlike the other parameters.
            var param6 = cmd.CreateParameter();
            param6.ParameterName = "@6";
            param6.Direction = ParameterDirection.Input;
            param6.IsNullable = true;
            cmd.Parameters.Add(param6);

            var param7 = cmd.CreateParameter();
            param7.ParameterName = "@7";
            param7.Direction = ParameterDirection.Input;
            param7.IsNullable = true;
            cmd.Parameters.Add(param7);

            var param8 = cmd.CreateParameter();
            param8.ParameterName = "@8";
            param8.Direction = ParameterDirection.Input;
            param8.DbType = DbType.DateTime;
            param8.IsNullable = true;
            cmd.Parameters.Add(param8);

            var param9 = cmd.CreateParameter();
            param9.ParameterName = "@9";
            param9.Direction = ParameterDirection.Input;
            param9.DbType = DbType.Int64;
            param9.IsNullable = true;
            cmd.Parameters.Add(param9);

            var param10 = cmd.CreateParameter();
            param10.ParameterName = "@10";
            param10.Direction = ParameterDirection.Input;
            param10.IsNullable = false;
            cmd.Parameters.Add(param10);

            var param11 = cmd.CreateParameter();
            param11.ParameterName = "@11";
            param11.Direction = ParameterDirection.Input;
            param11.DbType = DbType.Boolean;
            param11.IsNullable = true;
            cmd.Parameters.Add(param11);

            var param12 = cmd.CreateParameter();
            param12.ParameterName = "@12";
            param12.Direction = ParameterDirection.Input;
            param12.IsNullable = true;
            cmd.Parameters.Add(param12);
        }

        /// <summary>
        /// The base branch binds every parameter, and any matching subtype branch then overwrites
        /// DTYPE, plus EnforceStateDependency for the device variant. The order matters: for a
        /// model that passes both the base check and a subtype check, running the base branch last
        /// would reset DTYPE to "EntityStateMachine". Foreign keys are bound by naming the
        /// referenced table (Person, EntityState) and passing the model and id maps along.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Base type binding: EntityStateMachine
            if (model is EntityStateMachine_DTO m0)
            {
                BindId(cmd.Parameters["@0"], id);
                // The DTO's own Id goes into the SyncId column, while the row key @0 comes from
                // the id argument.
                BindSyncId(cmd.Parameters["@1"], m0.Id);
                BindSyncStatus(cmd.Parameters["@2"], m0);
                BindValue(cmd.Parameters["@3"], "Created", typeof(DateTime?), m0.Created);
                BindForeignKey(cmd.Parameters["@4"], "CreatedById", "Person", m0.CreatedBy, modelSet, idSet);
                BindForeignKey(cmd.Parameters["@5"], "DefaultInitialStateId", "EntityState", m0.DefaultInitialState, modelSet, idSet);
                BindValue(cmd.Parameters["@6"], "Description", typeof(string), m0.Description);
                BindValue(cmd.Parameters["@7"], "Name", typeof(string), m0.Name);
                BindValue(cmd.Parameters["@8"], "Updated", typeof(DateTime?), m0.Updated);
                BindForeignKey(cmd.Parameters["@9"], "UpdatedById", "Person", m0.UpdatedBy, modelSet, idSet);
                BindDiscriminator(cmd.Parameters["@10"], "EntityStateMachine");
                // Only DeviceStateMachine_DTO supplies this flag, so the base branch binds null
                // and the device branch below replaces it.
                BindValue(cmd.Parameters["@11"], "EnforceStateDependency", typeof(bool), null);
                BindValue(cmd.Parameters["@12"], "Uuid", typeof(string), m0.Uuid);
            }

            // Subtype binding: AssetStateMachine_DTO
            if (model is AssetStateMachine_DTO)
            {
                // Variants without extra columns change only the discriminator, and every other
                // value stays as the base branch bound it.
                BindDiscriminator(cmd.Parameters["@10"], "AssetStateMachine");
            }

            // Subtype binding: DeviceStateMachine_DTO
            if (model is DeviceStateMachine_DTO m1)
            {
                BindDiscriminator(cmd.Parameters["@10"], "DeviceStateMachine");
                BindValue(cmd.Parameters["@11"], "EnforceStateDependency", typeof(bool), m1.EnforceStateDependency);
            }

            // Subtype binding: InvoiceStateMachine_DTO
            if (model is InvoiceStateMachine_DTO)
            {
                BindDiscriminator(cmd.Parameters["@10"], "InvoiceStateMachine");
            }

            // Subtype binding: SRStateMachine_DTO
            if (model is SRStateMachine_DTO)
            {
                BindDiscriminator(cmd.Parameters["@10"], "SRStateMachine");
            }

            // Subtype binding: WTStateMachine_DTO
            if (model is WTStateMachine_DTO)
            {
                BindDiscriminator(cmd.Parameters["@10"], "WTStateMachine");
            }
        }
    }
}

/*
 * Writes ContractPrintoutTemplate_DTO objects into the ContractPrintoutTemplate table with a
 * SQLite-style INSERT OR REPLACE and an UPDATE that is guarded against unchanged rows. Each
 * command builder takes a command from the caller-supplied factory, sets its SQL and calls
 * CreateCommandParameters, so the insert and the update carry the same seven positional
 * parameters, @0 to @6. BindParameters then fills those parameters by index from one DTO. A
 * command must therefore come from one of the two builders before it is bound, because binding
 * indexes Parameters[0] to Parameters[6].
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace LordaLin.Imms.Data.Import.Handlers
{
    [ExcludeFromCodeCoverage(
        Justification = "No point in testing generated code."
    )]
    internal sealed class ContractPrintoutTemplateImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// nameof yields the string "ContractPrintoutTemplate", which is the same table name both
        /// SQL strings use; the type array names ContractPrintoutTemplate_DTO as the model this
        /// handler takes.
        /// </summary>
        internal ContractPrintoutTemplateImportHandler() : base
        (
            nameof(ContractPrintoutTemplate),
            new Type[] { typeof(ContractPrintoutTemplate_DTO) }
        )
        { }

        /// <summary>
        /// Example:
        /// return new SqliteCommand("INSERT OR REPLACE INTO Price (Code, Unit) VALUES(@0, @1)");
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // With OR REPLACE, a row whose Id already exists is replaced instead of raising a key
            // conflict. The column list order must line up with @0 to @6 as
            // CreateCommandParameters adds them.
            cmd.CommandText = "INSERT OR REPLACE INTO ContractPrintoutTemplate (\"Id\", \"SyncId\", \"SyncStatus\", \"ContractId\", \"Entity\", \"FileMetaDataId\", \"Name\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Example:
        /// return new SqliteCommand("UPDATE OR REPLACE Price SET Code = @1, Unit = @2 WHERE Id = @0");
        /// 
        /// PLUS
        /// 
        /// AND EXISTS (SELECT value
        ///             EXCEPT SELECT excludedValue)
        ///     
        /// OR:
        /// 
        /// WHERE Id = @0 AND EXISTS (SELECT value
        ///                           EXCEPT SELECT excludedValue)
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // EXISTS over SELECT columns EXCEPT SELECT new values is true only when at least one
            // stored column differs, and EXCEPT treats NULL as equal to NULL. Example: a stored
            // Name 'A' and a new Name 'A', with everything else equal, give an empty EXCEPT, so no
            // row is updated. A new Name 'B' leaves one row, so the update runs.
            cmd.CommandText = "UPDATE OR REPLACE ContractPrintoutTemplate SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ContractId\" = @3, \"Entity\" = @4, \"FileMetaDataId\" = @5, \"Name\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ContractId\", \"Entity\", \"FileMetaDataId\", \"Name\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter id = cmd.CreateParameter();
            id.ParameterName = "@0";
            id.Direction = System.Data.ParameterDirection.Input;
            id.DbType = System.Data.DbType.Int64;
            id.IsNullable = false;
            cmd.Parameters.Add(id);

            DbParameter colSyncId = cmd.CreateParameter();
            colSyncId.ParameterName = "@1";
            colSyncId.Direction = System.Data.ParameterDirection.Input;
            colSyncId.DbType = System.Data.DbType.Int64;
            colSyncId.IsNullable = true;
            cmd.Parameters.Add(colSyncId);

            DbParameter colSyncStatus = cmd.CreateParameter();
            colSyncStatus.ParameterName = "@2";
            colSyncStatus.Direction = System.Data.ParameterDirection.Input;
            colSyncStatus.DbType = System.Data.DbType.Int32;
            colSyncStatus.IsNullable = false;
            cmd.Parameters.Add(colSyncStatus);

            DbParameter colContractId = cmd.CreateParameter();
            colContractId.ParameterName = "@3";
            colContractId.Direction = System.Data.ParameterDirection.Input;
            colContractId.DbType = System.Data.DbType.Int64;
            colContractId.IsNullable = true;
            cmd.Parameters.Add(colContractId);

            // No DbType is set for Entity, and none for Name at @6, so their types are left to the
            // provider and the value bound later.
            DbParameter colEntity = cmd.CreateParameter();
            colEntity.ParameterName = "@4";
            colEntity.Direction = System.Data.ParameterDirection.Input;
            colEntity.IsNullable = true;
            cmd.Parameters.Add(colEntity);

            DbParameter colFileMetaDataId = cmd.CreateParameter();
            colFileMetaDataId.ParameterName = "@5";
            colFileMetaDataId.Direction = System.Data.ParameterDirection.Input;
            colFileMetaDataId.DbType = System.Data.DbType.Int64;
            colFileMetaDataId.IsNullable = true;
            cmd.Parameters.Add(colFileMetaDataId);

            DbParameter colName = cmd.CreateParameter();
            colName.ParameterName = "@6";
            colName.Direction = System.Data.ParameterDirection.Input;
            colName.IsNullable = true;
            cmd.Parameters.Add(colName);
        }

        /// <summary>
        /// Example:
        /// BindValue(cmd.Parameters[1], "Code", typeof(string), model.Code);
        /// BindValue(cmd.Parameters[2], "Unit", typeof(string), model.Unit);
        /// 
        /// OR for Relations:
        /// BindForeignKey(cmd.Parameters[1], "SchoolId", nameof(School), model.School, modelSet, idSet);
        /// 
        /// OR optionally:
        /// BindSyncId(cmd.Parameters[1], model.Id);
        /// BindSyncStatus(cmd.Parameters[2], model);
        /// </summary>
        protected override void BindParameters(
            DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet
        )
        {
            // A model that is not a ContractPrintoutTemplate_DTO binds nothing.
            if (model is ContractPrintoutTemplate_DTO m)
            {
                BindId(cmd.Parameters[0], id);
                // The DTO's own Id goes into SyncId, while the id argument fills the Id column, so
                // the local key and the synced id are stored apart.
                BindSyncId(cmd.Parameters[1], m.Id);
                BindSyncStatus(cmd.Parameters[2], m);
                // A foreign key is bound from the related object, passed with modelSet and idSet
                // under the related type's name, not from a plain value on the DTO.
                BindForeignKey(cmd.Parameters[3], "ContractId", nameof(Contract), m.Contract, modelSet, idSet);
                BindValue(cmd.Parameters[4], "Entity", typeof(ImmsEntity?), m.Entity);
                BindForeignKey(cmd.Parameters[5], "FileMetaDataId", nameof(FileMetaData), m.FileMetaData, modelSet, idSet);
                BindValue(cmd.Parameters[6], "Name", typeof(string), m.Name);
            }
        }
    }
}

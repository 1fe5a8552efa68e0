/*
 * Writes DeviceStateDependency_DTO models into the DeviceStateDependency table through two SQLite
 * commands, an upsert and a change-only update. Both commands share one positional parameter list,
 * and BindParameters fills that list from a single model. Binding is by index, so the @n numbers
 * in the SQL, the order the parameters are added and the indexes used in BindParameters must stay
 * in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceStateDependencyImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Hands the base class the table name and the single DTO type that this handler binds.
    /// </summary>
    internal DeviceStateDependencyImportHandler()
        : base("DeviceStateDependency", [typeof(DeviceStateDependency_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // In SQLite, INSERT OR REPLACE deletes any existing row that conflicts on a key and then
        // writes the new one, so importing the same Id again overwrites the row instead of
        // failing.
        cmd.CommandText = "INSERT OR REPLACE INTO DeviceStateDependency (\"Id\", \"ChildLifeCycleId\", \"ChildStateId\", \"ParentLifeCycleId\", \"StateId\", \"Type\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // The EXISTS … EXCEPT guard makes the row match only when at least one stored column
        // differs from the new values. EXCEPT treats NULLs as equal, unlike =. So if ChildStateId
        // is NULL, is bound NULL again and every other column is equal, EXCEPT returns nothing,
        // EXISTS is false and the row is not written.
        cmd.CommandText = "UPDATE OR REPLACE DeviceStateDependency SET \"ChildLifeCycleId\" = @1, \"ChildStateId\" = @2, \"ParentLifeCycleId\" = @3, \"StateId\" = @4, \"Type\" = @5, \"SyncId\" = @6, \"SyncStatus\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"ChildLifeCycleId\", \"ChildStateId\", \"ParentLifeCycleId\", \"StateId\", \"Type\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(
        DbCommand cmd)
    {
        DbParameter param;

        // @0: Id
        param = cmd.CreateParameter();
        param.ParameterName = "@0";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);

        // @1: ChildLifeCycleId
        param = cmd.CreateParameter();
        param.ParameterName = "@1";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @2: ChildStateId
        param = cmd.CreateParameter();
        param.ParameterName = "@2";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @3: ParentLifeCycleId
        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @4: StateId
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @5: Type
        param = cmd.CreateParameter();
        // Unlike the other parameters here, Type gets no DbType, so how its
        // DeviceStateDependencyType? value is sent is left to BindValue and the provider.
        param.ParameterName = "@5";
        param.Direction = ParameterDirection.Input;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @6: SyncId
        param = cmd.CreateParameter();
        param.ParameterName = "@6";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @7: SyncStatus
        param = cmd.CreateParameter();
        param.ParameterName = "@7";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
    }

    protected override void BindParameters(
        DbCommand cmd,
        long id,
        IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Only a DeviceStateDependency_DTO is bound; a model of any other type leaves the
        // parameters as they were.
        if (model is DeviceStateDependency_DTO _model)
        {
            // The Id column takes the id argument, while the model's own Id is stored in SyncId
            // further down.
            BindId(cmd.Parameters[0], id);
            // Each foreign key passes the referenced model together with the table it belongs to:
            // both life-cycle references use EntityStateMachine and both state references use
            // EntityState.
            BindForeignKey(cmd.Parameters[1], "ChildLifeCycleId", "EntityStateMachine", _model.ChildLifeCycle, modelSet, idSet);
            BindForeignKey(cmd.Parameters[2], "ChildStateId", "EntityState", _model.ChildState, modelSet, idSet);
            BindForeignKey(cmd.Parameters[3], "ParentLifeCycleId", "EntityStateMachine", _model.ParentLifeCycle, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "StateId", "EntityState", _model.State, modelSet, idSet);
            BindValue(cmd.Parameters[5], nameof(DeviceStateDependency_DTO.Type), typeof(DeviceStateDependencyType?), _model.Type);
            BindSyncId(cmd.Parameters[6], _model.Id);
            BindSyncStatus(cmd.Parameters[7], _model);
        }
    }
}

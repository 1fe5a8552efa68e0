/*
 * Writes imported Permission_DTO records into the Permission table using two statements, a plain
 * INSERT and an UPDATE that writes only when something changed. Both statements use the same 18
 * positional parameters. Each command builder takes a fresh command from the caller's factory,
 * sets its SQL text and then registers parameters @0 to @17 in order. BindParameters later fills
 * those slots by index for each model, so a command must come from one of the builders before it
 * is bound. The local row id goes into Id, the DTO's own Id is stored as SyncId, and the creator
 * and updater references go through foreign-key binding against Person.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Passes the table name Permission and Permission_DTO, the only accepted model type, to
/// SyncIdImportHandler; the class holds no state of its own.
/// </summary>
internal sealed class PermissionImportHandler()
	: SyncIdImportHandler(nameof(Permission), [typeof(Permission_DTO)])
{
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();

		cmd.CommandText =
			"INSERT INTO Permission (\"Id\", \"SyncId\", \"SyncStatus\", \"Category\", \"ContainerRequired\", \"Created\", \"CreatedById\", \"Description\", \"DisplayName\", \"Entity\", \"Grouping\", \"Mode\", \"PersistenceEntity\", \"Scope\", \"SingleMode\", \"SubCategory\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";

		CreateCommandParameters(cmd);

		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();

		cmd.CommandText =
			"UPDATE Permission SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Category\" = @3, \"ContainerRequired\" = @4, \"Created\" = @5, \"CreatedById\" = @6, \"Description\" = @7, \"DisplayName\" = @8, \"Entity\" = @9, \"Grouping\" = @10, \"Mode\" = @11, \"PersistenceEntity\" = @12, \"Scope\" = @13, \"SingleMode\" = @14, \"SubCategory\" = @15, \"Updated\" = @16, \"UpdatedById\" = @17 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Category\", \"ContainerRequired\", \"Created\", \"CreatedById\", \"Description\", \"DisplayName\", \"Entity\", \"Grouping\", \"Mode\", \"PersistenceEntity\", \"Scope\", \"SingleMode\", \"SubCategory\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";

		CreateCommandParameters(cmd);

		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		DbParameter paramId = cmd.CreateParameter();

		paramId.ParameterName = "@0";
		paramId.Direction = ParameterDirection.Input;
		paramId.DbType = DbType.Int64;
		paramId.IsNullable = false;
		cmd.Parameters.Add(paramId);

		DbParameter paramSyncId = cmd.CreateParameter();

		paramSyncId.ParameterName = "@1";
		paramSyncId.Direction = ParameterDirection.Input;
		paramSyncId.DbType = DbType.Int64;
		paramSyncId.IsNullable = true;
		cmd.Parameters.Add(paramSyncId);

		DbParameter paramSyncStatus = cmd.CreateParameter();

		paramSyncStatus.ParameterName = "@2";
		paramSyncStatus.Direction = ParameterDirection.Input;
		paramSyncStatus.DbType = DbType.Int32;
		paramSyncStatus.IsNullable = false;
		cmd.Parameters.Add(paramSyncStatus);

		// Category gets no DbType here, like the other enum and string slots; only the id, status,
		// flag and timestamp slots are given one.
		DbParameter paramCategory = cmd.CreateParameter();

		paramCategory.ParameterName = "@3";
		paramCategory.Direction = ParameterDirection.Input;
		paramCategory.IsNullable = true;
		cmd.Parameters.Add(paramCategory);

		DbParameter paramContainerRequired = cmd.CreateParameter();

		paramContainerRequired.ParameterName = "@4";
		paramContainerRequired.Direction = ParameterDirection.Input;
		paramContainerRequired.DbType = DbType.Boolean;
		paramContainerRequired.IsNullable = false;
		cmd.Parameters.Add(paramContainerRequired);

		DbParameter paramCreated = cmd.CreateParameter();

		paramCreated.ParameterName = "@5";
		paramCreated.Direction = ParameterDirection.Input;
		paramCreated.DbType = DbType.DateTime;
		paramCreated.IsNullable = true;
		cmd.Parameters.Add(paramCreated);

		DbParameter paramCreatedById = cmd.CreateParameter();

		paramCreatedById.ParameterName = "@6";
		paramCreatedById.Direction = ParameterDirection.Input;
		paramCreatedById.DbType = DbType.Int64;
		paramCreatedById.IsNullable = true;
		cmd.Parameters.Add(paramCreatedById);

		DbParameter paramDescription = cmd.CreateParameter();

		paramDescription.ParameterName = "@7";
		paramDescription.Direction = ParameterDirection.Input;
		paramDescription.IsNullable = true;
		cmd.Parameters.Add(paramDescription);

		DbParameter paramDisplayName = cmd.CreateParameter();

		paramDisplayName.ParameterName = "@8";
		paramDisplayName.Direction = ParameterDirection.Input;
		paramDisplayName.IsNullable = true;
		cmd.Parameters.Add(paramDisplayName);

		DbParameter paramEntity = cmd.CreateParameter();

		paramEntity.ParameterName = "@9";
		paramEntity.Direction = ParameterDirection.Input;
		paramEntity.IsNullable = true;
		cmd.Parameters.Add(paramEntity);

		DbParameter paramGrouping = cmd.CreateParameter();

		paramGrouping.ParameterName = "@10";
		paramGrouping.Direction = ParameterDirection.Input;
		paramGrouping.IsNullable = true;
		cmd.Parameters.Add(paramGrouping);

		DbParameter paramMode = cmd.CreateParameter();

		paramMode.ParameterName = "@11";
		paramMode.Direction = ParameterDirection.Input;
		paramMode.IsNullable = true;
		cmd.Parameters.Add(paramMode);

		DbParameter paramPersistenceEntity = cmd.CreateParameter();

		paramPersistenceEntity.ParameterName = "@12";
		paramPersistenceEntity.Direction = ParameterDirection.Input;
		paramPersistenceEntity.IsNullable = true;
		cmd.Parameters.Add(paramPersistenceEntity);

		DbParameter paramScope = cmd.CreateParameter();

		paramScope.ParameterName = "@13";
		paramScope.Direction = ParameterDirection.Input;
		paramScope.IsNullable = true;
		cmd.Parameters.Add(paramScope);

		DbParameter paramSingleMode = cmd.CreateParameter();

		paramSingleMode.ParameterName = "@14";
		paramSingleMode.Direction = ParameterDirection.Input;
		paramSingleMode.DbType = DbType.Boolean;
		paramSingleMode.IsNullable = false;
		cmd.Parameters.Add(paramSingleMode);

		DbParameter paramSubCategory = cmd.CreateParameter();

		paramSubCategory.ParameterName = "@15";
		paramSubCategory.Direction = ParameterDirection.Input;
		paramSubCategory.IsNullable = true;
		cmd.Parameters.Add(paramSubCategory);

		DbParameter paramUpdated = cmd.CreateParameter();

		paramUpdated.ParameterName = "@16";
		paramUpdated.Direction = ParameterDirection.Input;
		paramUpdated.DbType = DbType.DateTime;
		paramUpdated.IsNullable = true;
		cmd.Parameters.Add(paramUpdated);

		DbParameter paramUpdatedById = cmd.CreateParameter();

		paramUpdatedById.ParameterName = "@17";
		paramUpdatedById.Direction = ParameterDirection.Input;
		paramUpdatedById.DbType = DbType.Int64;
		paramUpdatedById.IsNullable = true;
		cmd.Parameters.Add(paramUpdatedById);
	}
	
	/// <summary>
	/// Only a Permission_DTO is bound. For any other model this method writes nothing into the
	/// parameters.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is Permission_DTO typedModel)
		{
			// id is the local key supplied by the caller, while typedModel.Id, the record's own
			// identifier, is written to the SyncId slot.
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], typedModel.Id);
			BindSyncStatus(cmd.Parameters[2], typedModel);
			BindValue(cmd.Parameters[3], nameof(typedModel.Category), typeof(PermissionCategory?), typedModel.Category);
			BindValue(cmd.Parameters[4], nameof(typedModel.ContainerRequired), typeof(Boolean), typedModel.ContainerRequired);
			BindValue(cmd.Parameters[5], nameof(typedModel.Created), typeof(DateTime?), typedModel.Created);
			// CreatedBy is not written as it is. BindForeignKey receives the target table Person
			// together with modelSet and idSet and produces the CreatedById value. UpdatedBy at
			// index 17 goes the same way.
			BindForeignKey(cmd.Parameters[6], "CreatedById", nameof(Person), typedModel.CreatedBy, modelSet, idSet);
			BindValue(cmd.Parameters[7], nameof(typedModel.Description), typeof(String), typedModel.Description);
			BindValue(cmd.Parameters[8], nameof(typedModel.DisplayName), typeof(String), typedModel.DisplayName);
			BindValue(cmd.Parameters[9], nameof(typedModel.Entity), typeof(String), typedModel.Entity);
			BindValue(cmd.Parameters[10], nameof(typedModel.Grouping), typeof(String), typedModel.Grouping);
			BindValue(cmd.Parameters[11], nameof(typedModel.Mode), typeof(global::LordaLin.Imms.Client.PermissionMode?), typedModel.Mode);
			BindValue(cmd.Parameters[12], nameof(typedModel.PersistenceEntity), typeof(String), typedModel.PersistenceEntity);
			BindValue(cmd.Parameters[13], nameof(typedModel.Scope), typeof(PermissionScope?), typedModel.Scope);
			BindValue(cmd.Parameters[14], nameof(typedModel.SingleMode), typeof(Boolean), typedModel.SingleMode);
			BindValue(cmd.Parameters[15], nameof(typedModel.SubCategory), typeof(String), typedModel.SubCategory);
			BindValue(cmd.Parameters[16], nameof(typedModel.Updated), typeof(DateTime?), typedModel.Updated);
			BindForeignKey(cmd.Parameters[17], "UpdatedById", nameof(Person), typedModel.UpdatedBy, modelSet, idSet);
		}
	}
}

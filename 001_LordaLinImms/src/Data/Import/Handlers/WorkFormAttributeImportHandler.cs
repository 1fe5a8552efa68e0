/*
 * Writes WorkFormAttribute_DTO objects into the WorkFormAttribute table, binding the DTO's own Id
 * as SyncId. Five referenced objects become local foreign-key ids through BindForeignKey, using
 * the modelSet and idSet passed in. PassConditionId points at the ValueRange row that
 * ValueRangeImportHandler registers for the object under this attribute's PassCondition property,
 * keyed by this attribute's Id. Insert and update share a sixteen-parameter positional layout, so
 * the SQL placeholders, CreateCommandParameters and the bind indexes must stay aligned.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using IClassCode = LordaLin.Imms.Client.IClassCode;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormAttributeImportHandler : SyncIdImportHandler
{
    internal WorkFormAttributeImportHandler()
        : base("WorkFormAttribute", [typeof(WorkFormAttribute_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The sixteen columns map to @0 through @15 in exactly this order, and BindParameters
        // binds by the same positions.
        cmd.CommandText = """INSERT OR REPLACE INTO WorkFormAttribute ("Id", "SyncId", "SyncStatus", "Behavior", "ChoiceDefaultValueId", "DefaultFileId", "DefaultValue", "InstanceCountMax", "Uuid", "AttributeId", "BindingKey", "Order", "PassConditionId", "SectionId", "LastModified", "Formula") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)""";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // EXISTS ... EXCEPT compares all fifteen non-key columns with the incoming values,
        // treating NULLs as equal, and lets the update run only when at least one differs. An
        // unchanged attribute is not rewritten, while changing only Order from 3 to 4 is enough to
        // trigger the update.
        cmd.CommandText = """UPDATE OR REPLACE WorkFormAttribute SET "SyncId" = @1, "SyncStatus" = @2, "Behavior" = @3, "ChoiceDefaultValueId" = @4, "DefaultFileId" = @5, "DefaultValue" = @6, "InstanceCountMax" = @7, "Uuid" = @8, "AttributeId" = @9, "BindingKey" = @10, "Order" = @11, "PassConditionId" = @12, "SectionId" = @13, "LastModified" = @14, "Formula" = @15 WHERE Id = @0 AND EXISTS (SELECT "SyncId", "SyncStatus", "Behavior", "ChoiceDefaultValueId", "DefaultFileId", "DefaultValue", "InstanceCountMax", "Uuid", "AttributeId", "BindingKey", "Order", "PassConditionId", "SectionId", "LastModified", "Formula" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)""";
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
        p3.IsNullable = true;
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

        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        p6.IsNullable = true;
        cmd.Parameters.Add(p6);

        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = ParameterDirection.Input;
        p7.DbType = DbType.Int32;
        p7.IsNullable = true;
        cmd.Parameters.Add(p7);

        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8";
        p8.Direction = ParameterDirection.Input;
        p8.IsNullable = true;
        cmd.Parameters.Add(p8);

        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9";
        p9.Direction = ParameterDirection.Input;
        p9.DbType = DbType.Int64;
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
        p11.DbType = DbType.Int32;
        p11.IsNullable = true;
        cmd.Parameters.Add(p11);

        var p12 = cmd.CreateParameter();
        p12.ParameterName = "@12";
        p12.Direction = ParameterDirection.Input;
        p12.DbType = DbType.Int64;
        p12.IsNullable = true;
        cmd.Parameters.Add(p12);

        var p13 = cmd.CreateParameter();
        p13.ParameterName = "@13";
        p13.Direction = ParameterDirection.Input;
        p13.DbType = DbType.Int64;
        p13.IsNullable = true;
        cmd.Parameters.Add(p13);

        var p14 = cmd.CreateParameter();
        p14.ParameterName = "@14";
        p14.Direction = ParameterDirection.Input;
        p14.DbType = DbType.DateTime;
        p14.IsNullable = true;
        cmd.Parameters.Add(p14);

        var p15 = cmd.CreateParameter();
        p15.ParameterName = "@15";
        p15.Direction = ParameterDirection.Input;
        p15.IsNullable = true;
        cmd.Parameters.Add(p15);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is WorkFormAttribute_DTO obj)
        {
            // Bind indexes must match the placeholder numbers; a model that is not a
            // WorkFormAttribute_DTO leaves every parameter unbound.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], obj.Id);
            BindSyncStatus(cmd.Parameters[2], obj);
            // Behavior is passed with its declared type FieldBehavior?, because @3 has no DbType
            // of its own.
            BindValue(cmd.Parameters[3], "Behavior", typeof(FieldBehavior?), obj.Behavior);
            // Each BindForeignKey call names the target column and the referenced table, and hands
            // over modelSet and idSet to turn the referenced object into that table's local id.
            BindForeignKey(cmd.Parameters[4], "ChoiceDefaultValueId", "AttributeChoice", obj.ChoiceDefaultValue, modelSet, idSet);
            BindForeignKey(cmd.Parameters[5], "DefaultFileId", "FileMetaData", obj.DefaultFile, modelSet, idSet);
            BindValue(cmd.Parameters[6], "DefaultValue", typeof(string), obj.DefaultValue);
            BindValue(cmd.Parameters[7], "InstanceCountMax", typeof(int?), obj.InstanceCountMax);
            BindValue(cmd.Parameters[8], "Uuid", typeof(string), obj.Uuid);
            BindForeignKey(cmd.Parameters[9], "AttributeId", "EavAttribute", obj.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[10], "BindingKey", typeof(string), obj.BindingKey);
            BindValue(cmd.Parameters[11], "Order", typeof(int?), obj.Order);
            // PassCondition resolves against the ValueRange table. That table's handler keys rows
            // by this attribute's Id rather than by a sync id of the value range.
            BindForeignKey(cmd.Parameters[12], "PassConditionId", "ValueRange", obj.PassCondition, modelSet, idSet);
            BindForeignKey(cmd.Parameters[13], "SectionId", "WorkFormSection", obj.Section, modelSet, idSet);
            // LastModified goes to the DateTime parameter @14 as a nullable value.
            BindValue(cmd.Parameters[14], "LastModified", typeof(DateTime?), obj.LastModified);
            BindValue(cmd.Parameters[15], "Formula", typeof(string), obj.Formula);
        }
    }
}

/*
 * Writes imported EavFile records and ten related file types into one EavFile table, where the
 * DTYPE column tells the types apart. The handler passes the table name and every DTO type it
 * accepts to its UuidImportHandler base. TryAdd stores the parent form data when a value sits
 * under a WorkFormData_DTO, and BindParameters reads it back later to fill FormDataId. The insert
 * and update commands share one eighteen-parameter list whose order matches the @0 to @17
 * placeholders, so BindParameters can reach each column by index. Each related type sets only its
 * discriminator and one owner foreign key of its own.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for the EavFile, and related, tables
/// </summary>
internal sealed class EavFileImportHandler(): UuidImportHandler(
    "EavFile", [
        typeof(AssemblyTemplateElementAttributeFile_DTO),
        typeof(AssetAttributeFile_DTO),
        typeof(AssetHistoryFile_DTO),
        typeof(AssetModelAttributeFile_DTO),
        typeof(DeviceAttributeFile_DTO),
        typeof(DeviceHistoryFile_DTO),
        typeof(EavFile_DTO),
        typeof(LocationAttributeFile_DTO),
        typeof(SRAttributeFile_DTO),
        typeof(SRHistoryFile_DTO),
        typeof(WorkFormValueFile_DTO)
    ]
) {

    /// <summary>
    /// The base decides whether the value is accepted, and only accepted values get state. When the
    /// value's parent in the model path is a WorkFormData_DTO, that form data is stored against the
    /// value. The WorkFormValueFile_DTO branch of BindParameters reads FormDataId from this state,
    /// not from the value itself. A null path or parent skips the state step but still returns
    /// true.
    /// </summary>
    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath? path) {
        if (!base.TryAdd(modelSet, value, path)) return false;
        if (path?.Parent?.Value is WorkFormData_DTO formData) SetState(modelSet, value, formData);
        return true;
    }

    /// <summary>
    /// INSERT OR REPLACE makes SQLite delete any existing row that collides on the Id or another
    /// unique key and write this one in its place, so importing the same record again overwrites it
    /// instead of failing.
    /// </summary>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
        var cmd = dbCommandFactory();
        cmd.CommandText = "INSERT OR REPLACE INTO EavFile (\"Id\", \"FileName\", \"ValueId\", \"DTYPE\", \"ElementId\", \"AssetId\", \"AssetHistoryId\", \"AssetModelId\", \"DeviceId\", \"DeviceHistoryId\", \"LocationId\", \"SrId\", \"SrHistoryId\", \"FormDataId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
        CreateCommandParameters(cmd);
        return cmd;
    }
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
        var cmd = dbCommandFactory();
        cmd.CommandText = "UPDATE OR REPLACE EavFile SET \"FileName\" = @1, \"ValueId\" = @2, \"DTYPE\" = @3, \"ElementId\" = @4, \"AssetId\" = @5, \"AssetHistoryId\" = @6, \"AssetModelId\" = @7, \"DeviceId\" = @8, \"DeviceHistoryId\" = @9, \"LocationId\" = @10, \"SrId\" = @11, \"SrHistoryId\" = @12, \"FormDataId\" = @13, \"SyncId\" = @14, \"SyncStatus\" = @15, \"AttributeId\" = @16, \"Uuid\" = @17 WHERE Id = @0 AND EXISTS (SELECT \"FileName\", \"ValueId\", \"DTYPE\", \"ElementId\", \"AssetId\", \"AssetHistoryId\", \"AssetModelId\", \"DeviceId\", \"DeviceHistoryId\", \"LocationId\", \"SrId\", \"SrHistoryId\", \"FormDataId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd) {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0"; p0.Direction = ParameterDirection.Input; p0.DbType = DbType.Int64; p0.IsNullable = false;
        cmd.Parameters.Add(p0);
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1"; p1.Direction = ParameterDirection.Input; p1.IsNullable = true;
        cmd.Parameters.Add(p1);
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2"; p2.Direction = ParameterDirection.Input; p2.DbType = DbType.Int64; p2.IsNullable = true;
        cmd.Parameters.Add(p2);
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3"; p3.Direction = ParameterDirection.Input; p3.IsNullable = false;
        cmd.Parameters.Add(p3);
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4"; p4.Direction = ParameterDirection.Input; p4.DbType = DbType.Int64; p4.IsNullable = true;
        cmd.Parameters.Add(p4);
        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5"; p5.Direction = ParameterDirection.Input; p5.DbType = DbType.Int64; p5.IsNullable = true;
        cmd.Parameters.Add(p5);
        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6"; p6.Direction = ParameterDirection.Input; p6.DbType = DbType.Int64; p6.IsNullable = true;
        cmd.Parameters.Add(p6);
        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7"; p7.Direction = ParameterDirection.Input; p7.DbType = DbType.Int64; p7.IsNullable = true;
        cmd.Parameters.Add(p7);
        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8"; p8.Direction = ParameterDirection.Input; p8.DbType = DbType.Int64; p8.IsNullable = true;
        cmd.Parameters.Add(p8);
        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9"; p9.Direction = ParameterDirection.Input; p9.DbType = DbType.Int64; p9.IsNullable = true;
        cmd.Parameters.Add(p9);
        var p10 = cmd.CreateParameter();
        p10.ParameterName = "@10"; p10.Direction = ParameterDirection.Input; p10.DbType = DbType.Int64; p10.IsNullable = true;
        cmd.Parameters.Add(p10);
        var p11 = cmd.CreateParameter();
        p11.ParameterName = "@11"; p11.Direction = ParameterDirection.Input; p11.DbType = DbType.Int64; p11.IsNullable = true;
        cmd.Parameters.Add(p11);
        var p12 = cmd.CreateParameter();
        p12.ParameterName = "@12"; p12.Direction = ParameterDirection.Input; p12.DbType = DbType.Int64; p12.IsNullable = true;
        cmd.Parameters.Add(p12);
        var p13 = cmd.CreateParameter();
        p13.ParameterName = "@13"; p13.Direction = ParameterDirection.Input; p13.DbType = DbType.Int64; p13.IsNullable = true;
        cmd.Parameters.Add(p13);
        var p14 = cmd.CreateParameter();
        p14.ParameterName = "@14"; p14.Direction = ParameterDirection.Input; p14.DbType = DbType.Int64; p14.IsNullable = true;
        cmd.Parameters.Add(p14);
        var p15 = cmd.CreateParameter();
        p15.ParameterName = "@15"; p15.Direction = ParameterDirection.Input; p15.DbType = DbType.Int32; p15.IsNullable = false;
        cmd.Parameters.Add(p15);
        var p16 = cmd.CreateParameter();
        p16.ParameterName = "@16"; p16.Direction = ParameterDirection.Input; p16.DbType = DbType.Int64; p16.IsNullable = true;
        cmd.Parameters.Add(p16);
        var p17 = cmd.CreateParameter();
        p17.ParameterName = "@17"; p17.Direction = ParameterDirection.Input; p17.IsNullable = true;
        cmd.Parameters.Add(p17);
    }

    /// <summary>
    /// Binding happens in two layers. The EavFile_DTO block fills all eighteen parameters, with
    /// DTYPE set to EavFile and every owner key bound to null. The type blocks after it overwrite
    /// only DTYPE and their own owner key, so a model that also matches EavFile_DTO ends with one
    /// owner key set and the others null. These are separate if statements, not else-if, so their
    /// order matters: the general block must come first, or it would reset the discriminator and
    /// key.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
        if (model is EavFile_DTO eavFile) {
            BindId(cmd.Parameters[0], id);
            BindValue(cmd.Parameters[1], "FileName", typeof(string), eavFile.FileName);
            BindForeignKey(cmd.Parameters[2], "ValueId", "FileMetaData", eavFile.Value, modelSet, idSet);
            BindDiscriminator(cmd.Parameters[3], nameof(EavFile));
            BindValue(cmd.Parameters[4], "ElementId", typeof(long?), null);
            BindValue(cmd.Parameters[5], "AssetId", typeof(long?), null);
            BindValue(cmd.Parameters[6], "AssetHistoryId", typeof(long?), null);
            BindValue(cmd.Parameters[7], "AssetModelId", typeof(long?), null);
            BindValue(cmd.Parameters[8], "DeviceId", typeof(long?), null);
            BindValue(cmd.Parameters[9], "DeviceHistoryId", typeof(long?), null);
            BindValue(cmd.Parameters[10], "LocationId", typeof(long?), null);
            BindValue(cmd.Parameters[11], "SrId", typeof(long?), null);
            BindValue(cmd.Parameters[12], "SrHistoryId", typeof(long?), null);
            BindValue(cmd.Parameters[13], "FormDataId", typeof(long?), null);
            // SyncId takes the DTO's own Id, while the Id column (@0) takes the id passed in by
            // the caller.
            BindSyncId(cmd.Parameters[14], eavFile.Id);
            BindSyncStatus(cmd.Parameters[15], eavFile);
            BindForeignKey(cmd.Parameters[16], "AttributeId", "EavAttribute", eavFile.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[17], "Uuid", typeof(string), eavFile.Uuid);
        }
        if (model is AssemblyTemplateElementAttributeFile_DTO elemAttrFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(AssemblyTemplateElementAttributeFile));
            BindForeignKey(cmd.Parameters[4], "ElementId", "AssemblyTemplateElement", elemAttrFile.Element, modelSet, idSet);
        }
        // Example: an AssetAttributeFile_DTO that also matches EavFile_DTO ends with DTYPE
        // AssetAttributeFile and AssetId (@5) bound through the Asset table. ElementId and the
        // other owner keys keep the nulls bound above.
        if (model is AssetAttributeFile_DTO assetAttrFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(AssetAttributeFile));
            BindForeignKey(cmd.Parameters[5], "AssetId", "Asset", assetAttrFile.Asset, modelSet, idSet);
        }
        if (model is AssetHistoryFile_DTO assetHistFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(AssetHistoryFile));
            BindForeignKey(cmd.Parameters[6], "AssetHistoryId", "AssetHistory", assetHistFile.History, modelSet, idSet);
        }
        if (model is AssetModelAttributeFile_DTO assetModelAttrFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(AssetModelAttributeFile));
            BindForeignKey(cmd.Parameters[7], "AssetModelId", "AssetModel", assetModelAttrFile.AssetModel, modelSet, idSet);
        }
        if (model is DeviceAttributeFile_DTO deviceAttrFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(DeviceAttributeFile));
            BindForeignKey(cmd.Parameters[8], "DeviceId", "Device", deviceAttrFile.Device, modelSet, idSet);
        }
        if (model is DeviceHistoryFile_DTO deviceHistFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(DeviceHistoryFile));
            BindForeignKey(cmd.Parameters[9], "DeviceHistoryId", "DeviceHistory", deviceHistFile.History, modelSet, idSet);
        }
        if (model is LocationAttributeFile_DTO locationAttrFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(LocationAttributeFile));
            BindForeignKey(cmd.Parameters[10], "LocationId", "Location", locationAttrFile.Location, modelSet, idSet);
        }
        if (model is SRAttributeFile_DTO srAttrFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(SRAttributeFile));
            BindForeignKey(cmd.Parameters[11], "SrId", "SR", srAttrFile.Sr, modelSet, idSet);
        }
        if (model is SRHistoryFile_DTO srHistFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(SRHistoryFile));
            BindForeignKey(cmd.Parameters[12], "SrHistoryId", "SRHistory", srHistFile.History, modelSet, idSet);
        }
        // FormDataId comes from the state TryAdd stored, not from a property of the value. If
        // TryAdd never stored form data for this model, GetStateOrDefault's default goes to
        // BindForeignKey unchanged.
        if (model is WorkFormValueFile_DTO formValueFile) {
            BindDiscriminator(cmd.Parameters[3], nameof(WorkFormValueFile));
            BindForeignKey(cmd.Parameters[13], "FormDataId", "WorkFormData", GetStateOrDefault<WorkFormData_DTO>(modelSet, model), modelSet, idSet);
        }
    }
}

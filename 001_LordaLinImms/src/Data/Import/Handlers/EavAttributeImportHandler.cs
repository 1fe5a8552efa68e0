/*
 * Builds the SQL commands and parameter bindings that copy attribute records from several client
 * DTO types into the single local EavAttribute table. The constructor hands the table name and the
 * accepted model types to the SyncIdImportHandler base. The overrides supply that base with an
 * insert command, an update command and a per-model binding step. Both commands share one list of
 * 34 positional parameters, @0 to @33, added in the same order, so BindParameters can fill either
 * command by index. Subtypes share the table and are told apart by the value bound to the DTYPE
 * column.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

/// <summary>
/// Import handler for EavAttribute and all subtypes.
/// Uses Client DTOs directly. Uses SyncId as PK.
/// </summary>
internal sealed class EavAttributeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Every type listed here writes to the same EavAttribute table. A type added here without its
    /// own branch in BindParameters gets no DTYPE of its own, and it gets no values at all unless
    /// it is an EavAttribute_DTO.
    /// </summary>
    internal EavAttributeImportHandler()
        : base("EavAttribute", [
            typeof(AssetAttribute_DTO),
            typeof(AssetAttribute_MDTO),
            typeof(DeviceAttribute_DTO),
            typeof(DeviceAttribute_MDTO),
            typeof(EavAttribute_DTO),
            typeof(LocationAttribute_DTO),
            typeof(LocationAttribute_MDTO),
            typeof(SRAttribute_DTO),
            typeof(WorkFormAttributeDefinition_DTO),
        ])
    { }

    /// <summary>
    /// Each call builds a new command with its SQL and parameters in place but no values;
    /// BindParameters fills the values later.
    /// </summary>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE is SQLite syntax: when the new row would break a uniqueness
        // constraint, the conflicting row is deleted and the new one inserted, so re-importing a
        // row overwrites it instead of failing. Column order matches parameter numbers, e.g.
        // "DTYPE" is the 30th column and takes @29.
        cmd.CommandText = """
            INSERT OR REPLACE INTO EavAttribute ("Id", "BoolNo", "BoolYes", "BoundToId", "Datatype", "DateFormat", "Description", "FilterById", "FloatFormat", "Format", "GroupId", "Height", "InlineImage", "LastModified", "Max", "MaxLength", "Min", "MultiInstance", "Name", "Order", "OrdinalChoice", "ReadPermissionId", "Regex", "RegexMessage", "ShowEmpty", "Time24Hours", "UpdatePermissionId", "Uuid", "Width", "DTYPE", "Global", "FieldPath", "SyncId", "SyncStatus") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33)
            """;
        // Parameter names @0 to @33 must match the placeholders in CommandText exactly.
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // A row is written only when some stored column differs from the new values. The
        // correlated subquery selects the row's current columns EXCEPT the bound values, which is
        // empty when all are equal. EXCEPT treats two NULLs as equal, so a NULL column bound to a
        // NULL parameter counts as unchanged. Example: if only Name changes from "A" to "B",
        // EXCEPT yields one row and the update runs; if nothing changed, zero rows are affected.
        cmd.CommandText = """
            UPDATE OR REPLACE EavAttribute SET "BoolNo" = @1, "BoolYes" = @2, "BoundToId" = @3, "Datatype" = @4, "DateFormat" = @5, "Description" = @6, "FilterById" = @7, "FloatFormat" = @8, "Format" = @9, "GroupId" = @10, "Height" = @11, "InlineImage" = @12, "LastModified" = @13, "Max" = @14, "MaxLength" = @15, "Min" = @16, "MultiInstance" = @17, "Name" = @18, "Order" = @19, "OrdinalChoice" = @20, "ReadPermissionId" = @21, "Regex" = @22, "RegexMessage" = @23, "ShowEmpty" = @24, "Time24Hours" = @25, "UpdatePermissionId" = @26, "Uuid" = @27, "Width" = @28, "DTYPE" = @29, "Global" = @30, "FieldPath" = @31, "SyncId" = @32, "SyncStatus" = @33 WHERE Id = @0 AND EXISTS (SELECT "BoolNo", "BoolYes", "BoundToId", "Datatype", "DateFormat", "Description", "FilterById", "FloatFormat", "Format", "GroupId", "Height", "InlineImage", "LastModified", "Max", "MaxLength", "Min", "MultiInstance", "Name", "Order", "OrdinalChoice", "ReadPermissionId", "Regex", "RegexMessage", "ShowEmpty", "Time24Hours", "UpdatePermissionId", "Uuid", "Width", "DTYPE", "Global", "FieldPath", "SyncId", "SyncStatus" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33)
            """;
        // Same parameter set as the insert, so BindParameters works on either command.
        CreateCommandParameters(cmd);
        return cmd;
    }

    // Share parameter setup between both commands
    private static void CreateCommandParameters(DbCommand cmd)
    {
        // @0 Id
        var p0 = cmd.CreateParameter();
        // Id is the row key used by the update's WHERE clause and is declared non-nullable.
        p0.ParameterName = "@0"; p0.Direction = ParameterDirection.Input; p0.DbType = System.Data.DbType.Int64; p0.IsNullable = false;
        cmd.Parameters.Add(p0);

        // @1 BoolNo
        var p1 = cmd.CreateParameter();
        // Parameters with no DbType, such as this one, carry text or enum values; their type is
        // not fixed at setup.
        p1.ParameterName = "@1"; p1.Direction = ParameterDirection.Input; p1.IsNullable = true;
        cmd.Parameters.Add(p1);

        // @2 BoolYes
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2"; p2.Direction = ParameterDirection.Input; p2.IsNullable = true;
        cmd.Parameters.Add(p2);

        // @3 BoundToId
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3"; p3.Direction = ParameterDirection.Input; p3.DbType = System.Data.DbType.Int64; p3.IsNullable = true;
        cmd.Parameters.Add(p3);

        // @4 Datatype
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4"; p4.Direction = ParameterDirection.Input; p4.IsNullable = true;
        cmd.Parameters.Add(p4);

        // @5 DateFormat
        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5"; p5.Direction = ParameterDirection.Input; p5.IsNullable = true;
        cmd.Parameters.Add(p5);

        // @6 Description
        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6"; p6.Direction = ParameterDirection.Input; p6.IsNullable = true;
        cmd.Parameters.Add(p6);

        // @7 FilterById
        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7"; p7.Direction = ParameterDirection.Input; p7.DbType = System.Data.DbType.Int64; p7.IsNullable = true;
        cmd.Parameters.Add(p7);

        // @8 FloatFormat
        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8"; p8.Direction = ParameterDirection.Input; p8.IsNullable = true;
        cmd.Parameters.Add(p8);

        // @9 Format
        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9"; p9.Direction = ParameterDirection.Input; p9.IsNullable = true;
        cmd.Parameters.Add(p9);

        // @10 GroupId
        var p10 = cmd.CreateParameter();
        p10.ParameterName = "@10"; p10.Direction = ParameterDirection.Input; p10.DbType = System.Data.DbType.Int64; p10.IsNullable = true;
        cmd.Parameters.Add(p10);

        // @11 Height
        var p11 = cmd.CreateParameter();
        p11.ParameterName = "@11"; p11.Direction = ParameterDirection.Input; p11.DbType = System.Data.DbType.Int32; p11.IsNullable = true;
        cmd.Parameters.Add(p11);

        // @12 InlineImage
        var p12 = cmd.CreateParameter();
        // Flags bound from plain bool DTO properties (InlineImage, MultiInstance, OrdinalChoice,
        // ShowEmpty, Time24Hours) are declared non-nullable.
        p12.ParameterName = "@12"; p12.Direction = ParameterDirection.Input; p12.DbType = System.Data.DbType.Boolean; p12.IsNullable = false;
        cmd.Parameters.Add(p12);

        // @13 LastModified
        var p13 = cmd.CreateParameter();
        // LastModified is the only DateTime parameter.
        p13.ParameterName = "@13"; p13.Direction = ParameterDirection.Input; p13.DbType = System.Data.DbType.DateTime; p13.IsNullable = true;
        cmd.Parameters.Add(p13);

        // @14 Max
        var p14 = cmd.CreateParameter();
        p14.ParameterName = "@14"; p14.Direction = ParameterDirection.Input; p14.IsNullable = true;
        cmd.Parameters.Add(p14);

        // @15 MaxLength
        var p15 = cmd.CreateParameter();
        p15.ParameterName = "@15"; p15.Direction = ParameterDirection.Input; p15.DbType = System.Data.DbType.Int32; p15.IsNullable = true;
        cmd.Parameters.Add(p15);

        // @16 Min
        var p16 = cmd.CreateParameter();
        p16.ParameterName = "@16"; p16.Direction = ParameterDirection.Input; p16.IsNullable = true;
        cmd.Parameters.Add(p16);

        // @17 MultiInstance
        var p17 = cmd.CreateParameter();
        p17.ParameterName = "@17"; p17.Direction = ParameterDirection.Input; p17.DbType = System.Data.DbType.Boolean; p17.IsNullable = false;
        cmd.Parameters.Add(p17);

        // @18 Name
        var p18 = cmd.CreateParameter();
        p18.ParameterName = "@18"; p18.Direction = ParameterDirection.Input; p18.IsNullable = true;
        cmd.Parameters.Add(p18);

        // @19 Order
        var p19 = cmd.CreateParameter();
        p19.ParameterName = "@19"; p19.Direction = ParameterDirection.Input; p19.DbType = System.Data.DbType.Int32; p19.IsNullable = true;
        cmd.Parameters.Add(p19);

        // @20 OrdinalChoice
        var p20 = cmd.CreateParameter();
        p20.ParameterName = "@20"; p20.Direction = ParameterDirection.Input; p20.DbType = System.Data.DbType.Boolean; p20.IsNullable = false;
        cmd.Parameters.Add(p20);

        // @21 ReadPermissionId
        var p21 = cmd.CreateParameter();
        p21.ParameterName = "@21"; p21.Direction = ParameterDirection.Input; p21.DbType = System.Data.DbType.Int64; p21.IsNullable = true;
        cmd.Parameters.Add(p21);

        // @22 Regex
        var p22 = cmd.CreateParameter();
        p22.ParameterName = "@22"; p22.Direction = ParameterDirection.Input; p22.IsNullable = true;
        cmd.Parameters.Add(p22);

        // @23 RegexMessage
        var p23 = cmd.CreateParameter();
        p23.ParameterName = "@23"; p23.Direction = ParameterDirection.Input; p23.IsNullable = true;
        cmd.Parameters.Add(p23);

        // @24 ShowEmpty
        var p24 = cmd.CreateParameter();
        p24.ParameterName = "@24"; p24.Direction = ParameterDirection.Input; p24.DbType = System.Data.DbType.Boolean; p24.IsNullable = false;
        cmd.Parameters.Add(p24);

        // @25 Time24Hours
        var p25 = cmd.CreateParameter();
        p25.ParameterName = "@25"; p25.Direction = ParameterDirection.Input; p25.DbType = System.Data.DbType.Boolean; p25.IsNullable = false;
        cmd.Parameters.Add(p25);

        // @26 UpdatePermissionId
        var p26 = cmd.CreateParameter();
        p26.ParameterName = "@26"; p26.Direction = ParameterDirection.Input; p26.DbType = System.Data.DbType.Int64; p26.IsNullable = true;
        cmd.Parameters.Add(p26);

        // @27 Uuid
        var p27 = cmd.CreateParameter();
        p27.ParameterName = "@27"; p27.Direction = ParameterDirection.Input; p27.IsNullable = true;
        cmd.Parameters.Add(p27);

        // @28 Width
        var p28 = cmd.CreateParameter();
        p28.ParameterName = "@28"; p28.Direction = ParameterDirection.Input; p28.DbType = System.Data.DbType.Int32; p28.IsNullable = true;
        cmd.Parameters.Add(p28);

        // @29 DTYPE
        var p29 = cmd.CreateParameter();
        // DTYPE is non-nullable; each branch of BindParameters sets it through BindDiscriminator.
        p29.ParameterName = "@29"; p29.Direction = ParameterDirection.Input; p29.IsNullable = false;
        cmd.Parameters.Add(p29);

        // @30 Global
        var p30 = cmd.CreateParameter();
        // Global is Boolean but nullable: BindParameters binds null for it except for
        // DeviceAttribute_MDTO models.
        p30.ParameterName = "@30"; p30.Direction = ParameterDirection.Input; p30.DbType = System.Data.DbType.Boolean; p30.IsNullable = true;
        cmd.Parameters.Add(p30);

        // @31 FieldPath
        var p31 = cmd.CreateParameter();
        // FieldPath stays null except for WorkFormAttributeDefinition_DTO models.
        p31.ParameterName = "@31"; p31.Direction = ParameterDirection.Input; p31.IsNullable = true;
        cmd.Parameters.Add(p31);

        // @32 SyncId
        var p32 = cmd.CreateParameter();
        // SyncId receives the DTO's own Id, which is separate from the local Id bound to @0.
        p32.ParameterName = "@32"; p32.Direction = ParameterDirection.Input; p32.DbType = System.Data.DbType.Int64; p32.IsNullable = true;
        cmd.Parameters.Add(p32);

        // @33 SyncStatus
        var p33 = cmd.CreateParameter();
        // SyncStatus is computed by BindSyncStatus from the whole model rather than from one
        // property.
        p33.ParameterName = "@33"; p33.Direction = ParameterDirection.Input; p33.DbType = System.Data.DbType.Int32; p33.IsNullable = false;
        cmd.Parameters.Add(p33);
    }

    protected override void BindParameters(
        DbCommand cmd,
        long id,
        IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Indexes into cmd.Parameters follow the add order in CreateCommandParameters. Reordering
        // either place shifts values into the wrong columns.
        if (model is EavAttribute_DTO attribute)
        {
            BindId(cmd.Parameters[0], id);
            BindValue(cmd.Parameters[1], "BoolNo", typeof(string), attribute.BoolNo);
            BindValue(cmd.Parameters[2], "BoolYes", typeof(string), attribute.BoolYes);
            // A foreign key is bound from a referenced DTO. BindForeignKey receives the target
            // table name ("EavAttribute" here, a self-reference) plus modelSet and idSet, and
            // produces the Int64 column value.
            BindForeignKey(cmd.Parameters[3], "BoundToId", "EavAttribute", attribute.BoundTo, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Datatype", typeof(EavDatatype?), attribute.Datatype);
            BindValue(cmd.Parameters[5], "DateFormat", typeof(string), attribute.DateFormat);
            BindValue(cmd.Parameters[6], "Description", typeof(string), attribute.Description);
            BindForeignKey(cmd.Parameters[7], "FilterById", "EavAttribute", attribute.FilterBy, modelSet, idSet);
            BindValue(cmd.Parameters[8], "FloatFormat", typeof(FloatFormat?), attribute.FloatFormat);
            BindValue(cmd.Parameters[9], "Format", typeof(string), attribute.Format);
            // Group points at AttributeGroup. The two permission references further down point at
            // Permission.
            BindForeignKey(cmd.Parameters[10], "GroupId", "AttributeGroup", attribute.Group, modelSet, idSet);
            BindValue(cmd.Parameters[11], "Height", typeof(int?), attribute.Height);
            BindValue(cmd.Parameters[12], "InlineImage", typeof(bool), attribute.InlineImage);
            BindValue(cmd.Parameters[13], "LastModified", typeof(DateTime?), attribute.LastModified);
            BindValue(cmd.Parameters[14], "Max", typeof(string), attribute.Max);
            BindValue(cmd.Parameters[15], "MaxLength", typeof(int?), attribute.MaxLength);
            BindValue(cmd.Parameters[16], "Min", typeof(string), attribute.Min);
            BindValue(cmd.Parameters[17], "MultiInstance", typeof(bool), attribute.MultiInstance);
            BindValue(cmd.Parameters[18], "Name", typeof(string), attribute.Name);
            BindValue(cmd.Parameters[19], "Order", typeof(int?), attribute.Order);
            BindValue(cmd.Parameters[20], "OrdinalChoice", typeof(bool), attribute.OrdinalChoice);
            BindForeignKey(cmd.Parameters[21], "ReadPermissionId", "Permission", attribute.ReadPermission, modelSet, idSet);
            BindValue(cmd.Parameters[22], "Regex", typeof(string), attribute.Regex);
            BindValue(cmd.Parameters[23], "RegexMessage", typeof(string), attribute.RegexMessage);
            BindValue(cmd.Parameters[24], "ShowEmpty", typeof(bool), attribute.ShowEmpty);
            BindValue(cmd.Parameters[25], "Time24Hours", typeof(bool), attribute.Time24Hours);
            BindForeignKey(cmd.Parameters[26], "UpdatePermissionId", "Permission", attribute.UpdatePermission, modelSet, idSet);
            BindValue(cmd.Parameters[27], "Uuid", typeof(string), attribute.Uuid);
            BindValue(cmd.Parameters[28], "Width", typeof(int?), attribute.Width);
            // Base discriminator; the subtype branches below replace it when the model also
            // matches one of them.
            BindDiscriminator(cmd.Parameters[29], "EavAttribute");
            // Binding null here means a value set for an earlier model on the same command cannot
            // linger in Global or FieldPath. Only the DeviceAttribute_MDTO and
            // WorkFormAttributeDefinition_DTO branches fill them.
            BindValue(cmd.Parameters[30], "Global", typeof(bool), null);
            BindValue(cmd.Parameters[31], "FieldPath", typeof(string), null);
            // attribute.Id is the DTO's own identifier and goes to SyncId, while @0 got the id
            // argument.
            BindSyncId(cmd.Parameters[32], attribute.Id);
            BindSyncStatus(cmd.Parameters[33],  attribute);
        }
        // These checks only replace DTYPE. Without them, a subtype that is also an
        // EavAttribute_DTO would be stored with "EavAttribute" as its discriminator.
        if (model is AssetAttribute_DTO)
        {
            BindDiscriminator(cmd.Parameters[29], "AssetAttribute");
        }
        if (model is DeviceAttribute_DTO)
        {
            BindDiscriminator(cmd.Parameters[29], "DeviceAttribute");
        }
        if (model is LocationAttribute_DTO)
        {
            BindDiscriminator(cmd.Parameters[29], "LocationAttribute");
        }
        if (model is SRAttribute_DTO)
        {
            BindDiscriminator(cmd.Parameters[29], "SRAttribute");
        }
        // The only type here that supplies FieldPath; its value overwrites the null bound above.
        if (model is WorkFormAttributeDefinition_DTO workFormAttribute)
        {
            BindDiscriminator(cmd.Parameters[29], "WorkFormAttributeDefinition");
            // For a model that is not also an EavAttribute_DTO, only DTYPE and FieldPath are set
            // by this method.
            BindValue(cmd.Parameters[31], "FieldPath", typeof(string), workFormAttribute.FieldPath);
        }
        // MDTO types get the same discriminator strings as their DTO counterparts. For example,
        // AssetAttribute_MDTO is stored with DTYPE "AssetAttribute".
        if (model is AssetAttribute_MDTO)
        {
            BindDiscriminator(cmd.Parameters[29], "AssetAttribute");
        }
        // Only DeviceAttribute_MDTO supplies Global; a DeviceAttribute_DTO that is also an
        // EavAttribute_DTO keeps the null bound above.
        if (model is DeviceAttribute_MDTO deviceAttribute)
        {
            BindDiscriminator(cmd.Parameters[29], "DeviceAttribute");
            // Global is passed as typeof(bool) here, the same type the base block uses when
            // binding null.
            BindValue(cmd.Parameters[30], "Global", typeof(bool), deviceAttribute.Global);
        }
        if (model is LocationAttribute_MDTO)
        {
            BindDiscriminator(cmd.Parameters[29], "LocationAttribute");
        }
    }
}

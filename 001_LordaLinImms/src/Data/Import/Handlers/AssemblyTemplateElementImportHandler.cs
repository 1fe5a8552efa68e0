/*
 * Maps an AssemblyTemplateElement_DTO onto the 26 columns of the AssemblyTemplateElement table in
 * SQLite. Both write commands come from the caller's factory and are given one shared parameter
 * set, @0 to @25, by CreateCommandParameters. BindParameters fills that set by index from the DTO,
 * converting object references into foreign keys for the AssemblyTemplateElement, DeviceType,
 * DeviceLinkType and AssemblyTemplate tables. Four of those references point back into this same
 * table. SyncId and SyncStatus sit at @20 and @21, late in the list rather than just after Id, so
 * any edit must keep the SQL column order, the order parameters are added and the binding indexes
 * aligned.
 */
using LordaLin.Imms.Client;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Handler for importing AssemblyTemplateElement model from sqlite database.
/// </summary>
internal sealed class AssemblyTemplateElementImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Gives the base class the table name and the one DTO type this handler binds.
    /// </summary>
    internal AssemblyTemplateElementImportHandler()
        : base("AssemblyTemplateElement", new[] { typeof(AssemblyTemplateElement_DTO) })
    {
    }

    protected override DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        DbCommand dbCommand = dbCommandFactory();
        // Column names are double-quoted throughout, which lets the SQL keyword Order be used as
        // the column name. OR REPLACE swaps out any row that conflicts on Id or another unique key
        // instead of failing.
        dbCommand.CommandText = "INSERT OR REPLACE INTO AssemblyTemplateElement (\"Id\", \"ChangeDirection\", \"Description\", \"Disabled\", \"DisplayName\", \"ElementPeerId\", \"ElementPortTypeId\", \"FollowLinkPeerId\", \"LinkRule\", \"LinkTypeId\", \"Name\", \"NameOnly\", \"Order\", \"ParentId\", \"Quantity\", \"TargetElementPeerId\", \"TargetPortTypeId\", \"TemplateId\", \"TypeId\", \"Uuid\", \"SyncId\", \"SyncStatus\", \"InitDeviceAttributes\", \"MultiInstance\", \"Required\", \"RequireMatchedAttributes\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25)";
        CreateCommandParameters(dbCommand);
        return dbCommand;
    }

    protected override DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        DbCommand dbCommand = dbCommandFactory();
        // The WHERE clause matches the row by Id and then requires that the stored 25 columns
        // differ from the bound 25 values. EXCEPT treats NULL as equal to NULL, so an import that
        // changes only Quantity from 1 to 2 rewrites the row, while an unchanged element produces
        // no write.
        dbCommand.CommandText = "UPDATE OR REPLACE AssemblyTemplateElement SET \"ChangeDirection\" = @1, \"Description\" = @2, \"Disabled\" = @3, \"DisplayName\" = @4, \"ElementPeerId\" = @5, \"ElementPortTypeId\" = @6, \"FollowLinkPeerId\" = @7, \"LinkRule\" = @8, \"LinkTypeId\" = @9, \"Name\" = @10, \"NameOnly\" = @11, \"Order\" = @12, \"ParentId\" = @13, \"Quantity\" = @14, \"TargetElementPeerId\" = @15, \"TargetPortTypeId\" = @16, \"TemplateId\" = @17, \"TypeId\" = @18, \"Uuid\" = @19, \"SyncId\" = @20, \"SyncStatus\" = @21, \"InitDeviceAttributes\" = @22, \"MultiInstance\" = @23, \"Required\" = @24, \"RequireMatchedAttributes\" = @25 WHERE Id = @0 AND EXISTS (SELECT \"ChangeDirection\", \"Description\", \"Disabled\", \"DisplayName\", \"ElementPeerId\", \"ElementPortTypeId\", \"FollowLinkPeerId\", \"LinkRule\", \"LinkTypeId\", \"Name\", \"NameOnly\", \"Order\", \"ParentId\", \"Quantity\", \"TargetElementPeerId\", \"TargetPortTypeId\", \"TemplateId\", \"TypeId\", \"Uuid\", \"SyncId\", \"SyncStatus\", \"InitDeviceAttributes\", \"MultiInstance\", \"Required\", \"RequireMatchedAttributes\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25)";
        CreateCommandParameters(dbCommand);
        return dbCommand;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add(p0);
        DbParameter p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        // Boolean flags such as ChangeDirection are typed Boolean and marked non-nullable,
        // matching the non-nullable bool values bound to them.
        p1.DbType = DbType.Boolean;
        p1.IsNullable = false;
        cmd.Parameters.Add(p1);
        DbParameter p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        // Text columns like Description get no DbType, so the provider infers the type from the
        // bound value.
        p2.IsNullable = true;
        cmd.Parameters.Add(p2);
        DbParameter p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.DbType = DbType.Boolean;
        p3.IsNullable = false;
        cmd.Parameters.Add(p3);
        DbParameter p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);
        DbParameter p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = ParameterDirection.Input;
        p5.DbType = DbType.Int64;
        p5.IsNullable = true;
        cmd.Parameters.Add(p5);
        DbParameter p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        p6.DbType = DbType.Int64;
        p6.IsNullable = true;
        cmd.Parameters.Add(p6);
        DbParameter p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = ParameterDirection.Input;
        p7.DbType = DbType.Int64;
        p7.IsNullable = true;
        cmd.Parameters.Add(p7);
        DbParameter p8 = cmd.CreateParameter();
        p8.ParameterName = "@8";
        p8.Direction = ParameterDirection.Input;
        // LinkRule is bound from a nullable AssemblyLinkRule with no fixed DbType, so the stored
        // form depends on how BindValue and the provider handle that enum.
        p8.IsNullable = true;
        cmd.Parameters.Add(p8);
        DbParameter p9 = cmd.CreateParameter();
        p9.ParameterName = "@9";
        p9.Direction = ParameterDirection.Input;
        p9.DbType = DbType.Int64;
        p9.IsNullable = true;
        cmd.Parameters.Add(p9);
        DbParameter p10 = cmd.CreateParameter();
        p10.ParameterName = "@10";
        p10.Direction = ParameterDirection.Input;
        p10.IsNullable = true;
        cmd.Parameters.Add(p10);
        DbParameter p11 = cmd.CreateParameter();
        p11.ParameterName = "@11";
        p11.Direction = ParameterDirection.Input;
        p11.DbType = DbType.Boolean;
        p11.IsNullable = false;
        cmd.Parameters.Add(p11);
        DbParameter p12 = cmd.CreateParameter();
        p12.ParameterName = "@12";
        p12.Direction = ParameterDirection.Input;
        // Order is a nullable Int32, because the DTO field is int?, while Quantity below is a
        // non-nullable Int32.
        p12.DbType = DbType.Int32;
        p12.IsNullable = true;
        cmd.Parameters.Add(p12);
        DbParameter p13 = cmd.CreateParameter();
        p13.ParameterName = "@13";
        p13.Direction = ParameterDirection.Input;
        p13.DbType = DbType.Int64;
        p13.IsNullable = true;
        cmd.Parameters.Add(p13);
        DbParameter p14 = cmd.CreateParameter();
        p14.ParameterName = "@14";
        p14.Direction = ParameterDirection.Input;
        p14.DbType = DbType.Int32;
        p14.IsNullable = false;
        cmd.Parameters.Add(p14);
        DbParameter p15 = cmd.CreateParameter();
        p15.ParameterName = "@15";
        p15.Direction = ParameterDirection.Input;
        p15.DbType = DbType.Int64;
        p15.IsNullable = true;
        cmd.Parameters.Add(p15);
        DbParameter p16 = cmd.CreateParameter();
        p16.ParameterName = "@16";
        p16.Direction = ParameterDirection.Input;
        p16.DbType = DbType.Int64;
        p16.IsNullable = true;
        cmd.Parameters.Add(p16);
        DbParameter p17 = cmd.CreateParameter();
        p17.ParameterName = "@17";
        p17.Direction = ParameterDirection.Input;
        p17.DbType = DbType.Int64;
        p17.IsNullable = true;
        cmd.Parameters.Add(p17);
        DbParameter p18 = cmd.CreateParameter();
        p18.ParameterName = "@18";
        p18.Direction = ParameterDirection.Input;
        p18.DbType = DbType.Int64;
        p18.IsNullable = true;
        cmd.Parameters.Add(p18);
        DbParameter p19 = cmd.CreateParameter();
        p19.ParameterName = "@19";
        p19.Direction = ParameterDirection.Input;
        // Uuid is text with no DbType, like the other string columns.
        p19.IsNullable = true;
        cmd.Parameters.Add(p19);
        DbParameter p20 = cmd.CreateParameter();
        p20.ParameterName = "@20";
        p20.Direction = ParameterDirection.Input;
        p20.DbType = DbType.Int64;
        p20.IsNullable = true;
        cmd.Parameters.Add(p20);
        DbParameter p21 = cmd.CreateParameter();
        p21.ParameterName = "@21";
        p21.Direction = ParameterDirection.Input;
        // SyncStatus is a non-nullable Int32, which BindSyncStatus fills from the whole DTO rather
        // than from a single field.
        p21.DbType = DbType.Int32;
        p21.IsNullable = false;
        cmd.Parameters.Add(p21);
        DbParameter p22 = cmd.CreateParameter();
        p22.ParameterName = "@22";
        p22.Direction = ParameterDirection.Input;
        p22.DbType = DbType.Boolean;
        p22.IsNullable = false;
        cmd.Parameters.Add(p22);
        DbParameter p23 = cmd.CreateParameter();
        p23.ParameterName = "@23";
        p23.Direction = ParameterDirection.Input;
        p23.DbType = DbType.Boolean;
        p23.IsNullable = false;
        cmd.Parameters.Add(p23);
        DbParameter p24 = cmd.CreateParameter();
        p24.ParameterName = "@24";
        p24.Direction = ParameterDirection.Input;
        p24.DbType = DbType.Boolean;
        p24.IsNullable = false;
        cmd.Parameters.Add(p24);
        DbParameter p25 = cmd.CreateParameter();
        p25.ParameterName = "@25";
        p25.Direction = ParameterDirection.Input;
        p25.DbType = DbType.Boolean;
        p25.IsNullable = false;
        cmd.Parameters.Add(p25);
    }

    /// <summary>
    /// Bind command parameters.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
		// Any other model type causes an early return with no parameters bound.
		if (model is not AssemblyTemplateElement_DTO dto)
			return;

        // The local id is always @0 and is the key the update command matches on.
        BindId(cmd.Parameters[0], id);
        BindValue(cmd.Parameters[1], "ChangeDirection", typeof(bool), dto.ChangeDirection);
        BindValue(cmd.Parameters[2], "Description", typeof(string), dto.Description);
        BindValue(cmd.Parameters[3], "Disabled", typeof(bool), dto.Disabled);
        BindValue(cmd.Parameters[4], "DisplayName", typeof(string), dto.DisplayName);
        // ElementPeer, FollowLinkPeer, Parent and TargetElementPeer all refer to rows of this same
        // AssemblyTemplateElement table.
        BindForeignKey(cmd.Parameters[5], "ElementPeerId", "AssemblyTemplateElement", dto.ElementPeer, modelSet, idSet);
        BindForeignKey(cmd.Parameters[6], "ElementPortTypeId", "DeviceType", dto.ElementPortType, modelSet, idSet);
        BindForeignKey(cmd.Parameters[7], "FollowLinkPeerId", "AssemblyTemplateElement", dto.FollowLinkPeer, modelSet, idSet);
        // Passes the declared type AssemblyLinkRule? so BindValue knows the column's CLR type even
        // when the value is null.
        BindValue(cmd.Parameters[8], "LinkRule", typeof(AssemblyLinkRule?), dto.LinkRule);
        BindForeignKey(cmd.Parameters[9], "LinkTypeId", "DeviceLinkType", dto.LinkType, modelSet, idSet);
        BindValue(cmd.Parameters[10], "Name", typeof(string), dto.Name);
        BindValue(cmd.Parameters[11], "NameOnly", typeof(bool), dto.NameOnly);
        BindValue(cmd.Parameters[12], "Order", typeof(int?), dto.Order);
        BindForeignKey(cmd.Parameters[13], "ParentId", "AssemblyTemplateElement", dto.Parent, modelSet, idSet);
        BindValue(cmd.Parameters[14], "Quantity", typeof(int), dto.Quantity);
        BindForeignKey(cmd.Parameters[15], "TargetElementPeerId", "AssemblyTemplateElement", dto.TargetElementPeer, modelSet, idSet);
        BindForeignKey(cmd.Parameters[16], "TargetPortTypeId", "DeviceType", dto.TargetPortType, modelSet, idSet);
        // Template links the element to its AssemblyTemplate row, and Type links it to DeviceType.
        BindForeignKey(cmd.Parameters[17], "TemplateId", "AssemblyTemplate", dto.Template, modelSet, idSet);
        BindForeignKey(cmd.Parameters[18], "TypeId", "DeviceType", dto.Type, modelSet, idSet);
        BindValue(cmd.Parameters[19], "Uuid", typeof(string), dto.Uuid);
        // The DTO's Id is written as SyncId, separate from the local Id bound at index 0.
        BindSyncId(cmd.Parameters[20], dto.Id);
        BindSyncStatus(cmd.Parameters[21], dto);
        // The last four boolean flags fill @22 to @25 in the same order as the SQL column list.
        BindValue(cmd.Parameters[22], "InitDeviceAttributes", typeof(bool), dto.InitDeviceAttributes);
        BindValue(cmd.Parameters[23], "MultiInstance", typeof(bool), dto.MultiInstance);
        BindValue(cmd.Parameters[24], "Required", typeof(bool), dto.Required);
        BindValue(cmd.Parameters[25], "RequireMatchedAttributes", typeof(bool), dto.RequireMatchedAttributes);
	}
}

/*
 * Stores incoming asset model records in the AssetModel table through parameterized SQL INSERT and
 * UPDATE commands that share one 46-parameter layout. Both command builders take a fresh command
 * from the supplied factory, set their SQL text and then call the same parameter builder. As a
 * result, parameter i always sits at collection index i and is named @i. BindParameters then fills
 * those slots by index from an AssetModel_DTO, using the row key, the DTO's own Id, plain values
 * and foreign-key lookups. The index order in the SQL text, the parameter builder and the binding
 * method must stay in step, or values land in the wrong columns.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>Handler for importing <see cref="AssetModel_DTO"/> and <see cref="AssetModel_MDTO"/> records.</summary>
    internal sealed class AssetModelImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Registers the table name "AssetModel" and the two record types with the base handler.
        /// Only AssetModel_DTO has a binding branch below; for any other model, BindParameters
        /// leaves the parameters as they are.
        /// </summary>
        internal AssetModelImportHandler()
            : base("AssetModel", [typeof(AssetModel_DTO), typeof(AssetModel_MDTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The column order here sets what each placeholder means. For example, "Name" is the
            // 35th column counted from zero, so it takes @34, and BindParameters writes Name into
            // cmd.Parameters[34].
            cmd.CommandText = "INSERT INTO AssetModel (\"Id\", \"SyncId\", \"SyncStatus\", \"PerSKUAmount\", \"PerSKUUnits\", \"SkuDimensions_Height\", \"SkuDimensions_Length\", \"SkuDimensions_Units\", \"SkuDimensions_Width\", \"SkuMeasureCategory\", \"SkuNumber\", \"SkuType\", \"SkuWeight_Units\", \"SkuWeight_Value\", \"Upc\", \"AvgPrice_Amount\", \"AvgPrice_Currency\", \"ClearName\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"EndOfSales\", \"EndOfSupport\", \"InsCost_Amount\", \"InsCost_Currency\", \"LastModified\", \"ManufacturerId\", \"ModelDimensions_Height\", \"ModelDimensions_Length\", \"ModelDimensions_Units\", \"ModelDimensions_Width\", \"ModelWeight_Units\", \"ModelWeight_Value\", \"Name\", \"ServiceLifetime\", \"Since\", \"TypeId\", \"UpdateNotes\", \"Updated\", \"UpdatedById\", \"UsefulLifetime\", \"Uuid\", \"Warranty\", \"ModelDimensions_Defined\", \"SkuDimensions_Defined\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS guard lets the row be written only when its stored values differ from the
            // incoming ones. The subquery has no FROM clause, so its column names refer to the row
            // matched by Id = @0. EXCEPT removes that one-row set when every column equals the
            // parameter in the same position, and EXCEPT treats two NULLs as equal. Example: if
            // only Name changed, the row survives EXCEPT, EXISTS is true and the update runs. If
            // nothing changed, EXCEPT leaves no rows, EXISTS is false and zero rows are affected.
            cmd.CommandText = "UPDATE AssetModel SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"PerSKUAmount\" = @3, \"PerSKUUnits\" = @4, \"SkuDimensions_Height\" = @5, \"SkuDimensions_Length\" = @6, \"SkuDimensions_Units\" = @7, \"SkuDimensions_Width\" = @8, \"SkuMeasureCategory\" = @9, \"SkuNumber\" = @10, \"SkuType\" = @11, \"SkuWeight_Units\" = @12, \"SkuWeight_Value\" = @13, \"Upc\" = @14, \"AvgPrice_Amount\" = @15, \"AvgPrice_Currency\" = @16, \"ClearName\" = @17, \"Created\" = @18, \"CreatedById\" = @19, \"Description\" = @20, \"Disabled\" = @21, \"EndOfSales\" = @22, \"EndOfSupport\" = @23, \"InsCost_Amount\" = @24, \"InsCost_Currency\" = @25, \"LastModified\" = @26, \"ManufacturerId\" = @27, \"ModelDimensions_Height\" = @28, \"ModelDimensions_Length\" = @29, \"ModelDimensions_Units\" = @30, \"ModelDimensions_Width\" = @31, \"ModelWeight_Units\" = @32, \"ModelWeight_Value\" = @33, \"Name\" = @34, \"ServiceLifetime\" = @35, \"Since\" = @36, \"TypeId\" = @37, \"UpdateNotes\" = @38, \"Updated\" = @39, \"UpdatedById\" = @40, \"UsefulLifetime\" = @41, \"Uuid\" = @42, \"Warranty\" = @43, \"ModelDimensions_Defined\" = @44, \"SkuDimensions_Defined\" = @45 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"PerSKUAmount\", \"PerSKUUnits\", \"SkuDimensions_Height\", \"SkuDimensions_Length\", \"SkuDimensions_Units\", \"SkuDimensions_Width\", \"SkuMeasureCategory\", \"SkuNumber\", \"SkuType\", \"SkuWeight_Units\", \"SkuWeight_Value\", \"Upc\", \"AvgPrice_Amount\", \"AvgPrice_Currency\", \"ClearName\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"EndOfSales\", \"EndOfSupport\", \"InsCost_Amount\", \"InsCost_Currency\", \"LastModified\", \"ManufacturerId\", \"ModelDimensions_Height\", \"ModelDimensions_Length\", \"ModelDimensions_Units\", \"ModelDimensions_Width\", \"ModelWeight_Units\", \"ModelWeight_Value\", \"Name\", \"ServiceLifetime\", \"Since\", \"TypeId\", \"UpdateNotes\", \"Updated\", \"UpdatedById\", \"UsefulLifetime\", \"Uuid\", \"Warranty\", \"ModelDimensions_Defined\", \"SkuDimensions_Defined\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // @0 is the row key, Int64 and not nullable. In the update command it is used only in
            // WHERE Id = @0.
            var p0 = cmd.CreateParameter();
            p0.ParameterName = "@0";
            p0.Direction = ParameterDirection.Input;
            p0.DbType = DbType.Int64;
            p0.IsNullable = false;
            cmd.Parameters.Add(p0);

            // @1 takes the DTO's own Id and is nullable. That value is distinct from the row key
            // in @0.
            var p1 = cmd.CreateParameter();
            p1.ParameterName = "@1";
            p1.Direction = ParameterDirection.Input;
            p1.DbType = DbType.Int64;
            p1.IsNullable = true;
            cmd.Parameters.Add(p1);

            // @2 is the Int32 sync status and must always carry a value.
            var p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = ParameterDirection.Input;
            p2.DbType = DbType.Int32;
            p2.IsNullable = false;
            cmd.Parameters.Add(p2);

            // @3 is a nullable decimal amount per SKU.
            var p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            p3.DbType = DbType.Decimal;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);

            // @4 is an enum column (MeasureUnit?) and has no DbType set, like the other enum and
            // string parameters below.
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);

            // @5, @6 and @8 hold the SKU dimension height, length and width as Single. @7 between
            // them is the enum for the dimension units.
            var p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = ParameterDirection.Input;
            p5.DbType = DbType.Single;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);

            var p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = ParameterDirection.Input;
            p6.DbType = DbType.Single;
            p6.IsNullable = true;
            cmd.Parameters.Add(p6);

            var p7 = cmd.CreateParameter();
            p7.ParameterName = "@7";
            p7.Direction = ParameterDirection.Input;
            p7.IsNullable = true;
            cmd.Parameters.Add(p7);

            var p8 = cmd.CreateParameter();
            p8.ParameterName = "@8";
            p8.Direction = ParameterDirection.Input;
            p8.DbType = DbType.Single;
            p8.IsNullable = true;
            cmd.Parameters.Add(p8);

            // @9 to @12 hold the SKU measure category, SKU number, SKU type and weight units.
            // These are string or enum values, so no DbType is set.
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

            // @13 is the SKU weight value as Single. It is bound from the Weight property of
            // SkuWeight.
            var p13 = cmd.CreateParameter();
            p13.ParameterName = "@13";
            p13.Direction = ParameterDirection.Input;
            p13.DbType = DbType.Single;
            p13.IsNullable = true;
            cmd.Parameters.Add(p13);

            var p14 = cmd.CreateParameter();
            p14.ParameterName = "@14";
            p14.Direction = ParameterDirection.Input;
            p14.IsNullable = true;
            cmd.Parameters.Add(p14);

            // @15 and @16 store the average price as a decimal amount plus a currency enum, which
            // splits one price value over two columns.
            var p15 = cmd.CreateParameter();
            p15.ParameterName = "@15";
            p15.Direction = ParameterDirection.Input;
            p15.DbType = DbType.Decimal;
            p15.IsNullable = true;
            cmd.Parameters.Add(p15);

            var p16 = cmd.CreateParameter();
            p16.ParameterName = "@16";
            p16.Direction = ParameterDirection.Input;
            p16.IsNullable = true;
            cmd.Parameters.Add(p16);

            var p17 = cmd.CreateParameter();
            p17.ParameterName = "@17";
            p17.Direction = ParameterDirection.Input;
            p17.IsNullable = true;
            cmd.Parameters.Add(p17);

            // @18 is the nullable Created timestamp. @19 after it is the Int64 key of the creating
            // person, filled through the foreign-key binding.
            var p18 = cmd.CreateParameter();
            p18.ParameterName = "@18";
            p18.Direction = ParameterDirection.Input;
            p18.DbType = DbType.DateTime;
            p18.IsNullable = true;
            cmd.Parameters.Add(p18);

            var p19 = cmd.CreateParameter();
            p19.ParameterName = "@19";
            p19.Direction = ParameterDirection.Input;
            p19.DbType = DbType.Int64;
            p19.IsNullable = true;
            cmd.Parameters.Add(p19);

            var p20 = cmd.CreateParameter();
            p20.ParameterName = "@20";
            p20.Direction = ParameterDirection.Input;
            p20.IsNullable = true;
            cmd.Parameters.Add(p20);

            // @21 (Disabled) is Boolean and not nullable, matching the non-nullable bool type
            // passed when it is bound.
            var p21 = cmd.CreateParameter();
            p21.ParameterName = "@21";
            p21.Direction = ParameterDirection.Input;
            p21.DbType = DbType.Boolean;
            p21.IsNullable = false;
            cmd.Parameters.Add(p21);

            // @22 and @23 are the end-of-sales and end-of-support dates. Both are nullable
            // DateTime.
            var p22 = cmd.CreateParameter();
            p22.ParameterName = "@22";
            p22.Direction = ParameterDirection.Input;
            p22.DbType = DbType.DateTime;
            p22.IsNullable = true;
            cmd.Parameters.Add(p22);

            var p23 = cmd.CreateParameter();
            p23.ParameterName = "@23";
            p23.Direction = ParameterDirection.Input;
            p23.DbType = DbType.DateTime;
            p23.IsNullable = true;
            cmd.Parameters.Add(p23);

            // @24 and @25 split the insurance cost into a decimal amount and a currency enum, the
            // same way as the average price.
            var p24 = cmd.CreateParameter();
            p24.ParameterName = "@24";
            p24.Direction = ParameterDirection.Input;
            p24.DbType = DbType.Decimal;
            p24.IsNullable = true;
            cmd.Parameters.Add(p24);

            var p25 = cmd.CreateParameter();
            p25.ParameterName = "@25";
            p25.Direction = ParameterDirection.Input;
            p25.IsNullable = true;
            cmd.Parameters.Add(p25);

            // @26 is LastModified. @27 is the manufacturer's Int64 key, resolved against the
            // Organization table during binding.
            var p26 = cmd.CreateParameter();
            p26.ParameterName = "@26";
            p26.Direction = ParameterDirection.Input;
            p26.DbType = DbType.DateTime;
            p26.IsNullable = true;
            cmd.Parameters.Add(p26);

            var p27 = cmd.CreateParameter();
            p27.ParameterName = "@27";
            p27.Direction = ParameterDirection.Input;
            p27.DbType = DbType.Int64;
            p27.IsNullable = true;
            cmd.Parameters.Add(p27);

            // @28 to @33 hold the model dimensions and model weight, laid out the same way as the
            // SKU group at @5 to @13.
            var p28 = cmd.CreateParameter();
            p28.ParameterName = "@28";
            p28.Direction = ParameterDirection.Input;
            p28.DbType = DbType.Single;
            p28.IsNullable = true;
            cmd.Parameters.Add(p28);

            var p29 = cmd.CreateParameter();
            p29.ParameterName = "@29";
            p29.Direction = ParameterDirection.Input;
            p29.DbType = DbType.Single;
            p29.IsNullable = true;
            cmd.Parameters.Add(p29);

            var p30 = cmd.CreateParameter();
            p30.ParameterName = "@30";
            p30.Direction = ParameterDirection.Input;
            p30.IsNullable = true;
            cmd.Parameters.Add(p30);

            var p31 = cmd.CreateParameter();
            p31.ParameterName = "@31";
            p31.Direction = ParameterDirection.Input;
            p31.DbType = DbType.Single;
            p31.IsNullable = true;
            cmd.Parameters.Add(p31);

            var p32 = cmd.CreateParameter();
            p32.ParameterName = "@32";
            p32.Direction = ParameterDirection.Input;
            p32.IsNullable = true;
            cmd.Parameters.Add(p32);

            var p33 = cmd.CreateParameter();
            p33.ParameterName = "@33";
            p33.Direction = ParameterDirection.Input;
            p33.DbType = DbType.Single;
            p33.IsNullable = true;
            cmd.Parameters.Add(p33);

            var p34 = cmd.CreateParameter();
            p34.ParameterName = "@34";
            p34.Direction = ParameterDirection.Input;
            p34.IsNullable = true;
            cmd.Parameters.Add(p34);

            // @35 is ServiceLifetime as Int32. @36 is the Since date.
            var p35 = cmd.CreateParameter();
            p35.ParameterName = "@35";
            p35.Direction = ParameterDirection.Input;
            p35.DbType = DbType.Int32;
            p35.IsNullable = true;
            cmd.Parameters.Add(p35);

            var p36 = cmd.CreateParameter();
            p36.ParameterName = "@36";
            p36.Direction = ParameterDirection.Input;
            p36.DbType = DbType.DateTime;
            p36.IsNullable = true;
            cmd.Parameters.Add(p36);

            // @37 is the asset type's Int64 key, resolved against the AssetType table during
            // binding.
            var p37 = cmd.CreateParameter();
            p37.ParameterName = "@37";
            p37.Direction = ParameterDirection.Input;
            p37.DbType = DbType.Int64;
            p37.IsNullable = true;
            cmd.Parameters.Add(p37);

            var p38 = cmd.CreateParameter();
            p38.ParameterName = "@38";
            p38.Direction = ParameterDirection.Input;
            p38.IsNullable = true;
            cmd.Parameters.Add(p38);

            // @39 is the Updated date. @40 is the Int64 key of the updating person.
            var p39 = cmd.CreateParameter();
            p39.ParameterName = "@39";
            p39.Direction = ParameterDirection.Input;
            p39.DbType = DbType.DateTime;
            p39.IsNullable = true;
            cmd.Parameters.Add(p39);

            var p40 = cmd.CreateParameter();
            p40.ParameterName = "@40";
            p40.Direction = ParameterDirection.Input;
            p40.DbType = DbType.Int64;
            p40.IsNullable = true;
            cmd.Parameters.Add(p40);

            // @41 and @43 are the Int32 useful-lifetime and warranty values. @42 between them is
            // the Uuid string.
            var p41 = cmd.CreateParameter();
            p41.ParameterName = "@41";
            p41.Direction = ParameterDirection.Input;
            p41.DbType = DbType.Int32;
            p41.IsNullable = true;
            cmd.Parameters.Add(p41);

            var p42 = cmd.CreateParameter();
            p42.ParameterName = "@42";
            p42.Direction = ParameterDirection.Input;
            p42.IsNullable = true;
            cmd.Parameters.Add(p42);

            var p43 = cmd.CreateParameter();
            p43.ParameterName = "@43";
            p43.Direction = ParameterDirection.Input;
            p43.DbType = DbType.Int32;
            p43.IsNullable = true;
            cmd.Parameters.Add(p43);

            // @44 and @45 are the nullable Boolean "Defined" flags for the model and SKU dimension
            // groups.
            var p44 = cmd.CreateParameter();
            p44.ParameterName = "@44";
            p44.Direction = ParameterDirection.Input;
            p44.DbType = DbType.Boolean;
            p44.IsNullable = true;
            cmd.Parameters.Add(p44);

            var p45 = cmd.CreateParameter();
            p45.ParameterName = "@45";
            p45.Direction = ParameterDirection.Input;
            p45.DbType = DbType.Boolean;
            p45.IsNullable = true;
            cmd.Parameters.Add(p45);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssetModel_DTO dtoModel)
            {
                // Parameter 0 gets the key passed in by the caller, not a value read from the DTO.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], dtoModel.Id);
                // The sync status is derived from the whole DTO rather than from one property, so
                // it goes through its own binder.
                BindSyncStatus(cmd.Parameters[2], dtoModel);
                BindValue(cmd.Parameters[3], "PerSKUAmount", typeof(decimal?), dtoModel.PerSKUAmount);
                BindValue(cmd.Parameters[4], "PerSKUUnits", typeof(MeasureUnit?), dtoModel.PerSKUUnits);
                // The null-conditional access makes height, length, units and width all NULL when
                // SkuDimensions is null, instead of throwing. The same pattern applies to
                // SkuWeight, AvgPrice, InsCost, ModelDimensions and ModelWeight below.
                BindValue(cmd.Parameters[5], "SkuDimensions_Height", typeof(float?), dtoModel.SkuDimensions?.Height);
                BindValue(cmd.Parameters[6], "SkuDimensions_Length", typeof(float?), dtoModel.SkuDimensions?.Length);
                BindValue(cmd.Parameters[7], "SkuDimensions_Units", typeof(MeasureUnit?), dtoModel.SkuDimensions?.Units);
                BindValue(cmd.Parameters[8], "SkuDimensions_Width", typeof(float?), dtoModel.SkuDimensions?.Width);
                BindValue(cmd.Parameters[9], "SkuMeasureCategory", typeof(MeasureCategory?), dtoModel.SkuMeasureCategory);
                BindValue(cmd.Parameters[10], "SkuNumber", typeof(string), dtoModel.SkuNumber);
                BindValue(cmd.Parameters[11], "SkuType", typeof(SKUType?), dtoModel.SkuType);
                BindValue(cmd.Parameters[12], "SkuWeight_Units", typeof(MeasureUnit?), dtoModel.SkuWeight?.Units);
                // The column is SkuWeight_Value, but the value comes from the Weight property.
                BindValue(cmd.Parameters[13], "SkuWeight_Value", typeof(float?), dtoModel.SkuWeight?.Weight);
                BindValue(cmd.Parameters[14], "Upc", typeof(string), dtoModel.Upc);
                BindValue(cmd.Parameters[15], "AvgPrice_Amount", typeof(decimal?), dtoModel.AvgPrice?.Amount);
                BindValue(cmd.Parameters[16], "AvgPrice_Currency", typeof(InternationalCurrency?), dtoModel.AvgPrice?.Currency);
                BindValue(cmd.Parameters[17], "ClearName", typeof(string), dtoModel.ClearName);
                BindValue(cmd.Parameters[18], "Created", typeof(DateTime?), dtoModel.Created);
                // Foreign keys go through BindForeignKey. It receives the referenced table name
                // ("Person" here) together with modelSet and idSet, rather than a raw value. The
                // same call shape is used for the manufacturer, the asset type and the updating
                // person.
                BindForeignKey(cmd.Parameters[19], "CreatedById", "Person", dtoModel.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[20], "Description", typeof(string), dtoModel.Description);
                // Disabled is bound with the non-nullable type bool, matching the IsNullable =
                // false setting on @21.
                BindValue(cmd.Parameters[21], "Disabled", typeof(bool), dtoModel.Disabled);
                BindValue(cmd.Parameters[22], "EndOfSales", typeof(DateTime?), dtoModel.EndOfSales);
                BindValue(cmd.Parameters[23], "EndOfSupport", typeof(DateTime?), dtoModel.EndOfSupport);
                BindValue(cmd.Parameters[24], "InsCost_Amount", typeof(decimal?), dtoModel.InsCost?.Amount);
                BindValue(cmd.Parameters[25], "InsCost_Currency", typeof(InternationalCurrency?), dtoModel.InsCost?.Currency);
                BindValue(cmd.Parameters[26], "LastModified", typeof(DateTime?), dtoModel.LastModified);
                // The manufacturer reference is resolved against "Organization", unlike the two
                // person references, which use "Person".
                BindForeignKey(cmd.Parameters[27], "ManufacturerId", "Organization", dtoModel.Manufacturer, modelSet, idSet);
                BindValue(cmd.Parameters[28], "ModelDimensions_Height", typeof(float?), dtoModel.ModelDimensions?.Height);
                BindValue(cmd.Parameters[29], "ModelDimensions_Length", typeof(float?), dtoModel.ModelDimensions?.Length);
                BindValue(cmd.Parameters[30], "ModelDimensions_Units", typeof(MeasureUnit?), dtoModel.ModelDimensions?.Units);
                BindValue(cmd.Parameters[31], "ModelDimensions_Width", typeof(float?), dtoModel.ModelDimensions?.Width);
                BindValue(cmd.Parameters[32], "ModelWeight_Units", typeof(MeasureUnit?), dtoModel.ModelWeight?.Units);
                BindValue(cmd.Parameters[33], "ModelWeight_Value", typeof(float?), dtoModel.ModelWeight?.Weight);
                BindValue(cmd.Parameters[34], "Name", typeof(string), dtoModel.Name);
                BindValue(cmd.Parameters[35], "ServiceLifetime", typeof(int?), dtoModel.ServiceLifetime);
                BindValue(cmd.Parameters[36], "Since", typeof(DateTime?), dtoModel.Since);
                // The asset type reference is resolved against the "AssetType" table.
                BindForeignKey(cmd.Parameters[37], "TypeId", "AssetType", dtoModel.Type, modelSet, idSet);
                BindValue(cmd.Parameters[38], "UpdateNotes", typeof(string), dtoModel.UpdateNotes);
                BindValue(cmd.Parameters[39], "Updated", typeof(DateTime?), dtoModel.Updated);
                BindForeignKey(cmd.Parameters[40], "UpdatedById", "Person", dtoModel.UpdatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[41], "UsefulLifetime", typeof(int?), dtoModel.UsefulLifetime);
                BindValue(cmd.Parameters[42], "Uuid", typeof(string), dtoModel.Uuid);
                BindValue(cmd.Parameters[43], "Warranty", typeof(int?), dtoModel.Warranty);
                // The Defined flags are true when the dimension object exists and NULL otherwise,
                // never false. Example: with ModelDimensions null, columns @28 to @31 and @44 are
                // all NULL. With ModelDimensions set, @44 is true even if its height, length and
                // width are null.
                BindValue(cmd.Parameters[44], "ModelDimensions_Defined", typeof(bool?), dtoModel.ModelDimensions != null ? true : null);
                BindValue(cmd.Parameters[45], "SkuDimensions_Defined", typeof(bool?), dtoModel.SkuDimensions != null ? true : null);
            }
        }
    }
}

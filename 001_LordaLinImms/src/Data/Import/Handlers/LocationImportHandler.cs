/*
 * Turns Location_DTO and Location_MDTO models into rows of the Location table through two SQL
 * statements that share one parameter layout. CreateInsertCommand and CreateUpdateCommand each set
 * their SQL text and then call CreateCommandParameters, which adds the 32 parameters @0 to @31 in
 * position order. BindParameters later fills those same positions from a model, so the SQL text,
 * the parameter list and the Parameters[i] indexes must stay in step. Nested Address, Geolocation
 * and MaterializedPath objects are flattened into prefixed columns. References to other records go
 * through BindForeignKey, which is given the target table name.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps Location_DTO and Location_MDTO records from synchronised data onto the local Location table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class LocationImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Hands the base class the table name and both model types. BindParameters tests for
        /// exactly these two types and binds nothing for any other model.
        /// </summary>
        internal LocationImportHandler()
            : base("Location", typeof(Location_DTO), typeof(Location_MDTO))
        { }

        /// <summary>
        /// Builds the insert. INSERT OR REPLACE is SQLite's conflict form: a row that clashes on a
        /// unique or primary key is replaced instead of making the statement fail, so a row with
        /// the same Id is overwritten whole.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The 32 columns map one to one, in order, onto @0 to @31. To add a column, add it
            // here, in the update's SET and EXCEPT lists, in CreateCommandParameters and in
            // BindParameters, all at the same next position.
            cmd.CommandText = "INSERT OR REPLACE INTO Location (\"Id\", \"SyncId\", \"SyncStatus\", \"Category\", \"ChildrenCount\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"FullPathName\", \"MarkedForPurge\", \"Name\", \"NotPermittedAttributesWithValues\", \"ParentId\", \"SortFullPathName\", \"SortName\", \"TypeId\", \"Updated\", \"UpdatedById\", \"Uuid\", \"Address_Address1\", \"Address_Address2\", \"Address_City\", \"Address_Country\", \"Address_Defined\", \"Address_Region\", \"Address_Region2\", \"Address_Validated\", \"Address_ZipCode\", \"Geolocation_Latitude\", \"Geolocation_Longitude\", \"MaterializedPath_Path\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // EXCEPT compares rows with NULL counted as equal to NULL, so a column that is NULL
            // both in the table and in its parameter counts as unchanged. When every column
            // matches, the subquery is empty and the statement affects zero rows.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE Location SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Category\" = @3, \"ChildrenCount\" = @4, \"Created\" = @5, \"CreatedById\" = @6, \"Description\" = @7, \"Disabled\" = @8, \"FullPathName\" = @9, \"MarkedForPurge\" = @10, \"Name\" = @11, \"NotPermittedAttributesWithValues\" = @12, \"ParentId\" = @13, \"SortFullPathName\" = @14, \"SortName\" = @15, \"TypeId\" = @16, \"Updated\" = @17, \"UpdatedById\" = @18, \"Uuid\" = @19, \"Address_Address1\" = @20, \"Address_Address2\" = @21, \"Address_City\" = @22, \"Address_Country\" = @23, \"Address_Defined\" = @24, \"Address_Region\" = @25, \"Address_Region2\" = @26, \"Address_Validated\" = @27, \"Address_ZipCode\" = @28, \"Geolocation_Latitude\" = @29, \"Geolocation_Longitude\" = @30, \"MaterializedPath_Path\" = @31 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Category\", \"ChildrenCount\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"FullPathName\", \"MarkedForPurge\", \"Name\", \"NotPermittedAttributesWithValues\", \"ParentId\", \"SortFullPathName\", \"SortName\", \"TypeId\", \"Updated\", \"UpdatedById\", \"Uuid\", \"Address_Address1\", \"Address_Address2\", \"Address_City\", \"Address_Country\", \"Address_Defined\", \"Address_Region\", \"Address_Region2\", \"Address_Validated\", \"Address_ZipCode\", \"Geolocation_Latitude\", \"Geolocation_Longitude\", \"MaterializedPath_Path\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31)";
            // Uses the same layout as the insert, so one BindParameters serves both commands even
            // though the SET list skips @0.
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // Holds the local key, which the update uses only to find the row.
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            // Receives the model's own Id in BindParameters, kept apart from the local key in @0.
            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            // This parameter, like the other enum, text and float parameters, gets no DbType here.
            // How it is sent is left to the value BindValue assigns.
            DbParameter pCategory = cmd.CreateParameter();
            pCategory.ParameterName = "@3";
            pCategory.Direction = ParameterDirection.Input;
            pCategory.IsNullable = true;
            cmd.Parameters.Add(pCategory);

            DbParameter pChildrenCount = cmd.CreateParameter();
            pChildrenCount.ParameterName = "@4";
            pChildrenCount.Direction = ParameterDirection.Input;
            pChildrenCount.DbType = DbType.Int32;
            pChildrenCount.IsNullable = false;
            cmd.Parameters.Add(pChildrenCount);

            DbParameter pCreated = cmd.CreateParameter();
            pCreated.ParameterName = "@5";
            pCreated.Direction = ParameterDirection.Input;
            pCreated.DbType = DbType.DateTime;
            pCreated.IsNullable = true;
            cmd.Parameters.Add(pCreated);

            DbParameter pCreatedById = cmd.CreateParameter();
            pCreatedById.ParameterName = "@6";
            pCreatedById.Direction = ParameterDirection.Input;
            pCreatedById.DbType = DbType.Int64;
            pCreatedById.IsNullable = true;
            cmd.Parameters.Add(pCreatedById);

            DbParameter pDescription = cmd.CreateParameter();
            pDescription.ParameterName = "@7";
            pDescription.Direction = ParameterDirection.Input;
            pDescription.IsNullable = true;
            cmd.Parameters.Add(pDescription);

            DbParameter pDisabled = cmd.CreateParameter();
            pDisabled.ParameterName = "@8";
            pDisabled.Direction = ParameterDirection.Input;
            pDisabled.DbType = DbType.Boolean;
            pDisabled.IsNullable = false;
            cmd.Parameters.Add(pDisabled);

            DbParameter pFullPathName = cmd.CreateParameter();
            pFullPathName.ParameterName = "@9";
            pFullPathName.Direction = ParameterDirection.Input;
            pFullPathName.IsNullable = true;
            cmd.Parameters.Add(pFullPathName);

            DbParameter pMarkedForPurge = cmd.CreateParameter();
            pMarkedForPurge.ParameterName = "@10";
            pMarkedForPurge.Direction = ParameterDirection.Input;
            pMarkedForPurge.DbType = DbType.Boolean;
            pMarkedForPurge.IsNullable = false;
            cmd.Parameters.Add(pMarkedForPurge);

            DbParameter pName = cmd.CreateParameter();
            pName.ParameterName = "@11";
            pName.Direction = ParameterDirection.Input;
            pName.IsNullable = true;
            cmd.Parameters.Add(pName);

            // Starts as null for every model. It is filled only from a Location_MDTO that has a
            // non-empty list, as one comma-joined string.
            DbParameter pNotPermittedAttributesWithValues = cmd.CreateParameter();
            pNotPermittedAttributesWithValues.ParameterName = "@12";
            pNotPermittedAttributesWithValues.Direction = ParameterDirection.Input;
            pNotPermittedAttributesWithValues.IsNullable = true;
            cmd.Parameters.Add(pNotPermittedAttributesWithValues);

            // Points back into the Location table itself and is bound through BindForeignKey like
            // the other reference keys.
            DbParameter pParentId = cmd.CreateParameter();
            pParentId.ParameterName = "@13";
            pParentId.Direction = ParameterDirection.Input;
            pParentId.DbType = DbType.Int64;
            pParentId.IsNullable = true;
            cmd.Parameters.Add(pParentId);

            DbParameter pSortFullPathName = cmd.CreateParameter();
            pSortFullPathName.ParameterName = "@14";
            pSortFullPathName.Direction = ParameterDirection.Input;
            pSortFullPathName.IsNullable = true;
            cmd.Parameters.Add(pSortFullPathName);

            DbParameter pSortName = cmd.CreateParameter();
            pSortName.ParameterName = "@15";
            pSortName.Direction = ParameterDirection.Input;
            pSortName.IsNullable = true;
            cmd.Parameters.Add(pSortName);

            DbParameter pTypeId = cmd.CreateParameter();
            pTypeId.ParameterName = "@16";
            pTypeId.Direction = ParameterDirection.Input;
            pTypeId.DbType = DbType.Int64;
            pTypeId.IsNullable = true;
            cmd.Parameters.Add(pTypeId);

            DbParameter pUpdated = cmd.CreateParameter();
            pUpdated.ParameterName = "@17";
            pUpdated.Direction = ParameterDirection.Input;
            pUpdated.DbType = DbType.DateTime;
            pUpdated.IsNullable = true;
            cmd.Parameters.Add(pUpdated);

            DbParameter pUpdatedById = cmd.CreateParameter();
            pUpdatedById.ParameterName = "@18";
            pUpdatedById.Direction = ParameterDirection.Input;
            pUpdatedById.DbType = DbType.Int64;
            pUpdatedById.IsNullable = true;
            cmd.Parameters.Add(pUpdatedById);

            DbParameter pUuid = cmd.CreateParameter();
            pUuid.ParameterName = "@19";
            pUuid.Direction = ParameterDirection.Input;
            pUuid.IsNullable = true;
            cmd.Parameters.Add(pUuid);

            DbParameter pAddressAddress1 = cmd.CreateParameter();
            pAddressAddress1.ParameterName = "@20";
            pAddressAddress1.Direction = ParameterDirection.Input;
            pAddressAddress1.IsNullable = true;
            cmd.Parameters.Add(pAddressAddress1);

            DbParameter pAddressAddress2 = cmd.CreateParameter();
            pAddressAddress2.ParameterName = "@21";
            pAddressAddress2.Direction = ParameterDirection.Input;
            pAddressAddress2.IsNullable = true;
            cmd.Parameters.Add(pAddressAddress2);

            DbParameter pAddressCity = cmd.CreateParameter();
            pAddressCity.ParameterName = "@22";
            pAddressCity.Direction = ParameterDirection.Input;
            pAddressCity.IsNullable = true;
            cmd.Parameters.Add(pAddressCity);

            DbParameter pAddressCountry = cmd.CreateParameter();
            pAddressCountry.ParameterName = "@23";
            pAddressCountry.Direction = ParameterDirection.Input;
            pAddressCountry.IsNullable = true;
            cmd.Parameters.Add(pAddressCountry);

            // Marks whether an Address object was present at all. This lets a location whose
            // address fields are all null be told apart from one with no address (see
            // BindParameters).
            DbParameter pAddressDefined = cmd.CreateParameter();
            pAddressDefined.ParameterName = "@24";
            pAddressDefined.Direction = ParameterDirection.Input;
            pAddressDefined.DbType = DbType.Boolean;
            pAddressDefined.IsNullable = false;
            cmd.Parameters.Add(pAddressDefined);

            DbParameter pAddressRegion = cmd.CreateParameter();
            pAddressRegion.ParameterName = "@25";
            pAddressRegion.Direction = ParameterDirection.Input;
            pAddressRegion.IsNullable = true;
            cmd.Parameters.Add(pAddressRegion);

            DbParameter pAddressRegion2 = cmd.CreateParameter();
            pAddressRegion2.ParameterName = "@26";
            pAddressRegion2.Direction = ParameterDirection.Input;
            pAddressRegion2.IsNullable = true;
            cmd.Parameters.Add(pAddressRegion2);

            DbParameter pAddressValidated = cmd.CreateParameter();
            pAddressValidated.ParameterName = "@27";
            pAddressValidated.Direction = ParameterDirection.Input;
            pAddressValidated.DbType = DbType.Boolean;
            pAddressValidated.IsNullable = true;
            cmd.Parameters.Add(pAddressValidated);

            DbParameter pAddressZipCode = cmd.CreateParameter();
            pAddressZipCode.ParameterName = "@28";
            pAddressZipCode.Direction = ParameterDirection.Input;
            pAddressZipCode.IsNullable = true;
            cmd.Parameters.Add(pAddressZipCode);

            DbParameter pGeolocationLatitude = cmd.CreateParameter();
            pGeolocationLatitude.ParameterName = "@29";
            pGeolocationLatitude.Direction = ParameterDirection.Input;
            pGeolocationLatitude.IsNullable = false;
            cmd.Parameters.Add(pGeolocationLatitude);

            DbParameter pGeolocationLongitude = cmd.CreateParameter();
            pGeolocationLongitude.ParameterName = "@30";
            pGeolocationLongitude.Direction = ParameterDirection.Input;
            pGeolocationLongitude.IsNullable = false;
            cmd.Parameters.Add(pGeolocationLongitude);

            // The last parameter. Its index, 31, must match the last placeholder in both SQL
            // strings.
            DbParameter pMaterializedPathPath = cmd.CreateParameter();
            pMaterializedPathPath.ParameterName = "@31";
            pMaterializedPathPath.Direction = ParameterDirection.Input;
            pMaterializedPathPath.IsNullable = false;
            cmd.Parameters.Add(pMaterializedPathPath);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is Location_DTO location)
            {
                // id is the local key supplied by the caller. The model's own Id goes to SyncId on
                // the next line.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], location.Id);
                // Takes the whole model rather than one field, so the status is derived from the
                // model as a whole.
                BindSyncStatus(cmd.Parameters[2], location);
                BindValue(cmd.Parameters[3], "Category", typeof(LocationCategory?), location.Category);
                BindValue(cmd.Parameters[4], "ChildrenCount", typeof(int), location.ChildrenCount);
                BindValue(cmd.Parameters[5], "Created", typeof(DateTime?), location.Created);
                // Each BindForeignKey call names the column and the target table, here Person. The
                // referenced model is resolved through modelSet and idSet, so the column holds a
                // local key rather than the referenced record's own id.
                BindForeignKey(cmd.Parameters[6], "CreatedById", "Person", location.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[7], "Description", typeof(string), location.Description);
                BindValue(cmd.Parameters[8], "Disabled", typeof(bool), location.Disabled);
                BindValue(cmd.Parameters[9], "FullPathName", typeof(string), location.FullPathName);
                BindValue(cmd.Parameters[10], "MarkedForPurge", typeof(bool), location.MarkedForPurge);
                BindValue(cmd.Parameters[11], "Name", typeof(string), location.Name);
                // Always null at this point, even for a Location_MDTO. The check after this block
                // overwrites it when there are values to store.
                BindValue(cmd.Parameters[12], "NotPermittedAttributesWithValues", typeof(string), null);
                // Self-reference: the parent is resolved with the table name Location, the same
                // table this handler writes.
                BindForeignKey(cmd.Parameters[13], "ParentId", "Location", location.Parent, modelSet, idSet);
                BindValue(cmd.Parameters[14], "SortFullPathName", typeof(string), location.SortFullPathName);
                BindValue(cmd.Parameters[15], "SortName", typeof(string), location.SortName);
                BindForeignKey(cmd.Parameters[16], "TypeId", "LocationType", location.Type, modelSet, idSet);
                BindValue(cmd.Parameters[17], "Updated", typeof(DateTime?), location.Updated);
                BindForeignKey(cmd.Parameters[18], "UpdatedById", "Person", location.UpdatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[19], "Uuid", typeof(string), location.Uuid);
                // Address?. turns a missing Address into null for each Address_ value. For
                // example, Address null binds null to @20 through @28, including @24 through the
                // conditional below.
                BindValue(cmd.Parameters[20], "Address_Address1", typeof(string), location.Address?.Address1);
                BindValue(cmd.Parameters[21], "Address_Address2", typeof(string), location.Address?.Address2);
                BindValue(cmd.Parameters[22], "Address_City", typeof(string), location.Address?.City);
                BindValue(cmd.Parameters[23], "Address_Country", typeof(InternationalCountry?), location.Address?.Country);
                // Binds true when an Address object exists and null rather than false when it does
                // not. An Address whose fields are all null therefore still stores Address_Defined
                // as true.
                BindValue(cmd.Parameters[24], "Address_Defined", typeof(bool?), location.Address != null ? true : null);
                BindValue(cmd.Parameters[25], "Address_Region", typeof(InternationalRegion?), location.Address?.Region);
                BindValue(cmd.Parameters[26], "Address_Region2", typeof(string), location.Address?.Region2);
                BindValue(cmd.Parameters[27], "Address_Validated", typeof(bool?), location.Address?.Validated);
                BindValue(cmd.Parameters[28], "Address_ZipCode", typeof(string), location.Address?.ZipCode);
                // Geolocation and MaterializedPath are flattened the same way: a missing object
                // gives null in each of its columns.
                BindValue(cmd.Parameters[29], "Geolocation_Latitude", typeof(float?), location.Geolocation?.Latitude);
                BindValue(cmd.Parameters[30], "Geolocation_Longitude", typeof(float?), location.Geolocation?.Longitude);
                BindValue(cmd.Parameters[31], "MaterializedPath_Path", typeof(string), location.MaterializedPath?.Path);
            }
            // Runs after the Location_DTO block, so it replaces the null in @12. The list is
            // joined with a bare comma, so ["A", "B"] becomes "A,B". A null or empty list leaves
            // @12 as it was. The Count check has already ruled out null before the ! on the next
            // line.
            if (model is Location_MDTO m && (m.NotPermittedAttributesWithValues?.Count ?? 0) > 0)
                BindValue(cmd.Parameters[12], "NotPermittedAttributesWithValues", typeof(string), string.Join(',', m.NotPermittedAttributesWithValues!));
        }
    }
}

/*
 * Writes synchronised point-of-contact records into the local PointOfContact table, flattening the
 * nested ContactInfo object into ContactInfo_ columns on the same row. CreateInsertCommand and
 * CreateUpdateCommand each take a fresh command from the caller's factory and give it the same
 * sixteen parameters, @0 to @15. BindParameters fills those by position from one
 * PointOfContact_DTO. The first three hold the local key, the record's id and its sync status,
 * then come four name fields, a flag for whether ContactInfo was present, and eight contact
 * fields.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps PointOfContact_DTO records from synchronised data onto the local PointOfContact table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class PointOfContactImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Registers the table name and the single DTO type with the base class.
        /// </summary>
        internal PointOfContactImportHandler()
            : base("PointOfContact", typeof(PointOfContact_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The column list and the VALUES list must stay in the same order, since @n is matched
            // to a column only by position. OR REPLACE makes SQLite delete a row that conflicts on
            // the key or a unique column before inserting, so an existing Id is overwritten.
            cmd.CommandText = "INSERT OR REPLACE INTO PointOfContact (\"Id\", \"SyncId\", \"SyncStatus\", \"FirstName\", \"LastName\", \"MiddleName\", \"Title\", \"ContactInfo_Defined\", \"ContactInfo_Email\", \"ContactInfo_Email2\", \"ContactInfo_Fax\", \"ContactInfo_Mobile\", \"ContactInfo_Pager\", \"ContactInfo_Phone\", \"ContactInfo_TextMessage\", \"ContactInfo_WebSite\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Example: if every one of the fifteen non-key values bound for Id 7 equals what row 7
        /// already stores, the EXCEPT yields nothing and the row is left alone. A change to
        /// ContactInfo_Phone alone is enough to rewrite it. EXCEPT treats NULL as equal to NULL, so
        /// fields that remain empty don't trigger a write. OR REPLACE lets a unique-column clash
        /// delete the other row instead of failing.
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE PointOfContact SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"FirstName\" = @3, \"LastName\" = @4, \"MiddleName\" = @5, \"Title\" = @6, \"ContactInfo_Defined\" = @7, \"ContactInfo_Email\" = @8, \"ContactInfo_Email2\" = @9, \"ContactInfo_Fax\" = @10, \"ContactInfo_Mobile\" = @11, \"ContactInfo_Pager\" = @12, \"ContactInfo_Phone\" = @13, \"ContactInfo_TextMessage\" = @14, \"ContactInfo_WebSite\" = @15 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"FirstName\", \"LastName\", \"MiddleName\", \"Title\", \"ContactInfo_Defined\", \"ContactInfo_Email\", \"ContactInfo_Email2\", \"ContactInfo_Fax\", \"ContactInfo_Mobile\", \"ContactInfo_Pager\", \"ContactInfo_Phone\", \"ContactInfo_TextMessage\", \"ContactInfo_WebSite\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
            // Uses the same parameter layout as the insert so BindParameters fills either command
            // the same way.
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // The local key is declared as a non-nullable 64-bit integer.
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            // The sync status is declared as a non-nullable 32-bit integer.
            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            // The text parameters from here on, apart from the Boolean ContactInfo_Defined, set no
            // DbType and only mark themselves nullable.
            DbParameter pFirstName = cmd.CreateParameter();
            pFirstName.ParameterName = "@3";
            pFirstName.Direction = ParameterDirection.Input;
            pFirstName.IsNullable = true;
            cmd.Parameters.Add(pFirstName);

            DbParameter pLastName = cmd.CreateParameter();
            pLastName.ParameterName = "@4";
            pLastName.Direction = ParameterDirection.Input;
            pLastName.IsNullable = true;
            cmd.Parameters.Add(pLastName);

            DbParameter pMiddleName = cmd.CreateParameter();
            pMiddleName.ParameterName = "@5";
            pMiddleName.Direction = ParameterDirection.Input;
            pMiddleName.IsNullable = true;
            cmd.Parameters.Add(pMiddleName);

            DbParameter pTitle = cmd.CreateParameter();
            pTitle.ParameterName = "@6";
            pTitle.Direction = ParameterDirection.Input;
            pTitle.IsNullable = true;
            cmd.Parameters.Add(pTitle);

            // ContactInfo_Defined is the only Boolean column and records whether the nested
            // ContactInfo object was present.
            DbParameter pContactInfoDefined = cmd.CreateParameter();
            pContactInfoDefined.ParameterName = "@7";
            pContactInfoDefined.Direction = ParameterDirection.Input;
            pContactInfoDefined.DbType = DbType.Boolean;
            pContactInfoDefined.IsNullable = false;
            cmd.Parameters.Add(pContactInfoDefined);

            DbParameter pContactInfoEmail = cmd.CreateParameter();
            pContactInfoEmail.ParameterName = "@8";
            pContactInfoEmail.Direction = ParameterDirection.Input;
            pContactInfoEmail.IsNullable = true;
            cmd.Parameters.Add(pContactInfoEmail);

            DbParameter pContactInfoEmail2 = cmd.CreateParameter();
            pContactInfoEmail2.ParameterName = "@9";
            pContactInfoEmail2.Direction = ParameterDirection.Input;
            pContactInfoEmail2.IsNullable = true;
            cmd.Parameters.Add(pContactInfoEmail2);

            DbParameter pContactInfoFax = cmd.CreateParameter();
            pContactInfoFax.ParameterName = "@10";
            pContactInfoFax.Direction = ParameterDirection.Input;
            pContactInfoFax.IsNullable = true;
            cmd.Parameters.Add(pContactInfoFax);

            DbParameter pContactInfoMobile = cmd.CreateParameter();
            pContactInfoMobile.ParameterName = "@11";
            pContactInfoMobile.Direction = ParameterDirection.Input;
            pContactInfoMobile.IsNullable = true;
            cmd.Parameters.Add(pContactInfoMobile);

            DbParameter pContactInfoPager = cmd.CreateParameter();
            pContactInfoPager.ParameterName = "@12";
            pContactInfoPager.Direction = ParameterDirection.Input;
            pContactInfoPager.IsNullable = true;
            cmd.Parameters.Add(pContactInfoPager);

            DbParameter pContactInfoPhone = cmd.CreateParameter();
            pContactInfoPhone.ParameterName = "@13";
            pContactInfoPhone.Direction = ParameterDirection.Input;
            pContactInfoPhone.IsNullable = true;
            cmd.Parameters.Add(pContactInfoPhone);

            DbParameter pContactInfoTextMessage = cmd.CreateParameter();
            pContactInfoTextMessage.ParameterName = "@14";
            pContactInfoTextMessage.Direction = ParameterDirection.Input;
            pContactInfoTextMessage.IsNullable = true;
            cmd.Parameters.Add(pContactInfoTextMessage);

            DbParameter pContactInfoWebSite = cmd.CreateParameter();
            pContactInfoWebSite.ParameterName = "@15";
            pContactInfoWebSite.Direction = ParameterDirection.Input;
            pContactInfoWebSite.IsNullable = true;
            cmd.Parameters.Add(pContactInfoWebSite);

        }

        /// <summary>
        /// id is the local row key from the caller; the DTO's Id goes to SyncId, so the two kinds
        /// of id never share a column.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // A model of any other type binds nothing, and the parameters keep whatever values
            // they already held.
            if (model is PointOfContact_DTO pointOfContact)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], pointOfContact.Id);
                BindSyncStatus(cmd.Parameters[2], pointOfContact);
                // The four name fields are bound directly as strings from the top level of the
                // record.
                BindValue(cmd.Parameters[3], "FirstName", typeof(string), pointOfContact.FirstName);
                BindValue(cmd.Parameters[4], "LastName", typeof(string), pointOfContact.LastName);
                BindValue(cmd.Parameters[5], "MiddleName", typeof(string), pointOfContact.MiddleName);
                BindValue(cmd.Parameters[6], "Title", typeof(string), pointOfContact.Title);
                // Binds true when ContactInfo exists and null when it doesn't. A record with an
                // empty ContactInfo then stores true here, while a record without one stores null,
                // even though every ContactInfo_ column is null in both cases.
                BindValue(cmd.Parameters[7], "ContactInfo_Defined", typeof(bool?), pointOfContact.ContactInfo != null ? true : null);
                // The null-conditional access gives null for every ContactInfo_ field when
                // ContactInfo is missing, instead of throwing.
                BindValue(cmd.Parameters[8], "ContactInfo_Email", typeof(string), pointOfContact.ContactInfo?.Email);
                BindValue(cmd.Parameters[9], "ContactInfo_Email2", typeof(string), pointOfContact.ContactInfo?.Email2);
                BindValue(cmd.Parameters[10], "ContactInfo_Fax", typeof(string), pointOfContact.ContactInfo?.Fax);
                BindValue(cmd.Parameters[11], "ContactInfo_Mobile", typeof(string), pointOfContact.ContactInfo?.Mobile);
                BindValue(cmd.Parameters[12], "ContactInfo_Pager", typeof(string), pointOfContact.ContactInfo?.Pager);
                BindValue(cmd.Parameters[13], "ContactInfo_Phone", typeof(string), pointOfContact.ContactInfo?.Phone);
                BindValue(cmd.Parameters[14], "ContactInfo_TextMessage", typeof(string), pointOfContact.ContactInfo?.TextMessage);
                // This bind fills the last parameter, @15, so all sixteen placeholders of either
                // statement have now been set.
                BindValue(cmd.Parameters[15], "ContactInfo_WebSite", typeof(string), pointOfContact.ContactInfo?.WebSite);
            }
        }
    }
}
